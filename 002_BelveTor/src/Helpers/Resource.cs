using System;
using System.IO;
using System.Windows;

namespace BelveTor.Helpers
{
    /// <summary>
    /// Reads a file built into this assembly as a resource, by its path in the project
    /// (e.g. "Images/AlertIcon.png").
    /// </summary>
    public static class Resource
    {
        public static Stream GetStream(string relativePath)
        {
            var uri = new Uri("pack://application:,,,/BelveTor;component/" + relativePath, UriKind.Absolute);
            return Application.GetResourceStream(uri).Stream;
        }
    }
}
