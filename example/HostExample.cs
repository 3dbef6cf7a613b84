// The start of the plug-in: plays the host program's part, and no more, for the CSV data sources of
// one sources file, through the host stand-ins in stubs/.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CSVDataEngine;
using obrolix.Core.RemoteController;
using obrolix.CustomDataSourceKit;
using obrolix.CustomDataSourceKit.RemoteController;

static class HostExample
{
    [STAThread]
    static int Main(string[] args)
    {
        // Exit code 2 means no sources file was given. Every other run returns 0, even when some
        // lines fail to load.
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: HostExample SOURCES [--configure [NAME]]");
            return 2;
        }
        // This has to run before any host call. It loads the host assemblies from the program's
        // own folder and, as KitTests checks, gives the thread a new context, so the records
        // listed below belong to this run only.
        dox42RemoteController.Instance.loaddox42Assemblies(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));

        // One command string a line.
        List<string> lines = File.Exists(args[0]) ? File.ReadAllLines(args[0]).Where(l => l.Trim() != "").ToList() : new List<string>();
        // names runs parallel to lines by index, so a name found there picks the line to edit. An
        // entry stays null when its line fails before the name is read.
        string[] names = new string[lines.Count];
        for (int i = 0; i < lines.Count; i++)
        {
            try
            {
                CSVDataSourceParser parser = new CSVDataSourceParser();
                parser.setCommandString(lines[i]);
                IDataSource source = parser.createAndInitDataSource();
                // The name is set before initColumns and loadData because the host keeps columns
                // and rows under the data source's name.
                source.Name = names[i] = dox42RemoteController.Instance.getParserRC(lines[i]).getDataSourceName();
                source.initColumns();
                source.loadData();
            }
            catch (Exception exc)
            {
                // A failing line is reported, and the loop goes on with the next one.
                dox42RemoteController.Instance.handleError(exc);
            }
        }

        foreach (DataSourceRC.Record r in DataSourceRC.getRecords(dox42RemoteController.getContextID()))
        {
            Console.WriteLine(r.Name + " (depends on: " + string.Join(", ", r.DependsOn) + ")");
            Console.WriteLine("  columns: " + string.Join(", ", r.Columns));
            // Table is null for a source whose loadData never handed over a table.
            if (r.Table != null) foreach (DataRow row in r.Table.Rows) Console.WriteLine("  row: " + string.Join("; ", row.ItemArray));
        }

        if (args.Length > 1 && args[1] == "--configure")
        {
            // The index is -1 when no name is given or the name is unknown; the dialog then starts
            // empty and its result is appended as a new line.
            int index = args.Length > 2 ? Array.IndexOf(names, args[2]) : -1;
            CSVDataSourceParser parser = new CSVDataSourceParser();
            // The dialog class is created by name from the parser's own assembly, and cast to Form
            // to be shown modally.
            IDataSourceConfigDialog dialog = (IDataSourceConfigDialog)parser.GetType().Assembly.CreateInstance(parser.getConfigDialogClassName());
            dialog.setCommandString(index < 0 ? "" : lines[index]);
            if (((Form)dialog).ShowDialog() == DialogResult.OK)
            {
                if (index < 0) lines.Add(dialog.getCommandString());
                else lines[index] = dialog.getCommandString();
                // Blank lines were filtered out on reading, so they are dropped from the rewritten
                // file. A file that did not exist is created.
                File.WriteAllLines(args[0], lines);
            }
        }
        return 0;
    }
}
