/*
 * Handles the playback side of the main form: voltage, power, current and time range controls, the
 * record-rate selector with its free-disk estimate, the data folder choice, panning and zooming of
 * the playback chart and its time strip chart2, and the slider button4 inside panel22. Most of
 * these handlers end by calling Chart_log_update, which fills the chart on a background thread
 * through ChartRefresh.Data_Fill with ChartUpdate_log as the callback. They share
 * log_offset_value_Left (first sample of the view), Display_Chart_Attributs.Div and Data_offset,
 * and drag flags with saved pointer positions. Test_status_log of -1 blocks chart interaction, and
 * 0 lets a range change redraw at once. Track bars hold the negated combo index, so combo and
 * track bar handlers keep each other in step.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms.DataVisualization.Charting;

namespace PowerTracer
{
    public partial class MainForm : Form
    {
        #region 测试模式下保存或回放波形
        /// <summary>
        /// 电压范围选择
        /// </summary>
        private void combo_Voltage_log_SelectedIndexChanged(object sender, EventArgs e)
        {
            int scale;
            string unit = "V";
            int u;
            // The selected index picks both the display gain and the axis labels; the cases below
            // group indices in threes by digit count and unit.
            scale = combo_Voltage_log.SelectedIndex;
            if (scale < 0)
            {
                combo_Voltage_log.SelectedIndex = 0;
            }
            // Track bar values are the negative of the combo index (index 5 becomes -5), and
            // trackBar_Voltage_log_Scroll negates them back, so the two controls stay in step.
            trackBar_Voltage_log.Value = 0 - scale;
            // The gain stored here is what Main_Chart_log_MouseMove divides chart values by to
            // turn them back into volts for the cursor readout.
            Voltage_Display_log.K = Voltage_K[scale];
            Label_Voltage_log.Text = "—— Voltage " + combo_Voltage_log.Items[scale].ToString();
            // Indices 0-2 take one leading digit in mV, 3-5 two digits, 6-8 three digits, 9-11 one
            // digit in V, and 12 and above two digits in V; for an item whose text starts with
            // "20", Substring(0, 2) gives u = 20 per division.
            if (scale < 3)
            {
                unit = "(mV)";
                u = Convert.ToInt32(combo_Voltage_log.Items[scale].ToString().Substring(0, 1));
            }
            else if (scale < 6)
            {
                unit = "(mV)";
                u = Convert.ToInt32(combo_Voltage_log.Items[scale].ToString().Substring(0, 2));
            }
            else if (scale < 9)
            {
                unit = "(mV)";
                u = Convert.ToInt32(combo_Voltage_log.Items[scale].ToString().Substring(0, 3));
            }
            else if (scale < 12)
            {
                unit = "(V)";
                u = Convert.ToInt32(combo_Voltage_log.Items[scale].ToString().Substring(0, 1));
            }
            else
            {
                unit = "(V)";
                u = Convert.ToInt32(combo_Voltage_log.Items[scale].ToString().Substring(0, 2));
            }
            label26.Text = unit;
            for (int i = 1; i < 11; i++)
            {
                this.chart_Vol.ChartAreas[0].AxisY.StripLines[i].Text = (u * i).ToString();
            }
            for (int i = 11; i < 21; i++)
            {
                this.chart_Vol.ChartAreas[0].AxisY.StripLines[i].Text = (u * (i - 10)).ToString();
            }
            // Only state 0 redraws straight away; in any other playback state the new gain is used
            // on the next redraw.
            if (Test_status_log == 0)
            {
                Chart_log_update();
            }
        }
        /// <summary>
        /// 功率范围选择
        /// </summary>
        private void combo_Power_log_SelectedIndexChanged(object sender, EventArgs e)
        {
            int scale;
            string unit = "W";
            int u = 1;
            // Same scheme as the voltage handler, but over 33 or more indices: 0-8 in nW, 9-17 in
            // μW, 18-26 in mW, 27-29 one-digit W and 30 and above two-digit W, each block of three
            // taking 1, 2 or 3 leading digits.
            scale = combo_Power_log.SelectedIndex;
            if (scale < 0)
            {
                combo_Power_log.SelectedIndex = 0;
            }
            trackBar_Power_log.Value = 0 - scale;
            // Power_Display_log.K is the divisor the cursor readout later uses to turn series 2
            // values back into watts.
            Power_Display_log.K = Power_K[scale];
            Label_Power_log.Text = "—— Power " + combo_Power_log.Items[scale].ToString();
            if (scale < 3)
            {
                unit = "(nW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 1));
            }
            else if (scale < 6)
            {
                unit = "(nW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 2));
            }
            else if (scale < 9)
            {
                unit = "(nW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 3));
            }
            else if (scale < 12)
            {
                unit = "(μW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 1));
            }
            else if (scale < 15)
            {
                unit = "(μW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 2));
            }
            else if (scale < 18)
            {
                unit = "(μW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 3));
            }
            else if (scale < 21)
            {
                unit = "(mW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 1));
            }
            else if (scale < 24)
            {
                unit = "(mW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 2));
            }
            else if (scale < 27)
            {
                unit = "(mW)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 3));
            }
            else if (scale < 30)
            {
                unit = "(W)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 1));
            }
            else
            {
                unit = "(W)";
                u = Convert.ToInt32(combo_Power_log.Items[scale].ToString().Substring(0, 2));
            }
            label27.Text = unit;
            // Same two sets of ten labels as the voltage chart, here on chart_Pwr.
            for (int i = 1; i < 11; i++)
            {
                this.chart_Pwr.ChartAreas[0].AxisY.StripLines[i].Text = (u * i).ToString();
            }
            for (int i = 11; i < 21; i++)
            {
                this.chart_Pwr.ChartAreas[0].AxisY.StripLines[i].Text = (u * (i - 10)).ToString();
            }
            if (Test_status_log == 0)
            {
                Chart_log_update();
            }
        }
        /// <summary>
        /// 电流范围选择
        /// </summary>
        private void trackBar_Current_log_Scroll(object sender, EventArgs e)
        {
            // The track bar runs from 0 down to negative values, so negating its value gives the
            // combo index; setting the index runs the matching SelectedIndexChanged handler, which
            // does the actual work.
            combo_Current_log.SelectedIndex = 0 - trackBar_Current_log.Value;
        }
        /// <summary>
        /// 电压范围选择
        /// </summary>
        private void trackBar_Voltage_log_Scroll(object sender, EventArgs e)
        {
            combo_Voltage_log.SelectedIndex = 0 - trackBar_Voltage_log.Value;
        }
        /// <summary>
        /// 功率范围选择
        /// </summary>
        private void trackBar_Power_log_Scroll(object sender, EventArgs e)
        {
            combo_Power_log.SelectedIndex = 0 - trackBar_Power_log.Value;
        }
        /// <summary>
        /// 时间范围选择
        /// </summary>
        private void trackBar_Time_log_Scroll(object sender, EventArgs e)
        {
            combo_Time_log.SelectedIndex = 0 - trackBar_Time_log.Value;
        }
        #endregion

        #region Data record
        /// <summary>
        /// 记录空间大小显示
        /// </summary>
        private void combo_Sa_SelectedIndexChanged(object sender, EventArgs e)
        {
            int scale;
            double time = 0.0;
            // Each choice ties a sample rate to a write rate; the label string and the divisor
            // both follow 4 bytes per sample, for example 10000 samples/s × 3600 s × 4 B =
            // 144,000,000 B per hour.
            scale = combo_Sa.SelectedIndex;
            if (scale < 0)
            {
                combo_Sa.SelectedIndex = 0;
            }

            // If the stored folder is gone, the Data folder under the start-up path is used,
            // created when needed, and the text box and target file Data.PSF are pointed at it.
            if (!Directory.Exists(Data_Attributs.Data_Path))    //如果指定的文件夹不存在,设为默认路径
            {
                Data_Attributs.Data_Path = Application.StartupPath + @"\Data";
                if (!Directory.Exists(Data_Attributs.Data_Path))
                {
                    Directory.CreateDirectory(Data_Attributs.Data_Path);
                }
                this.textBox_path.Text = Data_Attributs.Data_Path;                  //路径显示
                Data_Attributs.File_full_name = Data_Attributs.Data_Path + "\\Data.PSF";  //文件名 
            }

            // DriveInfo built from a folder path reports the drive that holds it, so the estimate
            // below is the free space of the disk that recordings go to.
            DriveInfo info = new DriveInfo(Data_Attributs.Data_Path);
            Int64 space = info.AvailableFreeSpace;
            string str;

            // The right shifts divide by 1024³, 1024² and 1024 and truncate; 5,500,000,000 free
            // bytes give 5 after >> 30, shown as "5GB". Because the tests are strictly greater,
            // exactly 1 GiB shows as "1024MB".
            if (space > 1024 * 1024 * 1024)
            {
                str = (space >> 30).ToString() + "GB";
            }
            else if (space > 1024 * 1024)
            {
                str = (space >> 20).ToString() + "MB";
            }
            else if (space > 1024)
            {
                str = (space >> 10).ToString() + "kB";
            }
            else
            {
                str = space.ToString() + "B";
            }

            // The hours figure is free kilobytes divided by the kB-per-hour rate: 5,500,000,000 >>
            // 10 = 5,371,093 kB, and 5,371,093 / 144000 ≈ 37.3 h at the 10000 samples/s setting.
            // The sample rate is only written when Test_status is not 1, so during a running test
            // the estimate changes but the rate in use does not.
            switch (scale)
            {
                case 0:
                    label_size.Text = "144MB/h";
                    time = (space >> 10) / 144000.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 10000;
                    }
                    break;
                case 1:
                    label_size.Text = "72MB/h";
                    time = (space >> 10) / 72000.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 5000;
                    }
                    break;
                case 2:
                    label_size.Text = "36MB/h";
                    time = (space >> 10) / 36000.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 2500;
                    }
                    break;
                case 3:
                    label_size.Text = "14.4MB/h";
                    time = (space >> 10) / 14400.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 1000;
                    }
                    break;
                case 4:
                    label_size.Text = "7.2MB/h";
                    time = (space >> 10) / 7200.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 500;
                    }
                    break;
                case 5:
                    label_size.Text = "3.6MB/h";
                    time = (space >> 10) / 3600.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 250;
                    }
                    break;
                case 6:
                    label_size.Text = "1.44MB/h";
                    time = (space >> 10) / 1440.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 100;
                    }
                    break;
                case 7:
                    label_size.Text = "720kB/h";
                    time = (space >> 10) / 720.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 50;
                    }
                    break;
                case 8:
                    label_size.Text = "360kB/h";
                    time = (space >> 10) / 360.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 25;
                    }
                    break;
                case 9:
                    label_size.Text = "144kB/h";
                    time = (space >> 10) / 144.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 10;
                    }
                    break;
                default:
                    label_size.Text = "144MB/h";
                    time = (space >> 10) / 144000.0;
                    if (Test_status != 1)
                    {
                        Data_Attributs.Sample_Rate = 10000;
                    }
                    break;
            }

            // Shows free space with the hours it would last, for example "5GB (37.3h)".
            label17.Text = str + " (" + time.ToString("0.0") + "h)";
        }
        /// <summary>
        /// 修改文件存储路径
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // The dialog opens at the full form of the current folder; only OK changes the path,
            // text box and file name, and cancelling leaves all three as they were.
            FolderBrowserDialog fd = new FolderBrowserDialog();
            fd.Description = "Browse data path";
            fd.SelectedPath = Path.GetFullPath(Data_Attributs.Data_Path);
            if (fd.ShowDialog() == DialogResult.OK)
            {
                this.textBox_path.Text = fd.SelectedPath;
                Data_Attributs.Data_Path = fd.SelectedPath;
                Data_Attributs.File_full_name = Data_Attributs.Data_Path + "\\Data.PSF";
            }
            // Focus goes back to the playback chart, which takes keyboard and wheel input only
            // while it has focus.
            Main_Chart_log.Focus();
        }
        /// <summary>
        /// Button2_MouseLeave
        /// </summary>
        private void button2_MouseLeave(object sender, EventArgs e)
        {
            Main_Chart_log.Focus();
        }
        /// <summary>
        /// 双击目录显示存储文件夹
        /// </summary>
        private void textBox_path_DoubleClick(object sender, EventArgs e)
        {
            string str = textBox_path.Text;
            try
            {
                // Opens the folder in the shell. The existence check and the empty catch make a
                // missing folder or a failed launch do nothing.
                if (Directory.Exists(str))
                {
                    Process.Start(str);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Main_Chart_log 回放图表
        /// <summary>
        /// Main_Chart_log_鼠标被按下
        /// </summary>
        private void Main_Chart_log_MouseDown(object sender, MouseEventArgs e)
        {

            // With no playback data state (-1) the chart only resets its cursor and ignores the
            // press.
            if (Test_status_log == -1)
            {
                Main_Chart_log.Cursor = Cursors.Default;
                return;
            }
            // Both modes first try the grabbing cursor file hand_2.cur from the working directory;
            // without it, pan mode falls back to Hand and measuring-cursor mode falls back to
            // Cross.
            if (Cursor_Display == false)
            {
                if (File.Exists("hand_2.cur"))
                {
                    Main_Chart_log.Cursor = new System.Windows.Forms.Cursor("hand_2.cur");
                }
                else
                {
                    Main_Chart_log.Cursor = Cursors.Hand;
                }
            }
            else
            {
                if (File.Exists("hand_2.cur"))
                {
                    Main_Chart_log.Cursor = new System.Windows.Forms.Cursor("hand_2.cur");
                }
                else
                {
                    Main_Chart_log.Cursor = Cursors.Cross;
                }
            }

            // The pointer position is stored only when a drag starts, and MouseMove then uses it
            // as the last position for each step.
            if (Chart_log_move == false)
            {
                Chart_Xpos = e.X;
                Chart_Ypos = e.Y;
            }
            Chart_log_move = true;
        }
        /// <summary>
        /// Main_Chart_log_鼠标移动
        /// </summary>
        private void Main_Chart_log_MouseMove(object sender, MouseEventArgs e)
        {
            Double Current = 0;
            Double Voltage = 0;
            Double Power = 0;
            string Str_C = "";
            string Str_V = "";
            string Str_P = "";

            if (Test_status_log == -1)
            {
                Main_Chart_log.Cursor = Cursors.Default;
                return;
            }
            if (Chart_log_move == true)
            {
                int delt_x, delt_y;

                // The pixel delta becomes samples as delta / chart width × axis span × unit_point.
                // With width 1000, span 100 and unit_point 10, a 50 px drag to the right moves the
                // start back by 50 samples, so dragging right shows earlier data.
                delt_x = Convert.ToInt16(e.X - Chart_Xpos);
                delt_y = Convert.ToInt16(e.Y - Chart_Ypos);
                log_offset_value_Left -= (int)((delt_x / (Double)Main_Chart_log.Width * (Main_Chart_log.ChartAreas[0].AxisX.Maximum - Main_Chart_log.ChartAreas[0].AxisX.Minimum) * unit_point));

                // The start is kept between 0 and Data_Length - read_data_num - 10 so that a full
                // window plus a 10-sample margin stays inside the data; with Data_Length 100000
                // and read_data_num 20000 the largest start is 79990.
                if (log_offset_value_Left > Data_Attributs.Data_Length - read_data_num - 10)
                {
                    log_offset_value_Left = Data_Attributs.Data_Length - read_data_num - 10;
                }
                if (log_offset_value_Left < 0)
                {
                    log_offset_value_Left = 0;
                }

                // Saving the new position makes each move event apply only its own step, not the
                // distance from the press.
                Chart_Xpos = e.X;
                Chart_Ypos = e.Y;

                Chart_log_update();        
            }

            //测量光标
            label_Cur_log.Visible = false;
            // The readout was hidden just above and is shown only when every check below passes,
            // so each early return leaves it hidden.
            if (Cursor_Display == true)
            {
                if (Test_status_log > -1)
                {
                    if ((Main_Chart_log.Series[0].Points.Count > 0) || (Main_Chart_log.Series[1].Points.Count > 0)
                        || (Main_Chart_log.Series[2].Points.Count > 0))
                    {
                        Main_Chart_log.ChartAreas[0].CursorX.SetCursorPixelPosition(new System.Drawing.PointF(e.X, e.Y), true);
                        Main_Chart_log.ChartAreas[0].CursorY.SetCursorPixelPosition(new System.Drawing.PointF(e.X, e.Y), true);
                        // Maximum − (width − x) / width × span is the same as Minimum + x / width
                        // × span, truncated and used directly as a point index. With Minimum 0,
                        // Maximum 1000, width 500 and x = 250, index is 500.
                        int index = (int)((Main_Chart_log.ChartAreas[0].AxisX.Maximum - (Convert.ToDouble(Main_Chart_log.Width - e.X) / (Double)Main_Chart_log.Width) * (Main_Chart_log.ChartAreas[0].AxisX.Maximum - Main_Chart_log.ChartAreas[0].AxisX.Minimum)));
                        // A negative index means the pointer is left of the plotted range, and
                        // one past the last point that it is right of it. The label stays hidden
                        // in both cases.
                        if (index < 0 || index >= Math.Max(Main_Chart_log.Series[0].Points.Count, Math.Max(Main_Chart_log.Series[1].Points.Count, Main_Chart_log.Series[2].Points.Count)))
                        {
                            return;
                        }
                        if (Check_Current_log.Checked == true)
                        {
                            // Values of magnitude 1,000,000 or more are skipped; after the gain is
                            // divided out, currents beyond ±10 are shown as 0.
                            if (Math.Abs(Main_Chart_log.Series[1].Points[index].YValues[0]) < 1000000)
                            {
                                Current = Main_Chart_log.Series[1].Points[index].YValues[0] / Current_Display_log.K;
                                if ((Current < -10) || (Current > 10))
                                {   // 排除大数
                                    Current = 0;
                                }
                                Str_C = "Current:  " + Current_String(Current);
                            }
                        }

                        if (Check_Voltage_log.Checked == true)
                        {
                            if (Math.Abs(Main_Chart_log.Series[0].Points[index].YValues[0]) < 1000000)
                            {
                                // Voltage is divided by the gain set in
                                // combo_Voltage_log_SelectedIndexChanged; the line break goes
                                // before it only when a current line is already there.
                                Voltage = Main_Chart_log.Series[0].Points[index].YValues[0] / Voltage_Display_log.K;
                                if (Check_Current_log.Checked == true)
                                {
                                    Str_V = "\r\n";
                                }
                                Str_V = Str_V + "Voltage: " + Voltage_String(Voltage);
                            }
                        }

                        if (Check_Power_log.Checked == true)
                        {
                            if (Math.Abs(Main_Chart_log.Series[2].Points[index].YValues[0]) < 1000000)
                            {
                                // Power is read back from series 2 like the other channels, so
                                // it shows even when current or voltage is unchecked.
                                Power = Main_Chart_log.Series[2].Points[index].YValues[0] / Power_Display_log.K;
                                Str_P = "\r\nPower:   " + Power_String(Power);
                            }
                        }

                        label_Cur_log.Text = Str_C + Str_V + Str_P;
                        // The label sits right of the pointer unless it would cross the chart's
                        // right edge, then left of it; it sits above the pointer unless that would
                        // go off the top, then below.
                        if (e.X < (Main_Chart_log.Width - label_Cur_log.Width - 1))
                        {
                            label_Cur_log.Left = e.X + 1;
                        }
                        else
                        {
                            label_Cur_log.Left = e.X - label_Cur_log.Width - 1;
                        }
                        if (e.Y < (label_Cur_log.Height + 1))
                        {
                            label_Cur_log.Top = e.Y + 1;
                        }
                        else
                        {
                            label_Cur_log.Top = e.Y - label_Cur_log.Height - 1;
                        }
                        label_Cur_log.Visible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Main_Chart_log_鼠标弹起
        /// </summary>
        private void Main_Chart_log_MouseUp(object sender, MouseEventArgs e)
        {

            // Releasing ends any pan drag; pan mode shows the open-hand cursor hand_1.cur or Hand,
            // and measuring-cursor mode always shows Cross.
            if (Test_status_log == -1)
            {
                Main_Chart_log.Cursor = Cursors.Default;
                return;
            }
            Chart_log_move = false;
            if (Cursor_Display == false)
            {
                if (File.Exists("hand_1.cur"))
                {
                    Main_Chart_log.Cursor = new System.Windows.Forms.Cursor("hand_1.cur");
                }
                else
                {
                    Main_Chart_log.Cursor = Cursors.Hand;
                }
            }
            else
            {
                Main_Chart_log.Cursor = Cursors.Cross;
            }
        }
        /// <summary>
        /// 时间范围选择
        /// </summary>
        private void combo_Time_log_SelectedIndexChanged(object sender, EventArgs e)
        {
            int x;
            DateTime dt;

            if (combo_Time_log.SelectedIndex < 0)
            {
                combo_Time_log.SelectedIndex = 0;
            }

            // Keeps the track bar at the negated index, as for the other ranges.
            int scale = combo_Time_log.SelectedIndex;
            trackBar_Time_log.Value = 0 - scale;

            int div = combo_Time_log.SelectedIndex;
            // Div is in milliseconds per division, from 10 ms at index 0 to 1 h at index 18; any
            // other index falls back to 10 ms.
            switch (div)
            {
                case 0:
                    Display_Chart_Attributs.Div = 10;
                    label_Time_log.Text = "10ms/Div";
                    break;
                case 1:
                    Display_Chart_Attributs.Div = 20;
                    label_Time_log.Text = "20ms/Div";
                    break;
                case 2:
                    Display_Chart_Attributs.Div = 40;
                    label_Time_log.Text = "40ms/Div";
                    break;
                case 3:
                    Display_Chart_Attributs.Div = 100;
                    label_Time_log.Text = "100ms/Div";
                    break;
                case 4:
                    Display_Chart_Attributs.Div = 200;
                    label_Time_log.Text = "200ms/Div";
                    break;
                case 5:
                    Display_Chart_Attributs.Div = 400;
                    label_Time_log.Text = "400ms/Div";
                    break;
                case 6:
                    Display_Chart_Attributs.Div = 1000;
                    label_Time_log.Text = "1s/Div";
                    break;
                case 7:
                    Display_Chart_Attributs.Div = 2000;
                    label_Time_log.Text = "2s/Div";
                    break;
                case 8:
                    Display_Chart_Attributs.Div = 4000;
                    label_Time_log.Text = "4s/Div";
                    break;
                case 9:
                    Display_Chart_Attributs.Div = 10000;
                    label_Time_log.Text = "10s/Div";
                    break;
                case 10:
                    Display_Chart_Attributs.Div = 20000;
                    label_Time_log.Text = "20s/Div";
                    break;
                case 11:
                    Display_Chart_Attributs.Div = 40000;
                    label_Time_log.Text = "40s/Div";
                    break;
                case 12:
                    Display_Chart_Attributs.Div = 60000;
                    label_Time_log.Text = "1min/Div";
                    break;
                case 13:
                    Display_Chart_Attributs.Div = 120000;
                    label_Time_log.Text = "2min/Div";
                    break;
                case 14:
                    Display_Chart_Attributs.Div = 240000;
                    label_Time_log.Text = "4min/Div";
                    break;
                case 15:
                    Display_Chart_Attributs.Div = 600000;
                    label_Time_log.Text = "10min/Div";
                    break;
                case 16:
                    Display_Chart_Attributs.Div = 1200000;
                    label_Time_log.Text = "20min/Div";
                    break;
                case 17:
                    Display_Chart_Attributs.Div = 2400000;
                    label_Time_log.Text = "40min/Div";
                    break;
                case 18:
                    Display_Chart_Attributs.Div = 3600000;
                    label_Time_log.Text = "1h/Div";
                    break;
                default:
                    Display_Chart_Attributs.Div = 10;
                    label_Time_log.Text = "10ms/Div";
                    break;
            }

            // Stores the index in Set_Parameter.Time_Div_Para_log.
            Set_Parameter.Time_Div_Para_log = combo_Time_log.SelectedIndex;
            // With no playback data (-1) the time strip chart2 is labelled from the wall clock;
            // otherwise the chart is redrawn at the new scale.
            if (Test_status_log == -1)
            {
                // x counts hundredths of a second since midnight, and Div / 10 turns one division
                // of Div milliseconds into hundredths. At 12:00:00 with Div 1000, x = 4,320,000
                // and the first label becomes 4,320,100, shown as "12:00:01.00".
                x = DateTime.Now.Hour * 3600 * 100 + DateTime.Now.Minute * 60 * 100 + DateTime.Now.Second * 100;
                for (int i = 0; i < 9; i++)
                {
                    x += Display_Chart_Attributs.Div / 10;
                    // Only the time fields of this DateTime are formatted; the modulo on hours
                    // wraps labels past midnight back to 00.
                    dt = new DateTime(2024, 3, 27, (x / 3600 / 100) % 24, (x / 60 / 100) % 60, (x / 100) % 60);
                    this.chart2.ChartAreas[0].AxisX.StripLines[i].Text = dt.ToString("HH:mm:ss.", System.Globalization.DateTimeFormatInfo.InvariantInfo) + (x % 100).ToString("00");

                }
            }
            else
            {
                Chart_log_update();    //缩放时重绘
            }
        }
        //--------------------------------------------
        /// <summary>
        /// 回放时定时器
        /// </summary>
        private void LOG_TIM_Tick(object sender, EventArgs e)
        {
            // The counter counts ticks, and the chart redraws only every PT_Config.refresh_rate
            // ticks; with a value of 5 the fourth tick does nothing and the fifth redraws and
            // resets it to 0.
            this.log_index_value++;
            if (this.log_index_value >= PT_Config.refresh_rate)
            {
                Chart_log_update();
                this.log_index_value = 0;
            }

            // Each tick, not just the redraw ticks, starts its own thread for Receive_log_loop; as
            // a background thread it does not keep the process running on exit.
            Thread thread_reci_log = new Thread(Receive_log_loop);
            thread_reci_log.IsBackground = true;
            thread_reci_log.Start();
        }
        #endregion

        #region Chart_Slider 

        /// <summary>
        /// 更改数据偏移量
        /// </summary>
        private void button4_MouseDown(object sender, MouseEventArgs e)
        {
            // Dragging is only allowed when the slider is narrower than its track, that is when at
            // least 4 px of panel width remain. The three flags record that the last slider action
            // was a press.
            if (button4.Width <= (panel22.Width - 4))
            {
                Move_Flag_log = true;
            }
            Btn_Xpos_log = e.X;
            button4_down_flg = true;
            button4_up_flg = false;
            button4_move_flg = false;
        }
        /// <summary>
        /// 鼠标离开.更改数据偏移量
        /// </summary>
        private void button4_MouseLeave(object sender, EventArgs e)
        {
            Main_Chart_log.Focus();
        }
        /// <summary>
        /// 移动滑块按钮.更改数据偏移量
        /// </summary>
        private void button4_MouseMove(object sender, MouseEventArgs e)
        {
            if (Move_Flag_log == true)
            {
                // e.X is relative to the button, which moves with the pointer, so the grab point
                // Btn_Xpos_log stays valid for the whole drag. Left is held between 0 and the
                // travel, panel width − button width − 4.
                button4.Left += Convert.ToInt16(e.X - Btn_Xpos_log);
                if (button4.Left < 0)
                {
                    button4.Left = 0;
                }
                if (button4.Left > (panel22.Width - button4.Width - 4))
                {
                    button4.Left = panel22.Width - button4.Width - 4;
                }
                button4.Top = 0;

                // Moving only shifts the button and sets flags; the data offset and redraw come on
                // release.
                button4_move_flg = true;
                button4_down_flg = false;
                button4_up_flg = false;
            }
        }
        /// <summary>
        ///  按钮松开.更改数据偏移量
        /// </summary>
        private void button4_MouseUp(object sender, MouseEventArgs e)
        {
            Move_Flag_log = false;
            // The offset runs from 1 at the left end to 0 at the right end: panel 504 wide, button
            // 100 wide, travel 400 and Left 100 give 1 − 100/400 = 0.75. It is then clamped to
            // 0..1.
            Display_Chart_Attributs.Data_offset = 1.0 - (Double)button4.Left / (panel22.Width - button4.Width - 4);
            if (Display_Chart_Attributs.Data_offset > 1)
            {
                Display_Chart_Attributs.Data_offset = 1;
            }
            if (Display_Chart_Attributs.Data_offset < 0)
            {
                Display_Chart_Attributs.Data_offset = 0;
            }
            button4_up_flg = true;
            button4_down_flg = false;
            button4_move_flg = false;
            // Redraws once per release, using the new offset.
            Chart_log_update();
        }
        /// <summary>
        /// 按位移动.更改数据偏移量
        /// </summary>
        private void panel22_MouseDown(object sender, MouseEventArgs e)
        {
            // Clicking the track left or right of the slider steps it 10 px that way. With fewer
            // than 10 px of room on that side it does not move and nothing is redrawn, so Left
            // stays in 0..travel. Clicking the slider itself does nothing here.
            if (e.X < button4.Left)
            {
                if (button4.Left > 9)
                {
                    button4.Left -= 10;
                }
                else
                {
                    return;
                }
                // Same offset formula and clamping as on slider release.
                Display_Chart_Attributs.Data_offset = 1.0 - (Double)button4.Left / (panel22.Width - button4.Width - 4);
                if (Display_Chart_Attributs.Data_offset > 1)
                {
                    Display_Chart_Attributs.Data_offset = 1;
                }
                if (Display_Chart_Attributs.Data_offset < 0)
                {
                    Display_Chart_Attributs.Data_offset = 0;
                }

                button4_up_flg = true;
                Chart_log_update();
            }
            else if (e.X > button4.Left + button4.Width)
            {
                // Left < travel − 9 ensures Left + 10 does not pass the travel.
                if (button4.Left < (panel22.Width - button4.Width - 4 - 9))
                {
                    button4.Left += 10;
                }
                else
                {
                    return;
                }
                Display_Chart_Attributs.Data_offset = 1.0 - (Double)button4.Left / (panel22.Width - button4.Width - 4);
                if (Display_Chart_Attributs.Data_offset > 1)
                {
                    Display_Chart_Attributs.Data_offset = 1;
                }
                if (Display_Chart_Attributs.Data_offset < 0)
                {
                    Display_Chart_Attributs.Data_offset = 0;
                }

                button4_up_flg = true;
                Chart_log_update();
            }
        }
        /// <summary>
        /// 更改滑块宽度
        /// </summary>
        private void panel22_Resize(object sender, EventArgs e)
        {
            // Keeps the slider inside the resized track and its width between 20 and panel width −
            // 4. Position is clamped before width, and the 20 px minimum wins when the panel is
            // narrower than 24.
            if (button4.Left > panel22.Width - 4 - button4.Width)
            {
                button4.Left = panel22.Width - 4 - button4.Width;
            }
            if (button4.Left < 0)
            {
                button4.Left = 0;
            }
            if (button4.Width > panel22.Width - 4)
            {
                button4.Width = panel22.Width - 4;
            }
            if (button4.Width < 20)
            {
                button4.Width = 20;
            }
        }
        /// <summary>
        /// updateui 回调
        /// </summary>
        private void Chart_log_update()
        {
            // Nothing is drawn until the recording file exists.
            if (!File.Exists(Data_Attributs.File_full_name))
            {
                return;
            }

            // Each call makes its own ChartRefresh with ChartUpdate_log as its callback and runs
            // Data_Fill on a new background thread, so the UI thread returns at once.
            ChartRefresh chart_Refresh = new ChartRefresh();
            chart_Refresh.UpdateUIDelegate += new ChartRefresh.UpdateUI(this.ChartUpdate_log);
            Thread th = new Thread(chart_Refresh.Data_Fill);
            th.IsBackground = true;
            th.Start();
        }
        #endregion

        #region Zoom
        /// <summary>
        /// 点击按钮然后滚动鼠标滚轮对滑块进行缩放
        /// </summary>
        private void button4_MouseWheel(object sender, MouseEventArgs e)
        {

            int zDelta = e.Delta;  //滚轮移动
            // The step is 0.2% of the slider travel, at least 1 px: a 400 px travel gives 0.8,
            // truncated to 0 and raised to 1, and a 2000 px travel gives 4.
            int dis = (int)((panel22.Width - button4.Width - 4) * 0.002);
            if (dis < 1)
            {
                dis = 1;
            }
            // Wheel up moves the slider left, toward offset 1, and wheel down moves it right; at
            // either end the handler returns without a redraw.
            if (zDelta > 0) //向上滚动
            {
                //按键向左移动
                if (button4.Left > dis - 1)
                {
                    button4.Left -= dis;
                }
                else
                {
                    return;
                }
            }
            else //向下滚动
            {
                //按键向右移动
                if (button4.Left < panel22.Width - button4.Width - 4 - (dis - 1))
                {
                    button4.Left += dis;
                }
                else
                {
                    return;
                }
            }

            // Same offset formula and clamping as the other slider handlers.
            Display_Chart_Attributs.Data_offset = 1.0 - (Double)button4.Left / (panel22.Width - button4.Width - 4);
            if (Display_Chart_Attributs.Data_offset > 1)
            {
                Display_Chart_Attributs.Data_offset = 1;
            }
            if (Display_Chart_Attributs.Data_offset < 0)
            {
                Display_Chart_Attributs.Data_offset = 0;
            }

            button4_up_flg = true;
            Chart_log_update();
        }
        /// <summary>
        /// 点击图表然后滚动鼠标滚轮缩放
        /// </summary>
        private void Main_Chart_log_MouseWheel(object sender, MouseEventArgs e)
        {
            int zDelta = e.Delta;  //滚轮移动

            int x, x_value;       //坐标
            int scale;  //缩放比例

            //坐标
            x = (int)(e.X / (Double)(Main_Chart_log.Width) * (Main_Chart_log.ChartAreas[0].AxisX.Maximum - Main_Chart_log.ChartAreas[0].AxisX.Minimum) * unit_point);

            // Wheel up zooms in by moving to the previous time index and wheel down zooms out,
            // within indices 0 to 18; at either end nothing changes.
            scale = this.combo_Time_log.SelectedIndex;
            double o = 1;
            double t = 10;
            if (zDelta > 0)
            {
                if (scale > 0)
                {
                    scale -= 1;
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (scale < 18)
                {
                    scale += 1;
                }
                else
                {
                    return;
                }
            }
            // These milliseconds-per-division values match the Div table in
            // combo_Time_log_SelectedIndexChanged, so t is the Div the chart will have after this
            // step.
            switch (scale)
            {
                case 0:
                    t = 10;
                    break;
                case 1:
                    t = 20;
                    break;
                case 2:
                    t = 40;
                    break;
                case 3:
                    t = 100;
                    break;
                case 4:
                    t = 200;
                    break;
                case 5:
                    t = 400;
                    break;
                case 6:
                    t = 1000;
                    break;
                case 7:
                    t = 2000;
                    break;
                case 8:
                    t = 4000;
                    break;
                case 9:
                    t = 10000;
                    break;
                case 10:
                    t = 20000;
                    break;
                case 11:
                    t = 40000;
                    break;
                case 12:
                    t = 60000;
                    break;
                case 13:
                    t = 120000;
                    break;
                case 14:
                    t = 240000;
                    break;
                case 15:
                    t = 600000;
                    break;
                case 16:
                    t = 1200000;
                    break;
                case 17:
                    t = 2400000;
                    break;
                case 18:
                    t = 3600000;
                    break;
                default:
                    t = 10;
                    break;
            }

            // When the offset is not 0, the start is shifted by the change in pointer distance so
            // the data under the pointer stays near it. o = t × 10 divisions × Sample_Rate / 1000
            // / 1000; with t = 1000 ms and Sample_Rate 10000 that is 100. The start is then
            // clamped like a drag.
            if (Display_Chart_Attributs.Data_offset != 0)
            {
                o = t * 10 * Data_Attributs.Sample_Rate / 1000 / 1000;
                x_value = (int)(e.X / (Double)Main_Chart_log.Width * (Main_Chart_log.ChartAreas[0].AxisX.Maximum - Main_Chart_log.ChartAreas[0].AxisX.Minimum) * o);
                log_offset_value_Left -= (x_value - x);
                if (log_offset_value_Left > (Data_Attributs.Data_Length - read_data_num - 10))
                {
                    log_offset_value_Left = (Data_Attributs.Data_Length - read_data_num - 10);
                }
                if (log_offset_value_Left < 0)
                {
                    log_offset_value_Left = 0;
                }
            }

            // Sets the new index and calls the handler directly, so Div, the labels and the redraw
            // all follow the new scale.
            this.combo_Time_log.SelectedIndex = scale;
            combo_Time_log_SelectedIndexChanged(null, null);
        }
        /// <summary>
        /// 点击图表然后滚动鼠标滚轮缩放
        /// </summary>
        private void Main_Chart_MouseWheel(object sender, MouseEventArgs e)
        {
            int zDelta = e.Delta;  //滚轮移动

            int scale;  //缩放比例

            // Live chart counterpart of the playback wheel zoom: wheel up lowers combo_Time's
            // index and wheel down raises it, within 0 to 9, and combo_Time_SelectedIndexChanged
            // then applies the scale.
            scale = this.combo_Time.SelectedIndex;
            if (zDelta > 0)
            {
                if (scale > 0)
                {
                    scale -= 1;
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (scale < 9)
                {
                    scale += 1;
                }
                else
                {
                    return;
                }
            }
            this.combo_Time.SelectedIndex = scale;

            combo_Time_SelectedIndexChanged(null, null);
        }
        #endregion

        #region trackBar
        private void trackBar_Right_MouseLeave(object sender, EventArgs e)
        {
            Main_Chart.ChartAreas[0].AxisY.StripLines[1].IntervalOffset = 1000;
        }
        #endregion

        #region chart2
        private void chart2_MouseEnter(object sender, EventArgs e)
        {
            // Over the time strip, the cursor is the open hand hand_1.cur when present, else Hand,
            // unless there is no playback data.
            if (Test_status_log == -1)
            {
                chart2.Cursor = Cursors.Default;
                return;
            }
            if (File.Exists("hand_1.cur"))
            {
                chart2.Cursor = new System.Windows.Forms.Cursor("hand_1.cur");
            }
            else
            {
                chart2.Cursor = Cursors.Hand;
            }
        }
        /// <summary>
        /// MouseDown
        /// </summary>
        private void chart2_MouseDown(object sender, MouseEventArgs e)
        {
            if (Test_status_log == -1)
            {
                chart2.Cursor = Cursors.Default;
                return;
            }
            // Pressing shows the grabbing cursor and saves the pointer X only at the start of a
            // drag, as on the main playback chart.
            if (File.Exists("hand_2.cur"))
            {
                chart2.Cursor = new System.Windows.Forms.Cursor("hand_2.cur");
            }
            else
            {
                chart2.Cursor = Cursors.Hand;
            }
            if (Chart2_move_log == false)
            {
                chart2_Xpos = e.X;
            }
            Chart2_move_log = true;
        }

        /// <summary>
        /// 按住移动
        /// </summary>
        private void chart2_MouseMove(object sender, MouseEventArgs e)
        {
            if (Test_status_log == -1)
            {
                chart2.Cursor = Cursors.Default;
                return;
            }
            if (Chart2_move_log == true)
            {
                int delt_x;
                delt_x = Convert.ToInt16(e.X - chart2_Xpos);
                // Uses the same pixels-to-samples conversion as the main chart drag, with chart2's
                // width but the main chart's axis span, so dragging across all of chart2 moves the
                // view as far as dragging across all of the main chart.
                log_offset_value_Left -= (int)((delt_x / (Double)chart2.Width * (Main_Chart_log.ChartAreas[0].AxisX.Maximum - Main_Chart_log.ChartAreas[0].AxisX.Minimum) * unit_point));

                // Same 0 to Data_Length − read_data_num − 10 bounds as the main chart drag.
                if (log_offset_value_Left > Data_Attributs.Data_Length - read_data_num - 10)
                {
                    log_offset_value_Left = Data_Attributs.Data_Length - read_data_num - 10;
                }
                if (log_offset_value_Left < 0)
                {
                    log_offset_value_Left = 0;
                }
                // Saving the position makes the next move apply only its own step; the chart
                // redraws on each move while the drag flag is set.
                chart2_Xpos = e.X;

                Chart_log_update();
            }
        }

        #endregion
    }
}
