/*
 * Shows a license XPS document, embedded as an application resource, in the page's viewer. The
 * package is read from the resource stream once and registered in PackageStore under its pack URI.
 * Any later load finds it there and reuses it, and the viewer receives the document's fixed
 * document sequence.
 */
using System;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace PAConfig.Views
{
    /// <summary>
    /// Interaction logic for LicensePage.xaml
    /// </summary>
    public partial class LicensePage : Page
    {
        public LicensePage()
        {
            InitializeComponent();

            if (!this.IsLoaded)
                LoadLicenseDocument();
        }

        /// <summary>
        /// Loads the license.xps.
        /// </summary>
        private void LoadLicenseDocument()
        {
            var packUri = new Uri("pack://application:,,,/Documents/Licenses.xps");

            // PackageStore is process-wide and AddPackage rejects a URI that is already
            // registered, so a page built a second time must look the package up first.
            var package = PackageStore.GetPackage(packUri);
            if (package == null)
            {
                package = Package.Open(Application.GetResourceStream(packUri).Stream);
                PackageStore.AddPackage(packUri, package);
            }

            //Load from package
            using (var xpsDoc = new XpsDocument(package, CompressionOption.Maximum, packUri.AbsoluteUri))
            {
                //fill with the document.
                LicenseViewer.Document = xpsDoc.GetFixedDocumentSequence();
            }
        }
    }
}
