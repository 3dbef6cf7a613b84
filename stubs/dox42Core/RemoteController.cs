// Stand-in for the host program's core assembly, not the host itself: it keeps each context's data
// sources in memory and writes command strings as one-line XML, so that the plug-in's code runs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using obrolix.CustomDataSourceKit.RemoteController;

namespace obrolix.Core.RemoteController
{
    public class DataSourceRC : IDataSourceRC
    {
        /// <summary>
        /// What the host holds of one data source of one context, shared by all its handles.
        /// </summary>
        public class Record
        {
            public string ContextID, Name;
            public List<string> Columns = new List<string>(), DependsOn = new List<string>();
            public DataTable Table;
        }

        private static readonly List<Record> records = new List<Record>();
        private readonly string contextID;
        private string name;

        public DataSourceRC(string contextID)
        {
            this.contextID = contextID;
        }

        public static List<Record> getRecords(string contextID)
        {
            lock (records) return records.Where(r => r.ContextID == contextID).ToList();
        }

        private Record find(string sourceName)
        {
            return getRecords(contextID).FirstOrDefault(r => r.Name == sourceName);
        }

        // A handle that is only read from, such as the one named "", makes no record.
        private Record record()
        {
            lock (records)
            {
                Record r = find(name);
                if (r == null) records.Add(r = new Record { ContextID = contextID, Name = name });
                return r;
            }
        }

        public void setName(string name) { this.name = name; }
        public void addColumn(string colName) { record().Columns.Add(colName); }
        public void loadData(DataTable dataTable) { record().Table = dataTable; }

        public void registerAsDependendFrom(string dataSourceName)
        {
            Record r = record();
            if (!r.DependsOn.Contains(dataSourceName)) r.DependsOn.Add(dataSourceName);
        }

        public string getDataFieldValue(string dataField)
        {
            return Convert.ToString(getDataFieldValueAsObject(dataField));
        }

        // "Source.Field" is the field's value in the first row of Source's loaded table.
        public object getDataFieldValueAsObject(string dataField)
        {
            int dot = dataField.IndexOf('.');
            Record source = dot < 0 ? null : find(dataField.Substring(0, dot));
            if (source == null || source.Table == null) throw new ArgumentException("No loaded data source for the data field " + dataField);
            string field = dataField.Substring(dot + 1);
            if (!source.Table.Columns.Contains(field)) throw new ArgumentException("Unknown data field " + dataField);
            return source.Table.Rows[0][field];
        }
    }

    public class ParserRC : IParserRC
    {
        private XElement root;

        public string CommandString { get; set; } = "";

        public void createCommandStringStart(string dataSourceName, Type parserType)
        {
            root = new XElement("datasource", new XAttribute("name", dataSourceName), new XAttribute("parser", parserType.FullName));
        }

        public void insertElementValue(string elemName, string value, bool CDATA = false)
        {
            root.Add(new XElement(elemName, CDATA ? new XCData(value) : (object)value));
        }

        public void createCommandStringEnd()
        {
            CommandString = root.ToString(SaveOptions.DisableFormatting);
        }

        public string getDataSourceName()
        {
            return (string)XElement.Parse(CommandString).Attribute("name");
        }

        public string getElementValue(string elemName, bool optional)
        {
            XElement element = XElement.Parse(CommandString).Element(elemName);
            if (element == null && !optional) throw new ArgumentException("The command string lacks the element " + elemName);
            return element == null ? "" : element.Value;
        }
    }

    public class CoreRC : ICoreRC
    {
        public void handleError(Exception exc)
        {
            Console.Error.WriteLine(exc);
        }

        public string replaceDataFieldsInString(string inputString)
        {
            DataSourceRC reference = new DataSourceRC(dox42RemoteController.getContextID());
            return Regex.Replace(inputString, @"\{([^{}.]+\.[^{}]+)\}", m => reference.getDataFieldValue(m.Groups[1].Value));
        }

        // The stand-in holds no encrypted data sources.
        public string replaceCryptoDataFieldsInString(string inputString)
        {
            return replaceDataFieldsInString(inputString);
        }

        public string getHostingProduct() { return "Host stand-in"; }
        public string getLicenseFilePath() { return ""; }
    }
}
