using System;
using obrolix.CustomDataSourceKit;
using obrolix.CustomDataSourceKit.RemoteController;

namespace CSVDataEngine
{
    public class CSVDataSourceParser : IParser
    {

        //Dateiname der CSV-Datei
        public const string FileName = "filename";
        //bzw. Datenfeld, das den Dateinamen enthaelt
        public const string DataFieldFilePath = "datafieldfilepath";
        /// <summary>
        /// Holds "true" or "false" in lower case, as written by buildCommandString.
        /// </summary>
        public const string UseFixedFilePath = "usefixedfilepath";

        //Falls Dateiname als Internetaddresse (HTTP) angegeben wuerde, dann koennten hier entspr. Schluessel zum drauf zugreifen uebergeben werden
        public const string UserName = "csv_username";
        public const string Password = "csv_password";

        private string commandString = "";


        public CSVDataSourceParser()
        {

        }

        public void setCommandString(string commandString)
        {
            this.commandString = commandString;

        }//end setCommandString


        //initiale Kommandostring-bildung, basierend auf Konfigurationsdaten, die im Designer eingegeben wurden
        //nach close des Konfigurationsdialogs wird die selbe Methode aufgerufen, um auch fuer Aenderungen des Kommandostrings gewappnet zu sein.
        public static string buildCommandString(string name, string filename, bool useFixedFilePath, string dataFieldFilePath, string username, string pw)
        {

            // The empty command string gives a blank parser that the calls below fill in.
            IParserRC r = dox42RemoteController.Instance.getParserRC("");

            r.createCommandStringStart(name, typeof(CSVDataSourceParser));

            r.insertElementValue(FileName, filename, true);
            // The bool is lower-cased so createAndInitDataSource can parse it after its own
            // ToLower.
            r.insertElementValue(UseFixedFilePath, useFixedFilePath.ToString().ToLower(), false);
            r.insertElementValue(DataFieldFilePath, dataFieldFilePath, false);
            r.insertElementValue(UserName, username, true);
            r.insertElementValue(Password, pw, true);

            r.createCommandStringEnd();

            return r.CommandString;

        }//end buildCommandString

        public IDataSource createAndInitDataSource()
        {

            CSVDataSource cds = new CSVDataSource();
            IParserRC r = dox42RemoteController.Instance.getParserRC(commandString);

            // When the flag is missing or empty the fixed path is used, so older command strings
            // without this key still load.
            cds.UseFixedFilePath = true;
            string useFixedFilePath = r.getElementValue(UseFixedFilePath, true).ToLower().Trim();
            // bool.Parse throws on any value other than true or false, ignoring case.
            if (!string.IsNullOrEmpty(useFixedFilePath)) cds.UseFixedFilePath = bool.Parse(useFixedFilePath);

            // The second argument is !UseFixedFilePath, so the fixed path gets the flag opposite
            // to the one the field path gets below; in each mode exactly one of the two receives
            // true.
            cds.FixedFilePath = r.getElementValue(FileName, !cds.UseFixedFilePath);
            cds.DataFieldFilePath = r.getElementValue(DataFieldFilePath, cds.UseFixedFilePath);
            cds.Username = r.getElementValue(UserName, true);
            cds.Password = r.getElementValue(Password, true);

            return cds;
        }

        public string getConfigDialogClassName()
        {
            return "CSVConfigDialog.ConfigCSVDataSource";
        }
    }//end CSVDataSourceParser
}
