/*
 * Tests the logger view by building PSF files byte by byte, opening them through the file dialog
 * and checking the charts, labels and CSV exports the form makes from them. A PSF file has a "PSF"
 * signature, header fields from offset 3, statistics as doubles from offset 12, the meter serial
 * at 100 and a voltage coefficient at 108. After these, 4-byte records start at offset 160, each a
 * big-endian raw voltage followed by a current word from the form's Encode. The recording test
 * checks the same layout in a file the program writes itself. Export tests run on a worker thread,
 * so they wait on Main_Split and Save_Process, not on the handler's return.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PowerTracer.Tests
{
    /// <summary>
    /// The logger: recording a PSF file, opening and browsing one, and the CSV exports.
    /// </summary>
    public class LoggerTests
    {
        /// <summary>
        /// A PSF file as the logger writes it, at 1 kSa/s and 4 V (raw 2000 at the 2x range's
        /// coefficient): the first half of the records at 100 mA, the rest at 300 mA.
        /// </summary>
        static string Psf(MainForm form, int records)
        {
            // 160 header bytes plus 4 bytes for each record; with 0 records the file is only the
            // header.
            byte[] file = new byte[160 + 4 * records];
            Encoding.ASCII.GetBytes("PSF").CopyTo(file, 0);
            // These header bytes come back as the Start Time row of the logger export.
            byte[] start = { 0x07, 0xEA, 12, 13, 9, 5, 7, 0x03, 0xE8 };
            start.CopyTo(file, 3);
            // Eleven doubles at offsets 12 to 99. The first three are the current statistics 0.3,
            // 0.1 and 0.2 A, which the export prints as 0.2,0.3,0.1. The next three are voltage
            // values of 4000, and the next three are the power values 1.2, 0.4 and 0.8 W, that is
            // 4 V times each current.
            double[] stats = { 0.3, 0.1, 0.2, 4000, 4000, 4000, 1.2, 0.4, 0.8, 0.8, 3.2 };
            for (int i = 0; i < stats.Length; i++)
                BitConverter.GetBytes(stats[i]).CopyTo(file, 12 + 8 * i);
            Encoding.ASCII.GetBytes("PT000127").CopyTo(file, 100);
            // Coefficient 2.0: raw 2000 × 2.0 = 4000 mV, so every record reads as 4 V.
            BitConverter.GetBytes(2.0).CopyTo(file, 108);
            // The current words are taken from the form's own Encode, so they decode back to
            // exactly 0.1 and 0.3.
            ushort low = (ushort)App.Call(form, "Encode", 0.1), high = (ushort)App.Call(form, "Encode", 0.3);
            for (int i = 0; i < records; i++)
            {
                // Integer halving: with 4000 records, 0 to 1999 are at 100 mA and the rest at 300
                // mA. With 1000001 records, the first 500000 are at 100 mA.
                ushort current = i < records / 2 ? low : high;
                byte[] record = { 2000 >> 8, 2000 & 0xFF, (byte)(current >> 8), (byte)current };
                record.CopyTo(file, 160 + 4 * i);
            }
            string path = App.Temp(".PSF");
            File.WriteAllBytes(path, file);
            return path;
        }

        static MainForm Open(int records, out string file)
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Call(form, "Menu_Logger_Click", null, EventArgs.Empty);
            // Selects the current range with index 24 before opening, so that every test opens its
            // file under the same current scale.
            App.Ctl<ComboBox>(form, "combo_Current_log").SelectedIndex = 24;
            file = Psf(form, records);
            App.Answer(App.FileName(file));
            App.Call(form, "Menu_OpenData_Click", null, EventArgs.Empty);
            // The window shows 1000 points even when the file holds fewer records, or none.
            Assert.True(App.Until(() => MainForm.Main_Chart_log.Series[1].Points.Count == 1000, 5000));
            return form;
        }

        static double Current(int point)
        {
            return MainForm.Main_Chart_log.Series[1].Points[point].YValues[0];
        }

        [Fact]
        public void A_logger_run_writes_a_PSF_file_of_averaged_records_and_statistics()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Call(form, "Menu_Logger_Click", null, EventArgs.Empty);
            App.Ctl<ComboBox>(form, "combo_Sa").SelectedIndex = 3;
            // 4 bytes × 1000 records/s × 3600 s = 14.4 MB per hour, so index 3 is the 1 kSa/s
            // rate.
            Assert.Equal("14.4MB/h", App.Text(form, "label_size"));
            Assert.Matches(@"^\d+[GMk]?B \(\d+\.\dh\)$", App.Text(form, "label17"));
            // A file opened before the recording leaves none of its statistics to the recording.
            App.Answer(App.FileName(Psf(form, 10)));
            App.Call(form, "Menu_OpenData_Click", null, EventArgs.Empty);
            // C_H reaching 300.00mA shows that the opened file's statistics have loaded. The
            // recording's statistics below must then hold only 0.25, not this 0.3.
            Assert.True(App.Until(() => App.Text(form, "C_H") == "300.00mA", 5000));
            App.Call(form, "Menu_Start_Click", null, EventArgs.Empty);
            Assert.Equal(1, App.Get<int>(form, "Test_status_log"));
            // The file name ends with the serial the meter reported.
            string file = App.Member<string>(form, "Data_Attributs", "File_full_name");
            Assert.EndsWith("-PT000127-Data.PSF", file);
            // Waits for at least 1000 records on disk and a full window.
            Assert.True(App.Until(() => new FileInfo(file).Length >= 160 + 4 * 1000 && MainForm.Main_Chart_log.Series[1].Points.Count == 1000, 8000));
            App.Call(form, "Menu_Stop_Click", null, EventArgs.Empty);
            Assert.Equal(0, App.Get<int>(form, "Test_status_log"));
            // Gives the writer time to finish the file after the stop.
            App.Pump(1000);

            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal("PSF", Encoding.ASCII.GetString(bytes, 0, 3));
            // Offsets 10 and 11 hold 1000 big-endian, the rate picked above.
            Assert.Equal(1000, bytes[10] * 256 + bytes[11]);
            Assert.Equal("PT000127", Encoding.ASCII.GetString(bytes, 100, 8));
            // A recorded file stores raw 4000 with coefficient 1.0, where the built file uses 2000
            // with 2.0.
            Assert.Equal(1.0, BitConverter.ToDouble(bytes, 108));
            ushort current = (ushort)App.Call(form, "Encode", 0.25);
            Assert.Equal(0, (bytes.Length - 160) % 4);
            for (int at = 160; at < bytes.Length; at += 4)
                Assert.Equal(new byte[] { 4000 >> 8, 4000 & 0xFF, (byte)(current >> 8), (byte)current }, bytes.Skip(at).Take(4));
            // The three current statistics sit at offsets 12, 20 and 28.
            Assert.Equal(0.25, BitConverter.ToDouble(bytes, 12), 9);
            Assert.Equal(0.25, BitConverter.ToDouble(bytes, 20), 9);
            Assert.Equal(0.25, BitConverter.ToDouble(bytes, 28), 9);
            Assert.Equal(4000, BitConverter.ToDouble(bytes, 36), 9);
            // Offset 76 holds the power statistic: 4 V × 0.25 A = 1.0 W.
            Assert.Equal(1.0, BitConverter.ToDouble(bytes, 76), 9);
            App.Quit(form);
            File.Delete(file);
        }

        [Fact]
        public void Opening_a_PSF_file_shows_it_and_the_slider_wheel_and_drag_browse_it()
        {
            string file;
            MainForm form = Open(4000, out file);
            // K scales the stored currents to chart values, so the expected points are the amps
            // times K.
            double k = App.Member<double>(form, "Current_Display_log", "K");
            Assert.Equal("File opened", App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text);
            Assert.Equal(Path.GetFileName(file), App.Text(form, "label15"));
            Assert.Equal("4000", App.Text(form, "label14"));
            // 4000 records at 1 kSa/s last 4 s.
            Assert.Equal("0h0min4s", App.Text(form, "label29"));
            Assert.Equal("300.00mA", App.Text(form, "C_H"));
            Assert.Equal("1kSa/s", App.Text(form, "label_Sa_log"));
            // The opened view shows the later 300 mA records at its first point.
            Assert.Equal(0.3 * k, Current(0), 9);

            Button slider = App.Ctl<Button>(form, "button4");
            // Dragging the slider far past its left end clamps it to 0 and brings the first 100 mA
            // records into view.
            App.Call(form, "button4_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            App.Call(form, "button4_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, -5000, 5, 0));
            App.Call(form, "button4_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, -5000, 5, 0));
            Assert.Equal(0, slider.Left);
            Assert.True(App.Until(() => Current(0) == 0.1 * k, 3000));

            // Dragging the chart leftward from x 300 to 100 moves the log offset forward.
            App.Call(form, "Main_Chart_log_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 300, 50, 0));
            App.Call(form, "Main_Chart_log_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, 100, 50, 0));
            App.Call(form, "Main_Chart_log_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 100, 50, 0));
            Assert.True(App.Get<long>(form, "log_offset_value_Left") > 0);

            // A wheel step of -120 moves the time scale to index 1, shown as 20 ms/div.
            App.Call(form, "Main_Chart_log_MouseWheel", null, new MouseEventArgs(MouseButtons.None, 0, 100, 50, -120));
            Assert.Equal(1, App.Ctl<ComboBox>(form, "combo_Time_log").SelectedIndex);
            Assert.Equal("20ms/Div", App.Text(form, "label_Time_log"));

            // Voltage index 9 changes the axis unit to volts, with the strip lines labelled 1 to
            // 10.
            App.Ctl<ComboBox>(form, "combo_Voltage_log").SelectedIndex = 9;
            Assert.Equal("(V)", App.Text(form, "label26"));
            Assert.Equal("1", form.chart_Vol.ChartAreas[0].AxisY.StripLines[1].Text);
            Assert.Equal("10", form.chart_Vol.ChartAreas[0].AxisY.StripLines[10].Text);
            App.Quit(form);
        }

        [Fact]
        public void Window_statistics_count_only_the_records_and_the_cursor_reads_nothing_past_the_last_point()
        {
            string file;
            // 50 records in a window of 100 at 10 ms/div.
            MainForm form = Open(50, out file);
            // Half of the 50 records are at 100 mA and half at 300 mA, so the average is 200 mA.
            // Any padding points counted in the window would change these figures.
            App.Call(form, "Menu_stats_Click", null, EventArgs.Empty);
            Label label = App.Ctl<Label>(form, "label_window_log");
            Assert.True(App.Until(() => label.Text.Contains("Current:   Max  300.00mA    Min  100.00mA    Average  200.00mA"), 5000));

            App.Ctl<ComboBox>(form, "combo_Time_log").SelectedIndex = 4;
            // Index 4 widens the window so that the axis spans 1000 points, leaving most of it
            // past the last record.
            Assert.True(App.Until(() => MainForm.Main_Chart_log.ChartAreas[0].AxisX.Maximum == 1000, 5000));
            App.Call(form, "Menu_Cursor_Click", null, EventArgs.Empty);
            // At the right edge, as a drag held past the chart reports the pointer.
            App.Call(form, "Main_Chart_log_MouseMove", null, new MouseEventArgs(MouseButtons.None, 0, MainForm.Main_Chart_log.Width, 50, 0));
            // With the pointer past the last record, the cursor label stays hidden.
            Assert.False(App.Ctl<Label>(form, "label_Cur_log").Visible);
            App.Quit(form);
        }

        [Fact]
        public void A_file_without_the_PSF_signature_is_refused_with_a_warning()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Call(form, "Menu_Logger_Click", null, EventArgs.Empty);
            string file = App.Temp(".PSF");
            File.WriteAllText(file, "not a data file");
            // The refusal is reported in a message box whose caption is the window title.
            Func<string> warning = App.FileThenMessage(file);
            App.Call(form, "Menu_OpenData_Click", null, EventArgs.Empty);
            Assert.Equal(form.Text, warning());
            // A refused file leaves the logger with no file open, status -1.
            Assert.Equal(-1, App.Get<int>(form, "Test_status_log"));
            App.Quit(form);
        }

        [Fact]
        public void Export_of_an_analyzer_run_writes_its_statistics_and_1000_samples()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Call(form, "Menu_Start_Click", null, EventArgs.Empty);
            // Waits until at least one unit of Measure_time has passed, so that there are samples
            // to export.
            Assert.True(App.Until(() => App.Get<long>(form, "Measure_time") >= 1, 5000));
            App.Call(form, "Menu_Stop_Click", null, EventArgs.Empty);
            string csv = App.Temp(".csv");
            App.Answer(App.FileName(csv));
            // A locale with a decimal comma leaves the columns as they are.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Even under de-DE the values are written with decimal points, so commas only
                // separate the columns.
                App.Call(form, "Menu_SaveData_Click", null, EventArgs.Empty);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal("PowerScope Analyzer Data", lines[0]);
            Assert.Equal("Current(A),0.25,0.25,0.25", lines[4]);
            Assert.Equal("Voltage(V),4,4,4", lines[5]);
            Assert.Equal("Power(W),1,1,1", lines[6]);
            Assert.Equal("Sample rate:,100kSa/s", lines[11]);
            Assert.Equal("1,4,0.25", lines[13]);
            Assert.Equal("1000,4,0.25", lines[1012]);
            Assert.Equal("End", lines[1013]);
            App.Quit(form);
        }

        [Fact]
        public void Export_of_a_PSF_file_without_records_ends_and_a_failed_export_frees_the_window()
        {
            string file;
            MainForm form = Open(0, out file);
            SplitContainer split = App.Ctl<SplitContainer>(form, "Main_Split");
            ToolStripStatusLabel tip = App.Ctl<ToolStripStatusLabel>(form, "TIP1");
            string csv = App.Temp(".csv");
            App.Answer(App.FileName(csv));
            // The export adds " (1ofN)" to the chosen name for each part; 0 records still make one
            // part.
            App.Call(form, "Menu_SaveData_Click", null, EventArgs.Empty);
            Assert.True(App.Until(() => split.Enabled, 5000));
            Assert.Equal("Data exported", tip.Text);
            // After the 13 header lines, an empty file has only the column row and End.
            Assert.Equal(new[] { "Items,Voltage(V),Current(A)", "End" }, File.ReadAllLines(csv.Replace(".csv", " (1of1).csv")).Skip(13));

            // A folder stands where the part would be written.
            csv = App.Temp(".csv");
            // A folder under the part's name makes the part's write fail.
            Directory.CreateDirectory(csv.Replace(".csv", " (1of1).csv"));
            tip.Text = "";
            Func<string> warning = App.FileThenMessage(csv);
            App.Call(form, "Menu_SaveData_Click", null, EventArgs.Empty);
            // The failure is shown under the window title, and Main_Split must still be enabled
            // again afterwards.
            Assert.True(App.Until(() => warning() == form.Text && split.Enabled, 5000));
            // A failed export leaves the status text as it was.
            Assert.Equal("", tip.Text);
            App.Quit(form);
        }

        [Fact]
        public void Export_of_a_PSF_file_writes_every_record_in_parts_of_a_million_rows_with_progress()
        {
            string file;
            // 1000001 records are one more than a part holds, so the export writes two parts.
            MainForm form = Open(1000001, out file);
            string csv = App.Temp(".csv");
            App.Answer(App.FileName(csv));
            // The export thread takes a locale with a decimal comma.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            App.Call(form, "Menu_SaveData_Click", null, EventArgs.Empty);
            // While the export runs, the progress label is shown and the window is disabled.
            Assert.True(App.Ctl<Label>(form, "label18").Visible);
            Assert.False(App.Ctl<SplitContainer>(form, "Main_Split").Enabled);
            // A million-row export can take long, hence the wait of up to two minutes.
            Assert.True(App.Until(() => App.Get<int>(form, "Save_Process") >= 100, 120000));
            CultureInfo.DefaultThreadCurrentCulture = null;
            Assert.True(App.Until(() => App.Ctl<SplitContainer>(form, "Main_Split").Enabled, 3000));
            string[] parts = { csv.Replace(".csv", " (1of2).csv"), csv.Replace(".csv", " (2of2).csv") };
            string[] first = File.ReadAllLines(parts[0]);
            string[] last = File.ReadAllLines(parts[1]);
            Assert.Equal("PowerScope Logger Data Part 1/2", first[0]);
            Assert.Equal("Current(A),0.2,0.3,0.1", first[4]);
            Assert.Equal("Start Time,2026/12/13 09:05:07", first[9]);
            Assert.Equal("1,4,0.1", first[14]);
            // Record 1000000 lies past the 500000 records at 100 mA, so it reads 0.3 A.
            Assert.Equal("1000000,4,0.3", first[1000013]);
            Assert.Equal("End", first[1000014]);
            Assert.Equal("PowerScope Logger Data Part 2/2", last[0]);
            // Part 2 holds only the last record, which keeps its running number 1000001.
            Assert.Equal(new[] { "1000001,4,0.3", "End" }, last.Skip(14));
            App.Quit(form);
            // Deletes the two large parts and the source file so that they do not fill the
            // temporary folder.
            foreach (string big in parts.Concat(new[] { file }))
                File.Delete(big);
        }
    }
}
