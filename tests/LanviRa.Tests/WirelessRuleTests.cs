/*
 * Checks how the wireless page's controls react to one another through their public properties
 * alone, with no module or socket. Each test opens a fresh Ui, sets one control and asserts what
 * other controls show, enable, list or select. Connection type, security, EAP type, country and
 * mode each steer other fields, while the text checks clear any input the page rejects and record
 * an "ERROR" caption for each one.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LanviRa.Tests
{
    /// <summary>
    /// The rules of the wireless page, driven through its controls.
    /// </summary>
    public class WirelessRuleTests
    {
        [Fact]
        public void ConnectionType_SwitchesSecurityListAndStationControls()
        {
            using (Ui ui = new Ui())
            {
                ComboBox connType = ui.Get<ComboBox>("WirelessConnTypeCBox");
                ComboBox security = ui.Get<ComboBox>("WirelessSecurityCBox");
                ComboBox mode = ui.Get<ComboBox>("WirelessModeCBox");
                // In the default connection type WEP is not offered and the AP scan button is
                // hidden.
                Assert.DoesNotContain("WEP", security.Items.Cast<string>());
                Assert.False(ui.Get<Button>("WirelessAPScanBtn").Visible);

                security.SelectedItem = "WPA2_PSK";
                // Switching to connection type 1 adds WEP and keeps WPA2_PSK selected. It also
                // pins the mode to "802.11 a/b/g/n" and locks that combo box.
                connType.SelectedIndex = 1;
                Assert.Contains("WEP", security.Items.Cast<string>());
                Assert.Equal("WPA2_PSK", security.SelectedItem);
                Assert.Equal("802.11 a/b/g/n", mode.SelectedItem);
                Assert.False(mode.Enabled);
                Assert.True(ui.Get<Control>("WirelessTargetSSIDTBox").Enabled);

                // DHCP disables the address controls and static turns them back on, as the gateway
                // shows.
                ui.Get<RadioButton>("WirelessDhcpRBtn").Checked = true;
                Assert.False(ui.Get<Control>("WirelessIPAddControl").Enabled);
                ui.Get<RadioButton>("WirelessStaticRBtn").Checked = true;
                Assert.True(ui.Get<Control>("WirelessGatewayControl").Enabled);

                // Returning to type 0 resets security to its first entry and disables the gateway
                // even though static is still checked.
                connType.SelectedIndex = 0;
                Assert.Equal(0, security.SelectedIndex);
                Assert.False(ui.Get<Control>("WirelessGatewayControl").Enabled);
            }
        }

        [Fact]
        public void Security_ShowsKeyAsciiAndEapFields()
        {
            using (Ui ui = new Ui())
            {
                ComboBox security = ui.Get<ComboBox>("WirelessSecurityCBox");
                TextBox key = ui.Get<TextBox>("WirelessPasswdTBox");
                Panel eap = ui.Get<Panel>("EnterPanel");
                CheckBox ascii = ui.Get<CheckBox>("WirelessSecurityKeyASCIIChkBox");
                ui.Get<ComboBox>("WirelessConnTypeCBox").SelectedIndex = 1;

                // WEP alone shows the ASCII box; the key stays enabled and the EAP panel hidden.
                security.SelectedItem = "WEP";
                Assert.True(ascii.Visible && key.Enabled && !eap.Visible);
                security.SelectedItem = "WPA_PSK";
                Assert.False(ascii.Visible);
                // EAP security moves credentials to EnterPanel, so the key box is disabled.
                security.SelectedItem = "WPA2_EAP";
                Assert.True(eap.Visible);
                Assert.False(key.Enabled);
                // Open takes no key and shows no EAP panel.
                security.SelectedItem = "Open";
                Assert.False(key.Enabled || eap.Visible);

                CheckBox showKey = ui.Get<CheckBox>("WirelessSecurityKeyChkBox");
                // The show-key box and UseSystemPasswordChar are always opposite.
                showKey.Checked = true;
                Assert.False(key.UseSystemPasswordChar);
                showKey.Checked = false;
                Assert.True(key.UseSystemPasswordChar);
            }
        }

        [Fact]
        public void EapType_ShowsItsOwnFields()
        {
            using (Ui ui = new Ui())
            {
                ComboBox eapType = ui.Get<ComboBox>("WirelessEAPTypeCBox");
                CheckBox anonymous = ui.Get<CheckBox>("WirelessAnonymousIDChkBox");
                CheckBox ca = ui.Get<CheckBox>("WirelessCACheckBox");
                TextBox eapId = ui.Get<TextBox>("WirelessEAPIDTBox");
                TextBox anonymousId = ui.Get<TextBox>("WirelessAnonymousIDTBox");
                // The EAP fields act only after WPA2_EAP is chosen.
                ui.Get<ComboBox>("WirelessSecurityCBox").SelectedItem = "WPA2_EAP";

                // The anonymous box picks which of the two identity boxes is editable.
                anonymous.Checked = true;
                Assert.True(anonymousId.Enabled && !eapId.Enabled);
                anonymous.Checked = false;
                Assert.True(eapId.Enabled && !anonymousId.Enabled);

                anonymous.Checked = true;
                // EAP type 1 unchecks anonymous, re-enabling the EAP ID, and forces the CA box
                // checked and locked. It shows the key-data label and hides the phase-2 label.
                eapType.SelectedIndex = 1;
                Assert.False(anonymous.Checked);
                Assert.True(eapId.Enabled);
                Assert.True(ca.Checked && !ca.Enabled);
                Assert.True(ui.Get<Label>("EAPKeyDataLabel").Visible);
                Assert.False(ui.Get<Label>("Phase2DataLabel").Visible);

                // Type 2 unlocks the CA box and swaps the visible labels again.
                eapType.SelectedIndex = 2;
                Assert.True(ca.Enabled);
                Assert.True(ui.Get<Label>("Phase1DataLabel").Visible);
                Assert.False(ui.Get<Label>("EAPClientDataLabel").Visible);
            }
        }

        [Fact]
        public void Channels_FollowCountryAndMode()
        {
            using (Ui ui = new Ui())
            {
                ComboBox country = ui.Get<ComboBox>("WirelessCountryCBox");
                ComboBox mode = ui.Get<ComboBox>("WirelessModeCBox");
                ComboBox channel = ui.Get<ComboBox>("WirelessChanCBox");
                // Each call reads the current items, so it sees the list rebuilt by the last
                // change.
                string[] Channels() { return channel.Items.Cast<string>().ToArray(); }

                // JP gives a 2.4G list ending at 14.
                country.SelectedItem = "JP";
                Assert.Equal("Auto(2.4G)", Channels()[0]);
                Assert.Equal("14", Channels().Last());
                channel.SelectedItem = "11";
                // US drops channels above 11 but keeps 11 selected, since it is still listed.
                country.SelectedItem = "US";
                Assert.Equal("11", Channels().Last());
                Assert.Equal("11", channel.SelectedItem);

                // Mode 5 switches to a 5G list and moves the selection to its auto entry.
                mode.SelectedIndex = 5;
                Assert.Equal("Auto(5G)", Channels()[0]);
                Assert.Equal("Auto(5G)", channel.SelectedItem);
                Assert.DoesNotContain("1", Channels());
                // ID leaves four 5G channels after the auto entry.
                country.SelectedItem = "ID";
                Assert.Equal(new[] { "Auto(5G)", "149", "153", "157", "161" }, Channels());

                // Mode 6 lists both bands: 2.4G auto first, with 5G auto and channel 13 also
                // present.
                mode.SelectedIndex = 6;
                Assert.Equal("Auto(2.4G)", Channels()[0]);
                Assert.Contains("Auto(5G)", Channels());
                Assert.Contains("13", Channels());
            }
        }

        [Fact]
        public void TextChecks_ClearWhatCannotBeSent()
        {
            using (Ui ui = new Ui())
            {
                TextBox ssid = ui.Get<TextBox>("WirelessSsidTBox");
                TextBox key = ui.Get<TextBox>("WirelessPasswdTBox");
                TextBox eapId = ui.Get<TextBox>("WirelessEAPIDTBox");
                TextBox eapPw = ui.Get<TextBox>("WirelessEAPPWTBox");

                // A comma is refused in the SSID, as are a space or an apostrophe in the key. Each
                // refused value is cleared to empty.
                ssid.Text = "a,b";
                Assert.Equal("", ssid.Text);
                key.Text = "pass word";
                Assert.Equal("", key.Text);
                key.Text = "pass'word";
                Assert.Equal("", key.Text);
                key.Text = "password";
                Assert.Equal("password", key.Text);
                // The EAP ID is refused at 65 characters.
                eapId.Text = new string('i', 65);
                Assert.Equal("", eapId.Text);
                // The EAP password accepts 128 characters and clears at 129.
                eapPw.Text = new string('p', 128);
                Assert.Equal(128, eapPw.Text.Length);
                eapPw.Text = new string('p', 129);
                Assert.Equal("", eapPw.Text);

                // Five values were refused above, the SSID, two keys, the EAP ID and the
                // 129-character password, and each left one "ERROR" caption.
                Assert.True(ui.Until(() => ui.Captions.Count == 5));
                Assert.All(ui.Captions, c => Assert.Equal("ERROR", c));
            }
        }
    }
}
