/*
 * Tests that build DestinationPDF from widget lists and read the saved PDF back with PdfPig to
 * check the page text, letter positions, images and file names. Widgets and Saved are shared with
 * WidgetFoldersTests. The assembly disables parallel test runs because those tests change the
 * AppDomain ".appPath" data, which the whole process shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using ExportToPDF;
using UglyToad.PdfPig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DestinationPDF.Tests
{
    public class DestinationPDFTests
    {
        internal static List<PDFWidget> Widgets(params string[] classNamespaceData)
        {
            var widgets = new List<PDFWidget>();
            // The arguments are read in steps of three (class name, namespace, widget data), so
            // six strings give two widgets; a count that is not a multiple of three throws
            // IndexOutOfRangeException.
            for (int i = 0; i < classNamespaceData.Length; i += 3)
                widgets.Add(new PDFWidget { ClassName = classNamespaceData[i], Namespace = classNamespaceData[i + 1], WidgetData = classNamespaceData[i + 2] });
            return widgets;
        }

        internal static PdfDocument Saved(IExporter exporter)
        {
            // A new GUID per call keeps saves from different tests from writing to the same temp
            // file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            Assert.True(exporter.Save(path));
            return PdfDocument.Open(File.ReadAllBytes(path));
        }

        [Fact]
        public void HTMLTextWidgetsBecomeAPdfWithAGeneratedName()
        {
            var widgets = Widgets("HTMLText", "DestinationPDF", "{\"Value\":\"Sales\"}");
            // The one instance is added 80 more times, and with the last widget the list holds 1 +
            // 80 + 1 = 82 rows, enough to spill past the first page.
            widgets.AddRange(Enumerable.Repeat(widgets[0], 80));
            widgets.AddRange(Widgets("HTMLText", "DestinationPDF", "{\"Value\":\"Costs\"}"));
            var pdf = new DestinationPDF(widgets);

            Assert.EndsWith(".pdf", pdf.GetFileName());
            // The generated name has no directory part.
            Assert.Equal(Path.GetFileName(pdf.GetFileName()), pdf.GetFileName());
            var saved = Saved(pdf);
            Assert.True(saved.NumberOfPages > 1);
            Assert.Contains("Sales", saved.GetPage(1).Text);
            Assert.Contains("Costs", saved.GetPage(saved.NumberOfPages).Text);
        }

        [Fact]
        public void AttributesKeepTheFileNameAndSetTheMargins()
        {
            // MarginBottom stays null, so that margin keeps its default.
            var attributes = new PDFDocumentAttributes { FileName = "report.pdf", MarginTop = 200, MarginLeft = 150, MarginRight = 200 };
            var text = string.Join(" ", Enumerable.Repeat("Margins", 30));
            var pdf = new DestinationPDF(Widgets("HTMLText", "DestinationPDF", "{\"Value\":\"" + text + "\"}"), attributes);

            Assert.Equal("report.pdf", pdf.GetFileName());
            var page = Saved(pdf).GetPage(1);
            var first = page.Letters.First().BoundingBox;
            Assert.InRange(first.Left, 145, 160);
            // PdfPig measures y upward from the bottom edge, so page height minus the letter's top
            // gives its distance from the top edge, close to the 200-point top margin.
            Assert.InRange(page.Height - first.Top, 195, 215);
            // The column spans the section's own margins: the text wraps before the right one.
            Assert.InRange(page.Letters.Max(l => l.GlyphRectangle.Right), 300, page.Width - 200);
            // All thirty words must survive the wrapping.
            Assert.Equal(30, page.GetWords().Count(w => w.Text == "Margins"));
        }

        [Fact]
        public void DrawFileAsTheHostCallsItThenSavesToAFileAndToAStream()
        {
            var parameters = new JavaScriptSerializer().Deserialize<PDFParameters>(
                "{\"Widgets\":[{\"ClassName\":\"HTMLText\",\"Namespace\":\"DestinationPDF\",\"WidgetData\":\"{\\\"Value\\\":\\\"Host\\\"}\"}]," +
                "\"DocAttributes\":{\"MarginLeft\":120}}");
            IExporter exporter = new DestinationPDF();

            // When called through IExporter with PDFParameters, DrawFile returns null, and the
            // drawn document can still be saved after it.
            Assert.Null(exporter.DrawFile(parameters));
            Assert.EndsWith(".pdf", exporter.GetFileName());

            Assert.Contains("Host", Saved(exporter).GetPage(1).Text);
            var stream = new MemoryStream();
            Assert.True(exporter.Save(stream));
            var page = PdfDocument.Open(stream.ToArray()).GetPage(1);
            Assert.Contains("Host", page.Text);
            Assert.InRange(page.Letters.First().BoundingBox.Left, 115, 130);
        }

        [Fact]
        public void AWidgetWithInvalidJsonFailsNamingItsClass()
        {
            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            var ex = Assert.Throws<Exception>(() => new DestinationPDF(Widgets("HTMLText", "DestinationPDF", "not json")));

            Assert.Contains("Problems exporting the HTMLText.", ex.Message);
        }
    }
}
