/*
 * Remote-control contract through which a data source sets its name, adds columns, reads field
 * values as text or objects, hands over a loaded DataTable and registers dependencies.
 */
using System;
using System.Data;

namespace obrolix.CustomDataSourceKit.RemoteController
{
    public interface IDataSourceRC
    {
        void setName(String name);
        void addColumn(String colName);
        String getDataFieldValue(String dataField);
        Object getDataFieldValueAsObject(String dataField);
        void loadData(DataTable dataTable);
        void registerAsDependendFrom(string dataSourceName);
    }
}
