/*
 * Remote-control contract for core services: error handling, replacing plain or crypto data fields
 * in strings, and reporting the hosting product and license path.
 */
using System;

namespace obrolix.CustomDataSourceKit.RemoteController
{
    public interface ICoreRC
    {
        void handleError(Exception exc);
        String replaceDataFieldsInString(String inputString);
        String replaceCryptoDataFieldsInString(String inputString);
        String getHostingProduct();
        String getLicenseFilePath();
    }
}
