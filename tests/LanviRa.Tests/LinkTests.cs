/*
 * Tests the window's link to the module, using FakeModule on loopback as the other end and Ui to
 * drive the window. Most tests log in by answering the login with item replies, then read the
 * pages the window filled in or check the packets it sends next. Others cover a bad reply, a link
 * the module closes, a connect where nothing listens, and reboot.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace LanviRa.Tests
{
    /// <summary>
    /// Connect, log in and read the module's replies, with the module played by the test.
    /// </summary>
    public class LinkTests
    {
        /// <summary>
        /// An item-1 reply for tests that only need the window logged in.
        /// </summary>
        private const string SerialDio = "1 1.2.3,ZALVEVIK-DT-DIO,admin,1234";

        private static bool InFront(Ui ui, string page)
        {
            // A page is in front when it is the first child, at index 0 in the z-order.
            return ui.Form.Controls.GetChildIndex(ui.Get<Panel>(page)) == 0;
        }

        [Fact]
        public void Login_OverTcp_FillsInformationIoAndSerialPages()
        {
            using (Ui ui = new Ui())
            using (FakeModule module = new FakeModule())
            {
                byte[] login = module.Connect(ui);
                // In the login header, length field 14 is the 12-byte payload below plus 2; bytes
                // 11 to 13 are fixed.
                Assert.Equal(new byte[] { 0, 14, 0, 0, 0, 0, 0, 0, 0, 0, 0, 255, 82, 1 }, login.Take(14));
                Assert.Equal("admin,1234\r\n", FakeModule.Payload(login));

                module.Reply(1, "1.2.3,ZALVEVIK-DT-DIO,admin,1234");
                module.Reply(2, "0,1213,0101,15,0,7,0,0,0,100,200,0,0,50,80");
                module.Reply(3, "1,5,1,9600,8,2,1,0,1,100");
                // Waits on the last field of the item-3 reply, so all three replies have been
                // applied before the checks.
                Assert.True(ui.Until(() => ui.Get<Label>("serial_info_label_interval").Text == "100"));

                Assert.True(ui.Get<bool>("LoginState"));
                Assert.False(ui.Get<ToolStripMenuItem>("connectToolStripMenuItem").Enabled);
                Assert.True(ui.Get<ToolStripMenuItem>("rebootToolStripMenuItem").Visible);
                Assert.True(InFront(ui, "InformationPanel"));
                // The status text names the address and the port the fake module got.
                Assert.Equal("127.0.0.1:" + module.Port + " Connected", ui.Get<ToolStripStatusLabel>("toolStripStatusLabel1").Text);
                Assert.Equal("ZALVEVIK-DT-DIO", ui.Get<Label>("serial_info_label_devicename").Text);
                Assert.Equal("admin", ui.Get<TextBox>("SerialChangeIDTBox").Text);

                // The DIO checks are what the window must make of the item-2 reply.
                Assert.True(ui.Get<RadioButton>("dio_mode_half_rbtn").Checked);
                Assert.True(ui.Get<RadioButton[]>("io_type_counter_rbtn")[1].Checked);
                Assert.True(ui.Get<RadioButton[]>("io_type_pwm_rbtn")[3].Checked);
                Assert.True(ui.Get<RadioButton[]>("do_value_high_rbtn")[1].Checked);
                Assert.Equal("15", ui.Get<Label[]>("dio_counter_label")[0].Text);
                Assert.Equal("1", ui.Get<TextBox[]>("dio_pwmhigh_tbox")[0].Text);
                Assert.Equal("200", ui.Get<TextBox[]>("dio_pwmhigh_tbox")[3].Text);

                Assert.True(ui.Get<RadioButton>("serial_mode_modbus_rbtn").Checked);
                Assert.Equal("RS-485", ui.Get<ComboBox>("serial_interface_combobox").Text);
                Assert.Equal("9600", ui.Get<ComboBox>("serial_baudrate_combobox").SelectedItem);
                Assert.Equal("Even", ui.Get<Label>("serial_info_label_parity").Text);
                Assert.True(ui.Get<RadioButton>("serial_termination_on_rbtn").Checked);

                // After login, each page button brings its panel to the front.
                ui.Get<Button>("IOBtn").PerformClick();
                Assert.True(InFront(ui, "DIOPanel"));
                ui.Get<Button>("SerialBtn").PerformClick();
                Assert.True(InFront(ui, "SerialPanel"));
                // No dialog opened during the whole run.
                Assert.Empty(ui.Captions);
            }
        }

        [Fact]
        public void LanModel_FillsNetworkPages()
        {
            using (Ui ui = new Ui())
            using (FakeModule module = new FakeModule())
            {
                // This model answers item 5 instead of item 3, and that reply fills the network
                // pages.
                module.LogIn(ui, "1 1.0.4,ZALVEVIK-TL-DIO,admin,1234", "2 1,2222,0000,3,4,5,6,0,0,0,0,0,0,0,0",
                    "5 LAN-01,00:1A:2B:3C:4D:5E,1,192.0.2.10,255.255.255.0,192.0.2.1,192.0.2.2,2,1,7,502,192.0.2.20,5000,60,100");
                Assert.True(ui.Until(() => ui.Get<TextBox>("NetworkDataSendIntervalTBox").Text == "100"));

                Assert.True(InFront(ui, "NetworkInformationPanel"));
                Assert.Equal("DHCP", ui.Get<Label>("network_info_label_connection_type").Text);
                Assert.Equal("Modbus TCP Server", ui.Get<Label>("network_info_label_operation_mode").Text);
                Assert.Equal("Modbus", ui.Get<Label>("network_info_label_data_type").Text);
                Assert.Equal("192.0.2.20", ui.Get<Label>("network_info_label_target_ip_address").Text);
                Assert.Equal("255.255.255.0", ui.Get<Control>("NetworkSubnetMaskIPControl").Text);
                Assert.True(ui.Get<RadioButton>("dio_mode_di_rbtn").Checked);
                Assert.Equal("6", ui.Get<Label[]>("dio_counter_label")[3].Text);

                // For this model, the Serial button brings the network page forward.
                ui.Get<Button>("SerialBtn").PerformClick();
                Assert.True(InFront(ui, "NetworkPanel"));
            }
        }

        [Fact]
        public void AnalogModel_FirmwareVersionPicksTheInterfaceList_LoadReadsAgain()
        {
            using (Ui ui = new Ui())
            using (FakeModule module = new FakeModule())
            {
                ComboBox interfaces = ui.Get<ComboBox>("serial_interface_combobox");
                // Firmware 1.1.9 gives three interfaces, and the reload with 1.2.0 gives five, so
                // the list follows the version in item 1.
                module.LogIn(ui, "1 1.1.9,ZALVEVIK-DT-AI,admin,1234", "2 200,0,1,0,1,0,1,2,3", "3 0,1,2,115200,7,0,0,2,0,30");
                Assert.True(ui.Until(() => ui.Get<TextBox>("serial_interval_tbox").Text == "30"));
                Assert.Equal(3, interfaces.Items.Count);
                Assert.Equal("RS-422", interfaces.Text);

                Assert.Equal("200", ui.Get<TextBox>("ai_interval_tbox").Text);
                Assert.True(ui.Get<RadioButton[]>("ai_type_current_rbtn")[1].Checked);
                Assert.True(ui.Get<RadioButton[]>("ai_type_voltage_rbtn")[2].Checked);
                Assert.Equal(3, ui.Get<ComboBox>("aigain_ch4_combobox").SelectedIndex);
                ui.Get<Button>("IOBtn").PerformClick();
                Assert.True(InFront(ui, "AIPanel"));

                // The load button resends the login; bytes 11 to 13 match those of the login
                // header.
                ui.Get<Button>("WirelessLoadBtn").PerformClick();
                byte[] load = module.Next(ui);
                Assert.Equal(new byte[] { 1, 82, 1 }, load.Skip(11).Take(3));
                Assert.Equal("admin,1234\r\n", FakeModule.Payload(load));
                module.Reply(1, "1.2.0,ZALVEVIK-DT-AI,admin,1234");
                Assert.True(ui.Until(() => interfaces.Items.Count == 5));
            }
        }

        [Fact]
        public void MalformedCommonReply_ShowsItsMessage()
        {
            using (Ui ui = new Ui())
            using (FakeModule module = new FakeModule())
            {
                module.Connect(ui);
                // The window is expected to report the non-numeric version in a dialog captioned
                // SetCommon.
                module.Reply(1, "1.2.x,ZALVEVIK-DT-DIO,admin,1234");
                Assert.True(ui.Until(() => ui.Captions.Contains("SetCommon")));
            }
        }

        [Fact]
        public void ModuleClosingTheLink_ReturnsToLoggedOut()
        {
            using (Ui ui = new Ui())
            using (FakeModule module = new FakeModule())
            {
                module.LogIn(ui, SerialDio);
                // Closing the socket from the module side must bring the window back to its
                // logged-out state.
                module.CloseLink();

                Assert.True(ui.Until(() => ui.Captions.Contains("Socket Close")));
                Assert.False(ui.Get<bool>("LoginState"));
                Assert.True(ui.Get<ToolStripMenuItem>("connectToolStripMenuItem").Enabled);
                Assert.False(ui.Get<Button>("InformationBtn").Enabled);
                Assert.True(InFront(ui, "ProgressPanel"));
                Assert.Equal("Disconnected", ui.Get<ToolStripStatusLabel>("toolStripStatusLabel1").Text);
            }
        }

        [Fact]
        public void ConnectWhereNothingListens_ShowsAMessageAndStaysLoggedOut()
        {
            using (Ui ui = new Ui())
            {
                // Disposed before use, the module leaves its port with nothing listening. Connect
                // then gets no login packet and returns null after Next's 5-second wait.
                FakeModule module = new FakeModule();
                module.Dispose();
                Assert.Null(module.Connect(ui, "admin", "1234"));
                Assert.Contains("Connect Error", ui.Captions);
                Assert.True(ui.Get<ToolStripMenuItem>("connectToolStripMenuItem").Enabled);
                Assert.Equal(-1, ui.Get<int>("IOMode"));
            }
        }

        [Fact]
        public void Reboot_SendsTheCommandThenDropsTheLink()
        {
            using (Ui ui = new Ui())
            using (FakeModule module = new FakeModule())
            {
                module.LogIn(ui, SerialDio);
                // The reboot packet carries the bytes checked below and an empty payload, and the
                // window then drops the login.
                ui.Get<ToolStripMenuItem>("rebootToolStripMenuItem").PerformClick();

                byte[] reboot = module.Next(ui);
                Assert.Equal(0x53, reboot[12]);
                Assert.Equal(6, reboot[13]);
                Assert.Equal("\r\n", FakeModule.Payload(reboot));
                Assert.True(ui.Until(() => !ui.Get<bool>("LoginState")));
                Assert.Equal(-1, ui.Get<int>("IOMode"));
            }
        }
    }
}
