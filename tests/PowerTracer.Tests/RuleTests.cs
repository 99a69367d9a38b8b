/*
 * Checks two rules through private methods called by name: Decode and Encode of the meter's packed
 * 16-bit current, and Open_set_file for a 28-line settings file whose out-of-range lines fall back
 * to defaults while valid lines are kept. Both tests start a window with a plugged meter.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PowerTracer.Tests
{
    /// <summary>
    /// Rules that the jobs rest on: the packed current of the meter and the log files, and the
    /// checks of a loaded settings file.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void The_packed_current_decodes_and_encodes_every_decade_and_clamps_at_10_A()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start(false);
            Func<ushort, double> decode = raw => (double)App.Call(form, "Decode", raw);
            Func<double, ushort> encode = value => (ushort)App.Call(form, "Encode", value);
            // Fixed pairs pin the format: 0 decodes to 0 A, 0x0FFF to 10 A, and 25 A encodes to
            // 2000.
            Assert.Equal(3.0, decode(0x1FA0), 12);
            Assert.Equal(9692, encode(0.05));
            Assert.Equal(0.0, decode(0));
            Assert.Equal(10.0, decode(0x0FFF));
            Assert.Equal(2000, encode(25));
            // Two decimals of the mantissa are kept in each decade.
            for (int e = 0; e <= 9; e++)
            {
                double scale = Math.Pow(10, e);
                // The top four bits hold the decade, e.g. 0.0725 (e = 2) encodes with 2 there.
                Assert.Equal(e, encode(7.25 / scale) >> 12);
                Assert.Equal(7.25, decode(encode(7.25 / scale)) * scale, 9);
                // A negative value comes back between -7.26 and -7.25, so its rounding may move by
                // one step of 0.01.
                Assert.InRange(decode(encode(-7.25 / scale)) * scale, -7.2600001, -7.2499999);
            }
            App.Quit(form);
        }

        [Fact]
        public void A_settings_file_with_values_out_of_range_takes_the_defaults_for_those_lines()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            // Every line starts as 1 so only the lines set below are out of range; 1 is kept where
            // it fits, as combo_Current_log index 1 shows.
            string[] lines = Enumerable.Repeat("1", 28).ToArray();
            lines[0] = "12";                  // time base
            lines[2] = "40";                  // current scale
            lines[17] = "500";                // zero position
            lines[19] = "11";                 // current trigger level
            lines[22] = "2000";               // trigger position
            lines[25] = "15";                 // sample rate
            lines[26] = "/no/such/folder";    // data folder
            lines[27] = "1";                  // logger mode
            string file = App.Temp(".psset");
            File.WriteAllLines(file, lines);
            App.Call(form, "Open_set_file", file);
            // Time base 12 falls back to 3, current scale 40 to 10, current trigger level 11 to 0
            // and sample rate 15 to index 0.
            Assert.Equal(3, App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex);
            Assert.Equal(10, App.Ctl<ComboBox>(form, "combo_Current").SelectedIndex);
            Assert.Equal(1, App.Ctl<ComboBox>(form, "combo_Current_log").SelectedIndex);
            Assert.Equal(0, App.Ctl<TrackBar>(form, "trackBar_Left").Value);
            Assert.Equal(0, App.Member<double>(form, "Trigger_Set", "Cur_Amp"));
            Assert.Equal(500, App.Ctl<TrackBar>(form, "trackBar_Top").Value);
            Assert.Equal(0, App.Ctl<ComboBox>(form, "combo_Sa").SelectedIndex);
            // A folder that does not exist is replaced by Data under App.Folder; backslashes are
            // swapped so the compare works on either separator.
            Assert.Equal(Path.Combine(App.Folder, "Data"), App.Ctl<TextBox>(form, "textBox_path").Text.Replace('\\', '/'));
            // Logger mode 1 is in range and is kept.
            Assert.True(App.Get<bool>(form, "Test_Mode"));
            App.Quit(form);
        }
    }
}
