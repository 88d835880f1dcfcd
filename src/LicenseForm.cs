using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SkyTonight
{
    internal class LicenseForm : Form
    {
        private readonly TextBox txtKey;
        private readonly Label lblMessage;
        private readonly Button btnActivate;
        private readonly Button btnCancel;

        public LicenseForm()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Font = new Font("Segoe UI", 9F);
            Text = "Sky Tonight licence";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            Label lblText = new Label { Text = "Enter the licence key from your receipt:", AutoSize = true };
            txtKey = new TextBox { Width = 380 };
            lblMessage = new Label { AutoSize = true, MaximumSize = new Size(380, 0), ForeColor = Color.Firebrick };
            btnActivate = new Button { Text = "Activate", AutoSize = true };
            btnCancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            AcceptButton = btnActivate;
            CancelButton = btnCancel;

            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnActivate);

            TableLayoutPanel layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(10) };
            layout.Controls.Add(lblText);
            layout.Controls.Add(txtKey);
            layout.Controls.Add(lblMessage);
            layout.Controls.Add(buttons);
            Controls.Add(layout);
            ResumeLayout(true);

            btnActivate.Click += (s, a) => ActivateKey();
        }

        private async void ActivateKey()
        {
            btnActivate.Enabled = btnCancel.Enabled = false;
            UseWaitCursor = true;
            string key = txtKey.Text;
            string error = await Task.Run(() => License.Activate(key));
            btnActivate.Enabled = btnCancel.Enabled = true;
            UseWaitCursor = false;
            if (error == null) DialogResult = DialogResult.OK;   // closes the dialog
            else lblMessage.Text = error;
        }
    }
}
