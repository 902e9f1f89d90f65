using System;
using System.Collections.ObjectModel;

namespace BelveTor.Common
{
    /// <summary>
    /// The layers of regions of interest shown over the image, one per tool.
    /// </summary>
    public class InspectionROIs : ObservableCollection<IToolROIs>, IDisposable
    {
        public void AddLayer(IToolROIs layer)
        {
            Add(layer);
        }

        /// <summary>
        /// Drops every layer; the tools that own them dispose them. The collection may be filled again.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
