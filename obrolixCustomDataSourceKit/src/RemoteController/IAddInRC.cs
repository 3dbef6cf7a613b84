/*
 * Remote-control contract for designer actions: proposing data source names, showing field pickers
 * and a data preview, and setting client context.
 */
using System.Data;

namespace obrolix.CustomDataSourceKit.RemoteController
{
    public interface IAddInRC
    {
        string getProposedNameForDataSource(string dataSourceType);
        string showDataFieldPicker();
        string showDataFieldPickerWithCryptoDataSources();
        void showDataPreviewDialog(DataTable dataTable);
        void setClientContext();
    }
}
