/*
 * Event handlers for the main form cover the start and stop of a run, the chart cursor and scales,
 * the trigger controls and saving the chart as an image. Test_Mode picks between the analyzer path
 * (false), which drives Data_TIM and Chart_TIM, and the logger path (true), which writes a file
 * header and drives LOG_TIM. Menu_Start_Click sends the sample cycle and start commands through
 * Get_PT_Data and then enables the timers. Each timer tick starts a background thread.
 * Menu_Stop_Click disables the timers and records Stop_Div. The time-base combo later uses
 * Stop_Div to zoom into the stopped trace. The handlers share Test_status, Test_status_log,
 * Sample_Cycle_us, RX_data_buff and the K/B scale pairs of Current_Display, Voltage_Display and
 * Power_Display.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;
using PowerScope_RW;

namespace PowerTracer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Packs a value into 16 bits, with a 4-bit exponent in the top nibble and a 12-bit
        /// mantissa below it. The input is first clamped to the range -10 to 10. Small magnitudes
        /// are then scaled by a power of ten until they reach at least 1, and E records how many
        /// powers were used. For example, 0.005 falls in the 1E-2 tier, so E is 3 and the value
        /// becomes 5. The sum 5 + 10 = 15 gives a mantissa of 1500, and (3 &lt;&lt; 12) + 1500 =
        /// 13788.
        /// </summary>
        private ushort Encode(double value)
        {
            int E = 0;
            if (value > 10)
            {
                value = 10;
            }
            if (value < -10)
            {
                value = -10;
            }
            // The tiers are tested from smallest to largest, so the first match gives the largest
            // exponent. A magnitude of 1 or more keeps E = 0 and is not scaled. Exactly zero lands
            // in the first tier, with E = 10 and a value that stays 0.
            if (Math.Abs(value) < 1E-9)
            {
                E = 10;
                value *= 1E+10;
            }
            else if (Math.Abs(value) < 1E-8)
            {
                E = 9;
                value *= 1E+9;
            }
            else if (Math.Abs(value) < 1E-7)
            {
                E = 8;
                value *= 1E+8;
            }
            else if (Math.Abs(value) < 1E-6)
            {
                E = 7;
                value *= 1E+7;
            }
            else if (Math.Abs(value) < 1E-5)
            {
                E = 6;
                value *= 1E+6;
            }
            else if (Math.Abs(value) < 1E-4)
            {
                E = 5;
                value *= 1E+5;
            }
            else if (Math.Abs(value) < 1E-3)
            {
                E = 4;
                value *= 1E+4;
            }
            else if (Math.Abs(value) < 1E-2)
            {
                E = 3;
                value *= 1E+3;
            }
            else if (Math.Abs(value) < 1E-1)
            {
                E = 2;
                value *= 1E+2;
            }
            else if (Math.Abs(value) < 1E-0)
            {
                E = 1;
                value *= 1E+1;
            }
            // After scaling, the value lies between -10 and 10. Adding 10 moves it into 0 to 20,
            // so value * 100 fits in 0 to 2000, which is inside the 12 bits below the exponent.
            // The int cast truncates, so 12.349 becomes 1234.
            value += 10;
            // E is at most 10, so E << 12 is at most 40960, and adding a mantissa of at most 2000
            // stays inside a ushort.
            return (ushort)((E << 12) + (int)(value * 100));
        }
        /// <summary>
        /// Each tick starts a new background thread that runs Receive_data_loop. Because the thread
        /// is a background thread, a read still in progress does not keep the process alive when
        /// the form closes.
        /// </summary>
        private void Data_TIM_Tick(object sender, EventArgs e)
        {
            Thread thread = new Thread(Receive_data_loop);
            thread.IsBackground = true;
            thread.Start();
            // The chart refresh runs ten times as often as the data fetch; a Data_TIM interval of
            // 500 ms gives a Chart_TIM interval of 50 ms. Data_TIM.Interval must be at least 10,
            // because the integer division otherwise yields 0, which a Forms timer rejects.
            Chart_TIM.Interval = Data_TIM.Interval / 10;
            Chart_TIM.Enabled = true;
        }
        /// <summary>
        /// Each tick builds a fresh ChartRefresh, hands it ChartUpdate as its update delegate and
        /// runs its Data_Fill on a background thread. Each refresh therefore has its own instance.
        /// </summary>
        private void Chart_TIM_Tick(object sender, EventArgs e)
        {
            ChartRefresh chartrefresh = new ChartRefresh();
            chartrefresh.UpdateUIDelegate = new ChartRefresh.UpdateUI(ChartUpdate);
            Thread thread = new Thread(chartrefresh.Data_Fill);
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// Starts a run in the current mode. The sample cycle is sent first, then the start value,
        /// then the ten 4002-byte reads. If the device never answers the sample-cycle request, the
        /// method returns before the menus and status flags change.
        /// </summary>
        private void Menu_Start_Click(object sender, EventArgs e)
        {
            byte[] head_buff = new byte[160];
            Log_Get_length = 0;
            // Each run, analyzer or logger, starts its max/min, averages, charge and energy
            // afresh.
            Measure_Data_Init();
            byte[] ack_buff = new byte[2];
            int ii;
            // Test_Mode true is the logger path, and false is the analyzer path in the else
            // branch.
            if (Test_Mode)
            {
                combo_Sa_SelectedIndexChanged(null, null);
                // A recording scales its voltages by the coefficient its header will hold.
                PT_Config.Voltage_Coeff_log = PT_Config.Voltage_Coeff;
                // The logger always sends a cycle of 100. That is the same value the time combo
                // pairs with the 10kSa/s label.
                Sample_Cycle_us = 100;
                // A zero offset puts the logger's ten reads at the start of RX_data_buff.
                RX_Data_Offset = 0;
                // Up to ten attempts to read one byte of the sample cycle. The loop exits on the
                // first reply of length 1, and the start is abandoned after the tenth failure.
                for (ii = 0; ii < 10; ii++)
                {
                    if (Get_PT_Data(0x81, 1, 2, 1, ref Sample_Cycle_us, ref ack_buff[0], 1, 20) == 1)
                    {
                        break;
                    }
                    if (ii >= 9)
                    {
                        return;
                    }
                }
                // While logging, only the analyzer menu is locked. The analyzer branch does the
                // reverse.
                Menu_Analizer.Enabled = false;
                Menu_Logger.Enabled = true;
                byte uu = 1;
                // Sub-command 0 is sent with the value 1 here; Menu_Stop_Click sends 255 on the
                // same sub-command.
                Get_PT_Data(0x81, 1, 0, 1, ref uu, ref ack_buff[0], 2, 20);
                // The ten reads start 4000 bytes apart: 0, 4000 and so on up to 36000 for the
                // logger. The analyzer uses the same pattern shifted by 40000.
                for (byte i = 0; i < 10; i++)
                {
                    Get_PT_Data(0x81, 1, 1, 1, ref i, ref RX_data_buff[i * 4000 + RX_Data_Offset * 4], 4002, 20);
                }
                // The header is 160 bytes. It holds the tag in bytes 0-2, the local time in bytes
                // 3-9 and the sample rate in bytes 10-11. The year and the sample rate are stored
                // high byte first.
                byte[] Flag = Encoding.ASCII.GetBytes("PSF");                          //文件标识PSF
                head_buff[0] = Flag[0];
                head_buff[1] = Flag[1];
                head_buff[2] = Flag[2];
                head_buff[3] = (byte)(DateTime.Now.Year >> 8);//年
                head_buff[4] = (byte)DateTime.Now.Year;
                head_buff[5] = (byte)DateTime.Now.Month;                      //月
                head_buff[6] = (byte)DateTime.Now.Day;                        //日
                head_buff[7] = (byte)DateTime.Now.Hour;                       //时
                head_buff[8] = (byte)DateTime.Now.Minute;                     //分
                head_buff[9] = (byte)DateTime.Now.Second;                     //秒
                head_buff[10] = (byte)(Data_Attributs.Sample_Rate >> 8);//采样率
                head_buff[11] = (byte)Data_Attributs.Sample_Rate;

                // Zeroing bytes 12-159 leaves every gap between the stored limits as zero. Those
                // gaps are bytes 28-35, 52-59 and 76-99.
                for (int h_g = 12; h_g < 160; h_g++)
                {
                    head_buff[h_g] = 0;
                }
                // Each limit is an 8-byte double in BitConverter's machine byte order. The current
                // limits go at 12 and 20, the voltage limits at 36 and 44, and the power limits at
                // 60 and 68.
                byte[] Limit_bytes = BitConverter.GetBytes(-9.99);                                          //电流缩放最小值
                for (int h_g = 0; h_g < Limit_bytes.Length; h_g++)
                {
                    head_buff[h_g + 12] = Limit_bytes[h_g];
                }
                Limit_bytes = BitConverter.GetBytes(9.99);                                                 //电流缩放最大值
                for (int h_g = 0; h_g < Limit_bytes.Length; h_g++)
                {
                    head_buff[h_g + 20] = Limit_bytes[h_g];
                }
                Limit_bytes = BitConverter.GetBytes(-99999.0);                                              //电压缩放最小值
                for (int h_g = 0; h_g < Limit_bytes.Length; h_g++)
                {
                    head_buff[h_g + 36] = Limit_bytes[h_g];
                }
                Limit_bytes = BitConverter.GetBytes(99999.0);                                              //电压缩放最大值
                for (int h_g = 0; h_g < Limit_bytes.Length; h_g++)
                {
                    head_buff[h_g + 44] = Limit_bytes[h_g];
                }
                Limit_bytes = BitConverter.GetBytes(-999.9);                                              //功率缩放最小值
                for (int h_g = 0; h_g < Limit_bytes.Length; h_g++)
                {
                    head_buff[h_g + 60] = Limit_bytes[h_g];
                }
                Limit_bytes = BitConverter.GetBytes(999.9);                                                //功率缩放最大值
                for (int h_g = 0; h_g < Limit_bytes.Length; h_g++)
                {
                    head_buff[h_g + 68] = Limit_bytes[h_g];
                }
                // The serial number is copied as ASCII starting at byte 100.
                byte[] SNchar = Encoding.ASCII.GetBytes(PT_Config.My_SN);
                for (int s = 0; s < SNchar.Length; s++)
                {
                    head_buff[100 + s] = SNchar[s];
                }
                // The coefficient is written after the serial number. Bytes from 108 onward
                // therefore hold the coefficient whatever the serial number's length.
                byte[] Coeff_bytes = BitConverter.GetBytes(PT_Config.Voltage_Coeff);
                for (int h_g = 0; h_g < Coeff_bytes.Length; h_g++)
                {
                    head_buff[h_g + 108] = Coeff_bytes[h_g];
                }
                // The file name is the data folder, a yyyyMMddHHmmss- timestamp taken with the
                // invariant culture, then the serial number and -Data.PSF.
                Data_Attributs.File_full_name = Data_Attributs.Data_Path + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss-", DateTimeFormatInfo.InvariantInfo) + PT_Config.My_SN + "-Data.PSF";
                // The header is written before LOG_TIM starts, so the logged data follows the
                // header in the file.
                FileRW.Data_buffer_Write(Data_Attributs.File_full_name, head_buff, head_buff.Length, false);
                label15.Text = Path.GetFileName(Data_Attributs.File_full_name);
                LOG_TIM.Enabled = true;
            }
            else
            {
                // The analyzer path first widens the scroll thumb to fill its track. It then
                // clears the receive buffer and resets the X axis to ten divisions of 100 over
                // points 0 to 1000.
                button1.Width = panel7.Width - 4;
                button1.Left = 0;
                for (ii = 0; ii < RX_data_buff.Length; ii++)
                {
                    RX_data_buff[ii] = 0;
                }

                Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                Main_Chart.ChartAreas[0].AxisX.Maximum = 1000;
                Main_Chart.ChartAreas[0].AxisX.Interval = 100;

                // Each handler is called directly to push the current selections into the display
                // scales and the trigger settings. Test_status is not yet 1 at this point, so
                // combo_Time_SelectedIndexChanged takes its stopped path. That path only sets
                // Sample_Cycle_us locally, and the loop below then sends it to the device.
                Combo_Trigger_Style.SelectedIndex = 0;
                combo_Time_SelectedIndexChanged(null, null);
                combo_Current_SelectedIndexChanged(null, null);
                combo_Voltage_SelectedIndexChanged(null, null);
                Combo_Trigger_Sig_SelectedIndexChanged(null, null);
                Combo_Trigger_Updown_SelectedIndexChanged(null, null);
                Combo_Trigger_Style_SelectedIndexChanged(null, null);
                // As in the logger loop, the first reply of length 1 ends the attempts, and ten
                // failures abandon the start.
                for (ii = 0; ii < 10; ii++)
                {
                    if (Get_PT_Data(0x81, 1, 2, 1, ref Sample_Cycle_us, ref ack_buff[0], 1, 20) == 1)
                    {
                        break;
                    }
                    if (ii >= 9)
                    {
                        return;
                    }
                }
                Menu_Analizer.Enabled = true;
                Menu_Logger.Enabled = false;
                byte uu = 1;
                Get_PT_Data(0x81, 1, 0, 1, ref uu, ref ack_buff[0], 2, 20);
                // The analyzer's reads go 40000 bytes into the buffer, at 40000, 44000 and so on
                // up to 76000, which leaves the first 40000 bytes for the logger.
                for (byte i = 0; i < 10; i++)
                {
                    Get_PT_Data(0x81, 1, 1, 1, ref i, ref RX_data_buff[i * 4000 + 40000], 4002, 20);
                }
                // Only Data_TIM is enabled here. Its first tick enables Chart_TIM.
                Data_TIM.Enabled = true;
            }
            // The sample-rate combo and button2 stay locked until Menu_Stop_Click re-enables them.
            combo_Sa.Enabled = false;
            button2.Enabled = false;
            // Each mode keeps its own running flag, so the cursor readout and time combo, which
            // read Test_status, see only analyzer runs.
            if (!Test_Mode)
            {
                Test_status = 1;
            }
            else
            {
                Test_status_log = 1;
            }
            Menu_Stop.Enabled = true;
            Menu_Start.Enabled = false;
            Menu_SaveData.Enabled = false;
            Menu_SaveCurve.Enabled = false;
            Menu_OpenData.Enabled = false;
        }
        /// <summary>
        /// The timers are stopped first so that no new receive or chart threads start; threads
        /// already running are not waited for.
        /// </summary>
        private void Menu_Stop_Click(object sender, EventArgs e)
        {
            Data_TIM.Enabled = false;
            Chart_TIM.Enabled = false;
            LOG_TIM.Enabled = false;
            if (!Test_Mode)
            {
                Test_status = 0;
            }
            else
            {
                Test_status_log = 0;
            }
            Menu_Stop.Enabled = false;
            Menu_Start.Enabled = true;
            // Stop_Div records the time base in effect when the run stopped.
            // combo_Time_SelectedIndexChanged later divides by it to zoom the stopped trace.
            Stop_Div = Timer_Div[combo_Time.SelectedIndex];
            Trigger_single_flg = false;
            Trigger_auto_flg = false;
            Menu_Analizer.Enabled = true;
            Menu_Logger.Enabled = true;
            combo_Sa.Enabled = true;
            button2.Enabled = true;
            byte[] sr = new byte[2];
            byte Num = 255;
            // The stop value 255 must be acknowledged with 2 bytes. Otherwise the logger chart
            // update and the paused status text are skipped, although the menus above are already
            // re-enabled.
            if (Get_PT_Data(0x81, 1, 0, 1, ref Num, ref sr[0], 2, 20) != 2)
            {
                return;
            }
            if (Test_Mode)
            {
                Chart_log_update();
            }
            TIP1.Text = Language.yizanting_str[PT_Config.Lang_Value];
        }
        /// <summary>
        /// Stamps both time labels with the same start time and lays the cursor labels over the two
        /// charts.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            Time_Label.Text = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
            Time_Label_log.Text = Time_Label.Text;
            // Making the chart the label's parent lets the transparent background show the chart
            // beneath the cursor readout.
            label_Cur.Parent = Main_Chart;
            label_Cur.BackColor = Color.Transparent;
            label_Cur_log.Parent = Main_Chart_log;
            label_Cur_log.BackColor = Color.Transparent;
            // Opening saved data is offered only in logger mode.
            Menu_OpenData.Enabled = Test_Mode;
            button4.Left = 0;
            button4.Width = panel22.Width - 4;
        }
        /// <summary>
        /// Runs once. It closes the start form, shows the main form and disables its own timer.
        /// </summary>
        private void Start_TIM_Tick(object sender, EventArgs e)
        {
            Start_Form.Close();
            // Form.Opacity is a fraction from 0 to 1, and Windows Forms clamps 100 down to 1,
            // which makes the form fully opaque.
            Opacity = 100;
            Start_TIM.Enabled = false;
        }
        private void trackBar_Left_Scroll(object sender, EventArgs e)
        {
            double my_offset = trackBar_Left.Value;
            Main_Chart.ChartAreas[0].AxisY.StripLines[0].IntervalOffset = my_offset;
            Current_Display.B = my_offset;
            Voltage_Display.B = my_offset;
            Power_Display.B = my_offset;
            int set_y;
            // Combo_Trigger_Sig index 0 selects voltage and 1 selects current, and any other index
            // selects power. The bar position is amplitude * K + offset. For example, a voltage
            // level of 2 with K = 50 and an offset of 300 gives 400.
            if (Combo_Trigger_Sig.SelectedIndex == 0)
            {
                set_y = (int)((Trigger_Set.Vol_Amp * Voltage_Display.K) + my_offset);
            }
            else
            {
                if (Combo_Trigger_Sig.SelectedIndex == 1)
                {
                    set_y = (int)((Trigger_Set.Cur_Amp * Current_Display.K) + my_offset);
                }
                else
                {
                    set_y = (int)((Trigger_Set.Pwr_Amp * Power_Display.K) + my_offset);
                }
            }
            // The result is clamped to the right bar's range so that setting Value cannot go out
            // of bounds.
            if (set_y > trackBar_Right.Maximum)
            {
                set_y = trackBar_Right.Maximum;
            }
            else
            {
                if (set_y < trackBar_Right.Minimum)
                {
                    set_y = trackBar_Right.Minimum;
                }
            }
            trackBar_Right.Value = set_y;
            Ref_Chart();
        }
        /// <summary>
        /// This handler is the inverse of the mapping in trackBar_Left_Scroll. The trigger
        /// amplitude is (right - left) / K, so a right bar at 400, a left bar at 300 and K = 50
        /// give 2. The trigger-signal handler is called afterwards to apply the new amplitude.
        /// </summary>
        private void trackBar_Right_Scroll(object sender, EventArgs e)
        {
            Main_Chart.ChartAreas[0].AxisY.StripLines[1].IntervalOffset = trackBar_Right.Value;
            if (Combo_Trigger_Sig.SelectedIndex == 1)
            {
                Trigger_Set.Cur_Amp = (trackBar_Right.Value - trackBar_Left.Value) / Current_Display.K;
            }
            else
            {
                if (Combo_Trigger_Sig.SelectedIndex == 0)
                {
                    Trigger_Set.Vol_Amp = (trackBar_Right.Value - trackBar_Left.Value) / Voltage_Display.K;
                }
                else
                {
                    Trigger_Set.Pwr_Amp = (trackBar_Right.Value - trackBar_Left.Value) / Power_Display.K;

                }
            }
            Combo_Trigger_Sig_SelectedIndexChanged(sender, e);
        }
        /// <summary>
        /// The trigger strip line follows the right bar only while it is dragged. On release it is
        /// moved to offset 1000.
        /// </summary>
        private void trackBar_Right_MouseUp(object sender, MouseEventArgs e)
        {
            Main_Chart.ChartAreas[0].AxisY.StripLines[1].IntervalOffset = 1000;
        }
        /// <summary>
        /// Keeps the trigger time offset between 20 and 980 inside the 0 to 1000 X span. Setting
        /// Value inside Scroll snaps the bar back when it goes past either limit.
        /// </summary>
        private void trackBar_Top_Scroll(object sender, EventArgs e)
        {
            if (trackBar_Top.Value > 980)
            {
                trackBar_Top.Value = 980;
            }
            if (trackBar_Top.Value < 20)
            {
                trackBar_Top.Value = 20;
            }
            Trigger_Set.T_Offset = trackBar_Top.Value;
        }
        /// <summary>
        /// Shows the values under the mouse for the checked channels. Each chart Y value is
        /// converted back to signal units with (y - B) / K, using the same display scales that drew
        /// it.
        /// </summary>
        private void Main_Chart_MouseMove(object sender, MouseEventArgs e)
        {
            int set_x;
            double R1_cur = 0;
            double V1_vol = 0;
            double P1_pow = 0;
            string Cur_string = "";
            string Vol_string = "";
            string Pow_string = "";
            // The label is hidden first. Any early exit, or a state with cursors off, no points or
            // Test_status not above -1, then leaves the label hidden.
            label_Cur.Visible = false;
            if ((Cursor_Display == true) && (Test_status > -1))
            {
                if ((Main_Chart.Series[0].Points.Count > 0) || (Main_Chart.Series[1].Points.Count > 0) || (Main_Chart.Series[2].Points.Count > 0))
                {
                    Main_Chart.ChartAreas[0].CursorX.SetCursorPixelPosition(new PointF(e.X, e.Y), true);
                    Main_Chart.ChartAreas[0].CursorY.SetCursorPixelPosition(new PointF(e.X, e.Y), true);
                    // Maps the pixel X across the chart width onto the current axis span: Maximum
                    // - (Width - x) / Width * (Maximum - Minimum). With a 1000 px chart, an axis
                    // from 0 to 1000 and x = 250, this gives 1000 - 750 = 250. The result is then
                    // used directly as the point index.
                    set_x = (int)(Main_Chart.ChartAreas[0].AxisX.Maximum - ((double)(Main_Chart.Width - e.X) / Main_Chart.Width) * (Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum));
                    if (set_x < 0)
                    {
                        return;
                    }
                    // Y values with a magnitude of 1000000 or more are skipped for every channel.
                    if ((Check_Current.Checked == true) && (Math.Abs(Main_Chart.Series[1].Points[set_x].YValues[0]) < 1000000))
                    {
                        R1_cur = ((Main_Chart.Series[1].Points[set_x].YValues[0]) - Current_Display.B) / Current_Display.K;
                        // A current outside ±10 is shown as 0, which matches the range that Encode
                        // clamps to.
                        if ((R1_cur < -10) || (R1_cur > 10))
                        {
                            R1_cur = 0;
                        }
                        Cur_string = "Current:  " + Current_String(R1_cur);
                    }
                    if ((Check_Voltage.Checked == true) && (Math.Abs(Main_Chart.Series[0].Points[set_x].YValues[0]) < 1000000))
                    {
                        V1_vol = ((Main_Chart.Series[0].Points[set_x].YValues[0]) - Voltage_Display.B) / Voltage_Display.K;
                        // The line break before the voltage is added only when current is shown.
                        // Power always starts on a new line, so power alone begins with an empty
                        // line.
                        if (Check_Current.Checked == true)
                        {
                            Vol_string = "\r\n";
                        }
                        Vol_string = Vol_string + "Voltage: " + Voltage_String(V1_vol);
                    }
                    if ((Check_Power.Checked == true) && (Math.Abs(Main_Chart.Series[2].Points[set_x].YValues[0]) < 1000000))
                    {
                        // Power is read back from series 2 like the other channels, so it shows
                        // even when current or voltage is unchecked.
                        P1_pow = ((Main_Chart.Series[2].Points[set_x].YValues[0]) - Power_Display.B) / Power_Display.K;
                        Pow_string = "\r\nPower:   " + Power_String(P1_pow);
                    }
                    label_Cur.Text = Cur_string + Vol_string + Pow_string;
                    // The label goes to the right of the cursor unless it would cross the chart's
                    // right edge, and then it goes to the left.
                    if (e.X < Main_Chart.Width - label_Cur.Width - 1)
                    {
                        label_Cur.Left = e.X + 1;
                    }
                    else
                    {
                        label_Cur.Left = e.X - label_Cur.Width - 1;
                    }
                    // The label sits above the cursor unless there is too little room at the top,
                    // and then it goes below.
                    if (e.Y < label_Cur.Height + 1)
                    {
                        label_Cur.Top = e.Y + 1;
                    }
                    else
                    {
                        label_Cur.Top = e.Y - label_Cur.Height - 1;
                    }
                    label_Cur.Visible = true;
                }
            }
        }
        /// <summary>
        /// The scroll bars run over 0 and negative values, so the combo index is the negated bar
        /// value. The combo's own handler then applies the change.
        /// </summary>
        private void trackBar_Time_Scroll(object sender, EventArgs e)
        {
            combo_Time.SelectedIndex = 0 - trackBar_Time.Value;
        }
        private void trackBar_Current_Scroll(object sender, EventArgs e)
        {
            combo_Current.SelectedIndex = 0 - trackBar_Current.Value;
        }
        private void trackBar_Voltage_Scroll(object sender, EventArgs e)
        {
            combo_Voltage.SelectedIndex = 0 - trackBar_Voltage.Value;
        }
        /// <summary>
        /// Looks up the current scale K for the selected range and updates the legend text. It also
        /// moves the trigger mark when current is the trigger signal, because the mark's position
        /// depends on K.
        /// </summary>
        private void combo_Current_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With nothing selected, forcing index 0 raises this handler once more through
            // SelectedIndexChanged before the rest runs with index 0.
            if (combo_Current.SelectedIndex < 0)
            {
                combo_Current.SelectedIndex = 0;
            }
            int i_cur = combo_Current.SelectedIndex;
            trackBar_Current.Value = 0 - i_cur;
            Current_Display.K = Current_K[i_cur];
            Label_Current.Text = "—— Current " + combo_Current.Items[i_cur].ToString();
            if (Combo_Trigger_Sig.SelectedIndex == 1)
            {
                trackBar_Left_Scroll(sender, e);
            }
            Ref_Chart();
        }
        /// <summary>
        /// Works like the current handler, using the voltage table and trigger signal index 0.
        /// </summary>
        private void combo_Voltage_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i_volt = combo_Voltage.SelectedIndex;
            if (i_volt < 0)
            {
                combo_Voltage.SelectedIndex = 0;
                i_volt = 0;
            }
            trackBar_Voltage.Value = 0 - i_volt;
            Voltage_Display.K = Voltage_K[i_volt];
            Label_Voltage.Text = "—— Voltage " + combo_Voltage.Items[i_volt].ToString();
            if (Combo_Trigger_Sig.SelectedIndex == 0)
            {
                trackBar_Left_Scroll(sender, e);
            }
            Ref_Chart();
        }
        /// <summary>
        /// Applies a time-base index in one of two ways. While the analyzer runs, the new sample
        /// cycle is sent to the device. When stopped, the view zooms relative to Stop_Div and the
        /// local cycle and timer interval are set.
        /// </summary>
        private void combo_Time_SelectedIndexChanged(object sender, EventArgs e)
        {
            byte uu = 0;
            byte ss = 10;
            int i_time = combo_Time.SelectedIndex;
            // The raw index is stored, -1 included, before the clamp below.
            Set_Parameter.Time_Div_Para = i_time;
            if (i_time < 0)
            {
                i_time = 0;
            }
            trackBar_Time.Value = 0 - i_time;
            // At index 9 the trigger style is forced to 0 and locked.
            if (i_time == 9)
            {
                Combo_Trigger_Style.SelectedIndex = 0;
                Combo_Trigger_Style.Enabled = false;
            }
            else
            {
                Combo_Trigger_Style.Enabled = true;
            }
            // Analyzer running: the cycle in microseconds sets the rate, so 10 µs gives 1000000 /
            // 10 = 100kSa/s. Likewise 20 µs gives 50k, 40 µs gives 25k and 100 µs gives 10k. This
            // path returns before the zoom and scroll-thumb code, and it leaves the axis Maximum
            // unchanged.
            if (Test_status == 1)
            {
                switch (i_time)
                {
                        case 0:ss = 10;
                       Get_PT_Data(0x81, 1, 2, 1, ref ss, ref uu, 1, 20);
                        label_Sa.Text = "100kSa/s";
                        label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                        Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                        // Indices 0 to 2 show the last 100, 200 or 400 of the 1000 points, each in
                        // ten divisions (for example (1000 - 900) / 10 = 10). Indices from 3 up
                        // show the full 0 to 1000 span.
                        Main_Chart.ChartAreas[0].AxisX.Minimum = 900;
                        Main_Chart.ChartAreas[0].AxisX.Interval = 10;
                        break;
                    case 1:ss = 10;
                        Get_PT_Data(0x81, 1, 2, 1, ref ss, ref uu, 1, 20);
                        label_Sa.Text = "100kSa/s";
                        label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                        Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                        Main_Chart.ChartAreas[0].AxisX.Minimum = 800;
                        Main_Chart.ChartAreas[0].AxisX.Interval = 20;
                        break;
                    case 2:ss = 10;
                        Get_PT_Data(0x81, 1, 2, 1, ref ss, ref uu, 1, 20);
                        label_Sa.Text = "100kSa/s";
                        label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                        Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                        Main_Chart.ChartAreas[0].AxisX.Minimum = 600;
                        Main_Chart.ChartAreas[0].AxisX.Interval = 40;
                        break;
                    case 3:ss = 10;
                        Get_PT_Data(0x81, 1, 2, 1, ref ss, ref uu, 1, 20);
                        label_Sa.Text = "100kSa/s";
                        label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                        Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                        Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                        Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                        break;
                    case 4:ss = 20;
                        Get_PT_Data(0x81, 1, 2, 1, ref ss, ref uu, 1, 20);
                        label_Sa.Text = "50kSa/s";
                        label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                        Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_50k;
                        Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                        Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                        break;
                    case 5:ss = 40;
                        Get_PT_Data(0x81, 1, 2, 1, ref ss, ref uu, 1, 20);
                        label_Sa.Text = "25kSa/s";
                        label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                        Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_25k;
                        Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                        Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                        break;
                    default: ss = 100;
                        Get_PT_Data(0x81, 1, 2, 1, ref ss, ref uu, 1, 20);
                        label_Sa.Text = "10kSa/s";
                        label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                        Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_10k;
                        Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                        Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                        break;
                }
                Sample_Cycle_us = ss;
                return;
            }
            // time_x is the new time base relative to the one at stop. If Timer_Div[i] is 50 and
            // Stop_Div is 100, time_x is 0.5, which gives a Minimum of 500 and an Interval of 50.
            double time_x = (double)Timer_Div[i_time] / Stop_Div;
            label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
            Main_Chart.ChartAreas[0].AxisX.Minimum = 1000 - 1000 * time_x;
            Main_Chart.ChartAreas[0].AxisX.Maximum = 1000;
            Main_Chart.ChartAreas[0].AxisX.Interval = 100 * time_x;
            // The thumb width is the visible fraction of the 1000 points times the track width. A
            // span of 500 on a 400 px panel gives 200 px, with a floor of 20 px. The switch below
            // sets Minimum and Interval again from the index, so the thumb is sized from the
            // zoomed values first.
            button1.Width = (int)((Main_Chart.ChartAreas[0].AxisX.Maximum - Main_Chart.ChartAreas[0].AxisX.Minimum) / 1000 * panel7.Width);
            if (button1.Width < 20)
            {
                button1.Width = 20;
            }
            // Zoomed out past the stopped trace (or before any run, when Stop_Div is 1) the
            // fraction exceeds 1 and the thumb fills the track; X11 cannot paint a control wider
            // than 32767 px.
            if (button1.Width > panel7.Width - 4)
            {
                button1.Width = panel7.Width - 4;
            }
            // The thumb is right-aligned, which matches a view that ends at point 1000.
            button1.Left = panel7.Width - button1.Width - 4;
            // No command is sent here. Only Sample_Cycle_us and Data_TIM.Interval are set, for
            // Menu_Start_Click to use.
            switch (i_time)
            {
                case 0:
                    label_Sa.Text = "100kSa/s";
                    label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                    Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                    Main_Chart.ChartAreas[0].AxisX.Minimum = 900;
                    Main_Chart.ChartAreas[0].AxisX.Interval = 10;
                    Sample_Cycle_us = 10;
                    break;
                case 1:
                    label_Sa.Text = "100kSa/s";
                    label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                    Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                    Main_Chart.ChartAreas[0].AxisX.Minimum = 800;
                    Main_Chart.ChartAreas[0].AxisX.Interval = 20;
                    Sample_Cycle_us = 10;
                    break;
                case 2:
                    label_Sa.Text = "100kSa/s";
                    label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                    Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                    Main_Chart.ChartAreas[0].AxisX.Minimum = 600;
                    Main_Chart.ChartAreas[0].AxisX.Interval = 40;
                    Sample_Cycle_us = 10;
                    break;
                case 3:
                    label_Sa.Text = "100kSa/s";
                    label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                    Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_100k;
                    Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                    Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                    Sample_Cycle_us = 10;
                    break;
                case 4:
                    label_Sa.Text = "50kSa/s";
                    label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                    Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_50k;
                    Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                    Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                    Sample_Cycle_us = 20;
                    break;
                case 5:
                    label_Sa.Text = "25kSa/s";
                    label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                    Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_25k;
                    Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                    Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                    Sample_Cycle_us = 40;
                    break;
                default:
                    label_Sa.Text = "10kSa/s";
                    label_Time.Text = combo_Time.Items[i_time].ToString() + "/Div";
                    Data_TIM.Interval = PT_Config.Get_Cycle_Analizer_10k;
                    Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
                    Main_Chart.ChartAreas[0].AxisX.Interval = 100;
                    Sample_Cycle_us = 100;
                    break;
            }
        }
        /// <summary>
        /// Suggests a file name from a timestamp and the current mode. The dialog title and the
        /// success text come from the Language tables, indexed by PT_Config.Lang_Value.
        /// </summary>
        private void Menu_SaveCurve_Click(object sender, EventArgs e)
        {
            if (!Test_Mode)
            {
                Dia_save_image.FileName = DateTime.Now.ToString("yyyyMMddHHmmss ", DateTimeFormatInfo.InvariantInfo) + "PowerScope Analyzer Curve.bmp";
            }
            else
            {
                Dia_save_image.FileName = DateTime.Now.ToString("yyyyMMddHHmmss ", DateTimeFormatInfo.InvariantInfo) + "PowerScope Logger Curve.bmp";
            }
            Dia_save_image.Title = Language.baocunquxian_str[PT_Config.Lang_Value];
            if (Dia_save_image.ShowDialog() == DialogResult.OK)
            {
                // Only the chart panel is captured. The image is written as a bitmap, the one
                // type the dialog offers.
                Bitmap C_bitmap = new Bitmap(Main_Split.Panel2.Width, Main_Split.Panel2.Height);
                Main_Split.Panel2.DrawToBitmap(C_bitmap, new Rectangle(0, 0, C_bitmap.Width, C_bitmap.Height));
                C_bitmap.Save(Dia_save_image.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                C_bitmap.Dispose();
                TIP1.Text = Language.tupianchenggong_str[PT_Config.Lang_Value];
            }
        }
    }
}
