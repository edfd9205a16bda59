using System.Collections.Generic;

namespace DestinationPDF
{
    /// <summary>
    /// A widget to export: the class that exports it and its data serialized in json format.
    /// </summary>
    public class PDFWidget
    {
        public string ClassName;
        public string Namespace;
        public string WidgetData;
    }

    /// <summary>
    /// Pdf document attributes: the filename and the page margins, in points. A null margin keeps the default one.
    /// </summary>
    public struct PDFDocumentAttributes
    {
        public string FileName;
        public float? MarginTop;
        public float? MarginLeft;
        public float? MarginBottom;
        public float? MarginRight;
    }

    /// <summary>
    /// What DrawFile takes: the widgets and the document attributes.
    /// </summary>
    public class PDFParameters
    {
        public List<PDFWidget> Widgets;
        public PDFDocumentAttributes DocAttributes;
    }
}
