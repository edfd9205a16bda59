/*
 * These tests point the AppDomain ".appPath" data at different folders to check where
 * DestinationPDF finds widget DLLs and the HTMLShot add-on.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static DestinationPDF.Tests.DestinationPDFTests;

namespace DestinationPDF.Tests
{
    // The build copies the HTMLShot stand-in and the Caption widget under app/, the application path here.
    public class WidgetFoldersTests
    {
        static readonly string App = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app") + "/";

        [Fact]
        public void AWidgetWithNoExporterIsPlacedAsTheHTMLShotImage()
        {
            // Dashboard.Chart is no class; DestinationPDF.HTMLStruct is no IExportToPDF.
            var widgets = Widgets("Chart", "Dashboard", "{\"HTMLString\":\"<b>Chart</b>\"}",
                                  "HTMLStruct", "DestinationPDF", "{\"FullPath\":\"/sales.html\"}");

            AppDomain.CurrentDomain.SetData(".appPath", App);
            // Neither widget has its own exporter, so each one becomes a single HTMLShot image on
            // the page, two in all.
            Assert.Equal(2, Saved(new DestinationPDF(widgets)).GetPage(1).GetImages().Count());
            // Without an exporter, the invalid JSON fails in the HTMLShot step.
            var bad = Assert.Throws<Exception>(() => new DestinationPDF(Widgets("Chart", "Dashboard", "not json")));
            Assert.Contains("Problems getting the HTMLShot", bad.Message);

            // The temp folder holds no HTMLShot, so building any widget without an exporter fails.
            AppDomain.CurrentDomain.SetData(".appPath", Path.GetTempPath());
            var ex = Assert.Throws<Exception>(() => new DestinationPDF(widgets));
            Assert.Contains("HTMLShot no class found. Is installed?", ex.Message);
        }

        [Fact]
        public void AWidgetDllInTheWidgetsFolderExportsItself()
        {
            AppDomain.CurrentDomain.SetData(".appPath", App);
            // Caption writes its raw widget data as a paragraph, so it need not be JSON.
            var page = Saved(new DestinationPDF(Widgets("Caption", "Dashboard", "Captioned"))).GetPage(1);

            Assert.Contains("Captioned", page.Text);
            // No image means the HTMLShot fallback was not used.
            Assert.Empty(page.GetImages());
        }
    }
}
