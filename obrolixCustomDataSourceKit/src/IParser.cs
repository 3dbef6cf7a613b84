/*
 * Parser contract that takes a command string, names its configuration dialog class, and builds an
 * initialized data source.
 */
using System;

namespace obrolix.CustomDataSourceKit
{
    public interface IParser
    {
        void setCommandString(String commandString);
        String getConfigDialogClassName();
        IDataSource createAndInitDataSource();
    }
}
