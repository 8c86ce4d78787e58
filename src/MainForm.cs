/*
 * Configures a device module over a serial port or a TCP socket. The connect dialog opens the link
 * and starts a background reader thread, and a one-second timer then sends the login. The first
 * common reply switches the menus and panel buttons to logged in. Outgoing requests go through
 * SendData, which wraps an ASCII payload in a 14-byte header. Incoming bytes are split into
 * packets by the length in that header and routed by item to SetCommon, SetIO, SetSerial or
 * SetNetwork. DisconnectAction resets connectState, IOMode, LoginState, SET_IO_PACKET and the
 * credentials when the link closes or fails, and the other handlers keep the wireless, DIO, AI and
 * interval controls consistent with each other.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Timers;
using System.Management;
using IPAddressControlLib;

namespace LanviRa
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        // Packet header: [1] and [2] hold the payload length + 2, low byte first, [11] IOMode,
        // [LOKET_HEADER_LENGTH] the command and [13] the item; the payload starts 2 bytes after
        // LOKET_HEADER_LENGTH.
        private const int LOKET_HEADER_LENGTH = 12;
        /// <summary>
        /// Delay in milliseconds between opening the link and sending the login; LoginTimer_Elapsed
        /// stops the timer, so the login goes out only once per connect.
        /// </summary>
        private const int LOGIN_TIMER_INTERVAL = 1000;

        // Model names as the module reports them in the common reply: DT serial, UT USB, TL LAN,
        // TW wireless.
        private const string ZALVEVIK_DT_DIO = "ZALVEVIK-DT-DIO";
        private const string ZALVEVIK_DT_AI = "ZALVEVIK-DT-AI";
        private const string ZALVEVIK_UT_DIO = "ZALVEVIK-UT-DIO";
        private const string ZALVEVIK_UT_AI = "ZALVEVIK-UT-AI";
        private const string ZALVEVIK_TL_DIO = "ZALVEVIK-TL-DIO";
        private const string ZALVEVIK_TW_DIO = "ZALVEVIK-TW-DIO";

        // Serial firmware from this version on takes the interface list that can turn the error
        // response off.
        private const string AfterDisableResponseVersion = "1.2.0";

        // Index 0 is the interface with no termination.
        private string[] serial_interface_value = { "RS-232", "RS-485", "RS-422" };
        /// <summary>
        /// The first three entries match serial_interface_value, so indexes 0 to 2 mean the same
        /// interface in both lists; indexes 3 and 4 add the variants without an error response.
        /// </summary>
        private string[] serial_interface_value_disableResponseErrorCode = { "RS-232", "RS-485", "RS-422", "RS-485 (No Error Response)", "RS-422 (No Error Response)" };

        /// <summary>
        /// 2.4 GHz channel numbers for each country group, chosen by
        /// WirelessModeCBox_SelectedIndexChanged from the country text: 1 to 13 for most groups, 1
        /// to 14 for JP, and 1 to 11 for US and TW.
        /// </summary>
        private string[] Channel_24_Text_EU = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13" };
        private string[] Channel_24_Text_KR = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13" };
        private string[] Channel_24_Text_JP = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14" };
        private string[] Channel_24_Text_US = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11" };
        private string[] Channel_24_Text_ID = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13" };
        private string[] Channel_24_Text_RU = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13" };
        private string[] Channel_24_Text_TW = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11" };
        /// <summary>
        /// 5 GHz channel numbers for each country group; the handler puts "Auto(5G)" before them,
        /// so the first entry of each band is always an Auto choice.
        /// </summary>
        private string[] Channel_5_Text_EU = { "36", "40", "44", "48", "52", "56", "60", "64", "100", "104", "108", "112", "116", "120", "124", "128", "132", "136", "140" };
        private string[] Channel_5_Text_KR = { "36", "40", "44", "48", "52", "56", "60", "64", "100", "104", "108", "112", "116", "120", "124", "149", "153", "157", "161" };
        private string[] Channel_5_Text_JP = { "36", "40", "44", "48", "52", "56", "60", "64", "100", "104", "108", "112", "116", "120", "124", "128", "132", "136", "140" };
        private string[] Channel_5_Text_US = { "36", "40", "44", "48", "52", "56", "60", "64", "100", "104", "108", "112", "116", "120", "124", "128", "132", "136", "140", "144", "149", "153", "157", "161", "165" };
        private string[] Channel_5_Text_ID = { "149", "153", "157", "161" };
        private string[] Channel_5_Text_RU = { "36", "40", "44", "48", "52", "56", "60", "64", "132", "136", "140", "149", "153", "157", "161", "165" };
        private string[] Channel_5_Text_TW = { "56", "60", "64", "100", "104", "108", "112", "116", "120", "124", "128", "132", "136", "140", "149", "153", "157", "161", "165" };

        // Station and access point security lists; the access point has no WEP.
        private string[] Security_Text = { "Open", "WEP", "WPA_PSK", "WPA2_PSK", "WPA2_EAP" };
        private string[] SecuritySoftap_Text = { "Open", "WPA_PSK", "WPA2_PSK", "WPA2_EAP" };

        /// <summary>
        /// Stored as an int in connectState; ConnectNone (value 2) means no open link, and SendData
        /// then sends nothing.
        /// </summary>
        private enum ConnectType { ConnectSerial = 0, ConnectSocket = 1, ConnectNone }

        /// <summary>
        /// Chooses the link that SendData writes to and ReceiveThread reads from; it is set only
        /// after the port or socket has opened and returns to ConnectNone at the end of
        /// DisconnectAction.
        /// </summary>
        private int connectState = (int)ConnectType.ConnectNone;
        /// <summary>
        /// -1 until the module's mode is known. SendData copies it into header byte 11, where -1
        /// becomes 255 through the unchecked byte cast. The panel buttons pick panels from it: 1 or
        /// 3 for AI, 2 or 3 for USB, and 4 for network.
        /// </summary>
        private int IOMode = -1;
        private string LoginID = "";
        private string LoginPW = "";
        /// <summary>
        /// Lets LoginAction switch the window only for the first common reply of a session;
        /// DisconnectAction clears it.
        /// </summary>
        private bool LoginState = false;
        /// <summary>
        /// Cleared on disconnect, so a later session never works with an IO reply from the previous
        /// link.
        /// </summary>
        private byte[] SET_IO_PACKET = null;
        private string WirelessNetworkMode = "0";
        /// <summary>
        /// Shared header buffer reused for every send; SendData writes only bytes 1, 2, 11, 12 and
        /// 13, and all other bytes stay zero as allocated.
        /// </summary>
        private byte[] LoketHeader_Write = new byte[14];

        private SerialPort serialPort;
        private Socket mainSock;
        private ConnectForm connectForm;
        private APScanForm aPScanForm;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so its
        /// handlers reach the window only through the invoking helpers.
        /// </summary>
        private System.Timers.Timer LoginTimer = new System.Timers.Timer(LOGIN_TIMER_INTERVAL);
        /// <summary>
        /// Started by the reboot menu item; one second later its handler drops the link.
        /// </summary>
        private System.Timers.Timer DisconnectTimer = new System.Timers.Timer(1000);

        /// <summary>
        /// Bound once in the constructor; DisconnectAction and ShowMessageBox pass _disconnect and
        /// _MessageBox to BeginInvoke when they are called off the UI thread.
        /// </summary>
        private Action<byte[]> _setCommon, _setIO, _setSerial, _setNetwork;
        private MethodInvoker _disconnect;
        private Action<string, string> _MessageBox;

        // No button art exists: blank placeholders, the buttons carry their Text.
        private Image IMG_INFORMATION = new Bitmap(1, 1), IMG_IO = new Bitmap(1, 1), IMG_DIO = new Bitmap(1, 1),
            IMG_AI = new Bitmap(1, 1), IMG_SERIAL = new Bitmap(1, 1), IMG_USB = new Bitmap(1, 1), IMG_LAN = new Bitmap(1, 1);

        // Channel controls, 4 each in channel order; filled in InitializeComponent.
        private RadioButton[] io_type_io_rbtn, io_type_counter_rbtn, io_type_pwm_rbtn, do_value_low_rbtn, do_value_high_rbtn,
            ai_type_voltage_rbtn, ai_type_current_rbtn;
        private Button[] dio_counter_btn;
        private Label[] dio_counter_label;
        private TextBox[] dio_pwmhigh_tbox, dio_pwmlow_tbox;
        /// <summary>
        /// Enabled only while ai_advanced_chkbox is checked.
        /// </summary>
        private ComboBox[] ai_gain_combobox;

        public MainForm()
        {
            // Must run first because it creates every control and control array that the lines
            // below touch.
            InitializeComponent();

            _setCommon = SetCommon;
            _setIO = SetIO;
            _setSerial = SetSerial;
            _setNetwork = SetNetwork;
            _disconnect = DisconnectAction;
            _MessageBox = ShowMessageBox;

            // The serial and USB interval boxes share the 30 to 1000 check and the network box
            // uses 50 to 1000. The range is checked on LostFocus, so a partly typed value such as
            // "3" is not rejected while the user is still typing.
            serial_interval_tbox.LostFocus += Serial_interval_tbox_LostFocus;
            usb_interval_tbox.LostFocus += Serial_interval_tbox_LostFocus;
            NetworkDataSendIntervalTBox.LostFocus += Network_interval_tbox_LostFocus;

            // Subscribed once here; each connect or reboot only starts the timers again.
            LoginTimer.Elapsed += LoginTimer_Elapsed;
            DisconnectTimer.Elapsed += DisconnectTimer_Elapsed;

            // The combo box starts with the three-entry list.
            serial_interface_combobox.Items.AddRange(serial_interface_value);

            // Initial selections, so the wireless handlers fill their dependent lists.
            WirelessCountryCBox.SelectedIndex = 0;
            // Index 4 falls in the channel handler's "<= 4" branch, so the channel list starts
            // with Auto(2.4G) and the country's 2.4 GHz channels.
            WirelessModeCBox.SelectedIndex = 4;
            WirelessConnTypeCBox.SelectedIndex = 0;
            WirelessStaticRBtn.Checked = true;
            WirelessAlgorithmCBox.SelectedIndex = 0;
            WirelessEAPTypeCBox.SelectedIndex = 0;

            DeviceMode_ChangeAction();
            // ProgressPanel covers the configuration panels until login; DisconnectAction brings
            // it back to the front.
            ProgressPanel.BringToFront();
        }

        /// <summary>
        /// Rebuilds the channel list from the country text and the mode index. Mode 0 to 4 gives
        /// Auto(2.4G) and the 2.4 GHz list, mode 5 gives Auto(5G) and the 5 GHz list, and mode 6
        /// and up gives both. The previous channel stays selected if its text is still listed;
        /// otherwise index 0 is chosen. For example, with "36" selected, a change from mode 5 to
        /// mode 4 drops 36 and selects Auto(2.4G). A country text that matches no branch leaves the
        /// list empty.
        /// </summary>
        private void WirelessModeCBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Saved before Clear, because Clear drops the current selection.
                string SelectedSave = WirelessChanCBox.Text;
                WirelessChanCBox.Items.Clear();

                // These seven countries share the EU lists.
                if (WirelessCountryCBox.Text == "EU" || WirelessCountryCBox.Text == "IL" || WirelessCountryCBox.Text == "IN" || WirelessCountryCBox.Text == "MY" || WirelessCountryCBox.Text == "PH" || WirelessCountryCBox.Text == "TH" || WirelessCountryCBox.Text == "ZA")
                {
                    if (WirelessModeCBox.SelectedIndex <= 4)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_EU);
                        // Setting an item that is not in the list leaves SelectedItem null, which
                        // triggers the fall-back to index 0 below.
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex == 5)
                    {
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_EU);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex >= 6)
                    {
                        // In dual-band mode "Auto(5G)" sits right after the 2.4 GHz list, at index
                        // 14 for EU (Auto(2.4G) plus 13 channels).
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_EU);
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_EU);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                }
                else if (WirelessCountryCBox.Text == "KR" || WirelessCountryCBox.Text == "CN" || WirelessCountryCBox.Text == "AU" || WirelessCountryCBox.Text == "NZ" || WirelessCountryCBox.Text == "SG")
                {
                    // This group's 5 GHz list has 149 to 161 where EU has 128 to 140; the 2.4 GHz
                    // list matches EU.
                    if (WirelessModeCBox.SelectedIndex <= 4)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_KR);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex == 5)
                    {
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_KR);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex >= 6)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_KR);
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_KR);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                }
                else if (WirelessCountryCBox.Text == "JP")
                {
                    // JP is the only group with 2.4 GHz channel 14.
                    if (WirelessModeCBox.SelectedIndex <= 4)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_JP);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex == 5)
                    {
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_JP);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex >= 6)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_JP);
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_JP);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                }
                else if (WirelessCountryCBox.Text == "US" || WirelessCountryCBox.Text == "BR" || WirelessCountryCBox.Text == "CA")
                {
                    // US, BR and CA get the longest 5 GHz list, 25 channels from 36 to 165.
                    if (WirelessModeCBox.SelectedIndex <= 4)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_US);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex == 5)
                    {
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_US);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex >= 6)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_US);
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_US);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                }
                else if (WirelessCountryCBox.Text == "ID")
                {
                    // In mode 5, ID offers only Auto(5G) and four channels, 149 to 161.
                    if (WirelessModeCBox.SelectedIndex <= 4)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_ID);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex == 5)
                    {
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_ID);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex >= 6)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_ID);
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_ID);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                }
                else if (WirelessCountryCBox.Text == "RU")
                {
                    // RU's 5 GHz list skips 100 to 128.
                    if (WirelessModeCBox.SelectedIndex <= 4)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_RU);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex == 5)
                    {
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_RU);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex >= 6)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_RU);
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_RU);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                }
                else if (WirelessCountryCBox.Text == "TW")
                {
                    // TW's 2.4 GHz list stops at 11, and its 5 GHz list starts at 56.
                    if (WirelessModeCBox.SelectedIndex <= 4)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_TW);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex == 5)
                    {
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_TW);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                    else if (WirelessModeCBox.SelectedIndex >= 6)
                    {
                        WirelessChanCBox.Items.Add("Auto(2.4G)");
                        WirelessChanCBox.Items.AddRange(Channel_24_Text_TW);
                        WirelessChanCBox.Items.Add("Auto(5G)");
                        WirelessChanCBox.Items.AddRange(Channel_5_Text_TW);
                        WirelessChanCBox.SelectedItem = SelectedSave;
                        if (WirelessChanCBox.SelectedItem == null)
                            WirelessChanCBox.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception) { WirelessChanCBox.SelectedIndex = 0; }
        }

        private void WirelessEAPTypeCBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (WirelessEAPTypeCBox.SelectedIndex == 0) // PEAPv0/EAP-MSCHAPv2
            {
                WirelessAnonymousIDTBox.Visible = true;
                AnonymousIDTitleLabel.Visible = true;

                Phase1TitleLabel.Visible = false;
                Phase1DataLabel.Visible = false;
                EAPClientDataLabel.Visible = false;
                EAPClientTitleLabel.Visible = false;

                Phase2TitleLabel.Visible = true;
                Phase2DataLabel.Visible = true;
                EAPKeyDataLabel.Visible = false;
                EAPKeyTitleLabel.Visible = false;

                WirelessAnonymousIDChkBox.Visible = true;
                // The anonymous ID check box decides which of the two ID boxes can be edited;
                // WirelessAnonymousIDChkBox_CheckedChanged applies the same rule when the box is
                // toggled.
                if (WirelessAnonymousIDChkBox.Checked == true)
                {
                    WirelessEAPIDTBox.Enabled = false;
                    WirelessAnonymousIDTBox.Enabled = true;
                }
                else
                {
                    WirelessEAPIDTBox.Enabled = true;
                    WirelessAnonymousIDTBox.Enabled = false;
                }

                WirelessCACheckBox.Enabled = true;
            }
            else if (WirelessEAPTypeCBox.SelectedIndex == 1) // EAP-TLS
            {
                WirelessAnonymousIDTBox.Visible = false;
                AnonymousIDTitleLabel.Visible = false;

                Phase1TitleLabel.Visible = false;
                Phase1DataLabel.Visible = false;
                EAPClientDataLabel.Visible = true;
                EAPClientTitleLabel.Visible = true;

                Phase2TitleLabel.Visible = false;
                Phase2DataLabel.Visible = false;
                EAPKeyDataLabel.Visible = true;
                EAPKeyTitleLabel.Visible = true;

                // Unchecked before it is hidden, so no anonymous-ID choice carries over to this
                // type, and the EAP ID box is made editable again.
                WirelessAnonymousIDChkBox.Checked = false;
                WirelessAnonymousIDChkBox.Visible = false;
                WirelessEAPIDTBox.Enabled = true;

                // For this type the CA option is held on: it is checked and locked.
                WirelessCACheckBox.Checked = true;
                WirelessCACheckBox.Enabled = false;
            }
            else if (WirelessEAPTypeCBox.SelectedIndex == 2) // EAP-PEAPv1/EAP-GTC, EAP-TTLS/EAP-MSCHAPv2
            {
                WirelessAnonymousIDTBox.Visible = false;
                AnonymousIDTitleLabel.Visible = false;

                Phase1TitleLabel.Visible = true;
                Phase1DataLabel.Visible = true;
                EAPClientDataLabel.Visible = false;
                EAPClientTitleLabel.Visible = false;

                Phase2TitleLabel.Visible = true;
                Phase2DataLabel.Visible = true;
                EAPKeyDataLabel.Visible = false;
                EAPKeyTitleLabel.Visible = false;

                WirelessAnonymousIDChkBox.Checked = false;
                WirelessAnonymousIDChkBox.Visible = false;
                WirelessEAPIDTBox.Enabled = true;

                // This unlocks the CA check box but leaves whatever checked state the previous
                // type set, for example checked after EAP-TLS.
                WirelessCACheckBox.Enabled = true;
            }
        }
        /// <summary>
        /// Clears the box when the text contains a comma or is longer than 64 characters. Clearing
        /// raises TextChanged again with an empty string, which returns at the first check, so the
        /// handler does not loop.
        /// </summary>
        private void Wireless64TBox_TextChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;
            try
            {
                Regex r;
                if (tb.Text == "")
                {
                    return;
                }
                else
                {
                    r = new Regex(@",");
                    if (r.IsMatch(tb.Text))
                    {
                        MessageBoxEx.Show(this, "Cannot enter ',' ", "ERROR");
                        tb.Text = "";
                    }
                }
                // After a comma has been rejected the text is already empty, so this length check
                // passes and only one message shows. A 65-character entry is cleared here.
                if (tb.Text.Length > 64)
                {
                    tb.Text = "";
                    MessageBoxEx.Show(this, "Cannot enter more than 64bytes", "ERROR");
                }

            }
            catch { tb.Text = ""; }
        }

        /// <summary>
        /// Same rule as Wireless64TBox_TextChanged, with a limit of 128 characters.
        /// </summary>
        private void Wireless128TBox_TextChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;
            try
            {
                Regex r;
                if (tb.Text == "")
                {
                    return;
                }
                else
                {
                    r = new Regex(@",");
                    if (r.IsMatch(tb.Text))
                    {
                        MessageBoxEx.Show(this, "Cannot enter ',' ", "ERROR");
                        tb.Text = "";
                    }
                }

                if (tb.Text.Length > 128)
                {
                    tb.Text = "";
                    MessageBoxEx.Show(this, "Cannot enter more than 128bytes", "ERROR");
                }

            }
            catch { tb.Text = ""; }
        }

        private void WirelessAnonymousIDChkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Applies only to PEAP (index 0); for the other types the check box is hidden and
            // unchecked.
            if (WirelessEAPTypeCBox.SelectedIndex == 0) // PEAPv0/EAP-MSCHAPv2
            {
                if (WirelessAnonymousIDChkBox.Checked == true)
                {
                    WirelessEAPIDTBox.Enabled = false;
                    WirelessAnonymousIDTBox.Enabled = true;
                }
                else
                {
                    WirelessEAPIDTBox.Enabled = true;
                    WirelessAnonymousIDTBox.Enabled = false;
                }
            }
        }

        private void WirelessPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

        }

        /// <summary>
        /// Data type index 1 is allowed only with operation mode 2 or 4 and up; modes 0, 1 and 3
        /// force the data type back to 0. The check runs only when the operation mode changes.
        /// </summary>
        private void NetworkOperationModeCBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (NetworkDataTypeCBox.SelectedIndex == 1)
            {
                if (NetworkOperationModeCBox.SelectedIndex == 0 || NetworkOperationModeCBox.SelectedIndex == 1 || NetworkOperationModeCBox.SelectedIndex == 3)
                {
                    NetworkDataTypeCBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// An empty box becomes 30, and a value outside 30 to 1000 shows a message and becomes 30.
        /// For example, "2000" or "29" both end as 30. Text that int.Parse cannot read, such as a
        /// number too large for int, throws and also ends as 30 through the catch.
        /// </summary>
        private void Serial_interval_tbox_LostFocus(object sender, System.EventArgs e)
        {
            System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;

            try
            {
                if (tb.Text == "")
                {
                    tb.Text = "30";
                }
                else if (int.Parse(tb.Text) < 30 || int.Parse(tb.Text) > 1000)
                {
                    MessageBoxEx.Show(this, "Please enter a value between 30-1000.", "Interval");
                    tb.Text = "30";
                }
            }
            catch { tb.Text = "30"; }
        }

        /// <summary>
        /// Accepts ASCII digits only; any other text resets to "30", and that assignment passes the
        /// digit check when the handler runs again. An empty box is left alone so the user can
        /// clear it; LostFocus fills in the default.
        /// </summary>
        private void Serial_interval_tbox_TextChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;
            Regex r_number = new Regex("^[0-9]+$");
            try
            {
                if (tb.Text == "")
                {
                    return;
                }
                else if (!r_number.IsMatch(tb.Text))
                {
                    MessageBoxEx.Show(this, "Cannot enter " + tb.Text, "Interval");
                    tb.Text = "30";
                    return;
                }
            }
            catch { }
        }

        /// <summary>
        /// Same rules as Serial_interval_tbox_LostFocus, with a range of 50 to 1000 and a default
        /// of 50.
        /// </summary>
        private void Network_interval_tbox_LostFocus(object sender, System.EventArgs e)
        {
            System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;

            try
            {
                if (tb.Text == "")
                {
                    tb.Text = "50";
                }
                else if (int.Parse(tb.Text) < 50 || int.Parse(tb.Text) > 1000)
                {
                    MessageBoxEx.Show(this, "Please enter a value between 50-1000.", "Interval");
                    tb.Text = "50";
                }
            }
            catch { tb.Text = "50"; }
        }

        /// <summary>
        /// Same digit-only rule as Serial_interval_tbox_TextChanged, with a reset value of "50".
        /// </summary>
        private void Network_interval_tbox_TextChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;
            Regex r_number = new Regex("^[0-9]+$");
            try
            {
                if (tb.Text == "")
                {
                    return;
                }
                else if (!r_number.IsMatch(tb.Text))
                {
                    MessageBoxEx.Show(this, "Cannot enter " + tb.Text, "Interval");
                    tb.Text = "50";
                    return;
                }
            }
            catch { }
        }

        /// <summary>
        /// Matches each channel's DO value buttons and allowed types to the DIO mode. In half mode
        /// channels 1 and 2 act as inputs and channels 3 and 4 as outputs; DI mode treats all four
        /// as inputs and DO mode all four as outputs. A type that the mode does not allow is
        /// switched back to IO, and that change to Checked raises the radio button's CheckedChanged
        /// event.
        /// </summary>
        private void DO_Value_Rbtn_Enable()
        {
            if (dio_mode_half_rbtn.Checked == true)
            {
                // Indexes 0 and 1 are channels 1 and 2. As inputs they take no DO value, and PWM
                // is switched back to IO.
                for (int i = 0; i < 2; i++)
                {
                    if (io_type_io_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = false;
                        do_value_high_rbtn[i].Enabled = false;
                    }
                    else if (io_type_counter_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = false;
                        do_value_high_rbtn[i].Enabled = false;
                    }
                    else if (io_type_pwm_rbtn[i].Checked == true)
                        io_type_io_rbtn[i].Checked = true;
                }
                // Indexes 2 and 3 are channels 3 and 4. As outputs, IO takes a DO value, a counter
                // is switched back to IO, and PWM has no fixed value.
                for (int i = 2; i < 4; i++)
                {
                    if (io_type_io_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = true;
                        do_value_high_rbtn[i].Enabled = true;
                    }
                    else if (io_type_counter_rbtn[i].Checked == true)
                        io_type_io_rbtn[i].Checked = true;
                    else if (io_type_pwm_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = false;
                        do_value_high_rbtn[i].Enabled = false;
                    }
                }
            }
            else if (dio_mode_di_rbtn.Checked == true)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (io_type_io_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = false;
                        do_value_high_rbtn[i].Enabled = false;
                    }
                    else if (io_type_counter_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = false;
                        do_value_high_rbtn[i].Enabled = false;
                    }
                    else if (io_type_pwm_rbtn[i].Checked == true)
                        io_type_io_rbtn[i].Checked = true;
                }
            }
            else if (dio_mode_do_rbtn.Checked == true)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (io_type_io_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = true;
                        do_value_high_rbtn[i].Enabled = true;
                    }
                    else if (io_type_counter_rbtn[i].Checked == true)
                        io_type_io_rbtn[i].Checked = true;
                    else if (io_type_pwm_rbtn[i].Checked == true)
                    {
                        do_value_low_rbtn[i].Enabled = false;
                        do_value_high_rbtn[i].Enabled = false;
                    }
                }
            }
        }

        private void Iotype_rbtn_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                // The mode rules run first, so the loop below sees each channel's type after any
                // switch back to IO.
                DO_Value_Rbtn_Enable();

                // Enables the counter reset button only for the counter type and the PWM high and
                // low boxes only for the PWM type.
                for (int i = 0; i < 4; i++)
                {
                    if (io_type_io_rbtn[i].Checked == true)
                    {
                        dio_counter_btn[i].Enabled = false;

                        dio_pwmhigh_tbox[i].Enabled = false;
                        dio_pwmlow_tbox[i].Enabled = false;
                    }
                    else if (io_type_counter_rbtn[i].Checked == true)
                    {
                        dio_counter_btn[i].Enabled = true;

                        dio_pwmhigh_tbox[i].Enabled = false;
                        dio_pwmlow_tbox[i].Enabled = false;
                    }
                    else if (io_type_pwm_rbtn[i].Checked == true)
                    {
                        dio_counter_btn[i].Enabled = false;

                        dio_pwmhigh_tbox[i].Enabled = true;
                        dio_pwmlow_tbox[i].Enabled = true;
                    }
                }

            }
            catch
            {
                return;
            }
        }

        private void Serial_mode_rbtn_CheckedChanged(object sender, System.EventArgs e)
        {
            // The device ID box can be edited only in Modbus mode.
            if (serial_mode_modbus_rbtn.Checked == true)
            {
                serial_deviceid_tbox.Enabled = true;
            }
            else
            {
                serial_deviceid_tbox.Enabled = false;
            }
        }

        private void USB_mode_rbtn_CheckedChanged(object sender, System.EventArgs e)
        {
            if (usb_mode_modbus_rbtn.Checked == true)
            {
                usb_deviceid_tbox.Enabled = true;
            }
            else
            {
                usb_deviceid_tbox.Enabled = false;
            }
        }

        /// <summary>
        /// Finds the channel whose counter button was clicked by reference and sets its label to
        /// "0"; nothing is sent to the module here.
        /// </summary>
        private void counter_ch_btn_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Button bt = (System.Windows.Forms.Button)sender;

            try
            {
                for (int n = 0; n < 4; n++)
                {
                    if (bt.Equals(dio_counter_btn[n]))
                    {
                        dio_counter_label[n].Text = "0";
                    }
                }
            }
            catch
            {
                return;
            }
        }

        private void serial_interface_combobox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0, RS-232, forces termination off and locks both termination buttons.
            if (serial_interface_combobox.SelectedIndex == 0)
            {
                serial_termination_off_rbtn.Checked = true;
                serial_termination_off_rbtn.Enabled = false;
                serial_termination_on_rbtn.Enabled = false;
            }
            else
            {
                serial_termination_off_rbtn.Enabled = true;
                serial_termination_on_rbtn.Enabled = true;
            }
        }

        /// <summary>
        /// Each mode handler acts only when its own button becomes checked; the button that loses
        /// its check also raises CheckedChanged and does nothing. Half mode allows a counter on
        /// channels 1 and 2 and PWM on channels 3 and 4.
        /// </summary>
        private void dio_mode_half_rbtn_CheckedChanged(object sender, System.EventArgs e)
        {
            if (dio_mode_half_rbtn.Checked == true)
            {
                iotype_ch1_counter_rbtn.Enabled = true;
                iotype_ch2_counter_rbtn.Enabled = true;
                iotype_ch3_counter_rbtn.Enabled = false;
                iotype_ch4_counter_rbtn.Enabled = false;

                iotype_ch1_pwm_rbtn.Enabled = false;
                iotype_ch2_pwm_rbtn.Enabled = false;
                iotype_ch3_pwm_rbtn.Enabled = true;
                iotype_ch4_pwm_rbtn.Enabled = true;

                // Runs after the enables are set, so any channel left on a type that is now
                // disabled is switched back to IO.
                DO_Value_Rbtn_Enable();

            }
        }

        private void dio_mode_di_rbtn_CheckedChanged(object sender, System.EventArgs e)
        {
            // DI mode allows a counter on all four channels and PWM on none.
            if (dio_mode_di_rbtn.Checked == true)
            {
                iotype_ch1_counter_rbtn.Enabled = true;
                iotype_ch2_counter_rbtn.Enabled = true;
                iotype_ch3_counter_rbtn.Enabled = true;
                iotype_ch4_counter_rbtn.Enabled = true;

                iotype_ch1_pwm_rbtn.Enabled = false;
                iotype_ch2_pwm_rbtn.Enabled = false;
                iotype_ch3_pwm_rbtn.Enabled = false;
                iotype_ch4_pwm_rbtn.Enabled = false;

                DO_Value_Rbtn_Enable();

            }
        }

        private void dio_mode_do_rbtn_CheckedChanged(object sender, System.EventArgs e)
        {
            // DO mode allows PWM on all four channels and a counter on none.
            if (dio_mode_do_rbtn.Checked == true)
            {
                iotype_ch1_counter_rbtn.Enabled = false;
                iotype_ch2_counter_rbtn.Enabled = false;
                iotype_ch3_counter_rbtn.Enabled = false;
                iotype_ch4_counter_rbtn.Enabled = false;

                iotype_ch1_pwm_rbtn.Enabled = true;
                iotype_ch2_pwm_rbtn.Enabled = true;
                iotype_ch3_pwm_rbtn.Enabled = true;
                iotype_ch4_pwm_rbtn.Enabled = true;

                DO_Value_Rbtn_Enable();

            }
        }

        private void ai_advanced_chkbox_CheckedChanged(object sender, System.EventArgs e)
        {
            // The warning shows each time the box is checked. DisconnectAction unchecks the box,
            // which runs this handler again and disables the gain boxes.
            if (ai_advanced_chkbox.Checked == true)
            {
                ShowMessageBox("Advanced Options.", "Warning!");
                for (int i = 0; i < 4; i++)
                {
                    ai_gain_combobox[i].Enabled = true;
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    ai_gain_combobox[i].Enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread one second after connect. It sends command 82, item 1 with
        /// the payload "ID,PW\r\n", where item 1 is the item that ReceiveThread routes to
        /// SetCommon.
        /// </summary>
        private void LoginTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The credentials come from fixed PassValue slots: 11 and 12.
            string Login_data = connectForm.PassValue[11] + ","
                + connectForm.PassValue[12] + "\r\n";
            SendData(Login_data, 82, 1);

            // AutoReset is on by default, so without this Stop the login would be sent again every
            // second.
            LoginTimer.Stop();
        }

        private void DisconnectTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped first, so DisconnectTimer.Enabled is already false when ReceiveThread checks
            // it. DisconnectAction then moves itself onto the UI thread.
            DisconnectTimer.Stop();
            DisconnectAction();
        }


        /// <summary>
        /// Sends the same login packet with the stored LoginID and LoginPW. The common reply that
        /// follows reaches LoginAction, which returns early because LoginState is already true.
        /// </summary>
        private void InfoReLoad()
        {
            string Login_data
                    = LoginID + "," + LoginPW + "\r\n";
            SendData(Login_data, 82, 1);
        }

        /// <summary>
        /// When called off the UI thread, this queues itself with BeginInvoke and returns at once
        /// without waiting. On the UI thread it locks the panel buttons, clears the login state and
        /// closes whichever link connectState names. Errors are only written to the console.
        /// </summary>
        public void DisconnectAction()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(_disconnect);
            }
            else
            {
                try
                {
                    // Disconnect Button Event
                    connectToolStripMenuItem.Enabled = true;
                    rebootToolStripMenuItem.Visible = false;
                    rebootToolStripMenuItem.Enabled = false;

                    // Login Option Setting Initial
                    SerialChangePWChkBox.Checked = false;
                    ai_advanced_chkbox.Checked = false;

                    // Button Image & Enable Set
                    InformationBtn.BackgroundImage = IMG_INFORMATION;
                    InformationBtn.Enabled = false;
                    IOBtn.BackgroundImage = IMG_IO;
                    IOBtn.Enabled = false;
                    SerialBtn.Enabled = false;

                    // Covers the configuration panels again, as at startup.
                    ProgressPanel.BringToFront();

                    LoginID = "";
                    LoginPW = "";

                    LoginState = false;     // Login State
                    IOMode = -1;            // IO MODE
                    SET_IO_PACKET = null;   // Server IO Packet

                    if (connectState == (int)ConnectType.ConnectSerial)
                    {
                        SerialBtn.BackgroundImage = IMG_SERIAL;

                        // Closing the port or the socket ends a blocking read in ReceiveThread
                        // with an exception, which ends that thread's loop.
                        serialPort.Close();

                        ShowMessageBox("SerialPort Disconnected", "Serial Close");

                    }
                    else if (connectState == (int)ConnectType.ConnectSocket)
                    {
                        // A socket that is no longer connected is closed without a message; the
                        // status still switches to Disconnected below.
                        if (mainSock.Connected)
                        {
                            SerialBtn.BackgroundImage = IMG_LAN;

                            mainSock.Close();

                            ShowMessageBox("Socket Disconnected", "Socket Close");
                        }
                        else
                        {
                            mainSock.Close();
                        }
                    }

                    toolStripStatusLabel1.Text = "Disconnected";

                    // Reset last, so SendData sends nothing from here on and a repeated call only
                    // resets the window.
                    connectState = (int)ConnectType.ConnectNone;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// BeginInvoke lets a background caller continue without waiting for the dialog to be
        /// closed.
        /// </summary>
        public void ShowMessageBox(string data, string id)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(_MessageBox, data, id);
            }
            else
            {
                MessageBoxEx.Show(this, data, id);
            }
        }

        private void connectToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // A new dialog each time. PassValue slots used: 0 is "Serial" or another value for a
            // socket, 1 the port name, 2 the baud rate, 3 the host, 4 the TCP port, and 11 and 12
            // the credentials. LoginTimer_Elapsed reads slots 11 and 12 later, so connectForm must
            // keep them until the timer fires.
            connectForm = new ConnectForm();
            if (connectForm.ShowDialog(this) != DialogResult.OK)
                return;

            try
            {
                // A failed open, or a baud rate or port that int.Parse cannot read, lands in the
                // catch below, shows a message and returns before the reader thread or the timer
                // starts.
                if (connectForm.PassValue[0] == "Serial")
                {
                    serialPort = new SerialPort(connectForm.PassValue[1], int.Parse(connectForm.PassValue[2]));
                    serialPort.Open();
                    connectState = (int)ConnectType.ConnectSerial;
                }
                else
                {
                    mainSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    mainSock.Connect(connectForm.PassValue[3], int.Parse(connectForm.PassValue[4]));
                    connectState = (int)ConnectType.ConnectSocket;
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message, "Connect Error");
                return;
            }

            // The reader starts before the login is sent, so the reply is captured. A background
            // thread does not keep the process alive when the window closes. The reader reads
            // connectState at its start, so connectState must be set before this line.
            new System.Threading.Thread(ReceiveThread) { IsBackground = true }.Start();
            // The login goes out when LoginTimer elapses.
            LoginTimer.Start();
        }

        /// <summary>
        /// Asks the module to reboot; DisconnectTimer then drops the link.
        /// </summary>
        private void rebootToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Command 0x53, item 6, with only "\r\n" as payload.
            SendData("\r\n", 0x53, 6);
            DisconnectTimer.Start();
        }

        /// <summary>
        /// Sends one packet over the open link: the 14-byte header with the payload length + 2
        /// (low byte first), IOMode, command and item, then the payload as ASCII.
        /// </summary>
        private void SendData(string data, int command, int item)
        {
            // Encoding.ASCII turns any character outside ASCII into '?'.
            byte[] payload = System.Text.Encoding.ASCII.GetBytes(data);
            // The +2 counts the command and item bytes at 12 and 13, so the whole packet is
            // LOKET_HEADER_LENGTH plus this value, the same rule ReceiveThread uses to split
            // replies. For example, "admin,1234\r\n" has 12 bytes, so the value is 14, with byte 1
            // = 14 and byte 2 = 0. A 300-byte payload gives 302, with byte 1 = 46 and byte 2 = 1.
            LoketHeader_Write[1] = (byte)((payload.Length + 2) % 256);
            LoketHeader_Write[2] = (byte)((payload.Length + 2) / 256);
            LoketHeader_Write[11] = (byte)(IOMode);
            LoketHeader_Write[LOKET_HEADER_LENGTH] = (byte)command;
            LoketHeader_Write[13] = (byte)item;

            // The packet is the 14-byte header followed by the payload.
            byte[] packet = new byte[LoketHeader_Write.Length + payload.Length];
            Array.Copy(LoketHeader_Write, 0, packet, 0, LoketHeader_Write.Length);
            Array.Copy(payload, 0, packet, LoketHeader_Write.Length, payload.Length);

            try
            {
                // With ConnectNone neither branch runs, and the packet is dropped without an
                // error.
                if (connectState == (int)ConnectType.ConnectSerial)
                {
                    serialPort.Write(packet, 0, packet.Length);
                }
                else if (connectState == (int)ConnectType.ConnectSocket)
                {
                    mainSock.Send(packet);
                }
            }
            catch (Exception ex)
            {
                // A lost link is reported by the read side.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Reads the open link on its own thread (SerialPort.DataReceived never fires under Mono),
        /// gathers whole packets by the header's length and hands each reply to its Set method by
        /// item. A link that closes or fails brings the window back to logged out.
        /// </summary>
        private void ReceiveThread()
        {
            // Read once at the start; connectState is set before the thread starts.
            bool serial = connectState == (int)ConnectType.ConnectSerial;
            byte[] buffer = new byte[4096];
            System.Collections.Generic.List<byte> received = new System.Collections.Generic.List<byte>();

            try
            {
                while (true)
                {
                    // Both calls block until data arrives. A socket returns 0 when the peer closes
                    // the connection in order, which ends the loop.
                    int count = serial ? serialPort.Read(buffer, 0, buffer.Length) : mainSock.Receive(buffer);
                    if (count <= 0)
                        break;
                    // The collected bytes may hold part of a packet or several packets; the inner
                    // loop takes whole packets from the front.
                    received.AddRange(new ArraySegment<byte>(buffer, 0, count));

                    // A whole packet is LOKET_HEADER_LENGTH + the length in bytes 1 and 2.
                    while (received.Count > 2 && received.Count >= LOKET_HEADER_LENGTH + received[1] + received[2] * 256)
                    {
                        // For example, if bytes 1 and 2 are 14 and 0, the packet is 26 bytes long.
                        // With 30 bytes collected, one packet is taken and the remaining 4 bytes
                        // wait for more data. The check "Count > 2" makes sure bytes 1 and 2 exist
                        // before they are read.
                        int length = LOKET_HEADER_LENGTH + received[1] + received[2] * 256;
                        byte[] packet = received.GetRange(0, length).ToArray();
                        received.RemoveRange(0, length);

                        // SetCommon runs on this reader thread, and LoginAction is queued to the
                        // UI thread. Items other than 1, 2, 3 and 5 are dropped.
                        if (packet[13] == 1)
                        {
                            SetCommon(packet);
                            BeginInvoke(new MethodInvoker(LoginAction));
                        }
                        else if (packet[13] == 2)
                        {
                            // Kept for SetCommon, which replays it once IOMode is known.
                            SET_IO_PACKET = packet;
                            SetIO(packet);
                        }
                        else if (packet[13] == 3)
                        {
                            SetSerial(packet);
                        }
                        else if (packet[13] == 5)
                        {
                            SetNetwork(packet);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // After a reboot DisconnectTimer drops the link, and a serial port that
            // DisconnectAction closed is not reset a second time.
            if (!DisconnectTimer.Enabled && (!serial || serialPort.IsOpen))
            {
                // For a socket this also runs after DisconnectAction has already closed the link;
                // the repeated call finds ConnectNone and only resets the window again.
                DisconnectAction();
            }
        }

        /// <summary>
        /// The first common reply turns the window logged in.
        /// </summary>
        private void LoginAction()
        {
            // Runs on the UI thread through BeginInvoke from ReceiveThread; later common replies
            // in the same session stop here.
            if (LoginState)
                return;
            LoginState = true;

            connectToolStripMenuItem.Enabled = false;
            rebootToolStripMenuItem.Visible = true;
            rebootToolStripMenuItem.Enabled = true;

            InformationBtn.Enabled = true;
            IOBtn.Enabled = true;
            SerialBtn.Enabled = true;
            // Shows the information panel for the current IOMode as it stands when this runs.
            InformationBtn_Click(InformationBtn, EventArgs.Empty);

            // The status text uses the port name for a serial link or the remote endpoint for a
            // socket.
            if (connectState == (int)ConnectType.ConnectSerial)
                toolStripStatusLabel1.Text = serialPort.PortName + " Connected";
            else
                toolStripStatusLabel1.Text = mainSock.RemoteEndPoint + " Connected";
        }

        private void InformationBtn_Click(object sender, System.EventArgs e)
        {
            // Mode 4 uses the network information panel; every other mode, including -1, uses the
            // plain panel.
            if (IOMode == 4)
                NetworkInformationPanel.BringToFront();
            else
                InformationPanel.BringToFront();
        }

        private void IOBtn_Click(object sender, System.EventArgs e)
        {
            // Modes 1 and 3 show the AI panel; all others, including -1, show the DIO panel.
            if (IOMode == 1 || IOMode == 3)
                AIPanel.BringToFront();
            else
                DIOPanel.BringToFront();
        }

        private void SerialBtn_Click(object sender, System.EventArgs e)
        {
            // Modes 2 and 3 show the USB panel and mode 4 the network panel; anything else,
            // including -1, shows the serial panel.
            if (IOMode == 2 || IOMode == 3)
                USBPanel.BringToFront();
            else if (IOMode == 4)
                NetworkPanel.BringToFront();
            else
                SerialPanel.BringToFront();
        }

        private void WirelessBtn_Click(object sender, System.EventArgs e)
        {
            // Opens the wireless panel whatever the IOMode.
            WirelessPanel.BringToFront();
        }
    }
}
