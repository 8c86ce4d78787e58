/*
 * Shows a dialog to choose a serial or TCP link and enter a login. The radio buttons enable only
 * the fields of the chosen link. OK copies every field into PassValue, whichever link is chosen,
 * then closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace LanviRa
{
    /// <summary>
    /// Collects the link to open and the login. PassValue: 0 "Serial" or "TCP", 1 port name,
    /// 2 baud rate, 3 IP address, 4 TCP port, 11 login ID, 12 password.
    /// </summary>
    public class ConnectForm : Form
    {
        /// <summary>
        /// Slots 5 to 10 are never written here and stay null.
        /// </summary>
        public string[] PassValue = new string[13];

        public ConnectForm()
        {
            InitializeComponent();

            // The box also takes a typed port name.
            PortCBox.Items.AddRange(SerialPort.GetPortNames());
            if (PortCBox.Items.Count > 0)
                PortCBox.SelectedIndex = 0;
            BaudRateCBox.SelectedItem = "115200";
            // The handler is attached after SerialRBtn is checked in InitializeComponent, so it is
            // called here once to set the starting enabled state.
            Link_rbtn_CheckedChanged(null, EventArgs.Empty);
        }

        private void Link_rbtn_CheckedChanged(object sender, EventArgs e)
        {
            PortCBox.Enabled = SerialRBtn.Checked;
            BaudRateCBox.Enabled = SerialRBtn.Checked;
            IPAddressControl.Enabled = TCPRBtn.Checked;
            TCPPortTBox.Enabled = TCPRBtn.Checked;
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            // Fields of the unchosen link are copied too; slot 0 tells which ones apply.
            PassValue[0] = SerialRBtn.Checked ? "Serial" : "TCP";
            PassValue[1] = PortCBox.Text;
            PassValue[2] = BaudRateCBox.Text;
            PassValue[3] = IPAddressControl.Text;
            PassValue[4] = TCPPortTBox.Text;
            PassValue[11] = IDTBox.Text;
            PassValue[12] = PWTBox.Text;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.SerialRBtn = new RadioButton();
            this.TCPRBtn = new RadioButton();
            this.PortCBox = new ComboBox();
            this.BaudRateCBox = new ComboBox();
            this.IPAddressControl = new IPAddressControlLib.IPAddressControl();
            this.TCPPortTBox = new TextBox();
            this.IDTBox = new TextBox();
            this.PWTBox = new TextBox();
            this.OKBtn = new Button();
            this.CancelBtn = new Button();
            this.SuspendLayout();
            this.SerialRBtn.AutoSize = true;
            this.SerialRBtn.Checked = true;
            this.SerialRBtn.Location = new Point(16, 14);
            this.SerialRBtn.Text = "Serial";
            this.SerialRBtn.CheckedChanged += new EventHandler(this.Link_rbtn_CheckedChanged);
            this.TCPRBtn.AutoSize = true;
            this.TCPRBtn.Location = new Point(16, 102);
            this.TCPRBtn.Text = "TCP";
            this.TCPRBtn.CheckedChanged += new EventHandler(this.Link_rbtn_CheckedChanged);
            this.PortCBox.Location = new Point(130, 40);
            this.PortCBox.Size = new Size(150, 21);
            this.BaudRateCBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.BaudRateCBox.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            this.BaudRateCBox.Location = new Point(130, 68);
            this.BaudRateCBox.Size = new Size(150, 21);
            this.IPAddressControl.Location = new Point(130, 128);
            this.IPAddressControl.Size = new Size(150, 20);
            this.TCPPortTBox.Location = new Point(130, 156);
            this.TCPPortTBox.Size = new Size(150, 20);
            this.IDTBox.Location = new Point(130, 196);
            this.IDTBox.Size = new Size(150, 20);
            this.PWTBox.Location = new Point(130, 224);
            this.PWTBox.Size = new Size(150, 20);
            this.PWTBox.UseSystemPasswordChar = true;
            this.OKBtn.Location = new Point(110, 262);
            this.OKBtn.Size = new Size(80, 26);
            this.OKBtn.Text = "OK";
            this.OKBtn.Click += new EventHandler(this.OKBtn_Click);
            this.CancelBtn.DialogResult = DialogResult.Cancel;
            this.CancelBtn.Location = new Point(200, 262);
            this.CancelBtn.Size = new Size(80, 26);
            this.CancelBtn.Text = "Cancel";
            this.AcceptButton = this.OKBtn;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new Size(300, 300);
            this.Controls.Add(this.SerialRBtn);
            this.Controls.Add(this.TCPRBtn);
            this.Controls.Add(this.PortCBox);
            this.Controls.Add(this.BaudRateCBox);
            this.Controls.Add(this.IPAddressControl);
            this.Controls.Add(this.TCPPortTBox);
            this.Controls.Add(this.IDTBox);
            this.Controls.Add(this.PWTBox);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.CancelBtn);
            MainForm.AddCaption(this, "Port", 36, 43);
            MainForm.AddCaption(this, "Baud Rate", 36, 71);
            MainForm.AddCaption(this, "IP Address", 36, 131);
            MainForm.AddCaption(this, "Port", 36, 159);
            MainForm.AddCaption(this, "Login ID", 16, 199);
            MainForm.AddCaption(this, "Password", 16, 227);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Connect";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private RadioButton SerialRBtn;
        private RadioButton TCPRBtn;
        private ComboBox PortCBox;
        private ComboBox BaudRateCBox;
        private IPAddressControlLib.IPAddressControl IPAddressControl;
        private TextBox TCPPortTBox;
        private TextBox IDTBox;
        private TextBox PWTBox;
        private Button OKBtn;
        private Button CancelBtn;
    }
}
