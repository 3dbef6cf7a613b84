// Stand-in for the host program's designer assembly, not the host itself: plain Windows Forms
// dialogs over the data sources that the core stand-in holds for the calling thread's context.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using obrolix.Core.RemoteController;
using obrolix.CustomDataSourceKit.RemoteController;

namespace obrolix.DataDesigner.RemoteController
{
    public class AddInRC : IAddInRC
    {
        private static List<DataSourceRC.Record> records()
        {
            return DataSourceRC.getRecords(dox42RemoteController.getContextID());
        }

        public string getProposedNameForDataSource(string dataSourceType)
        {
            List<DataSourceRC.Record> taken = records();
            int n = 1;
            while (taken.Any(r => r.Name == dataSourceType + n)) n++;
            return dataSourceType + n;
        }

        public string showDataFieldPicker()
        {
            ListBox fields = new ListBox { Dock = DockStyle.Fill };
            fields.Items.AddRange(records().SelectMany(r => r.Columns.Select(c => (object)(r.Name + "." + c))).ToArray());
            return showModal("Choose a data field", fields) && fields.SelectedItem != null ? (string)fields.SelectedItem : "";
        }

        public string showDataFieldPickerWithCryptoDataSources()
        {
            return showDataFieldPicker();
        }

        public void showDataPreviewDialog(DataTable dataTable)
        {
            showModal("Data preview", new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, DataSource = dataTable });
        }

        // Closing the window instead of pressing OK cancels.
        private static bool showModal(string title, Control content)
        {
            using (Form form = new Form { Text = title, Width = 500, Height = 400 })
            {
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(content);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        public void setClientContext()
        {
            dox42RemoteController.setContextID(Guid.NewGuid().ToString());
        }
    }
}
