/*
 * Exercises the analyzer window against a meter fed from sample lines such as "4000 0.25", which
 * the readouts show as 4.000V and 250.00mA. Each test starts a MainForm through App, calls its
 * private event handlers by name as the UI would, and reads private fields and controls back by
 * name. Run is the shared setup: it fixes the three scales and waits for a full 2000-point current
 * frame, so later asserts see settled values. Tests end a run either with Stop or by waiting for
 * Test_status to reach 0, and every test ends with App.Quit.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace PowerTracer.Tests
{
    /// <summary>
    /// The meter connection and the analyzer, with a meter that measures 3.3 V and 250 mA.
    /// </summary>
    public class MeterTests
    {
        /// <summary>
        /// Fires the status timer handler once by hand, so connection status reaches the status
        /// bar, LED and Start button only at points the test chooses.
        /// </summary>
        static void Tick(MainForm form)
        {
            App.Call(form, "Status_TIM_Tick", null, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the analyzer and waits until the averages have seen the samples.
        /// </summary>
        static MainForm Run(params string[] samples)
        {
            // With no samples given, one constant reading is plugged: 4000 and 0.25, shown as
            // 4.000V and 250.00mA.
            App.Plug(samples.Length > 0 ? samples : new[] { "4000 0.25" });
            MainForm form = App.Start();
            // Index 24 of the current scale gives a display factor K of 200, which the trigger
            // tests rely on as 0.1 * 200; fixing all three scales keeps the chart values the same
            // in every test that uses Run.
            App.Ctl<ComboBox>(form, "combo_Current").SelectedIndex = 24;
            App.Ctl<ComboBox>(form, "combo_Voltage").SelectedIndex = 9;
            App.Ctl<ComboBox>(form, "combo_Power").SelectedIndex = 26;
            App.Call(form, "Menu_Start_Click", null, EventArgs.Empty);
            // A current series of 2000 points marks one full frame, so waiting up to 5000 ms for
            // it means the readouts and averages have had samples to work on.
            Assert.True(App.Until(() => MainForm.Main_Chart.Series[1].Points.Count == 2000, 5000));
            return form;
        }

        /// <summary>
        /// A square wave: 100 samples of one reading, then 100 of the other.
        /// </summary>
        static string[] Square(string first, string second)
        {
            // With a trigger level set between the two readings, each switch from the first half
            // to the second gives one edge.
            return Enumerable.Repeat(first, 100).Concat(Enumerable.Repeat(second, 100)).ToArray();
        }

        /// <summary>
        /// Sets the trigger's source and edge, and its level by the right bar as a drag does.
        /// </summary>
        static void Arm(MainForm form, int source, int edge, int level)
        {
            App.Ctl<ComboBox>(form, "Combo_Trigger_Sig").SelectedIndex = source;
            App.Ctl<ComboBox>(form, "Combo_Trigger_Updown").SelectedIndex = edge;
            // Setting Value does not raise the Scroll event, so the scroll handler is called next
            // to copy the level into Trigger_Set.
            App.Ctl<TrackBar>(form, "trackBar_Right").Value = level;
            App.Call(form, "trackBar_Right_Scroll", null, EventArgs.Empty);
        }

        static void Stop(MainForm form)
        {
            App.Call(form, "Menu_Stop_Click", null, EventArgs.Empty);
        }

        [Fact]
        public void The_meter_is_found_then_lost_then_opened_again()
        {
            // The returned path is the samples file; deleting it later is how the test makes the
            // meter disappear.
            string samples = App.Plug("4000 0.25");
            MainForm form = App.Start();
            ToolStripLabel led = App.Ctl<ToolStripLabel>(form, "LED");
            Assert.Equal("Connected", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            Assert.Equal("PT000127", App.Ctl<ToolStripLabel>(form, "Menu_Device").Text);
            // The LED label shares its image with the green or gray picture box, so Assert.Same
            // tells which state is shown.
            Assert.Same(App.Ctl<PictureBox>(form, "LED_GREEN").Image, led.Image);

            File.Delete(samples);
            // Ticks while a meter check still polls start no second check beside it.
            int threads = Directory.GetDirectories("/proc/self/task").Length;
            for (int i = 0; i < 5; i++)
                Tick(form);
            // On Linux each entry of /proc/self/task is one thread; allowing at most two more
            // after five ticks fails if every tick adds its own polling thread.
            Assert.True(Directory.GetDirectories("/proc/self/task").Length - threads <= 2);
            // The check finishes apart from the tick, so the status field is polled for up to 5000
            // ms; 0 means a meter was known and is now gone.
            Assert.True(App.Until(() => App.Get<int>(form, "USB_Conn_Status") == 0, 5000));
            // One more tick copies the new status into the status text, device name, LED and Start
            // button.
            Tick(form);
            Assert.Equal("Connection lost", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            Assert.Equal("Unconnected", App.Ctl<ToolStripLabel>(form, "Menu_Device").Text);
            Assert.Same(App.Ctl<PictureBox>(form, "LED_GRAY").Image, led.Image);
            Assert.False(App.Ctl<ToolStripButton>(form, "Menu_Start").Enabled);

            // Writing the samples file back makes the meter reappear: this tick starts the check
            // and the tick after the wait shows the result.
            File.WriteAllLines(samples, new[] { "4000 0.25" });
            Tick(form);
            Assert.True(App.Until(() => App.Get<int>(form, "USB_Conn_Status") == 1, 5000));
            Tick(form);
            Assert.Equal("Connected", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            Assert.Equal("PT000127", App.Ctl<ToolStripLabel>(form, "Menu_Device").Text);
            Assert.True(App.Ctl<ToolStripButton>(form, "Menu_Start").Enabled);
            App.Quit(form);
        }

        [Fact]
        public void No_meter_plugged_in_shows_searching_and_nothing_to_start()
        {
            App.Unplug();
            MainForm form = App.Start();
            Assert.Equal("Searching...", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            // -1 is the state when no meter was ever found, distinct from the 0 reached after a
            // connection is lost.
            Assert.Equal(-1, App.Get<int>(form, "USB_Conn_Status"));
            Assert.False(App.Ctl<ToolStripButton>(form, "Menu_Start").Enabled);
            App.Quit(form);
        }

        [Fact]
        public void Losing_the_meter_stops_the_run()
        {
            MainForm form = Run();
            // Deleting the file named by PTDRIVER_SAMPLES mid-run must end the run within 8000 ms
            // and report the lost connection.
            File.Delete(Environment.GetEnvironmentVariable("PTDRIVER_SAMPLES"));
            Assert.True(App.Until(() => App.Get<int>(form, "Test_status") == 0, 8000));
            Assert.Equal("Connection lost", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            App.Quit(form);
        }

        [Fact]
        public void An_analyzer_run_shows_the_samples_in_readouts_and_curves()
        {
            MainForm form = Run();
            Assert.Equal(1, App.Get<int>(form, "Test_status"));
            // Readouts fill in after the run starts, so both are polled before the exact strings
            // are checked.
            Assert.True(App.Until(() => App.Text(form, "C_A") == "250.00mA" && App.Text(form, "label29") != "", 5000));
            Assert.Equal("250.00mA", App.Text(form, "C_R"));
            Assert.Equal("4.000V", App.Text(form, "V_R"));
            Assert.Equal("4.000V", App.Text(form, "V_A"));
            // 1.00W is 4.000V times 250.00mA.
            Assert.Equal("1.00W", App.Text(form, "P_R"));
            Assert.Equal("1.00W", App.Text(form, "P_A"));
            double k = App.Member<double>(form, "Current_Display", "K");
            // The last point of the frame is the current in amps times the current display's K.
            Assert.Equal(0.25 * k, MainForm.Main_Chart.Series[1].Points[1999].YValues[0], 6);
            // Charge and energy are the averages times the seconds of the run.
            Assert.True(App.Until(() => App.Get<long>(form, "Measure_time") >= 2
                && App.Get<double>(form, "Charge_Value") == 0.25 * App.Get<long>(form, "Measure_time"), 5000));
            // At 1 W the energy equals the seconds in Measure_time, e.g. 3 s gives energy 3 and
            // charge 0.75.
            Assert.Equal(App.Get<long>(form, "Measure_time"), App.Get<double>(form, "Energy_Value"));
            Stop(form);
            // Switching the charge unit after the stop reformats the charge readout in μAh.
            App.Ctl<RadioButton>(form, "radio_Charge2").Checked = true;
            Assert.EndsWith("μAh", App.Text(form, "CHARGE_R"));
            Assert.Equal(0, App.Get<int>(form, "Test_status"));
            Assert.True(App.Ctl<ToolStripButton>(form, "Menu_Start").Enabled);
            Assert.Equal("Stopped", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            App.Quit(form);
        }

        [Fact]
        public void Display_controls_set_time_base_scales_offset_channels_and_pan()
        {
            MainForm form = Run();
            ComboBox time = App.Ctl<ComboBox>(form, "combo_Time");
            // Index 4 of the time base is 2 ms/div at 50 kSa/s, and the time bar holds the negated
            // index, -4.
            time.SelectedIndex = 4;
            Assert.Equal("50kSa/s", App.Text(form, "label_Sa"));
            Assert.Equal("2ms/Div", App.Text(form, "label_Time"));
            Assert.Equal(-4, App.Ctl<TrackBar>(form, "trackBar_Time").Value);
            Stop(form);

            // After the run the thumb fills its track: dragging it leaves the view as it is.
            Axis x = MainForm.Main_Chart.ChartAreas[0].AxisX;
            Button thumb = App.Ctl<Button>(form, "button1");
            // Press at x 5, move to the target x and release there, all with the left button, as a
            // real drag of the pan thumb does.
            Action<int> drag = to =>
            {
                App.Call(form, "button1_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                App.Call(form, "button1_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, to, 5, 0));
                App.Call(form, "button1_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, to, 5, 0));
            };
            double[] view = { x.Minimum, x.Maximum };
            // A 3000-pixel drag would move any narrower thumb to the end of its track, so an
            // unchanged view shows the thumb covers the whole track.
            drag(3000);
            Assert.Equal(view, new[] { x.Minimum, x.Maximum });

            App.Ctl<TrackBar>(form, "trackBar_Time").Value = -9;
            // Setting the bar to -9 and running its scroll handler selects index 9, 10 kSa/s,
            // where the trigger style box is disabled.
            App.Call(form, "trackBar_Time_Scroll", null, EventArgs.Empty);
            Assert.Equal(9, time.SelectedIndex);
            Assert.Equal("10kSa/s", App.Text(form, "label_Sa"));
            Assert.False(App.Ctl<ComboBox>(form, "Combo_Trigger_Style").Enabled);
            // A wheel delta of 120 steps the time base one index down, from 9 to 8.
            App.Call(form, "Main_Chart_MouseWheel", null, new MouseEventArgs(MouseButtons.None, 0, 10, 10, 120));
            Assert.Equal(8, time.SelectedIndex);

            App.Ctl<ComboBox>(form, "combo_Current").SelectedIndex = 21;
            // Index 21 gives K 2000, ten times the 200 of index 24, and the current bar holds -21.
            Assert.Equal(2000, App.Member<double>(form, "Current_Display", "K"));
            Assert.Equal(-21, App.Ctl<TrackBar>(form, "trackBar_Current").Value);
            Assert.Equal("—— Current 10mA", MainForm.Label_Current.Text);

            // The left bar moves the zero line: its value becomes both the strip line offset and
            // the current display's offset B.
            App.Ctl<TrackBar>(form, "trackBar_Left").Value = 30;
            Assert.Equal(30, MainForm.Main_Chart.ChartAreas[0].AxisY.StripLines[0].IntervalOffset);
            Assert.Equal(30, App.Member<double>(form, "Current_Display", "B"));

            // Unchecking the current box empties its series while the voltage series keeps its
            // points.
            App.Ctl<CheckBox>(form, "Check_Current").Checked = false;
            Assert.Equal(0, MainForm.Main_Chart.Series[1].Points.Count);
            Assert.True(MainForm.Main_Chart.Series[0].Points.Count > 0);

            // Stopped at 40 ms/div, 400 us/div shows the last tenth; the thumb pans back to the start.
            time.SelectedIndex = 2;
            // The view starts at 600, and the thumb is narrower than panel7's width less 4, so it
            // has room to move.
            Assert.Equal(600, x.Minimum);
            Assert.True(thumb.Width < App.Ctl<Panel>(form, "panel7").Width - 4);
            // Dragging far left stops the thumb at 0 and shows the first 400 units of the frame, 0
            // to 400.
            drag(-3000);
            Assert.Equal(0, thumb.Left);
            Assert.Equal(0, x.Minimum);
            Assert.Equal(400, x.Maximum);
            App.Quit(form);
        }

        [Fact]
        public void A_single_trigger_stops_the_run_with_the_rising_edge_at_the_trigger_position()
        {
            MainForm form = Run(Square("4000 0.1", "4000 0.3"));
            // Source 1 is current and edge 0 rising; bar level 40 reads back as 0.2 A, halfway
            // between the 0.1 A and 0.3 A halves of the square wave.
            Arm(form, 1, 0, 40);
            Assert.Equal(0.2, App.Member<double>(form, "Trigger_Set", "Cur_Amp"), 6);
            Assert.Equal("Current  200.00mA", App.Text(form, "label1"));
            // Style index 2 is the single trigger, which ends the run once the edge is found.
            App.Ctl<ComboBox>(form, "Combo_Trigger_Style").SelectedIndex = 2;
            Assert.Equal("Trigger ON", App.Text(form, "label2"));
            Assert.True(App.Until(() => App.Get<int>(form, "Test_status") == 0, 8000));
            // T_Offset is the point index where the edge must sit: the sample before it is 0.1 A
            // times K 200, the sample at it 0.3 A times 200.
            int position = App.Member<int>(form, "Trigger_Set", "T_Offset");
            DataPointCollection current = MainForm.Main_Chart.Series[1].Points;
            Assert.Equal(0.1 * 200, current[position - 1].YValues[0], 6);
            Assert.Equal(0.3 * 200, current[position].YValues[0], 6);
            App.Quit(form);
        }

        [Fact]
        public void A_falling_voltage_edge_triggers_at_the_trigger_position_of_the_fastest_time_base()
        {
            // Here the voltage steps from 5000 to 3000 with the current fixed, giving falling
            // voltage edges.
            MainForm form = Run(Square("5000 0.25", "3000 0.25"));
            App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex = 0;
            double k = App.Member<double>(form, "Voltage_Display", "K");
            // The bar value is the level times the voltage K plus the zero offset of the left bar,
            // so the level reads back as 4000, between 5000 and 3000; source 0 is voltage and edge
            // 1 falling.
            Arm(form, 0, 1, (int)(4000 * k) + App.Ctl<TrackBar>(form, "trackBar_Left").Value);
            Assert.Equal(4000, App.Member<double>(form, "Trigger_Set", "Vol_Amp"), 6);
            App.Ctl<ComboBox>(form, "Combo_Trigger_Style").SelectedIndex = 2;
            Assert.True(App.Until(() => App.Get<int>(form, "Test_status") == 0, 8000));
            int position = App.Member<int>(form, "Trigger_Set", "T_Offset");
            DataPointCollection voltage = MainForm.Main_Chart.Series[0].Points;
            // This time base shows a tenth of the frame, and the trigger position is taken in it.
            Axis x = MainForm.Main_Chart.ChartAreas[0].AxisX;
            // The position is taken per thousand of the visible span and mapped onto the axis,
            // e.g. a view from 900 to 1000 with position 500 gives point 950.
            int at = (int)(x.Minimum + (x.Maximum - x.Minimum) * position / 1000);
            Assert.Equal(5000 * k, voltage[at - 1].YValues[0], 6);
            Assert.Equal(3000 * k, voltage[at].YValues[0], 6);
            App.Quit(form);
        }

        [Fact]
        public void The_cursor_reads_the_values_under_the_mouse()
        {
            MainForm form = Run();
            Stop(form);
            App.Call(form, "Menu_Cursor_Click", null, EventArgs.Empty);
            Chart chart = MainForm.Main_Chart;
            // With constant samples every point reads the same, so the chart's centre serves as
            // the cursor spot.
            App.Call(form, "Main_Chart_MouseMove", null, new MouseEventArgs(MouseButtons.None, 0, chart.Width / 2, chart.Height / 2, 0));
            Label label = App.Ctl<Label>(form, "label_Cur");
            Assert.Equal("Current:  250.00mA\r\nVoltage: 4.000V\r\nPower:   1.00W", label.Text);
            // The second click turns the cursor off and hides its label.
            App.Call(form, "Menu_Cursor_Click", null, EventArgs.Empty);
            Assert.False(label.Visible);
            App.Quit(form);
        }

        [Fact]
        public void Window_statistics_show_the_visible_range()
        {
            MainForm form = Run();
            App.Call(form, "Menu_stats_Click", null, EventArgs.Empty);
            Label label = App.Ctl<Label>(form, "label_window");
            // Stats update while the run goes, so the label is polled until the max, min and
            // average of the visible range are all 250.00mA.
            Assert.True(App.Until(() => label.Text.Contains("Current:   Max  250.00mA    Min  250.00mA    Average  250.00mA"), 5000));
            Assert.Contains("Power:    Max  1.00W    Min  1.00W    Average  1.00W", label.Text);
            App.Call(form, "Menu_stats_Click", null, EventArgs.Empty);
            Assert.False(label.Visible);
            App.Quit(form);
        }

        [Fact]
        public void Save_image_writes_the_chart_panel_to_the_chosen_file()
        {
            MainForm form = Run();
            Stop(form);
            string file = App.Temp(".bmp");
            // The file name is set up as the answer to the file dialog the menu opens.
            App.Answer(App.FileName(file));
            App.Call(form, "Menu_SaveCurve_Click", null, EventArgs.Empty);
            Assert.Equal("Image saved", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            Control panel = App.Ctl<SplitContainer>(form, "Main_Split").Panel2;
            using (Bitmap image = new Bitmap(file))
                Assert.Equal(panel.Size, image.Size);
            App.Quit(form);
        }

        [Fact]
        public void The_mode_cannot_change_while_a_run_goes()
        {
            MainForm form = Run();
            TabControl tabs = App.Ctl<TabControl>(form, "tabControl_mode");
            // During a run the tab change is undone and the logger button stays disabled.
            tabs.SelectedIndex = 1;
            Assert.Equal(0, tabs.SelectedIndex);
            Assert.False(App.Get<bool>(form, "Test_Mode"));
            Assert.False(App.Ctl<ToolStripButton>(form, "Menu_Logger").Enabled);
            Stop(form);
            // Once stopped, tab 1 switches to the logger layout: Test_Mode is true and the first
            // panel of splitContainer1 collapses.
            tabs.SelectedIndex = 1;
            Assert.True(App.Get<bool>(form, "Test_Mode"));
            Assert.True(App.Ctl<SplitContainer>(form, "splitContainer1").Panel1Collapsed);
            Assert.False(App.Ctl<SplitContainer>(form, "splitContainer1").Panel2Collapsed);
            // The analyzer menu brings back tab 0 and analyzer mode.
            App.Call(form, "Menu_Analizer_Click", null, EventArgs.Empty);
            Assert.Equal(0, tabs.SelectedIndex);
            Assert.False(App.Get<bool>(form, "Test_Mode"));
            App.Quit(form);
        }
    }
}
