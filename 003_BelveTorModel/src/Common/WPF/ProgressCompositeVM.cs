using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Languages;

namespace BelveTor.Common.WPF
{
    /// <summary>
    /// The progress (0 to 1) of a job made of weighted parts, with the step it is at: each part
    /// reports its own progress, and the job's is their weighted mean, e.g. parts of weight 1 and
    /// 9 at 1 and 0.5 give 0.55. Reporting on the job itself sets its progress outright.
    /// </summary>
    public class ProgressCompositeVM : IProgress<double>
    {
        private readonly List<Part> _Parts = new List<Part>();

        public event EventHandler<double> ProgressChanged;

        public TextKey CurrentStatus { get; set; }

        public IProgress<double> AddPart(double weight)
        {
            var part = new Part(this, weight);
            lock (_Parts)
                _Parts.Add(part);
            return part;
        }

        public void Report(double value)
        {
            ProgressChanged?.Invoke(this, value);
        }

        private void PartChanged()
        {
            double progress;
            lock (_Parts)
                progress = _Parts.Sum(p => p.Weight * p.Value) / _Parts.Sum(p => p.Weight);
            Report(progress);
        }

        private class Part : IProgress<double>
        {
            private readonly ProgressCompositeVM _Whole;

            public Part(ProgressCompositeVM whole, double weight)
            {
                _Whole = whole;
                Weight = weight;
            }

            public double Weight { get; private set; }

            public double Value { get; private set; }

            public void Report(double value)
            {
                Value = value;
                _Whole.PartChanged();
            }
        }
    }
}
