/*
 * Builds a PDF from a list of widgets. Each widget adds rows to one single-column MigraDoc table,
 * which is then laid out into pages and rendered page by page into the PdfSharp document held in
 * Doc. A widget is drawn by its own IExportToPDF class, loaded by name from its DLL or from this
 * assembly. Failing that, it is drawn as a screenshot image made by an HTMLShot exporter.
 * Initialize must run before DrawPdfFile, and the widget constructors and DrawFile call them in
 * that order; Save and GetFileName then read the state those calls leave.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.Rendering;
using ExportToPDF;

using PdfSharpCore;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;

using System.IO;
using System.Drawing;
using System.Reflection;
using System.Web.Hosting;
using System.Text.RegularExpressions;


namespace DestinationPDF
{
    public class DestinationPDF : IExporter
    {
        /// <summary>
        /// Output document, replaced by each Initialize call and filled by DrawPdfFile; Save writes
        /// it out.
        /// </summary>
        PdfDocument Doc;
        /// <summary>
        /// Supplies the margins and the file name; Initialize fills in FileName when it is null.
        /// </summary>
        PDFDocumentAttributes DocAttributes;
        List<PDFWidget> Widgets;

        /// <summary>
        /// Initializes new instances of the DestinationPDF object.
        /// </summary>
        public DestinationPDF()
        {
        }

        /// <summary>
        /// Initializes new instances of the DestinationPDF object.
        /// </summary>
        /// <param name="widgetsList">List of widgets to be exported to PDF</param>
        public DestinationPDF(List<PDFWidget> widgetsList)
        {
            Initialize(widgetsList);
            DrawPdfFile();
        }

        /// <summary>
        /// Initializes new instances of the DestinationPDF object.
        /// </summary>
        /// <param name="widgetsList">List of widgets to be exported to PDF</param>
        /// <param name="docAttribs">Pdf document attributes object. If null, default document attributes values are applied</param>
        public DestinationPDF(List<PDFWidget> widgetsList, PDFDocumentAttributes docAttribs)
        {
            Initialize(widgetsList, docAttribs);
            DrawPdfFile();
        }

        /// <summary>
        /// Sets the properties with the default printing options.
        /// </summary>
        /// <param name="widgetsList">List of widgets to be exported to PDF</param>
        private void Initialize(List<PDFWidget> widgetsList)
        {
            try
            {
                Doc = new PdfDocument();
                // Keeps the temp file's name from after its last slash or backslash up to its last
                // dot, then appends pdf; for C:\Temp\tmp1A2B.tmp the match is tmp1A2B. and the
                // name becomes tmp1A2B.pdf.
                DocAttributes.FileName = Regex.Match(Path.GetTempFileName(), @"(?!.*[\\/]).*\.").Value + "pdf";
                Widgets = widgetsList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the specified printing properties.
        /// </summary>
        /// <param name="widgetsList">List of widgets to be exported to PDF</param>
        /// <param name="docAttribs">Pdf document attributes object</param>
        private void Initialize(List<PDFWidget> widgetsList, PDFDocumentAttributes docAttribs)
        {
            try
            {
                Doc = new PdfDocument();
                DocAttributes = docAttribs;
                // A FileName supplied by the caller is kept; only a null one gets the name derived
                // from the temp file, as in the other overload.
                DocAttributes.FileName = (DocAttributes.FileName != null) ? DocAttributes.FileName : Regex.Match(Path.GetTempFileName(), @"(?!.*[\\/]).*\.").Value + "pdf";
                Widgets = widgetsList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// PDF Drawing.
        /// </summary>
        private void DrawPdfFile()
        {
            try
            {
                Document DocMigra = new Document();
                Section sec = DocMigra.AddSection();
                // The default setup is cloned so the margin changes below alter only this section.
                sec.PageSetup = DocMigra.DefaultPageSetup.Clone();
                // Each margin left unset in DocAttributes keeps the cloned default value.
                sec.PageSetup.TopMargin = (DocAttributes.MarginTop.HasValue) ? new Unit(DocAttributes.MarginTop.Value) : sec.PageSetup.TopMargin;
                sec.PageSetup.LeftMargin = (DocAttributes.MarginLeft.HasValue) ? new Unit(DocAttributes.MarginLeft.Value) : sec.PageSetup.LeftMargin;
                sec.PageSetup.BottomMargin = (DocAttributes.MarginBottom.HasValue) ? new Unit(DocAttributes.MarginBottom.Value) : sec.PageSetup.BottomMargin;
                sec.PageSetup.RightMargin = (DocAttributes.MarginRight.HasValue) ? new Unit(DocAttributes.MarginRight.Value) : sec.PageSetup.RightMargin;

                // Every widget appends rows to this one table, so the order of the widgets list is
                // their order on the page.
                var tableLayout = sec.AddTable();

                var column = tableLayout.AddColumn();
                // The single column spans the printable width; for a 210 mm page with 25 mm left
                // and right margins it is 160 mm wide.
                column.Width = sec.PageSetup.PageWidth - sec.PageSetup.LeftMargin - sec.PageSetup.RightMargin;

                // Layout happens only at PrepareDocument, so rows added in the loop below are
                // still included although the renderer already exists.
                DocumentRenderer docRenderer = new DocumentRenderer(DocMigra);

                foreach (PDFWidget widget in Widgets)
                {
                    try
                    {
                        Assembly assem = null;
                        try
                        {
                            string widgetsFolder = Path.GetFullPath(HostingEnvironment.ApplicationPhysicalPath + "Widgets\\");
                            string assemblyPath = Path.GetFullPath(widgetsFolder + widget.ClassName + "\\DLL\\" + widget.ClassName + ".dll");
                            // The DLL is loaded only when its resolved full path stays inside the
                            // Widgets folder; a class name that resolves elsewhere leaves assem
                            // null.
                            if (assemblyPath.StartsWith(widgetsFolder, StringComparison.OrdinalIgnoreCase))
                                assem = Assembly.LoadFrom(assemblyPath);
                        }
                        catch (Exception)
                        {}
                        // Load failures are swallowed above, so the type is then looked up in this
                        // assembly instead.
                        if (assem == null) assem = this.GetType().Assembly;
                        var widgetToExport = (IExportToPDF)assem.CreateInstance(widget.Namespace + "." + widget.ClassName);

                        // A null instance means the type was not found; it takes the same
                        // InvalidCastException route as a type that does not implement
                        // IExportToPDF.
                        if (widgetToExport == null)
                            throw new InvalidCastException();

                        widgetToExport.ExportToPDF(DocMigra, tableLayout, widget.WidgetData);
                    }
                    catch (InvalidCastException)
                    {
                        // Widgets without a usable exporter are drawn as an HTMLShot image row
                        // instead.
                        DrawByDefaultMethod(DocMigra, tableLayout, widget.WidgetData);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure stops the whole export; the message names the widget
                        // class and is wrapped again by the outer catch.
                        throw new Exception("Problems exporting the " + widget.ClassName + ".\r\n  Error: " + ex.Message);
                    }
                }

                // Lays out all rows into pages so the page count is known before anything is
                // drawn.
                docRenderer.PrepareDocument();
                int pageCount = docRenderer.FormattedDocument.PageCount;



                for (int pageNo = 0; pageNo < pageCount; pageNo++)
                {
                    PdfPage PDFpage = new PdfPage();
                    Doc.AddPage(PDFpage);

                    XGraphics gfx = XGraphics.FromPdfPage(PDFpage);
                    gfx.MUH = PdfFontEncoding.Unicode;

                    // RenderPage numbers pages from 1, while the loop counts from 0.
                    docRenderer.RenderPage(gfx, pageNo + 1);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Problems building the DestinationPDF document.\r\n  Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the specified widget when it is not present with an specific PDF Draw method.
        /// </summary>
        /// <param name="DocMigra">Document object.</param>
        /// <param name="tableLayout">Table object in where export.</param>
        /// <param name="widgetData">Widget data serialized in json format.</param>
        private void DrawByDefaultMethod(Document DocMigra, Table tableLayout, string widgetData)
        {
            try
            {
                var json = new JavaScriptSerializer();
                var image = "";

                Assembly assem = null;
                try
                {
                    // A failed load is ignored; the lookup then falls back to this assembly, and
                    // if no HTMLShot.HTMLShot type exists there either the null check below
                    // throws.
                    assem = Assembly.LoadFrom(HostingEnvironment.ApplicationPhysicalPath + "Addons\\HTMLShot\\DLL\\HTMLShot.dll");
                }
                catch
                { }
                if (assem == null) assem = this.GetType().Assembly;
                var screenShoter = (IExporter)assem.CreateInstance("HTMLShot.HTMLShot");

                if (screenShoter == null)
                    throw new Exception("HTMLShot no class found. Is installed?");

                try
                {
                    // The widget JSON is passed as a dictionary to HTMLShot's DrawFile, whose
                    // result must be a Bitmap; any other result fails the cast and is reported by
                    // the catch below.
                    var widget = json.Deserialize<Dictionary<string, object>>(widgetData);

                    Bitmap bmp = (Bitmap)screenShoter.DrawFile(widget);
                    // Derives a .png path from a fresh temp name by replacing tmp;
                    // ImageSource.FromFile later reads the bitmap back from this path.
                    image = Path.GetTempFileName().Replace("tmp", "png");
                    bmp.Save(image, System.Drawing.Imaging.ImageFormat.Png);
                    bmp.Dispose();
                }
                catch (Exception ex)
                {
                    throw new Exception("Problems getting the HTMLShot of the HTMLStruct object.\r\nError: " + ex.Message);
                }

                MigraDocCore.DocumentObjectModel.Tables.Row row = tableLayout.AddRow();
                Cell newCell = new Cell();
                // The image source implementation is global; one is created here only if none is
                // set, since FromFile needs it.
                if (ImageSource.ImageSourceImpl == null) ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
                newCell.AddImage(ImageSource.FromFile(image));
                row.Cells.Add(newCell);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves the PDF document where specified.
        /// </summary>
        /// <param name="parameters">Path and filename where save the document, or a stream.</param>
        public bool Save(object parameters)
        {
            try
            {
                try
                {
                    // A string parameter is treated as a file path; any other type fails this cast
                    // and is written to as a Stream instead.
                    string FilePath = (string)parameters;
                    Doc.Save(FilePath);
                }
                catch (InvalidCastException)
                {
                    MemoryStream ms = new MemoryStream();

                    // Passing false keeps ms open so WriteTo can copy it; the caller's stream is
                    // written but not closed.
                    Doc.Save(ms, false);
                    ms.WriteTo((Stream)parameters);
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Draws the pdf document.
        /// </summary>
        /// <param name="parameters">PDFParameters object.</param>
        public object DrawFile(object parameters)
        {
            try
            {
                // Rebuilds Doc from the widgets and attributes in the parameters; the null return
                // means the result is read through Save and GetFileName.
                PDFParameters PDFparams = (PDFParameters)parameters;
                Initialize(PDFparams.Widgets, PDFparams.DocAttributes);
                DrawPdfFile();
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the random generated filename.
        /// </summary>
        public string GetFileName()
        {
            // Returns either the caller's file name or the one derived from the temp file in
            // Initialize.
            return DocAttributes.FileName;
        }
    }
}
