/*
 * Remote-control contract for a command string: start it with a data source name and parser type,
 * insert element values (optionally as CDATA), end it, and read elements back.
 */
using System;

namespace obrolix.CustomDataSourceKit.RemoteController
{
    public interface IParserRC
    {
        String CommandString { get; set; }
        void createCommandStringEnd();
        void createCommandStringStart(String dataSourceName, Type parserType);
        String getDataSourceName();
        String getElementValue(String elemName, bool optional);
        void insertElementValue(String elemName, String value, bool CDATA = false);
    }
}
