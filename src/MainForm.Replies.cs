/*
 * Turns device reply packets into on-screen settings. Each Set method first checks whether it is
 * on the UI thread; if not, it re-posts itself through its stored delegate. On the UI thread it
 * reads an ASCII payload after the header, splits it on commas and copies the fields into
 * controls. SetCommon sets IOMode from the device name, and SetIO, SetSerial and SetNetwork use
 * IOMode to choose which controls to fill, so a common reply must be applied before the others. A
 * parse failure in any method is caught and reported in a message box named after that method.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace LanviRa
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Applies the common reply, whose fields are firmware version, device name, login ID and
        /// password. It also picks the interface list and IOMode for the device, then re-applies
        /// any IO reply that is waiting.
        /// </summary>
        private void SetCommon(byte[] data)
        {
            // BeginInvoke queues the call and returns at once, so the UI update runs later. The
            // array is passed by reference, so it must stay unchanged until the queued call runs.
            if (InvokeRequired) BeginInvoke(_setCommon, new object[] { data });
            else
            {
                try
                {
                    // Bytes 1 and 2 form a little-endian 16-bit length, and the text length is
                    // that value minus 4. For example, data[1]=30 and data[2]=1 give 30+256=286,
                    // so 282 characters are read starting at offset LOKET_HEADER_LENGTH + 2.
                    string mytmp = System.Text.Encoding.ASCII.GetString(data, LOKET_HEADER_LENGTH + 2, (data[1] + data[2] * 256) - 4);
                    string[] strTemp = mytmp.Split(',');
                    
                    serial_info_label_firmware.Text = strTemp[0];
                    network_info_label_firmware.Text = strTemp[0];
                    // Both versions are split into parts, and the comparison below reads parts 0
                    // to 2. A version with fewer than three numeric parts throws, and the catch
                    // handles it.
                    string[] currentVersion = serial_info_label_firmware.Text.Split('.');
                    string[] afterDisableVersion = AfterDisableResponseVersion.Split('.');

                    serial_info_label_devicename.Text = strTemp[1];
                    network_info_label_devicename.Text = strTemp[1];

                    // Only these two device names compare versions. For other names the interface
                    // combo keeps whatever items it already had.
                    if (strTemp[1].Equals(ZALVEVIK_DT_DIO) || strTemp[1].Equals(ZALVEVIK_DT_AI))
                    {
                        // Each version is packed as major*10000 + minor*100 + patch, so 1.2.3
                        // becomes 10203. The order stays correct while minor and patch are below
                        // 100: 1.10.0 gives 11000, which beats 1.9.99 at 10999. Firmware at or
                        // above AfterDisableResponseVersion gets the other item list.
                        if (int.Parse(currentVersion[0]) * 10000 + int.Parse(currentVersion[1]) * 100 + int.Parse(currentVersion[2]) >=
                            int.Parse(afterDisableVersion[0]) * 10000 + int.Parse(afterDisableVersion[1]) * 100 + int.Parse(afterDisableVersion[2]))
                        {
                            // Clearing the items drops the current selection. SetSerial later
                            // picks an interface by index into whichever list is loaded here, so
                            // the same index can mean a different entry.
                            serial_interface_combobox.Items.Clear();
                            serial_interface_combobox.Items.AddRange(serial_interface_value_disableResponseErrorCode);
                        }
                        else
                        {
                            serial_interface_combobox.Items.Clear();
                            serial_interface_combobox.Items.AddRange(serial_interface_value);
                        }
                    }

                    // Maps the device name to IOMode: 0 and 1 are DT DIO/AI, 2 and 3 are UT
                    // DIO/AI, 4 is TL DIO and 5 is TW DIO. An unmatched name leaves IOMode and
                    // both button images unchanged.
                    if (strTemp[1].Equals(ZALVEVIK_DT_DIO))
                    {
                        IOMode = 0;

                        IOBtn.BackgroundImage = IMG_DIO;

                        SerialBtn.BackgroundImage = IMG_SERIAL;
                    }
                    else if (strTemp[1].Equals(ZALVEVIK_DT_AI))
                    {
                        IOMode = 1;

                        IOBtn.BackgroundImage = IMG_AI;

                        SerialBtn.BackgroundImage = IMG_SERIAL;

                    }
                    else if (strTemp[1].Equals(ZALVEVIK_UT_DIO))
                    {
                        IOMode = 2;

                        IOBtn.BackgroundImage = IMG_DIO;

                        SerialBtn.BackgroundImage = IMG_USB;
                    }
                    else if (strTemp[1].Equals(ZALVEVIK_UT_AI))
                    {
                        IOMode = 3;

                        IOBtn.BackgroundImage = IMG_AI;

                        SerialBtn.BackgroundImage = IMG_USB;
                    }
                    else if (strTemp[1].Equals(ZALVEVIK_TL_DIO))
                    {
                        IOMode = 4;

                        IOBtn.BackgroundImage = IMG_DIO;

                        SerialBtn.BackgroundImage = IMG_LAN;
                    }
                    else if (strTemp[1].Equals(ZALVEVIK_TW_DIO))
                    {
                        IOMode = 5;

                        IOBtn.BackgroundImage = IMG_DIO;

                        SerialBtn.BackgroundImage = IMG_SERIAL;

                        // Only the TW branch resizes the form. DeviceMode_ChangeAction acts on
                        // IOMode 5 here and on -1 elsewhere.
                        DeviceMode_ChangeAction();
                    }

                    // The login ID and password are kept in fields and shown in the change boxes
                    // on both the serial and the network pages.
                    LoginID = strTemp[2];
                    SerialChangeIDTBox.Text = strTemp[2];
                    NetworkChangeIDTBox.Text = strTemp[2];

                    LoginPW = strTemp[3];
                    SerialChangePWTBox.Text = strTemp[3];
                    NetworkChangePWTBox.Text = strTemp[3];

                    // SET_IO_PACKET holds an IO reply waiting to be applied. Running it here lets
                    // SetIO use the IOMode that was just set. It stays non-null when IOMode is 5
                    // or unmatched, because SetIO clears it only in its DIO and AI branches.
                    if (SET_IO_PACKET != null)
                    {
                        SetIO(SET_IO_PACKET);
                    }
                }
                catch
                {
                    // Any exception lands here, including an index past the end of a short
                    // payload. Controls updated before the failure keep their new values.
                    this.ShowMessageBox("SetCommon Error", "SetCommon");
                }
            }
        }

        /// <summary>
        /// Applies an IO reply. In DIO modes it has 15 fields: the mode, a 4-character channel type
        /// string, a 4-character output level string, then four counters, four PWM high values and
        /// four PWM low values. In AI modes it has an interval, four channel types and four gain
        /// indices.
        /// </summary>
        private void SetIO(byte[] data)
        {
            if (InvokeRequired) BeginInvoke(_setIO, new object[] { data });
            else
            {
                try
                {
                    string mytmp = System.Text.Encoding.ASCII.GetString(data, LOKET_HEADER_LENGTH + 2, (data[1] + data[2] * 256) - 4);
                    string[] strTemp = mytmp.Split(',');

                    // These modes (0, 2, 4) are the DIO devices from SetCommon's mapping.
                    if (IOMode == 0 || IOMode == 2 || IOMode == 4)
                    {
                        // The mode digits are 0 for half, 1 for DI and 2 for DO. Any other value
                        // leaves the radio buttons as they were.
                        if (strTemp[0].Equals("0"))
                        {
                            dio_mode_half_rbtn.Checked = true;
                        }
                        else if (strTemp[0].Equals("1"))
                        {
                            dio_mode_di_rbtn.Checked = true;
                        }
                        else if (strTemp[0].Equals("2"))
                        {
                            dio_mode_do_rbtn.Checked = true;
                        }

                        for (int i = 0; i < 4; i++)
                        {
                            // Character i of field 1 sets the type of channel i: 1 is IO, 2 is
                            // counter and 3 is PWM. If the field is shorter than four characters,
                            // Substring throws.
                            if (strTemp[1].Substring(i, 1).Equals("1"))
                            {
                                io_type_io_rbtn[i].Checked = true;
                            }
                            else if (strTemp[1].Substring(i, 1).Equals("2"))
                            {
                                io_type_counter_rbtn[i].Checked = true;
                            }
                            else if (strTemp[1].Substring(i, 1).Equals("3"))
                            {
                                io_type_pwm_rbtn[i].Checked = true;
                            }
                            // Character i of field 2 sets the output level of channel i, with 0
                            // for low and 1 for high.
                            if (strTemp[2].Substring(i, 1).Equals("0"))
                            {
                                do_value_low_rbtn[i].Checked = true;
                            }
                            else if (strTemp[2].Substring(i, 1).Equals("1"))
                            {
                                do_value_high_rbtn[i].Checked = true;
                            }
                        }

                        for (int i = 0; i < 4; i++)
                        {
                            dio_counter_label[i].Text = strTemp[3 + i];
                        }

                        for (int i = 0; i < 4; i++)
                        {
                            // A received 0 is shown as 1, so the PWM box never displays zero. Any
                            // other value is copied unchanged.
                            if (strTemp[7 + i].Equals("0")) dio_pwmhigh_tbox[i].Text = "1";
                            else dio_pwmhigh_tbox[i].Text = strTemp[7 + i];
                        }

                        for (int i = 0; i < 4; i++)
                        {
                            if (strTemp[11 + i].Equals("0")) dio_pwmlow_tbox[i].Text = "1";
                            else dio_pwmlow_tbox[i].Text = strTemp[11 + i];
                        }

                        // Clearing the field marks the waiting IO reply as used. It is skipped if
                        // an exception occurs earlier.
                        SET_IO_PACKET = null;
                    }
                    else if (IOMode == 1 || IOMode == 3)
                    {
                        ai_interval_tbox.Text = strTemp[0];

                        for (int i = 0; i < 4; i++)
                        {
                            if (strTemp[1 + i].Equals("0"))
                            {
                                ai_type_voltage_rbtn[i].Checked = true;
                            }
                            else if (strTemp[1 + i].Equals("1"))
                            {
                                ai_type_current_rbtn[i].Checked = true;
                            }
                        }

                        // Each gain field is used directly as a combo index. An index out of range
                        // throws, and the catch reports it.
                        aigain_ch1_combobox.SelectedIndex = int.Parse(strTemp[5]);
                        aigain_ch2_combobox.SelectedIndex = int.Parse(strTemp[6]);
                        aigain_ch3_combobox.SelectedIndex = int.Parse(strTemp[7]);
                        aigain_ch4_combobox.SelectedIndex = int.Parse(strTemp[8]);

                        SET_IO_PACKET = null;
                    }
                }
                catch {
                    this.ShowMessageBox("SetIO Error", "SetIO");
                }
            }
        }

        /// <summary>
        /// Applies a serial reply with ten fields: mode, device ID, interface index, baud rate,
        /// data bits, parity, stop bits, flow control, termination and interval. Serial devices
        /// (IOMode 0 and 1) use the serial controls, and USB devices (2 and 3) use the USB
        /// controls. Other modes are ignored.
        /// </summary>
        private void SetSerial(byte[] data)
        {
            if (InvokeRequired) BeginInvoke(_setSerial, new object[] { data });
            else
            {
                try
                {
                    string mytmp = System.Text.Encoding.ASCII.GetString(data, LOKET_HEADER_LENGTH + 2, (data[1] + data[2] * 256) - 4);
                    string[] strTemp = mytmp.Split(',');

                    if (IOMode == 0 || IOMode == 1)
                    {
                        if (strTemp[0].Equals("0"))
                        {
                            serial_mode_rawdata_rbtn.Checked = true;
                            serial_info_label_serialmode.Text = "RawData";
                        }
                        else if (strTemp[0].Equals("1"))
                        {
                            serial_mode_modbus_rbtn.Checked = true;
                            serial_info_label_serialmode.Text = "Modbus";
                        }
                        else if (strTemp[0].Equals("2"))
                        {
                            serial_mode_serialcommand_rbtn.Checked = true;
                            serial_info_label_serialmode.Text = "Serial Command";
                        }
                        serial_deviceid_tbox.Text = strTemp[1];
                        serial_info_label_deviceid.Text = strTemp[1];

                        // The index selects from the interface list SetCommon loaded. The label
                        // copies the combo's text, so it shows the entry that was selected.
                        serial_interface_combobox.SelectedIndex = int.Parse(strTemp[2]);
                        serial_info_label_serialinterface.Text = serial_interface_combobox.Text;

                        // Baud rate and data bits are matched by item value, not by index. The
                        // label shows the raw field whether or not the combo found a match.
                        serial_baudrate_combobox.SelectedItem = strTemp[3];
                        serial_info_label_baudrate.Text = strTemp[3];

                        serial_databits_combobox.SelectedItem = strTemp[4];
                        serial_info_label_databits.Text = strTemp[4];

                        serial_parity_combobox.SelectedIndex = int.Parse(strTemp[5]);
                        serial_info_label_parity.Text = serial_parity_combobox.Text;

                        serial_stopbits_combobox.SelectedIndex = int.Parse(strTemp[6]);
                        serial_info_label_stopbits.Text = serial_stopbits_combobox.Text;

                        serial_flowcontrol_combobox.SelectedIndex = int.Parse(strTemp[7]);
                        serial_info_label_flowcontrol.Text = serial_flowcontrol_combobox.Text;

                        if (strTemp[8].Equals("0"))
                        {
                            serial_termination_off_rbtn.Checked = true;
                            serial_info_label_termination.Text = "Termination Off";
                        }
                        else if (strTemp[8].Equals("1"))
                        {
                            serial_termination_on_rbtn.Checked = true;
                            serial_info_label_termination.Text = "Termination On";
                        }
                        serial_interval_tbox.Text = strTemp[9];
                        serial_info_label_interval.Text = strTemp[9];
                    }
                    else if (IOMode == 2 || IOMode == 3)
                    {
                        // The USB branch keeps the same field positions but ignores field 2
                        // (interface) and field 8 (termination). Instead it writes fixed USB texts
                        // into those summary labels.
                        if (strTemp[0].Equals("0"))
                        {
                            usb_mode_rawdata_rbtn.Checked = true;
                            serial_info_label_serialmode.Text = "RawData";
                        }
                        else if (strTemp[0].Equals("1"))
                        {
                            usb_mode_modbus_rbtn.Checked = true;
                            serial_info_label_serialmode.Text = "Modbus";
                        }
                        else if (strTemp[0].Equals("2"))
                        {
                            usb_mode_serialcommand_rbtn.Checked = true;
                            serial_info_label_serialmode.Text = "Serial Command";
                        }
                        usb_deviceid_tbox.Text = strTemp[1];
                        serial_info_label_deviceid.Text = strTemp[1];
                        serial_info_label_serialinterface.Text = "USB";

                        usb_baudrate_combobox.SelectedItem = strTemp[3];
                        serial_info_label_baudrate.Text = strTemp[3];

                        usb_databits_combobox.SelectedItem = strTemp[4];
                        serial_info_label_databits.Text = strTemp[4];

                        usb_parity_combobox.SelectedIndex = int.Parse(strTemp[5]);
                        serial_info_label_parity.Text = usb_parity_combobox.Text;

                        usb_stopbits_combobox.SelectedIndex = int.Parse(strTemp[6]);
                        serial_info_label_stopbits.Text = usb_stopbits_combobox.Text;

                        usb_flowcontrol_combobox.SelectedIndex = int.Parse(strTemp[7]);
                        serial_info_label_flowcontrol.Text = usb_flowcontrol_combobox.Text;
                        serial_info_label_termination.Text = "None (USB)";

                        usb_interval_tbox.Text = strTemp[9];
                        serial_info_label_interval.Text = strTemp[9];
                    }
                }
                catch {
                    this.ShowMessageBox("SetSerial Error", "SetSerial");
                }
            }
        }

        /// <summary>
        /// Applies a network reply, but only for the TL device (IOMode 4). Its 15 fields are name,
        /// MAC, connection type, IP, subnet, gateway, DNS, operation mode, data type, Modbus slave
        /// ID, local port, target IP, target port, TCP alive and send interval.
        /// </summary>
        private void SetNetwork(byte[] data)
        {
            if (InvokeRequired) BeginInvoke(_setNetwork, new object[] { data });
            else
            {
                try
                {
                    string mytmp = System.Text.Encoding.ASCII.GetString(data, LOKET_HEADER_LENGTH + 2, (data[1] + data[2] * 256) - 4);
                    string[] strTemp = mytmp.Split(',');

                    if (IOMode == 4)
                    {
                        // This overwrites the device name that SetCommon wrote to the network
                        // summary label with the name carried in this reply.
                        NetworkDeviceNameLabel.Text = strTemp[0];
                        network_info_label_devicename.Text = NetworkDeviceNameLabel.Text;

                        NetworkMacAddressLabel.Text = strTemp[1];
                        network_info_label_mac_address.Text = NetworkMacAddressLabel.Text;

                        NetworkConnectionTypeCBox.SelectedIndex = int.Parse(strTemp[2]);
                        network_info_label_connection_type.Text = NetworkConnectionTypeCBox.Text;

                        NetworkIPAddressIPControl.Text = strTemp[3];
                        network_info_label_ip_address.Text = NetworkIPAddressIPControl.Text;

                        // Subnet mask, DNS, TCP alive and send interval go only into their edit
                        // controls. They have no summary label.
                        NetworkSubnetMaskIPControl.Text = strTemp[4];

                        NetworkGatewayIPControl.Text = strTemp[5];
                        network_info_label_gateway.Text = NetworkGatewayIPControl.Text;

                        NetworkDNSIPControl.Text = strTemp[6];

                        NetworkOperationModeCBox.SelectedIndex = int.Parse(strTemp[7]);
                        network_info_label_operation_mode.Text = NetworkOperationModeCBox.Text;
                       
                        NetworkDataTypeCBox.SelectedIndex = int.Parse(strTemp[8]);
                        network_info_label_data_type.Text = NetworkDataTypeCBox.Text;

                        NetworkModbusSlaveIDTBox.Text = strTemp[9];
                        network_info_label_modbus_slave_id.Text = NetworkModbusSlaveIDTBox.Text;

                        NetworkLocalPortTBox.Text = strTemp[10];
                        network_info_label_local_port.Text = NetworkLocalPortTBox.Text;

                        NetworkTargetIPIPControl.Text = strTemp[11];
                        network_info_label_target_ip_address.Text = NetworkTargetIPIPControl.Text;

                        NetworkTargetPortTBox.Text = strTemp[12];
                        network_info_label_target_port.Text = NetworkTargetPortTBox.Text;

                        NetworkTCPAliveTBox.Text = strTemp[13];

                        NetworkDataSendIntervalTBox.Text = strTemp[14];
                    }
                }
                catch {
                    this.ShowMessageBox("SetNetwork Error", "SetNetwork");
                }
            }
        }

        /// <summary>
        /// Fixes the form size for the current IOMode. Setting the minimum and maximum to the same
        /// value as Size stops the user from resizing the form. Any IOMode other than -1 or 5
        /// leaves the size and the wireless button unchanged.
        /// </summary>
        private void DeviceMode_ChangeAction()
        {
            if(IOMode == -1)
            {
                Size = new System.Drawing.Size(816, 470);
                MinimumSize = new System.Drawing.Size(816, 470);
                MaximumSize = new System.Drawing.Size(816, 470);

                WirelessBtn.Enabled = false;
            }
            else if(IOMode == 5)
            {
                // Mode 5 needs the taller 598-pixel form, and it enables the wireless button that
                // mode -1 disables.
                Size = new System.Drawing.Size(816, 598);
                MinimumSize = new System.Drawing.Size(816, 598);
                MaximumSize = new System.Drawing.Size(816, 598);

                WirelessBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Releases the components container, if one was created, only when disposing is true. It
        /// then lets the base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
