/*
 * Contract for a named data source that loads data and initializes columns.
 */
namespace obrolix.CustomDataSourceKit
{
    public interface IDataSource
    {
        string Name { get; set; }
        void loadData();
        void initColumns();
    }
}
