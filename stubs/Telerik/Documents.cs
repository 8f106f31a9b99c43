// Replacement for Telerik UI for WPF: the rich text box (a WPF RichTextBox), the RTF data
// provider that fills it, the PDF viewer placeholder, document format provider registration and
// the docking control's layout saving.
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml.Linq;
using Telerik.Windows.Documents.FormatProviders;
using Telerik.Windows.Documents.UI.Layers;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Documents.FormatProviders.Rtf")]

namespace Telerik.Windows.Documents.UI.Layers
{
    /// <summary>Builds the decoration layers of a rich text box; WPF's RichTextBox draws its own.</summary>
    public class UILayersBuilder
    {
    }
}

namespace Telerik.Windows.Documents.UI.Extensibility
{
    /// <summary>Where the document controls look for format providers.</summary>
    public static class RadCompositionInitializer
    {
        public static ComposablePartCatalog Catalog { get; set; }
    }
}

namespace Telerik.Windows.Documents.FormatProviders
{
    public interface IDocumentFormatProvider
    {
        string Name { get; }

        IEnumerable<string> SupportedExtensions { get; }
    }

    /// <summary>The registered document format providers.</summary>
    public static class DocumentFormatProvidersManager
    {
        private static readonly List<IDocumentFormatProvider> Providers = new List<IDocumentFormatProvider>();

        public static bool AutomaticallyLoadFormatProviders { get; set; } = true;

        public static void RegisterFormatProvider(IDocumentFormatProvider provider)
        {
            if (!Providers.Contains(provider))
                Providers.Add(provider);
        }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Rtf
{
    public class RtfFormatProvider : IDocumentFormatProvider
    {
        public string Name => "Rtf";

        public IEnumerable<string> SupportedExtensions => new[] { ".rtf" };
    }

    /// <summary>Puts the RTF text it is given into its rich text box (WPF's RTF reader).</summary>
    public class RtfDataProvider : FrameworkElement
    {
        public static readonly DependencyProperty RtfProperty =
            DependencyProperty.Register("Rtf", typeof(string), typeof(RtfDataProvider), new PropertyMetadata((d, e) => ((RtfDataProvider)d).Load()));
        public static readonly DependencyProperty RichTextBoxProperty =
            DependencyProperty.Register("RichTextBox", typeof(RichTextBox), typeof(RtfDataProvider), new PropertyMetadata((d, e) => ((RtfDataProvider)d).Load()));

        public string Rtf
        {
            get => (string)GetValue(RtfProperty);
            set => SetValue(RtfProperty, value);
        }

        public RichTextBox RichTextBox
        {
            get => (RichTextBox)GetValue(RichTextBoxProperty);
            set => SetValue(RichTextBoxProperty, value);
        }

        private void Load()
        {
            if (RichTextBox == null || Rtf == null)
                return;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Rtf)))
                new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Load(stream, DataFormats.Rtf);
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadRichTextBox : RichTextBox
    {
        public UILayersBuilder UILayersBuilder { get; set; }
    }

    /// <summary>A placeholder for the PDF viewer: it shows nothing.</summary>
    public class RadPdfViewer : Control
    {
    }

    /// <summary>
    /// The docking host. Its panes are plain content here, so the saved layout is an empty
    /// RadDocking element, and loading checks that the stream holds one.
    /// </summary>
    public class RadDocking : ContentControl
    {
        public void SaveLayout(Stream destination)
        {
            new XDocument(new XElement("RadDocking")).Save(destination);
        }

        public void LoadLayout(Stream source)
        {
            if (XDocument.Load(source).Root?.Name != "RadDocking")
                throw new InvalidDataException("Not a docking layout.");
        }
    }
}
