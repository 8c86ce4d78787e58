/*
 * Tests the page rules of a window that is shown but never connected, by setting controls directly
 * and checking what the handlers change. The DIO mode buttons enable and reset channel types and
 * level buttons, and the Advanced box warns before unlocking the gains. The serial interface
 * governs termination, the interval boxes clamp or refuse entries, and the operation mode limits
 * the data type.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LanviRa.Tests
{
    /// <summary>
    /// The rules of the I/O, serial and network pages, driven through their controls.
    /// </summary>
    public class PageRuleTests
    {
        [Fact]
        public void DioModes_ForceForbiddenTypesBackAndSetTheLevelButtons()
        {
            using (Ui ui = new Ui())
            {
                RadioButton[] io = ui.Get<RadioButton[]>("io_type_io_rbtn");
                RadioButton[] counter = ui.Get<RadioButton[]>("io_type_counter_rbtn");
                RadioButton[] pwm = ui.Get<RadioButton[]>("io_type_pwm_rbtn");
                RadioButton[] low = ui.Get<RadioButton[]>("do_value_low_rbtn");
                // Counter on channel 1 and PWM on channel 4 are set first, to see which survive
                // each mode change.
                counter[0].Checked = true;
                pwm[3].Checked = true;

                // In half mode, the test expects channel 1 to keep its counter and channel 4's PWM
                // box to stay usable. The low-level button should be enabled on channel 3 but not
                // on channel 1 or 4.
                ui.Get<RadioButton>("dio_mode_half_rbtn").Checked = true;
                Assert.False(counter[2].Enabled);
                Assert.False(pwm[0].Enabled);
                Assert.True(counter[0].Checked);
                Assert.False(low[0].Enabled);
                Assert.True(low[2].Enabled);
                Assert.False(low[3].Enabled);
                Assert.True(ui.Get<TextBox[]>("dio_pwmhigh_tbox")[3].Enabled);

                // DI mode forces channel 4 back from PWM to plain I/O.
                ui.Get<RadioButton>("dio_mode_di_rbtn").Checked = true;
                Assert.True(io[3].Checked);
                Assert.True(counter[3].Enabled);
                Assert.False(low[3].Enabled);

                // DO mode forces channel 1 back to I/O, enables all PWM types and disables all
                // counter types.
                ui.Get<RadioButton>("dio_mode_do_rbtn").Checked = true;
                Assert.True(io[0].Checked);
                Assert.True(low[0].Enabled);
                Assert.False(ui.Get<Button[]>("dio_counter_btn")[0].Enabled);
                Assert.True(pwm.All(b => b.Enabled) && counter.All(b => !b.Enabled));
            }
        }

        [Fact]
        public void CounterReset_ClearsOnlyItsChannel()
        {
            using (Ui ui = new Ui())
            {
                Label[] labels = ui.Get<Label[]>("dio_counter_label");
                // Both labels are preset, so a reset that touched channel 1 would show.
                labels[0].Text = "7";
                labels[1].Text = "9";
                ui.Get<RadioButton[]>("io_type_counter_rbtn")[1].Checked = true;

                ui.Get<Button[]>("dio_counter_btn")[1].PerformClick();

                Assert.Equal("7", labels[0].Text);
                Assert.Equal("0", labels[1].Text);
            }
        }

        [Fact]
        public void AiAdvanced_WarnsBeforeUnlockingTheGains()
        {
            using (Ui ui = new Ui())
            {
                CheckBox advanced = ui.Get<CheckBox>("ai_advanced_chkbox");
                advanced.Checked = true;
                // The warning is a dialog, so the test waits until Ui's timer records and closes
                // it; the gains are unlocked after it.
                Assert.True(ui.Until(() => ui.Captions.Count > 0));
                Assert.Equal("Warning!", ui.Captions.Single());
                Assert.All(ui.Get<ComboBox[]>("ai_gain_combobox"), c => Assert.True(c.Enabled));

                advanced.Checked = false;
                // Pumping gives a second warning time to appear, and none should.
                ui.Pump(200);
                Assert.Single(ui.Captions);
                Assert.All(ui.Get<ComboBox[]>("ai_gain_combobox"), c => Assert.False(c.Enabled));
            }
        }

        [Fact]
        public void SerialAndUsbPages_ModbusDeviceIdAndTermination()
        {
            using (Ui ui = new Ui())
            {
                ui.Get<RadioButton>("serial_mode_modbus_rbtn").Checked = true;
                Assert.True(ui.Get<TextBox>("serial_deviceid_tbox").Enabled);
                ui.Get<RadioButton>("serial_mode_rawdata_rbtn").Checked = true;
                Assert.False(ui.Get<TextBox>("serial_deviceid_tbox").Enabled);
                ui.Get<RadioButton>("usb_mode_modbus_rbtn").Checked = true;
                Assert.True(ui.Get<TextBox>("usb_deviceid_tbox").Enabled);

                ComboBox serialInterface = ui.Get<ComboBox>("serial_interface_combobox");
                RadioButton on = ui.Get<RadioButton>("serial_termination_on_rbtn");
                // Termination is switched on under interface 1. Interface 0 must then turn it off
                // and disable it, and interface 2 must enable it again.
                serialInterface.SelectedIndex = 1;
                on.Checked = true;
                serialInterface.SelectedIndex = 0;
                Assert.True(ui.Get<RadioButton>("serial_termination_off_rbtn").Checked);
                Assert.False(on.Enabled);
                serialInterface.SelectedIndex = 2;
                Assert.True(on.Enabled);
            }
        }

        [Fact]
        public void IntervalBoxes_RefuseValuesOutsideTheirRange()
        {
            using (Ui ui = new Ui())
            {
                TextBox serial = ui.Get<TextBox>("serial_interval_tbox");
                TextBox network = ui.Get<TextBox>("NetworkDataSendIntervalTBox");
                // For the serial interval, 1000 is kept and 29 is raised to 30. An empty box keeps
                // 30, and "x" is reverted as it is typed, without Leave.
                serial.Text = "1000";
                Ui.Leave(serial);
                Assert.Equal("1000", serial.Text);
                serial.Text = "29";
                Ui.Leave(serial);
                Assert.Equal("30", serial.Text);
                serial.Text = "";
                Ui.Leave(serial);
                Assert.Equal("30", serial.Text);
                serial.Text = "x";
                Assert.Equal("30", serial.Text);

                // For the network interval, 1001 is replaced by 50 and "-" is refused as it is
                // typed.
                network.Text = "1001";
                Ui.Leave(network);
                Assert.Equal("50", network.Text);
                network.Text = "-";
                Assert.Equal("50", network.Text);

                // Ui records the Interval dialogs these entries raise, and four are expected.
                Assert.True(ui.Until(() => ui.Captions.Count == 4));
                Assert.All(ui.Captions, c => Assert.Equal("Interval", c));
            }
        }

        [Fact]
        public void NetworkOperationMode_ResetsDataTypeWhereItIsNotAllowed()
        {
            using (Ui ui = new Ui())
            {
                ComboBox mode = ui.Get<ComboBox>("NetworkOperationModeCBox");
                ComboBox dataType = ui.Get<ComboBox>("NetworkDataTypeCBox");
                // Data type 1, chosen under mode 2, is reset to 0 when mode 3 is chosen.
                mode.SelectedIndex = 2;
                dataType.SelectedIndex = 1;
                mode.SelectedIndex = 3;
                Assert.Equal(0, dataType.SelectedIndex);
            }
        }
    }
}
