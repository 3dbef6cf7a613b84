/*
 * Contract for a configuration dialog that sets and returns a command string.
 */
using System;

namespace obrolix.CustomDataSourceKit
{
    public interface IDataSourceConfigDialog
    {
        void setCommandString(String commandString);
        String getCommandString();
    }
}
