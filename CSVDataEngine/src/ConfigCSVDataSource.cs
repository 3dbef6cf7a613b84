/*
 * A form that edits one CSV data source's command string. setCommandString fills the controls,
 * either with a name proposed by the host and a checked fixed-path box for an empty string, or by
 * running the string through CSVDataSourceParser and copying the resulting CSVDataSource's values.
 * getCommandString rebuilds a command string from whatever the controls hold at that moment.
 * Preview builds a data source from that current string and shows its table through the host. The
 * "..." button fills the data-field box from the host's field picker.
 */
using System;
using System.Windows.Forms;
using CSVDataEngine;
using obrolix.CustomDataSourceKit;
using obrolix.CustomDataSourceKit.RemoteController;

namespace CSVConfigDialog
{
    /// <summary>
    /// The dialog that CSVDataSourceParser.getConfigDialogClassName names: shows the values of a
    /// command string and builds the command string of the values typed in.
    /// </summary>
    public class ConfigCSVDataSource : Form, IDataSourceConfigDialog
    {
        /// <summary>
        /// The controls are the dialog's only state: getCommandString reads nothing else, so
        /// whatever a user types is exactly what gets written back.
        /// </summary>
        private readonly TextBox txtName = new TextBox();
        /// <summary>
        /// Shows and writes back the data source's FixedFilePath, so it can hold a full path or a
        /// URL, not only a file name.
        /// </summary>
        private readonly TextBox txtFileName = new TextBox();
        private readonly CheckBox chkUseFixedFilePath = new CheckBox { Text = "Use fixed file path", AutoSize = true };
        private readonly TextBox txtDataFieldFilePath = new TextBox();
        private readonly TextBox txtUsername = new TextBox();
        /// <summary>
        /// Masking hides the text on screen only; getCommandString still passes the typed password
        /// to buildCommandString as it stands.
        /// </summary>
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };

        public ConfigCSVDataSource()
        {
            Text = "CSV data source";
            Width = 560;
            Height = 300;

            // There are three columns: a sized label, the field taking all the remaining width
            // (100 percent), and a sized cell for an optional extra control such as the "..."
            // button.
            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3 };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Button btnPick = new Button { Text = "...", Width = 30 };
            btnPick.Click += (s, e) => pickDataField();
            addRow(fields, "Name", txtName);
            addRow(fields, "File name", txtFileName);
            // The checkbox gets an empty label so that it lines up under the text boxes in the
            // middle column.
            addRow(fields, "", chkUseFixedFilePath);
            addRow(fields, "Data field with the file path", txtDataFieldFilePath, btnPick);
            addRow(fields, "User name", txtUsername);
            addRow(fields, "Password", txtPassword);

            // Right-to-left flow puts the first added control at the right edge, so from left to
            // right the buttons read Preview, OK, Cancel.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // A button's DialogResult closes a modal ShowDialog with that result without a click
            // handler; callers write the command string back only on OK.
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button btnPreview = new Button { Text = "Preview" };
            btnPreview.Click += (s, e) => preview();
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOK, btnPreview });

            Controls.Add(fields);
            Controls.Add(buttons);
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Each call puts its controls in the row numbered by the panel's current RowCount and then
        /// raises RowCount, so rows appear in call order: the first call fills row 0 and leaves
        /// RowCount at 1.
        /// </summary>
        private static void addRow(TableLayoutPanel fields, string label, Control field, Control extra = null)
        {
            fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, fields.RowCount);
            field.Dock = DockStyle.Fill;
            fields.Controls.Add(field, 1, fields.RowCount);
            if (extra != null) fields.Controls.Add(extra, 2, fields.RowCount);
            fields.RowCount++;
        }

        /// <summary>
        /// The command string goes through the same parser the host uses, so the dialog sees
        /// exactly the values a running data source would get. Parse errors, such as the
        /// FormatException that the tests show for a flag other than true or false, are not caught
        /// here.
        /// </summary>
        private static CSVDataSource createDataSource(string commandString)
        {
            CSVDataSourceParser parser = new CSVDataSourceParser();
            parser.setCommandString(commandString);
            return (CSVDataSource)parser.createAndInitDataSource();
        }

        // An empty command string is a new data source.
        public void setCommandString(string commandString)
        {
            // Fields other than the name and the checkbox are left as they are, which is empty on
            // a newly created dialog.
            if (commandString == "")
            {
                txtName.Text = dox42RemoteController.Instance.getAddInRC().getProposedNameForDataSource("CSV");
                chkUseFixedFilePath.Checked = true;
                return;
            }
            CSVDataSource cds = createDataSource(commandString);
            txtName.Text = dox42RemoteController.Instance.getParserRC(commandString).getDataSourceName();
            // The path and the data field are both loaded whatever the flag says, so a string
            // passed in comes back unchanged from getCommandString.
            txtFileName.Text = cds.FixedFilePath;
            chkUseFixedFilePath.Checked = cds.UseFixedFilePath;
            txtDataFieldFilePath.Text = cds.DataFieldFilePath;
            txtUsername.Text = cds.Username;
            txtPassword.Text = cds.Password;
        }

        public string getCommandString()
        {
            // The arguments must stay in buildCommandString's order: name, file path, flag, data
            // field, user name, password.
            return CSVDataSourceParser.buildCommandString(txtName.Text, txtFileName.Text, chkUseFixedFilePath.Checked,
                txtDataFieldFilePath.Text, txtUsername.Text, txtPassword.Text);
        }

        private void pickDataField()
        {
            // "" means that no field was chosen.
            string field = dox42RemoteController.Instance.getAddInRC().showDataFieldPicker();
            // An empty result leaves the box as it was, so closing the picker does not clear a
            // field chosen earlier.
            if (field != "") txtDataFieldFilePath.Text = field;
        }

        private void preview()
        {
            try
            {
                // Preview reads the values currently typed in, not the string given to
                // setCommandString, so unsaved edits can be checked before OK.
                CSVDataSource cds = createDataSource(getCommandString());
                // GetDataTable files any dependency on another data source under this name, as
                // PluginTests shows for a path taken from a data field.
                cds.Name = txtName.Text;
                dox42RemoteController.Instance.getAddInRC().showDataPreviewDialog(cds.GetDataTable());
            }
            catch (Exception exc)
            {
                // Any failure, such as an unreadable file or an unresolved placeholder, goes to
                // the host's error handling instead of escaping the Click handler, and the dialog
                // stays open.
                dox42RemoteController.Instance.handleError(exc);
            }
        }
    }
}
