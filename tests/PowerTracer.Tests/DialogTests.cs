/*
 * Tests the Options and Help menus and the Battery tool by calling the form's menu handlers
 * directly. Each modal dialog is answered through App.Answer, which must be set up before the
 * handler that opens the dialog is called. Each test reads the effects from MainForm's static
 * charts and labels, from PT_Config and from the form's private fields. Every test starts a fresh
 * window with App.Start and ends it with App.Quit, so no timer or worker thread carries over to
 * the next test.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PowerTracer_Reg;
using Xunit;

namespace PowerTracer.Tests
{
    /// <summary>
    /// The dialogs that the menus open.
    /// </summary>
    public class DialogTests
    {
        [Fact]
        public void Curve_settings_apply_to_the_curves_at_once_and_at_the_next_start()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            try
            {
                App.Answer(dialog =>
                {
                    // Width index 2 shows up as a BorderWidth of 3, and refresh index 4 as a
                    // refresh_rate of 5, as the asserts below check.
                    App.Get<ComboBox>(dialog, "combo_VoltageW").SelectedIndex = 2;
                    App.Get<Button>(dialog, "button_VoltageC").BackColor = Color.Red;
                    App.Get<ComboBox>(dialog, "combo_Refresh").SelectedIndex = 4;
                    App.Click(dialog, "OK");
                });
                App.Call(form, "Menu_Option_Display_Click", null, EventArgs.Empty);
                // On OK the settings reach both charts and the voltage label at once, without a
                // restart.
                Assert.Equal(3, MainForm.Main_Chart.Series[0].BorderWidth);
                Assert.Equal(Color.Red.ToArgb(), MainForm.Main_Chart_log.Series[0].Color.ToArgb());
                Assert.Equal(Color.Red.ToArgb(), MainForm.Label_Voltage.ForeColor.ToArgb());
                Assert.Equal(5, PT_Config.refresh_rate);

                // Cancel must drop the width change, so the width stays at 3.
                App.Answer(dialog =>
                {
                    App.Get<ComboBox>(dialog, "combo_VoltageW").SelectedIndex = 0;
                    App.Click(dialog, "Cancel");
                });
                App.Call(form, "Menu_Option_Display_Click", null, EventArgs.Empty);
                Assert.Equal(3, MainForm.Main_Chart.Series[0].BorderWidth);
                App.Quit(form);

                // Start deletes ini.psset, so the values seen after the restart can only come from
                // the registry keys reset in the finally block.
                form = App.Start();
                Assert.Equal(3, MainForm.Main_Chart_log.Series[0].BorderWidth);
                Assert.Equal(Color.Red.ToArgb(), MainForm.Main_Chart.Series[0].Color.ToArgb());
            }
            finally
            {
                // Resets the registry keys so that later tests start with the default curves.
                foreach (string name in new[] { "VoltageW", "VoltageC", "RefreshRate" })
                    RegeditKey.Write_Reg(name, "0");
                App.Quit(form);
            }
        }

        /// <summary>
        /// Opens the calibration dialog, presses Calibrate, reads the result label and closes the
        /// dialog. Cal_ON is set only while the dialog is open.
        /// </summary>
        static string Calibrate(MainForm form)
        {
            string result = null;
            App.Answer(dialog =>
            {
                App.Click(dialog, "Calibrate");
                result = App.Get<Label>(dialog, "label_Result").Text;
                Assert.True(PT_Config.Cal_ON);
                App.Click(dialog, "Close");
            });
            App.Call(form, "Menu_Option_Cal_Click", null, EventArgs.Empty);
            Assert.False(PT_Config.Cal_ON);
            return result;
        }

        [Fact]
        public void Calibration_reports_whether_the_meter_acknowledged()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Call(form, "Menu_Start_Click", null, EventArgs.Empty);
            Assert.Equal("Calibration done.", Calibrate(form));
            // The run started before the calibration is stopped once the calibration is done.
            Assert.Equal(0, App.Get<int>(form, "Test_status"));
            // Clearing the samples variable leaves the next calibration with no meter to answer
            // it.
            App.Unplug();
            Assert.Equal("Calibration failed: the meter did not answer.", Calibrate(form));
            App.Quit(form);
        }

        [Fact]
        public void About_shows_the_serial_and_firmware_of_the_meter()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            string text = null;
            App.Answer(dialog => { text = App.Texts(dialog); App.Click(dialog, "OK"); });
            App.Call(form, "Menu_Help_About_Click", null, EventArgs.Empty);
            // The About text is built from what the opened meter reports.
            Assert.Contains("Serial number: PT000127", text);
            Assert.Contains("Firmware: 01.0.5", text);
            App.Quit(form);
        }

        [Fact]
        public void Battery_life_is_the_capacity_over_the_measured_average_current()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Call(form, "Menu_Start_Click", null, EventArgs.Empty);
            // Waits until the running measurement has taken in the 0.25 A samples, so that the
            // battery tool has an average to divide by.
            Assert.True(App.Until(() => PT_Config.Current_Trans > 0.2499, 5000));
            App.Call(form, "Menu_Tool_Batt_Click", null, EventArgs.Empty);
            Form battery = Application.OpenForms.OfType<PowerScope.Battery>().Single();
            Label result = App.Get<Label>(battery, "label_Result");
            // With the capacity box still empty, Calculate only asks for a capacity.
            App.Click(battery, "Calculate");
            Assert.Equal("Enter the battery capacity in mAh.", result.Text);
            App.Get<TextBox>(battery, "textBox_Capacity").Text = "1000";
            App.Click(battery, "Calculate");
            // 1000 mAh / 250 mA = 4.00 h.
            Assert.Equal("Average current: 250.000 mA\nBattery life: 4.00 h", result.Text);
            battery.Close();
            App.Quit(form);
        }

        [Fact]
        public void Help_and_the_logo_hand_their_web_pages_to_the_system_browser()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            foreach (string link in new[] { "Menu_Help_Help", "SSlogo" })
            {
                // No browser here, so the shell's refusal shows that the click reached Process.Start.
                Exception refused = Assert.ThrowsAny<Win32Exception>(() => App.Get<ToolStripItem>(form, link).PerformClick());
                // The stack trace ties the refusal to this item's own click handler.
                Assert.Contains("Process.Start", refused.StackTrace);
                Assert.Contains(link + "_Click", refused.StackTrace);
            }
            App.Quit(form);
        }
    }
}
