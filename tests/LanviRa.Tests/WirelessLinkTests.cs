/*
 * Drives the form against a fake module to check what a wireless Save writes to the socket, which
 * inputs it refuses, and how the AP scan dialog fills the target fields. LogInWireless logs in
 * through the fake module and opens the wireless page. Fill then sets the page's fields to fixed
 * values before a Save is clicked. module.Next hands back the next frame the form sent, so the
 * assertions read its header bytes and its comma-separated payload in the order the saves were
 * clicked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace LanviRa.Tests
{
    /// <summary>
    /// Wireless Save over the link and the AP scan dialog.
    /// </summary>
    public class WirelessLinkTests
    {
        /// <summary>
        /// Every Save test starts here, so the fake module has seen a login before any wireless
        /// frame is expected.
        /// </summary>
        private static Ui LogInWireless(FakeModule module)
        {
            Ui ui = new Ui();
            module.LogIn(ui, "1 2.0.1,ZALVEVIK-TW-DIO,admin,1234");
            ui.Get<Button>("WirelessBtn").PerformClick();
            return ui;
        }

        /// <summary>
        /// Connection type 1 and the same SSID, target, MAC and addresses are set on each call, so
        /// only security and key change between saves. The expected payloads begin with exactly
        /// these values.
        /// </summary>
        private static void Fill(Ui ui, string security, string key)
        {
            ui.Get<ComboBox>("WirelessConnTypeCBox").SelectedIndex = 1;
            ui.Get<TextBox>("WirelessSsidTBox").Text = "dev1";
            ui.Get<TextBox>("WirelessTargetSSIDTBox").Text = "Office";
            ui.Get<TextBox>("WirelessTargetMACTBox").Text = "00:1A:2B:00:00:01";
            ui.Get<Control>("WirelessIPAddControl").Text = "10.0.0.5";
            ui.Get<Control>("WirelessSubnetmaskControl").Text = "255.0.0.0";
            ui.Get<Control>("WirelessGatewayControl").Text = "10.0.0.1";
            ui.Get<Control>("WirelessDnsControl").Text = "10.0.0.2";
            ui.Get<ComboBox>("WirelessSecurityCBox").SelectedItem = security;
            ui.Get<TextBox>("WirelessPasswdTBox").Text = key;
        }

        [Fact]
        public void Save_SendsTheFormOverTheLink()
        {
            using (FakeModule module = new FakeModule())
            using (Ui ui = LogInWireless(module))
            {
                // Opening the wireless page grows the form to 598 and brings WirelessPanel to
                // child index 0, the front of the z-order.
                Assert.Equal(598, ui.Form.Height);
                Assert.True(ui.Get<Button>("WirelessBtn").Enabled);
                Assert.Equal(0, ui.Form.Controls.GetChildIndex(ui.Get<Panel>("WirelessPanel")));

                Fill(ui, "WPA2_PSK", "password1");
                ui.Get<Button>("WirelessSaveBtn").PerformClick();
                byte[] save = module.Next(ui);
                string expected = "dev1,Office,10.0.0.5,255.0.0.0,10.0.0.1,10.0.0.2,00:1A:2B:00:00:01,password1,EU,,0,3,0,6,3,0,1,,,,0,1\r\n";
                Assert.Equal(expected, FakeModule.Payload(save));
                // The two bytes after the first hold payload length plus two, high byte zero: the
                // 103-character payload gives 105.
                Assert.Equal(new byte[] { (byte)(expected.Length + 2), 0 }, save.Skip(1).Take(2));
                // These three header bytes are fixed, so the payload starts at offset 14, which
                // the WEP check below relies on.
                Assert.Equal(new byte[] { 5, 0x53, 4 }, save.Skip(11).Take(3));

                Fill(ui, "WEP", "0A1B2C3D4E");
                ui.Get<Button>("WirelessSaveBtn").PerformClick();
                byte[] wep = module.Next(ui);
                // The prefix before the key is 67 characters, so the key is read from offset 81.
                // Six bytes are taken to include the following comma.
                byte[] key = wep.Skip(14 + "dev1,Office,10.0.0.5,255.0.0.0,10.0.0.1,10.0.0.2,00:1A:2B:00:00:01,".Length).Take(6).ToArray();
                // A WEP key typed as ten hex digits goes out as five raw bytes, not as text.
                Assert.Equal(new byte[] { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, (byte)',' }, key);

                // Connection type 0 changes the field layout: the IP lands at index 4 instead of
                // 2.
                ui.Get<ComboBox>("WirelessConnTypeCBox").SelectedIndex = 0;
                ui.Get<ComboBox>("WirelessSecurityCBox").SelectedItem = "WPA_PSK";
                ui.Get<TextBox>("WirelessPasswdTBox").Text = "password1";
                ui.Get<Button>("WirelessSaveBtn").PerformClick();
                string[] fields = FakeModule.Payload(module.Next(ui)).Split(',');
                Assert.Equal("10.0.0.5", fields[4]);
                Assert.Equal("1", fields[11]);
                Assert.Equal("2", fields[14]);
                // None of the three saves above recorded a dialog caption.
                Assert.Empty(ui.Captions);

                // A link that can no longer be written says so instead of passing for saved.
                ui.Get<Socket>("mainSock").Shutdown(SocketShutdown.Send);
                ui.Get<Button>("WirelessSaveBtn").PerformClick();
                // Until waits for the caption instead of asserting at once.
                Assert.True(ui.Until(() => ui.Captions.Contains("Wireless Save Error")));
            }
        }

        [Fact]
        public void Save_RefusesWhatTheModuleCannotTake()
        {
            using (FakeModule module = new FakeModule())
            using (Ui ui = LogInWireless(module))
            {
                // Four saves are clicked in turn. Each should be refused before anything is
                // written to the link.
                Button save = ui.Get<Button>("WirelessSaveBtn");
                // A five-character WPA key is refused.
                Fill(ui, "WPA_PSK", "short");
                save.PerformClick();
                // A three-character WEP key is refused.
                Fill(ui, "WEP", "123");
                save.PerformClick();
                // With ASCII checked, a key that was accepted as hex is refused.
                ui.Get<CheckBox>("WirelessSecurityKeyASCIIChkBox").Checked = true;
                ui.Get<TextBox>("WirelessPasswdTBox").Text = "0A1B2C3D4E";
                save.PerformClick();

                Fill(ui, "Open", "");
                // This MAC together with DHCP is refused with its own caption, not a key error.
                ui.Get<TextBox>("WirelessTargetMACTBox").Text = "00:05:F4:00:00:01";
                ui.Get<RadioButton>("WirelessDhcpRBtn").Checked = true;
                save.PerformClick();

                Assert.True(ui.Until(() => ui.Captions.Count == 4));
                Assert.Equal(new[] { "Key Error", "Key Error", "Key Error", "DHCP Error" }, ui.Captions);
                // After the DHCP refusal the page switches back to static addressing.
                Assert.True(ui.Get<RadioButton>("WirelessStaticRBtn").Checked);
                // No frame reaches the module, so all four refusals stopped the save before
                // sending.
                Assert.Null(module.Next(ui, 300));
            }
        }

        [Fact]
        public void ApScan_ListsTheNetworksAndOkFillsTheTarget()
        {
            // The search walks up from the test binaries until a folder holding "stubs" is found.
            // If none exists, GetDirectoryName ends at null and Path.Combine throws.
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                stubs = Path.GetDirectoryName(stubs);
            // PATH is changed for the whole process and joined with ':', a Unix-style separator.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));

            using (Ui ui = new Ui())
            {
                string[] listed = null;
                // Answer sees each dialog the form opens; returning false leaves dialogs other
                // than APScanForm unhandled.
                ui.Answer = dialog =>
                {
                    if (!(dialog is APScanForm))
                        return false;
                    ListView list = Ui.Get<ListView>(dialog, "APListView");
                    // Column 2 of each listed network is read as its security type.
                    listed = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
                    // The second row is picked; its SSID, MAC and security are expected in the
                    // target fields below.
                    list.Items[1].Selected = true;
                    Ui.Get<Button>(dialog, "OKBtn").PerformClick();
                    return true;
                };
                ui.Get<ComboBox>("WirelessConnTypeCBox").SelectedIndex = 1;
                ui.Get<Button>("WirelessAPScanBtn").PerformClick();

                Assert.Equal(new[] { "WPA2_PSK", "WEP", "WEP", "WPA2_EAP" }, listed);
                Assert.Equal("Lab", ui.Get<TextBox>("WirelessTargetSSIDTBox").Text);
                // The MAC arrives in lower case as listed, unlike the upper-case one typed in
                // Fill.
                Assert.Equal("00:1a:2b:00:00:01", ui.Get<TextBox>("WirelessTargetMACTBox").Text);
                Assert.Equal("WEP", ui.Get<ComboBox>("WirelessSecurityCBox").SelectedItem);
            }
        }
    }
}
