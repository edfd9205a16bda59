// A widget that exports itself: the tests copy it to Widgets\Caption\DLL\Caption.dll under the application path.
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using ExportToPDF;

namespace Dashboard
{
    public class Caption : IExportToPDF
    {
        public void ExportToPDF(Document DocMigra, Table tableLayout, string widgetData)
        {
            tableLayout.AddRow().Cells[0].AddParagraph(widgetData);
        }
    }
}
