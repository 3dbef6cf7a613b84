using System;
using System.Data;
using System.Net;
using obrolix.CustomDataSourceKit;
using obrolix.CustomDataSourceKit.RemoteController;
using System.IO;

namespace CSVDataEngine
{
    /// <summary>
    /// Reads a semicolon-separated file into a DataTable: the first line gives the column names and
    /// each later line becomes one row of strings.
    /// </summary>
    public class CSVDataSource : IDataSource
    {
        private string name = null;
        private string fixedFilePath = null;
        private string dataFieldFilePath = null;
        private bool useFixedFilePath = false;
        private string username = null;
        private string password = null;
        public string Name { get { return name; } set { name = value; } }
        public string FixedFilePath { get { return fixedFilePath; } set { fixedFilePath = value; } }
        public string DataFieldFilePath { get { return dataFieldFilePath; } set { dataFieldFilePath = value; } }
        public bool UseFixedFilePath { get { return useFixedFilePath; } set { useFixedFilePath = value; } }

        public string Username { get { return username; } set { username = value; } }
        public string Password { get { return password; } set { password = value; } }

        //erzeugt alle benoetigten Felder
        public void initColumns()
        {
            //erzeuge eine Datatable und lese nun die Daten ein
            DataTable dt = GetDataTable();

            IDataSourceRC r = dox42RemoteController.Instance.getDataSourceRC(Name);

            //gehe nun die Columns (Spalten der Datatable) durch
            //DataColumn - adde diese Columns als Fieldnamen zur Datenquelle
            foreach (DataColumn col in dt.Columns)
            {

                // Field names are registered in lower case, so a header "Price" becomes the field
                // "price".
                r.addColumn(col.ColumnName.ToLower());
            }

        }

        //befuellt die Datenquelle (als Datatable)
        public void loadData()
        {
            IDataSourceRC r = dox42RemoteController.Instance.getDataSourceRC(Name);

            // The file is read again here because initColumns does not keep its table.
            r.loadData(GetDataTable());
        }


        /// <summary>
        /// The raw path has its data field placeholders replaced by the core before it is used,
        /// whether it is fixed or read from a field.
        /// </summary>
        protected string calcFilePath()
        {

            string file = "";
            if (UseFixedFilePath)
            {
                file = FixedFilePath;
            }
            else
            {

                //extract datasource name
                if (DataFieldFilePath.Contains("."))
                {
                    // The part before the first dot names the other data source, so "Orders.File"
                    // makes this source depend on "Orders".
                    string datasource = DataFieldFilePath.Substring(0, DataFieldFilePath.IndexOf('.'));
                    dox42RemoteController.Instance.getDataSourceRC(Name).registerAsDependendFrom(datasource);
                }
                //da die Datenquelle gerade erst den Auftrag hat ihre eigenen Felder zu ermitteln, wird als Referenz eine leere Datenquelle herangezogen
                file = dox42RemoteController.Instance.getDataSourceRC("").getDataFieldValue(DataFieldFilePath);
            }

            // With a fixed path this replacement is the only resolution step, so a fixed path may
            // still contain data field placeholders.
            return dox42RemoteController.Instance.getCoreRC().replaceDataFieldsInString(file);
        }

        //liest die CSV -Datei ein. Ergebnis ist eine DataTable
        public DataTable GetDataTable()
        {
            // Any path that starts with "http", in any case, goes through WebClient and covers
            // https as well; everything else is opened as a local file.
            string fileName = calcFilePath();
            char splittingChar = ';';

            //Datentabelle wir aufgebaut
            DataTable dtResult = new DataTable();
            // Declared outside the try so the finally block can close whichever reader was opened.
            StreamReader sr = null;

            try
            {
                //verarbeite HTTP Protokoll
                if (fileName.ToLower().StartsWith("http"))
                {
                    var client = new WebClient();

                    // Credentials are only attached when both user name and password are set; if
                    // either is empty the request goes out anonymously.
                    if (!string.IsNullOrEmpty(this.Username) && !string.IsNullOrEmpty(this.Password))
                    {
                        client.Credentials = CreateCredentials();
                    }

                    string data = client.DownloadString(fileName);

                    // The downloaded text is encoded back to UTF-8 bytes so that both branches can
                    // share one StreamReader code path.
                    sr = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data)));

                }
                //lokale Datei
                else
                {

                    // FileMode.Open throws if the file does not exist; the finally block closes
                    // only the reader.
                    FileStream fs = new FileStream(fileName, FileMode.Open);

                    // Local files are decoded with the system ANSI code page, not UTF-8.
                    sr = new StreamReader(fs, System.Text.Encoding.Default);

                }//end local file


                //die erste Zeile enthaelt die Columnennamen
                string headerLine = sr.ReadLine();
                // An empty file has no header line and gives an empty table.
                if (headerLine == null) return dtResult;
                string[] headers = headerLine.Split(splittingChar);

                //erzeuge nun die Columns der Datentabelle
                foreach (string header in headers)
                {
                    dtResult.Columns.Add(header.Trim());
                }


                // die Datenrows einlesen
                while (sr.Peek() > -1)
                {

                    // A value containing a semicolon is split as well, because quoting is not
                    // handled.
                    string[] rowvals = sr.ReadLine().Split(splittingChar);
                    // A row with more fields than there are headers makes Rows.Add throw; a
                    // shorter row leaves its remaining columns empty.
                    dtResult.Rows.Add(rowvals);
                }
                return dtResult;
            }
            finally
            {
                //auf jeden Fall StreadReader schliessen
                if (sr != null) sr.Close();
            }
        }//end GetDataTable


        private NetworkCredential CreateCredentials()
        {
            //kompatibel zur pre-core1.4, old stuff
            NetworkCredential creds = new NetworkCredential();

            // The crypto-aware replacement is tried first, and the plain replacement is used when
            // the core lacks that method.
            try
            {
                fillCredsCrypto(Username, Password, creds);
            }
            catch (MissingMethodException)
            {
                fillCredsNoCrypto(Username, Password, creds);
            }

            return creds;
        }//end CreateCredentials



        private static void fillCredsNoCrypto(string userName, string password, NetworkCredential creds)
        {
            // Placeholders are resolved first and the result is trimmed, so stray spaces around
            // the value are dropped.
            creds.UserName = dox42RemoteController.Instance.getCoreRC().replaceDataFieldsInString(userName).Trim();
            creds.Password = dox42RemoteController.Instance.getCoreRC().replaceDataFieldsInString(password).Trim();
        }

        private static void fillCredsCrypto(string userName, string password, NetworkCredential creds)
        {
            creds.UserName = dox42RemoteController.Instance.getCoreRC().replaceCryptoDataFieldsInString(userName).Trim();
            creds.Password = dox42RemoteController.Instance.getCoreRC().replaceCryptoDataFieldsInString(password).Trim();
        }
    }

}
