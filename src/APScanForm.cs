/*
 * Scans for nearby access points by running netsh when the dialog loads and reading its output
 * line by line. Each BSSID line becomes one list row, paired with the SSID, authentication and
 * encryption read before it; SecurityName turns the last two into a security name. OK copies the
 * chosen row into PassValue and closes with DialogResult.OK, while Cancel closes without copying
 * anything.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace LanviRa
{
    /// <summary>
    /// Lists the access points in range, as the host's "netsh wlan show networks mode=bssid"
    /// reports them. OK hands on the chosen one in PassValue: 0 SSID, 1 MAC, 2 security name as
    /// in the security lists.
    /// </summary>
    public class APScanForm : Form
    {
        public string[] PassValue = new string[3];

        public APScanForm()
        {
            InitializeComponent();
        }

        private void APScanForm_Load(object sender, EventArgs e)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("netsh", "wlan show networks mode=bssid");
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;

                // These values carry over from line to line: a BSSID row takes the latest SSID,
                // Authentication and Encryption values seen above it, so one SSID with several
                // BSSIDs gives several rows.
                string ssid = "", authentication = "", encryption = "";
                using (Process netsh = Process.Start(startInfo))
                {
                    string line;
                    while ((line = netsh.StandardOutput.ReadLine()) != null)
                    {
                        // "Name    : value"; the value of a BSSID holds colons of its own.
                        int colon = line.IndexOf(':');
                        // Blank and header lines hold no colon and are skipped.
                        if (colon < 0)
                            continue;
                        string name = line.Substring(0, colon).Trim();
                        string value = line.Substring(colon + 1).Trim();

                        // "BSSID 1" does not start with "SSID", so this test cannot take a BSSID
                        // line; "SSID 1 : Home" gives name "SSID 1" and value "Home".
                        if (name.StartsWith("SSID"))
                            ssid = value;
                        else if (name == "Authentication")
                            authentication = value;
                        else if (name == "Encryption")
                            encryption = value;
                        else if (name.StartsWith("BSSID"))
                            APListView.Items.Add(new ListViewItem(new string[] { ssid, value, SecurityName(authentication, encryption) }));
                    }
                    netsh.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // A failure to start or read netsh shows its message, and rows added before the
                // failure stay.
                MessageBoxEx.Show(this, ex.Message, "AP Scan");
            }
        }

        /// <summary>
        /// Names netsh's authentication and encryption as the security lists do.
        /// </summary>
        private static string SecurityName(string authentication, string encryption)
        {
            // The checks run in order: Enterprise comes before the WPA2 prefix, so
            // "WPA2-Enterprise" gives WPA2_EAP. WPA2 comes before WPA, so "WPA2-Personal" gives
            // WPA2_PSK and "WPA-Personal" gives WPA_PSK. An unmatched name is returned unchanged.
            if (authentication == "Open")
                return encryption == "WEP" ? "WEP" : "Open";
            if (authentication == "Shared")
                return "WEP";
            if (authentication.EndsWith("Enterprise"))
                return "WPA2_EAP";
            if (authentication.StartsWith("WPA2"))
                return "WPA2_PSK";
            if (authentication.StartsWith("WPA"))
                return "WPA_PSK";
            return authentication;
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            // With no row selected, OK does nothing and the dialog stays open.
            if (APListView.SelectedItems.Count == 0)
                return;

            for (int i = 0; i < PassValue.Length; i++)
                PassValue[i] = APListView.SelectedItems[0].SubItems[i].Text;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.APListView = new ListView();
            this.OKBtn = new Button();
            this.CancelBtn = new Button();
            this.SuspendLayout();
            this.APListView.Columns.Add("SSID", 160);
            this.APListView.Columns.Add("MAC", 130);
            this.APListView.Columns.Add("Security", 90);
            this.APListView.FullRowSelect = true;
            this.APListView.HideSelection = false;
            this.APListView.Location = new Point(12, 12);
            this.APListView.MultiSelect = false;
            this.APListView.Size = new Size(400, 220);
            this.APListView.View = View.Details;
            this.OKBtn.Location = new Point(236, 242);
            this.OKBtn.Size = new Size(80, 26);
            this.OKBtn.Text = "OK";
            this.OKBtn.Click += new EventHandler(this.OKBtn_Click);
            this.CancelBtn.DialogResult = DialogResult.Cancel;
            this.CancelBtn.Location = new Point(332, 242);
            this.CancelBtn.Size = new Size(80, 26);
            this.CancelBtn.Text = "Cancel";
            this.AcceptButton = this.OKBtn;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new Size(424, 280);
            this.Controls.Add(this.APListView);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.CancelBtn);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "AP Scan";
            this.Load += new EventHandler(this.APScanForm_Load);
            this.ResumeLayout(false);
        }

        private ListView APListView;
        private Button OKBtn;
        private Button CancelBtn;
    }
}
