using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace ExportToPDF
{
    /// <summary>
    /// An exporter that the host, or DestinationPDF itself, draws a file with and saves it.
    /// </summary>
    public interface IExporter
    {
        bool Save(object parameters);

        object DrawFile(object parameters);

        string GetFileName();
    }

    /// <summary>
    /// A widget that lays itself out in the PDF document.
    /// </summary>
    public interface IExportToPDF
    {
        void ExportToPDF(Document DocMigra, Table tableLayout, string widgetData);
    }
}
