using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CSVDataEngine;
using obrolix.Core.RemoteController;
using obrolix.CustomDataSourceKit;
using obrolix.CustomDataSourceKit.RemoteController;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CSVDataEngine.Tests
{
    /// <summary>
    /// Each test loads the host stand-ins as a host's caller does, into a context of its own, and
    /// makes its CSV files in a temporary folder.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Trailing separators are trimmed before the path is handed to loaddox42Assemblies.
        /// KitTests uses the same folder.
        /// </summary>
        internal static readonly string HostFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// A random name gives each test instance its own folder; Dispose deletes it with
        /// everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PluginTests()
        {
            Directory.CreateDirectory(dir);
            // Each test gets a fresh context, so records named "Items" from earlier tests do not
            // collide with the test's own.
            dox42RemoteController.Instance.loaddox42Assemblies(HostFolder);
        }

        public void Dispose() { Directory.Delete(dir, true); }

        private string csv(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static CSVDataSource parse(string commandString)
        {
            CSVDataSourceParser parser = new CSVDataSourceParser();
            parser.setCommandString(commandString);
            return (CSVDataSource)parser.createAndInitDataSource();
        }

        /// <summary>
        /// Builds the source directly, skipping the parser and the command string.
        /// </summary>
        private static CSVDataSource fixedSource(string name, string path)
        {
            return new CSVDataSource { Name = name, UseFixedFilePath = true, FixedFilePath = path };
        }

        /// <summary>
        /// Single throws when the name has no record or more than one, so each lookup also checks
        /// that the name was registered exactly once.
        /// </summary>
        private static DataSourceRC.Record record(string name)
        {
            return DataSourceRC.getRecords(dox42RemoteController.getContextID()).Single(r => r.Name == name);
        }

        [Fact]
        public void buildCommandString_WritesEveryValueAndTheFlagInLowerCase()
        {
            string s = CSVDataSourceParser.buildCommandString("Items", "a.csv", false, "Orders.File", "u", "p");
            IParserRC r = dox42RemoteController.Instance.getParserRC(s);
            Assert.Equal("Items", r.getDataSourceName());
            // The flag false must be written as "false", in lower case.
            Assert.Equal("false", r.getElementValue(CSVDataSourceParser.UseFixedFilePath, false));
            Assert.Equal("Orders.File", r.getElementValue(CSVDataSourceParser.DataFieldFilePath, false));
            Assert.Equal("p", r.getElementValue(CSVDataSourceParser.Password, false));
        }

        [Fact]
        public void createAndInitDataSource_ConfiguresTheSourceOfTheCommandString()
        {
            CSVDataSource cds = parse(CSVDataSourceParser.buildCommandString("Items", "a.csv", false, "Orders.File", "u", "p"));
            // Comparing object arrays checks all five values in one assertion, including the bool
            // flag.
            Assert.Equal(new object[] { "a.csv", false, "Orders.File", "u", "p" },
                new object[] { cds.FixedFilePath, cds.UseFixedFilePath, cds.DataFieldFilePath, cds.Username, cds.Password });
        }

        [Fact]
        public void createAndInitDataSource_MissingFlagMeansFixedPathAndAnyOtherThanTrueOrFalseThrows()
        {
            // A command string without the UseFixedFilePath element, with the file name as CDATA,
            // must still parse, and then means a fixed path.
            IParserRC r = dox42RemoteController.Instance.getParserRC();
            r.createCommandStringStart("Old", typeof(CSVDataSourceParser));
            r.insertElementValue(CSVDataSourceParser.FileName, "a.csv", true);
            r.createCommandStringEnd();
            Assert.True(parse(r.CommandString).UseFixedFilePath);

            // This relies on the flag being written as the element text "true", which is replaced
            // by "yes".
            string yes = CSVDataSourceParser.buildCommandString("Items", "a.csv", true, "", "", "").Replace(">true<", ">yes<");
            Assert.Throws<FormatException>(() => parse(yes));
        }

        [Fact]
        public void initColumns_RegistersTheHeadersInLowerCase()
        {
            // Headers come from the first line, split at ';', and are registered in lower case.
            fixedSource("Items", csv("items.csv", "Name;Price\nApple;1\n")).initColumns();
            Assert.Equal(new[] { "name", "price" }, record("Items").Columns);
        }

        [Fact]
        public void loadData_HandsTheRowsToTheHost()
        {
            // The short row "Pear" still becomes a row. A trailing newline adds none, giving 2
            // rows.
            fixedSource("Items", csv("items.csv", "Name;Price\nApple;1\nPear\n")).loadData();
            DataTable table = record("Items").Table;
            Assert.Equal(new object[] { "Apple", "1" }, table.Rows[0].ItemArray);
            Assert.Equal("Pear", table.Rows[1]["Name"]);
            Assert.Equal(2, table.Rows.Count);

            fixedSource("Empty", csv("empty.csv", "")).loadData();
            // An empty file gives a table with no columns rather than an error.
            Assert.Empty(record("Empty").Table.Columns);
        }

        [Fact]
        public void GetDataTable_RowLongerThanTheHeaderThrows()
        {
            // Two values under one header throws an ArgumentException.
            Assert.Throws<ArgumentException>(() => fixedSource("Items", csv("items.csv", "Name\nApple;1\n")).GetDataTable());
        }

        [Fact]
        public void GetDataTable_ResolvesPlaceholdersInAFixedPathOrReadsThePathFromAFieldAndDependsOnItsSource()
        {
            string items = csv("items.csv", "Name\nApple\n");
            // Orders' only row holds the full path of items.csv and the temporary folder, so both
            // can serve as data fields.
            fixedSource("Orders", csv("orders.csv", "File;Dir\n" + items + ";" + dir + "\n")).loadData();

            // "{Orders.Dir}/items.csv" resolves to the temporary folder followed by "/items.csv".
            Assert.Equal("Apple", fixedSource("Fixed", "{Orders.Dir}/items.csv").GetDataTable().Rows[0][0]);
            // UseFixedFilePath is not set here, so the path is read from the Orders.File field.
            CSVDataSource byField = new CSVDataSource { Name = "ByField", DataFieldFilePath = "Orders.File" };
            Assert.Equal("Apple", byField.GetDataTable().Rows[0][0]);
            // Reading through a field registers ByField as depending on Orders, listed once.
            Assert.Equal(new[] { "Orders" }, record("ByField").DependsOn);
        }

        [Fact]
        public void GetDataTable_OverHttpSendsTheResolvedTrimmedCredentialsOnlyWhenBothAreSet()
        {
            fixedSource("Auth", csv("auth.csv", "User;Pass\nalice;secret\n")).loadData();
            // Port 0 lets the system pick a free port. The listener is stopped again so that
            // HttpListener can take the same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            // Basic authentication lets the server read the user name and password sent.
            using (HttpListener listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic })
            {
                listener.Prefixes.Add(url);
                listener.Start();
                new Thread(() => serve(listener)) { IsBackground = true }.Start();

                CSVDataSource web = fixedSource("Web", url + "items.csv");
                // The spaces around the placeholders must be trimmed, and the placeholders
                // resolved to alice and secret from the Auth source.
                web.Username = " {Auth.User} ";
                web.Password = "{Auth.Pass} ";
                Assert.Equal("Apple", web.GetDataTable().Rows[0]["Name"]);
                // With the password empty, the request is expected to fail even though the user
                // name is still set.
                web.Password = "";
                Assert.Throws<WebException>(() => web.GetDataTable());
            }
        }

        // Answers with a CSV file only to the user name and password that the test expects.
        private static void serve(HttpListener listener)
        {
            // Serves requests until the listener is disposed; the exception GetContext then throws
            // ends the loop. The thread is a background thread, so it cannot keep the test process
            // alive.
            try
            {
                while (true)
                {
                    HttpListenerContext c = listener.GetContext();
                    HttpListenerBasicIdentity id = (HttpListenerBasicIdentity)c.User.Identity;
                    bool known = id.Name == "alice" && id.Password == "secret";
                    // Any other credentials get 403 and an empty body.
                    c.Response.StatusCode = known ? 200 : 403;
                    byte[] body = Encoding.UTF8.GetBytes(known ? "Name\nApple\n" : "");
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }
            catch (Exception) { }
        }

        [Fact]
        public void ConfigDialog_CreatedByTheParsersNameGivesBackItsCommandString()
        {
            CSVDataSourceParser parser = new CSVDataSourceParser();
            IDataSourceConfigDialog dialog = (IDataSourceConfigDialog)typeof(CSVDataSourceParser).Assembly.CreateInstance(parser.getConfigDialogClassName());
            using ((Form)dialog)
            {
                // Registers CSV1 in the context, so the name proposed for a new source is CSV2.
                fixedSource("CSV1", csv("items.csv", "Name\n")).initColumns();
                dialog.setCommandString("");
                // An empty string gives name CSV2, the flag true and every other value empty.
                Assert.Equal(CSVDataSourceParser.buildCommandString("CSV2", "", true, "", "", ""), dialog.getCommandString());

                string s = CSVDataSourceParser.buildCommandString("Items", "a.csv", false, "Orders.File", "u", "p");
                dialog.setCommandString(s);
                // A string passed in must come back unchanged.
                Assert.Equal(s, dialog.getCommandString());
            }
        }
    }
}
