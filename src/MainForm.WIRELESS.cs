/*
 * Drives the wireless settings page of the main form. Change handlers keep the controls' enabled
 * state, list contents and selections in step with the connection type, security choice, IP mode
 * and country. The save handler turns the current control values into one comma-separated ASCII
 * record, with the password spliced in as raw bytes. It puts the shared LoketHeader_Write buffer
 * in front of that record, filling in its length and mode bytes on each save, and sends the result
 * over whichever link connectState names. WirelessNetworkMode is set by the IP radio handler and
 * read later by the save, and the text filters keep commas out because commas separate the
 * record's fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.IO.Ports;

namespace LanviRa
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Validates the form, builds the record and sends it. Every failed check shows a message
		/// and returns before anything is built, so nothing partial is ever sent. Any exception
		/// thrown while building or writing ends up in the catch at the bottom as a message box.
		/// </summary>
		private void WirelessSaveBtn_Click(object sender, EventArgs e)
		{
			try
			{
				// Length limits come first. Each failing box takes the focus so the user can
				// correct it, and the checks run in a fixed order, so only the first violation is
				// reported.
				if (WirelessSsidTBox.Text.Length > 16) {
					ShowMessageBox ("Please enter a device name of no more than 16 characters.", "Device Name Error");
					WirelessSsidTBox.Focus ();
					return;
				}
				if (WirelessTargetSSIDTBox.Text.Length > 32) {
					ShowMessageBox ("Please enter a Target AP name of no more than 32 characters.", "Error");
					WirelessTargetSSIDTBox.Focus ();
					return;
				}
				if (WirelessEAPPWTBox.Text.Length > 128) {
					ShowMessageBox ("Please enter an EAP Password of no more than 128 characters.", "Error");
					WirelessEAPPWTBox.Focus ();
					return;
				}
				if (WirelessAnonymousIDTBox.Text.Length > 64) {
					ShowMessageBox ("Please enter an EAP AnonymousID of no more than 64 characters.", "Error");
					WirelessAnonymousIDTBox.Focus ();
					return;
				}
				if (WirelessEAPIDTBox.Text.Length > 64) {
					ShowMessageBox ("Please enter an EAP ID of no more than 64 characters.", "Error");
					WirelessEAPIDTBox.Focus ();
					return;
				}
				if (WirelessTargetMACTBox.Text.Length > 18)
				{
					ShowMessageBox("Invalid MAC Address", "Mac Address Error");
					WirelessTargetMACTBox.Focus();
					return;
				}
				// The length guard keeps Substring(0, 8) from throwing on short input. Only the
				// two exact casings shown are matched, so a mixed-case prefix passes. On a match
				// the radio is switched to static and the save is abandoned, so the user must
				// press save again.
				if (this.WirelessDhcpRBtn.Checked && this.WirelessTargetMACTBox.Text.Length >= 8)
				{
					if (this.WirelessTargetMACTBox.Text.Substring(0, 8) == "00:05:F4" || this.WirelessTargetMACTBox.Text.Substring(0, 8) == "00:05:f4")
					{
						ShowMessageBox("'DHCP' is not supported on the selected AP.\nPlease select 'Static IP'.", "DHCP Error");
						this.WirelessStaticRBtn.Checked = true;
						return;
					}
				}
	            // The password is held as bytes rather than text because hex WEP keys become
	            // binary values that cannot go through the string concatenation used for the other
	            // fields.
	            Byte[] PasswdArr;
	            if (WirelessSecurityCBox.Text == "Open")
	            {
	            	PasswdArr = Encoding.ASCII.GetBytes(WirelessPasswdTBox.Text);
	            } else if (WirelessSecurityCBox.Text == "WEP") {
	            	if (WirelessSecurityKeyASCIIChkBox.Checked) {
	            		// ASCII WEP keys must be exactly 5 or 13 characters long, and any other
	            		// length is rejected before conversion.
	            		if (!((WirelessPasswdTBox.Text.Length == 5) || (WirelessPasswdTBox.Text.Length == 13))) {
	            			ShowMessageBox(WirelessSecurityCBox.SelectedItem?.ToString()+", Please enter a 5-digit or 13-digit password(ASCII).", "Key Error");
			            	return;
	            		}
			            PasswdArr = Encoding.ASCII.GetBytes(WirelessPasswdTBox.Text);
	            	} else {
	            		if (!((WirelessPasswdTBox.Text.Length == 10) || (WirelessPasswdTBox.Text.Length == 26))) {
	            			ShowMessageBox(WirelessSecurityCBox.SelectedItem?.ToString()+", Please enter a 10-digit or 26-digit password(Hex).", "Key Error");
			            	return;
	            		}
	            		// Hex WEP keys are packed two digits per byte, so "0A1B2C3D4E" becomes the
	            		// 5 bytes 0x0A 0x1B 0x2C 0x3D 0x4E. Because the length was already forced
	            		// to 10 or 26, i*2+2 never runs past the end of the text.
	            		Regex hexRegex = new Regex("^[a-fA-F0-9]+$");
			            if (hexRegex.IsMatch(WirelessPasswdTBox.Text))
			            {
			            	PasswdArr = new byte[WirelessPasswdTBox.Text.Length/2];
			            	for (int i=0; i<PasswdArr.Length; i++)
			            	{
			            		PasswdArr[i] = Convert.ToByte (WirelessPasswdTBox.Text.Substring(i*2, 2),16);
			            	}
			            }
			            else
			            {
			            	ShowMessageBox(WirelessSecurityCBox.SelectedItem?.ToString()+", Please enter a 10-digit or 26-digit password(Hex).", "Key Error");
			            	return;
			            }
	            	}
		            
	            } else if (WirelessSecurityCBox.Text == "WPA_PSK" || WirelessSecurityCBox.Text == "WPA2_PSK") {
		            // The bytes are produced before the 8 to 16 character check, but a failing
		            // check returns, so they are never used in that case.
		            PasswdArr = System.Text.Encoding.ASCII.GetBytes(WirelessPasswdTBox.Text);
		            if (WirelessPasswdTBox.Text.Length<8)
			        {
			        	ShowMessageBox(WirelessSecurityCBox.SelectedItem?.ToString()+", Please enter a password of at least 8 digits.", "Key Error");
			        	return;
			        }
		            if (WirelessPasswdTBox.Text.Length>16)
			        {
			        	ShowMessageBox(WirelessSecurityCBox.SelectedItem?.ToString()+", Please enter a password of no more than 16 digits.", "Key Error");
			        	return;
			        }
	            } else {
	            	// Any other security text, including an empty one, passes the password through
	            	// as ASCII with no length check.
	            	PasswdArr = System.Text.Encoding.ASCII.GetBytes(WirelessPasswdTBox.Text);
	            }
				
				string beforePasswd;
				
				
					// The fields before the password are, in order: device name, target AP name,
					// IP, subnet mask, gateway, DNS and target MAC, each ending in a comma.
					beforePasswd = WirelessSsidTBox.Text + "," + WirelessTargetSSIDTBox.Text + ",";
				
				beforePasswd = beforePasswd + WirelessIPAddControl.Text + "," + WirelessSubnetmaskControl.Text + ",";
				
				// With connection type 0, the device's own IP fills the gateway slot and the
				// gateway control is ignored, which matches that control being disabled for this
				// type.
				if (WirelessConnTypeCBox.SelectedIndex == 0) {
					beforePasswd = beforePasswd + WirelessIPAddControl.Text + ",";
				} else {
					beforePasswd = beforePasswd + WirelessGatewayControl.Text + ",";
				}
					
				beforePasswd = beforePasswd +  WirelessDnsControl.Text + "," + WirelessTargetMACTBox.Text + ",";
					
				
				
				string afterPasswd;
				// The leading comma closes the password field. The fourth field is
				// WirelessNetworkMode as last set by the IP radio handler.
				afterPasswd = "," + WirelessCountryCBox.Text + "," + WirelessRoamingTBox.Text + "," + WirelessNetworkMode + ",";
				
				// Type 0 sends 1 and type 1 sends 3. Any other index appends nothing, which shifts
				// every later field one place left.
				if (WirelessConnTypeCBox.SelectedIndex == 0)
				{
					afterPasswd = afterPasswd + "1" + ",";
				} else if (WirelessConnTypeCBox.SelectedIndex == 1) {
					afterPasswd = afterPasswd + "3" + ",";//STA
				}
				
				// The two Auto entries added by the country handler are sent as 0 and 35. Any
				// other entry is sent as its own text.
				if (WirelessChanCBox.Text == "Auto(2.4G)") {
					afterPasswd = afterPasswd + "0" + ",";
				} else if (WirelessChanCBox.Text == "Auto(5G)") {
					afterPasswd = afterPasswd + "35" + ",";
				} else {
					afterPasswd = afterPasswd + WirelessChanCBox.Text + ",";
				}
				
				
				
				afterPasswd = afterPasswd + WirelessModeCBox.SelectedIndex + ",";
				// For type 0, every index above 0 is sent one higher, so index 2 goes out as 3.
				// Type 0 therefore never sends 1, while type 1 sends its index unchanged.
				if (WirelessConnTypeCBox.SelectedIndex == 0) {
					if (WirelessSecurityCBox.SelectedIndex == 0) {
						afterPasswd = afterPasswd + WirelessSecurityCBox.SelectedIndex + ",";
					} else {
						afterPasswd = afterPasswd + (WirelessSecurityCBox.SelectedIndex+1) + ",";
					}
					
				} else {
					afterPasswd = afterPasswd + WirelessSecurityCBox.SelectedIndex + ",";
				}
				
				
				
				// The algorithm index is sent as is, and the EAP type index is sent one higher, so
				// the first EAP type goes out as 1.
				afterPasswd = afterPasswd + WirelessAlgorithmCBox.SelectedIndex + "," + (WirelessEAPTypeCBox.SelectedIndex+1) + ",";
				// Both layouts fill the same number of slots. With an anonymous ID the record
				// reads ",,pw,anon" and the ID slot is left empty; without one it reads "id,pw,"
				// and the slot after the password is left empty.
				if (WirelessEAPTypeCBox.SelectedIndex == 0) {
					if (WirelessAnonymousIDChkBox.Checked) {
						afterPasswd = afterPasswd + "," + WirelessEAPPWTBox.Text + "," + WirelessAnonymousIDTBox.Text;
					} else {
						afterPasswd = afterPasswd + WirelessEAPIDTBox.Text + "," + WirelessEAPPWTBox.Text + ",";
					}
				} else {
					afterPasswd = afterPasswd + WirelessEAPIDTBox.Text + "," + WirelessEAPPWTBox.Text + ",";
				}
				
				// The hidden-SSID flag is sent as 1 when checked. The CA flag is inverted: a
				// checked box sends 0 and an unchecked box sends 1.
				if (WirelessHiddenSSIDChkBox.Checked) {
					afterPasswd = afterPasswd + ",1";
				} else {
					afterPasswd = afterPasswd + ",0";
				}
				
				//add CACheck;
				if (WirelessCACheckBox.Checked) {
					afterPasswd = afterPasswd + ",0";
				} else {
					afterPasswd = afterPasswd + ",1";
				}
				
				//add Finished;
				afterPasswd = afterPasswd + "\r\n";

				// The length counts characters plus 2 and is stored low byte first. For 300 that
				// gives 44 in byte 1 and 1 in byte 2. For ASCII text the character counts equal
				// the encoded byte counts used in the copies below.
				LoketHeader_Write[1] = (byte)((beforePasswd.Length + PasswdArr.Length + afterPasswd.Length +2)%256);
                LoketHeader_Write[2] = (byte)((beforePasswd.Length + PasswdArr.Length + afterPasswd.Length +2)/256);
				// Bytes 11, 13 and LOKET_HEADER_LENGTH are written on every save because the same
				// LoketHeader_Write buffer is shared and may hold values from earlier use.
				LoketHeader_Write[11] = (byte)(IOMode);
				LoketHeader_Write[LOKET_HEADER_LENGTH] = 0x53;
				LoketHeader_Write[13] = 0x04;
				
				// The buffer holds the header bytes ahead of the payload.
				byte[] packet = new byte[LoketHeader_Write.Length+beforePasswd.Length+PasswdArr.Length+afterPasswd.Length];
				
				// The whole header buffer is copied, including the byte at LOKET_HEADER_LENGTH, so
				// the payload starts at LoketHeader_Write.Length.
				Array.Copy(LoketHeader_Write, 0, packet, 0, LoketHeader_Write.Length);
				// The parts go back to back in a fixed order: header, beforePasswd, raw password bytes,
				// then afterPasswd. Each offset is the sum of the lengths before it.
				Array.Copy(System.Text.Encoding.ASCII.GetBytes(beforePasswd),0,packet,LoketHeader_Write.Length, beforePasswd.Length);
				Array.Copy(PasswdArr,0,packet,LoketHeader_Write.Length+beforePasswd.Length, PasswdArr.Length);
				Array.Copy(System.Text.Encoding.ASCII.GetBytes(afterPasswd),0,packet,LoketHeader_Write.Length+beforePasswd.Length+PasswdArr.Length, afterPasswd.Length);

				// A serial link writes to the port and a socket link sends over the socket. With no
				// link nothing is sent.
				if (connectState == (int)ConnectType.ConnectSerial)
				{
					serialPort.Write(packet,0,packet.Length);
				} else if (connectState == (int)ConnectType.ConnectSocket)
				{
					mainSock.Send(packet);
				}
				
			} catch (Exception ex) {
				// Exceptions from the port or socket write, such as a closed port, surface here
				// with their own text.
				ShowMessageBox(ex.Message, "Wireless Save Error");
			}
		}
		/// <summary>
		/// Loading does nothing of its own and hands off to InfoReLoad.
		/// </summary>
		private void WirelessLoadBtn_Click(object sender, EventArgs e)
		{
			InfoReLoad();
		}
		/// <summary>
		/// Shared by the static and DHCP radio buttons, so it reads WirelessStaticRBtn rather than
		/// the sender.
		/// </summary>
		void ipRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (WirelessStaticRBtn.Checked)
			{
				WirelessIPAddControl.Enabled = true;
				WirelessSubnetmaskControl.Enabled = true;
				WirelessDnsControl.Enabled = true;
				// The gateway stays disabled for connection type 0 because the save sends the
				// device IP in that slot.
				if (WirelessConnTypeCBox.SelectedIndex == 0) {
					WirelessGatewayControl.Enabled = false;
				} else {
					WirelessGatewayControl.Enabled = true;
				}
				// WirelessNetworkMode is "0" for static and "1" for DHCP. It is written into the
				// fourth field of afterPasswd.
				WirelessNetworkMode = "0";
			}
			else
			{
				// With DHCP all address controls are disabled, but their values are still read and
				// sent by the save.
				WirelessIPAddControl.Enabled = false;
				WirelessSubnetmaskControl.Enabled = false;
				WirelessDnsControl.Enabled = false;
				WirelessGatewayControl.Enabled = false;
				WirelessNetworkMode = "1";
			}
		}
		/// <summary>
		/// Commas are refused because the save joins fields with commas, so a comma inside a name
		/// would shift every later field.
		/// </summary>
		void SSIDTBox_TextChanged(object sender, EventArgs e)
		{
			TextBox myTextBox = (TextBox)sender;
			
			Regex regex01 = new Regex(",");

			try
			{
				
				// Clearing the box below raises this event again with empty text. The empty branch
				// makes that second pass do nothing.
				if ( myTextBox.Text == "")
				{
				}
				
				else if (regex01.IsMatch(myTextBox.Text))
				{
					MessageBoxEx.Show(this, "Cannot enter ',' ", "ERROR");
					myTextBox.Text = "";
				}
				
				
			}
			
			catch 
			{
				// Any exception simply clears the box, with no message.
				myTextBox.Text = "";
			}
		}
		/// <summary>
		/// The ASCII checkbox is hidden first and shown again only for type 1 index 1. That box is
		/// read by the WEP branch of the save. Index -1, left after the list is cleared, matches no
		/// branch and changes nothing.
		/// </summary>
		void WirelessSecurityCBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			WirelessSecurityKeyASCIIChkBox.Visible = false;
			
			// In the type 0 list, indices 3 and up show the EAP panel in place of a password, and
			// indices 1 and 2 enable the password and the algorithm.
			if (WirelessConnTypeCBox.SelectedIndex == 0) {
				if (WirelessSecurityCBox.SelectedIndex == 0)
				{
					WirelessAlgorithmCBox.Enabled = false;
					EnterPanel.Visible = false;
					WirelessPasswdTBox.Enabled = false;
					WirelessSecurityKeyChkBox.Enabled = false;
				}
				else if (WirelessSecurityCBox.SelectedIndex >= 3)
				{
					EnterPanel.Visible = true;
					WirelessPasswdTBox.Enabled = false;
					WirelessSecurityKeyChkBox.Enabled = false;
					WirelessAlgorithmCBox.Enabled = false;
				}
				else if (WirelessSecurityCBox.SelectedIndex >= 1)
				{
					WirelessAlgorithmCBox.Enabled = true;
					EnterPanel.Visible = false;
					WirelessPasswdTBox.Enabled = true;
					WirelessSecurityKeyChkBox.Enabled = true;
				}				
			} else if (WirelessConnTypeCBox.SelectedIndex == 1) {
				// In the type 1 list, the EAP threshold is 4. Indices 1 to 3 take a password, and
				// the algorithm box stays disabled for every index.
				if (WirelessSecurityCBox.SelectedIndex == 0)
				{
					WirelessAlgorithmCBox.Enabled = false;
					EnterPanel.Visible = false;
					WirelessPasswdTBox.Enabled = false;
					WirelessSecurityKeyChkBox.Enabled = false;
				}
				else if (WirelessSecurityCBox.SelectedIndex >= 4)
				{
					EnterPanel.Visible = true;
					WirelessPasswdTBox.Enabled = false;
					WirelessSecurityKeyChkBox.Enabled = false;
					WirelessAlgorithmCBox.Enabled = false;
				}
				else if (WirelessSecurityCBox.SelectedIndex >= 2)
				{
					WirelessAlgorithmCBox.Enabled = false;
					EnterPanel.Visible = false;
					WirelessPasswdTBox.Enabled = true;
					WirelessSecurityKeyChkBox.Enabled = true;
				}
				else if (WirelessSecurityCBox.SelectedIndex >= 1)
				{
					WirelessAlgorithmCBox.Enabled = false;
					EnterPanel.Visible = false;
					WirelessPasswdTBox.Enabled = true;
					WirelessSecurityKeyChkBox.Enabled = true;
					
					WirelessSecurityKeyASCIIChkBox.Visible = true;
				}
			}
		}
		/// <summary>
		/// Comma, single quote, double quote and space are refused. Only the first one found is
		/// reported, and the whole text is cleared, not just the character.
		/// </summary>
		void PasswdTBox_TextChanged(object sender, EventArgs e)
		{
			// Check input string for security reason;
			TextBox myTextBox = (TextBox)sender;
			
			Regex regex01 = new Regex(",");
			Regex regex02 = new Regex("'");
			Regex regex03 = new Regex("\"");
			Regex regex04 = new Regex(" ");

			try
			{
				
				// Clearing the box re-enters this handler with empty text, which stops here.
				if ( myTextBox.Text == "")
				{
				}
				
				else if (regex01.IsMatch(myTextBox.Text))
				{
					MessageBoxEx.Show(this, "Cannot enter ',' ", "ERROR");
					myTextBox.Text = "";
				}
				
				else if (regex02.IsMatch(myTextBox.Text))
				{
					MessageBoxEx.Show(this, "Cannot enter ' ", "ERROR");
					myTextBox.Text = "";
				}
				
				else if (regex03.IsMatch(myTextBox.Text))
				{
					MessageBoxEx.Show(this, "Cannot enter \" ", "ERROR");
					myTextBox.Text = "";
				}
				
				else if (regex04.IsMatch(myTextBox.Text))
				{
					MessageBoxEx.Show(this, "Cannot enter ' ' ", "ERROR");
					myTextBox.Text = "";
				}
				
			}
			
			catch 
			{
				myTextBox.Text = "";
			}

		}
		/// <summary>
		/// Checking the box shows the password in plain text, and unchecking it masks it again.
		/// </summary>
		void WirelessSecurityKeyChkBox_CheckedChanged(object sender, EventArgs e)
		{
			if (WirelessSecurityKeyChkBox.Checked)
			{
				WirelessPasswdTBox.UseSystemPasswordChar = false;
			} else {
				WirelessPasswdTBox.UseSystemPasswordChar = true;
			}
			
		}
		/// <summary>
		/// Each connection type uses its own security list, so switching types replaces the list
		/// and enables or disables the controls that only apply to one type.
		/// </summary>
		void WirelessConnTypeCBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (WirelessConnTypeCBox.SelectedIndex == 0)
			{
				WirelessDhcpRBtn.Enabled = true;
				
				WirelessGatewayControl.Enabled = false;
				
				WirelessAPScanBtn.Visible = false;
				WirelessTargetSSIDTBox.Enabled = false;
				WirelessTargetMACTBox.Enabled = false;
				WirelessSecurityCBox.Enabled = true;
				InfraWarLabel.Visible = false;
				
				WirelessChanCBox.Enabled = true;
				
				WirelessAlgorithmCBox.Enabled = true;
				
				// Setting index 0 after the refill changes the selection from -1, which raises the
				// security box's SelectedIndexChanged event. That event runs after the connection
				// type has already changed.
				WirelessSecurityCBox.Items.Clear();
				WirelessSecurityCBox.Items.AddRange (SecuritySoftap_Text);
				WirelessSecurityCBox.SelectedIndex = 0;
				
				WirelessModeCBox.Enabled = true;
				
				WirelessHiddenSSIDChkBox.Enabled = true;
				
			} else {
				WirelessDhcpRBtn.Enabled = true;
				
				// The channel and security texts are saved before any list changes, so they can be
				// selected again afterwards.
				String tempStr = WirelessChanCBox.Text;
				
				if (WirelessDhcpRBtn.Checked)
				{
					WirelessGatewayControl.Enabled = false;
				} else {
					WirelessGatewayControl.Enabled = true;
				}
				
				WirelessAPScanBtn.Visible = true;
				WirelessTargetSSIDTBox.Enabled = true;
				WirelessTargetMACTBox.Enabled = true;
				InfraWarLabel.Visible = true;
				
				String tempStr2 = WirelessSecurityCBox.Text;
				
				WirelessSecurityCBox.Items.Clear();
				WirelessSecurityCBox.Items.AddRange (Security_Text);
				
				
				// The previous security text is looked up in the new list. If it is not there, the
				// freshly cleared list stays with nothing selected.
				WirelessSecurityCBox.SelectedItem = tempStr2;
				
				WirelessAlgorithmCBox.Enabled = false;
				
				WirelessChanCBox.Enabled = false;
				
				WirelessModeCBox.Enabled = false;
				
				// The channel list is not rebuilt here. If the saved text is missing, selection
				// falls back to the first entry, which is an Auto entry when the country handler
				// built the list.
				WirelessChanCBox.SelectedItem = tempStr;
				if (WirelessChanCBox.SelectedItem == null)
				{
					WirelessChanCBox.SelectedIndex = 0;
				}
				
				// Type 1 forces this mode and disables the mode box. The save still sends
				// WirelessModeCBox.SelectedIndex for it.
				WirelessModeCBox.SelectedItem = ("802.11 a/b/g/n");

				WirelessHiddenSSIDChkBox.Enabled = false;
			}
			
		}
		/// <summary>
		/// Opens the scan dialog modally, placed 100 pixels right of and below the main form.
		/// </summary>
		void WirelessAPScanBtn_Click(object sender, EventArgs e)
		{
			aPScanForm = new LanviRa.APScanForm();
			
			// Pass parent location;
			Point parentLocation = this.Location;
			
			aPScanForm.StartPosition = FormStartPosition.Manual;
			aPScanForm.Location = new Point(parentLocation.X + 100,parentLocation.Y + 100);
			
			// Only OK copies the result: the AP name, the MAC and a security name. The security
			// name changes the selection only if it matches an item in the current list.
			if (aPScanForm.ShowDialog() == DialogResult.OK) {
				WirelessTargetSSIDTBox.Text = aPScanForm.PassValue[0];
				WirelessTargetMACTBox.Text = aPScanForm.PassValue[1];
				WirelessSecurityCBox.SelectedItem = aPScanForm.PassValue[2];
			}
			// The dialog is disposed on every path after ShowDialog returns, including Cancel.
			aPScanForm.Dispose();
		}
		/// <summary>
		/// Rebuilds the channel list for the chosen country. A country in none of the groups below
		/// leaves the list empty, and the save then sends the box's text as the channel.
		/// </summary>
		void WirelessCountryCBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			String tempStr = WirelessChanCBox.Text;
			WirelessChanCBox.Items.Clear();
			
			if ((WirelessCountryCBox.Text == "EU")
			    ||(WirelessCountryCBox.Text == "IL")
			    ||(WirelessCountryCBox.Text == "IN")
			    ||(WirelessCountryCBox.Text == "MY")
			    ||(WirelessCountryCBox.Text == "PH")
			    ||(WirelessCountryCBox.Text == "TH")
			    ||(WirelessCountryCBox.Text == "ZA"))
			{
				// Mode index 4 or below, including -1 with no mode chosen, lists 2.4G channels.
				// Index 5 lists 5G channels, and index 6 and above lists both bands, each headed
				// by its Auto entry.
				if (WirelessModeCBox.SelectedIndex <= 4)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_EU);
					
					// Keeps the previous channel if the new list contains it. Otherwise it picks
					// index 0, the first Auto entry.
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex == 5)
				{
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_EU);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex >= 6)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_EU);
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_EU);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
			}
			
			else if ((WirelessCountryCBox.Text == "KR")
			         ||(WirelessCountryCBox.Text == "CN")
			         ||(WirelessCountryCBox.Text == "AU")
			         ||(WirelessCountryCBox.Text == "NZ")
			         ||(WirelessCountryCBox.Text == "SG"))
			{
				// KR, CN, AU, NZ and SG share the KR channel tables. They follow the same mode
				// split and keep-or-fall-back rule.
				if (WirelessModeCBox.SelectedIndex <= 4)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_KR);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex == 5)
				{
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_KR);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex >= 6)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_KR);
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_KR);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
			}
			
			else if (WirelessCountryCBox.Text == "JP")
			{
				// JP uses its own tables with the same three mode cases.
				if (WirelessModeCBox.SelectedIndex <= 4)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_JP);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex == 5)
				{
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_JP);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex >= 6)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_JP);
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_JP);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
			}
			
			else if ((WirelessCountryCBox.Text == "US")
			         ||(WirelessCountryCBox.Text == "BR")
			         ||(WirelessCountryCBox.Text == "CA"))
			{
				// US, BR and CA share the US tables.
				if (WirelessModeCBox.SelectedIndex <= 4)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_US);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex == 5)
				{
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_US);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex >= 6)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_US);
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_US);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
			}
			
			else if (WirelessCountryCBox.Text == "ID")
			{
				// ID has tables of its own.
				if (WirelessModeCBox.SelectedIndex <= 4)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_ID);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex == 5)
				{
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_ID);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex >= 6)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_ID);
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_ID);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
			}
			
			else if (WirelessCountryCBox.Text == "RU")
			{
				// RU has tables of its own.
				if (WirelessModeCBox.SelectedIndex <= 4)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_RU);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex == 5)
				{
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_RU);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex >= 6)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_RU);
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_RU);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
			}
			
			
			else if (WirelessCountryCBox.Text == "TW")
			{
				// TW has tables of its own.
				if (WirelessModeCBox.SelectedIndex <= 4)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_TW);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex == 5)
				{
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_TW);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
				else if (WirelessModeCBox.SelectedIndex >= 6)
				{
					WirelessChanCBox.Items.Add("Auto(2.4G)");
					WirelessChanCBox.Items.AddRange(Channel_24_Text_TW);
					WirelessChanCBox.Items.Add("Auto(5G)");
					WirelessChanCBox.Items.AddRange(Channel_5_Text_TW);
					
					WirelessChanCBox.SelectedItem = tempStr;
					if (WirelessChanCBox.SelectedItem == null)
					{
						WirelessChanCBox.SelectedIndex = 0;
					}
				}
			}
			
		}
	}
}
