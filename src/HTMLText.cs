/*
 * Turns a text widget into a PDF row: the widget's JSON data is read into an HTMLText, and its
 * Value becomes a paragraph in a new row of the shared table. HTMLStruct is a plain holder for an
 * HTML string and a path.
 */
using System;
using System.Web.Script.Serialization;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using ExportToPDF;

namespace DestinationPDF
{
    public class HTMLStruct
    {
        public string HTMLString;
        public string FullPath;

        public HTMLStruct()
        {

        }

        public HTMLStruct(string fullPath)
        {
            this.FullPath = fullPath;
        }

        public HTMLStruct(string fullPath, string htmlString)
        {
            this.FullPath = fullPath;
            this.HTMLString = htmlString;
        }
    }

    public class HTMLText : IExportToPDF
    {
        public string Value;

        public HTMLText()
        {

        }

        public HTMLText(string value)
        {
            this.Value = value;
        }

        public void ExportToPDF(Document DocMigra, Table tableLayout, string widgetData)
        {
            try
			{
                var json = new JavaScriptSerializer();
                // The JSON is mapped onto a new HTMLText, so the text must arrive under the key
                // Value.
                HTMLText widget = json.Deserialize<HTMLText>(widgetData);

                MigraDocCore.DocumentObjectModel.Tables.Row row = tableLayout.AddRow();
                Cell newCell = new Cell();
                MigraDocCore.DocumentObjectModel.Paragraph paragraph = newCell.AddParagraph();
                // Value is added as one formatted text run in a single-cell row.
                paragraph.AddFormattedText(widget.Value);
                row.Cells.Add(newCell);
			}
			catch(Exception ex)
			{
				throw new Exception("Problems exporting to PDF the HTMLSText object.\r\nError: " + ex.Message);
			}			
        }
    }
}
