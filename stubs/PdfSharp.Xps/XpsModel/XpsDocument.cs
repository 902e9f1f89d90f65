// Stand-in for PdfSharp.Xps.XpsModel.XpsDocument of PdfSharp.Xps (not served by NuGet): an XPS package read through WPF.
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;

namespace PdfSharp.Xps.XpsModel
{
    /// <summary>An XPS document read from a stream.</summary>
    public class XpsDocument
    {
        private readonly System.Windows.Xps.Packaging.XpsDocument _document;

        private XpsDocument(Stream stream)
        {
            Package package = Package.Open(stream, FileMode.Open, FileAccess.Read);
            Uri packageUri = new Uri("pack://pdfsharp.xps." + Guid.NewGuid().ToString("N") + ".xps");
            PackageStore.AddPackage(packageUri, package);
            _document = new System.Windows.Xps.Packaging.XpsDocument(package, CompressionOption.NotCompressed, packageUri.AbsoluteUri);
        }

        public static XpsDocument Open(Stream stream)
        {
            return new XpsDocument(stream);
        }

        /// <summary>The fixed document at index in the document's sequence.</summary>
        internal FixedDocument GetDocument(int index)
        {
            return _document.GetFixedDocumentSequence().References[index].GetDocument(false);
        }
    }
}
