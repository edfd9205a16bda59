// Does the host's part: exports the widgets of a PDFParameters JSON file to a PDF.
// Usage: Example <parameters.json> <file.pdf, or - for standard output>
using System;
using System.IO;
using System.Web.Script.Serialization;
using ExportToPDF;

namespace DestinationPDF.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            var parameters = new JavaScriptSerializer().Deserialize<PDFParameters>(File.ReadAllText(args[0]));

            IExporter exporter = new DestinationPDF();
            exporter.DrawFile(parameters);
            if (args[1] == "-")
                using (var output = Console.OpenStandardOutput())
                    exporter.Save(output);
            else
                exporter.Save(args[1]);
            Console.Error.WriteLine(exporter.GetFileName());
        }
    }
}
