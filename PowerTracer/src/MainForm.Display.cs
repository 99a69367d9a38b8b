/*
 * Draws the logger view from a PSF file and formats measured values for the MainForm window.
 * Ref_Chart_Log reads the file again on every call. From the header it takes the sample rate,
 * voltage coefficient, stored extremes and averages, charge, energy and start time. It then takes
 * a window of 4-byte records chosen by the scroll position and reduces it to at most 1000 points.
 * Those points fill the chart buffers, set the scroll thumb and feed the window statistics.
 * Data_offset, log_offset_value_Left and the drag flags carry the scroll position from one call to
 * the next. The unit formatters, the Measure_Data_Init reset, and the trigger and menu handlers
 * share the same labels and fields.
 */
namespace PowerTracer
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;
    using PowerScope_RW;

    public partial class MainForm : Form
    {
        #region 
        /* Display data in designer form */
        /* log */
        private void Ref_Chart_Log()
        {
            // Unscaled values of the points on screen, in the units the *_String formatters expect
            // (A, mV, W). The window statistics at the end read these arrays, not the display
            // buffers, so the K scaling and the ±1000000 clamp do not affect them.
            double[] m_current = new double[1000];
            double[] m_voltage = new double[1000];
            double[] m_power = new double[1000];

            // A log status of -1 returns at once and leaves the chart and every label as they are.
            if (Test_status_log == -1)
            {	                      
                return;
            }
            // With no file there is nothing to scroll, so the thumb is set to fill the track
            // before returning.
            if (File.Exists(Data_Attributs.File_full_name) == false)
            {                              
                button4.Width = panel22.Width - 4;
                button4.Left = 0;

                return;
            }

            byte[] read_data_buf;
            read_data_buf = new byte[800 * 5];

            // Data_offset is the scroll position: 1 means the oldest data and 0 the newest, as the
            // start and thumb formulas below show. It is clamped to 0..1 before any use.
            if (Display_Chart_Attributs.Data_offset > 1)
            {
                Display_Chart_Attributs.Data_offset = 1.0;
            }

            if (Display_Chart_Attributs.Data_offset < 0)
            {
                Display_Chart_Attributs.Data_offset = 0;
            }

            long Start_position = 0;

            /* get sample rate */
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 10, 2);
            // Header bytes 10 and 11 hold the rate, high byte first. For example, bytes 39 and 16
            // give 39 × 256 + 16 = 10000.
            Data_Attributs.Sample_Rate = read_data_buf[0] * 256 + read_data_buf[1];
            // The label shows the largest listed rate that does not exceed the file's rate; 3000,
            // for example, shows 2.5kSa/s. Below 10, the label keeps its old text.
            if (Data_Attributs.Sample_Rate >= 10000) { label_Sa_log.Text = "10kSa/s"; }
            else if (Data_Attributs.Sample_Rate >= 5000) { label_Sa_log.Text = "5kSa/s"; }
            else if (Data_Attributs.Sample_Rate >= 2500) { label_Sa_log.Text = "2.5kSa/s"; }
            else if (Data_Attributs.Sample_Rate >= 1000) { label_Sa_log.Text = "1kSa/s"; }
            else if (Data_Attributs.Sample_Rate >= 500) { label_Sa_log.Text = "500Sa/s"; }
            else if (Data_Attributs.Sample_Rate >= 250) { label_Sa_log.Text = "250Sa/s"; }
            else if (Data_Attributs.Sample_Rate >= 100) { label_Sa_log.Text = "100Sa/s"; }
            else if (Data_Attributs.Sample_Rate >= 50) { label_Sa_log.Text = "50Sa/s"; }
            else if (Data_Attributs.Sample_Rate >= 25) { label_Sa_log.Text = "25Sa/s"; }
            else if (Data_Attributs.Sample_Rate >= 10) { label_Sa_log.Text = "10Sa/s"; }

            #region Voltage coeff
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 108, 8);
            // The 8 bytes at offset 108 are read as a double in the machine's byte order. This
            // coefficient scales every raw voltage count read below.
            PT_Config.Voltage_Coeff_log = BitConverter.ToDouble(read_data_buf, 0);
            #endregion

            #region Data Length 

            // Records in ten divisions of Div milliseconds at Sample_Rate records per second. For
            // example, Div 100 at 1000 Sa/s gives 1000 records.
            read_data_num = (long)(Display_Chart_Attributs.Div * 10.0 * Data_Attributs.Sample_Rate / 1000);
            if (read_data_num < 10)
            {
                // The floor of 10 keeps the axis interval read_data_num / 10, set below, at 1 or
                // more.
                read_data_num = 10;
            }

            // Everything after the 160-byte header is 4-byte records, so a 40160-byte file holds
            // 10000 records. Measure_time_log is in whole seconds, truncated: 10000 records at
            // 1000 Sa/s give 10.
            Data_Attributs.Data_Length = (FileRW.Data_length_Read(Data_Attributs.File_full_name) - 160) / 4;
            Measure_time_log = (long)((double)Data_Attributs.Data_Length / Data_Attributs.Sample_Rate);


            #endregion

            #region Data position  adjust
            // When no drag is in progress, the start is derived from Data_offset. During a drag,
            // log_offset_value_Left is used as it stands, and only Data_offset is recomputed from
            // it below.
            if (Chart2_move_log == false  && Chart_log_move == false)
            {
                // A recording no longer than the window is shown from its first record, with the
                // thumb at the start.
                if (Data_Attributs.Data_Length <= read_data_num)
                {
                    Start_position = 0;
                    Display_Chart_Attributs.Data_offset = 0;
                    log_offset_value_Left = 0;
                }
                else if (Display_Chart_Attributs.Data_offset == 0 || button4_up_flg == true)  // make log is the first waveform
                {
                    // Offset 0 follows the newest data. For example, Data_Length 5000 and
                    // read_data_num 1000 give start 4001 and left 3991, which is clamped to 3990,
                    // so records 3990 to 4989 are shown.
                    Start_position = (long)((Data_Attributs.Data_Length - read_data_num) * (1.0 - Display_Chart_Attributs.Data_offset)) + 1;

				log_offset_value_Left = Start_position - 10;
				
                	if((log_offset_value_Left > (Data_Attributs.Data_Length - read_data_num - 10)))
                	{
                       log_offset_value_Left = (Data_Attributs.Data_Length - read_data_num - 10);
                	}
                	if((log_offset_value_Left < 0))
                	{
                       log_offset_value_Left = 0;
                	}
  				// While button4_up_flg is set, it forces one pass through this recomputation, and
  				// it is cleared here.
  				button4_up_flg = false;
                }
			}
            // Maps the left record back to the 0..1 offset, the inverse of the start formula: left
            // 0 gives 1, and left Data_Length - read_data_num gives 0.
            if (Display_Chart_Attributs.Data_offset != 0 || Chart2_move_log == true  || Chart_log_move == true)
            {
                Display_Chart_Attributs.Data_offset = (double)(Data_Attributs.Data_Length - read_data_num - log_offset_value_Left) / (Data_Attributs.Data_Length - read_data_num);
                if (Display_Chart_Attributs.Data_offset > 1)
                {
                    Display_Chart_Attributs.Data_offset = 1.0;
                }

                if (Display_Chart_Attributs.Data_offset < 0)
                {
                    Display_Chart_Attributs.Data_offset = 0;
                }
            }
            #endregion

            #region Data unit point

            /*convert data*/
            if ((read_data_num) > 1000)
            {
                // Long windows are thinned to 1000 points by taking every unit_point-th record;
                // 10000 records give unit_point 10. With a fractional step such as 1.5, each
                // point's record index is truncated.
                unit_point = read_data_num / 1000.0;

                Main_Chart_log.ChartAreas[0].AxisX.Minimum = 0;
                Main_Chart_log.ChartAreas[0].AxisX.Maximum = 1000;

                Main_Chart_log.ChartAreas[0].AxisX.Interval = 100;
            }
            else
            {
                // A short window shows one record per point, on an axis exactly read_data_num wide
                // with gridlines every tenth.
                unit_point = 1;  /*little data*/

                Main_Chart_log.ChartAreas[0].AxisX.Minimum = 0;
                Main_Chart_log.ChartAreas[0].AxisX.Maximum = read_data_num;
            	
			Main_Chart_log.ChartAreas[0].AxisX.Interval = (int)(read_data_num / 10);
            }
            #endregion

            #region Read & Convert Data            
            /*init buff*/
            for (int i = 0; i < Chart_voltage_buff_log.Length; i++)
            {
                Chart_voltage_buff_log[i] = 0;
                Chart_current_buff_log[i] = 0;
                Chart_power_buff_log[i] = 0;
            }
            // When the file holds at least a window of data, 1000 points are read from
            // log_offset_value_Left onward. Any point whose record lies past the end of the file
            // stays zero.
            if (Data_Attributs.Data_Length >= (read_data_num))  // data over scrn
            {
                for (int i = 0; i < 1000; i++)
                {
                    // The record index times 4 gives the record's byte offset within the data; 160
                    // is added for the header when reading.
                    long read_address = (log_offset_value_Left + (long)(i * unit_point)) << 2;
                    if (read_address < (Data_Attributs.Data_Length << 2))
                    {
                        // In each record, bytes 0–1 are a signed big-endian voltage count, scaled
                        // by the header coefficient. Bytes 2–3 are an unsigned big-endian value
                        // that is passed to Decode for the current.
                        FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, read_address + 160, 4);
                        /* Current Data*/
                        m_current[i] = Decode((UInt16)((read_data_buf[2] & 0xff) * 256 + (read_data_buf[3] & 0xff)));
                        m_voltage[i] = (Int16)((read_data_buf[0] & 0xff) * 256 + (read_data_buf[1] & 0xff)) * PT_Config.Voltage_Coeff_log;
                        // Current times millivolts, divided by 1000, gives watts, the unit
                        // Power_String expects.
                        m_power[i] = m_current[i] * m_voltage[i] / 1000.0;

                        // The K factors scale the values for display. After that, only current and
                        // power are clamped to ±1000000; voltage is not.
                        Chart_current_buff_log[i] = m_current[i] * Current_Display_log.K;
                        Chart_voltage_buff_log[i] = m_voltage[i] * Voltage_Display_log.K;
                        Chart_power_buff_log[i] = m_power[i] * Power_Display_log.K;
                    }
                    /* AUTO CURRENT*/
                    if (Chart_current_buff_log[i] > 1000000)
                    {
                        Chart_current_buff_log[i] = 1000000;
                    }
                    if (Chart_current_buff_log[i] < (-1000000))
                    {
                        Chart_current_buff_log[i] = -1000000;
                    }
                    /* AUTO POWER*/
                    if (Chart_power_buff_log[i] > 1000000)
                    {
                        Chart_power_buff_log[i] = 1000000;
                    }
                    if (Chart_power_buff_log[i] < (-1000000))
                    {
                        Chart_power_buff_log[i] = -1000000;
                    }
                }
            }
            else  // data less than scrn
            {

                // Reads from record 0, with points unit_point records apart. For example, 3000
                // records in a 5000-record window give unit_point 5 and 600 points, and the rest
                // of the chart stays at zero.
                for (long i = 0; i < (long)(Data_Attributs.Data_Length / unit_point); i++)
                {
                    long read_address = (long)(unit_point * i) << 2;
                    if (read_address < (Data_Attributs.Data_Length << 2))
                    {
                        FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, read_address + 160, 4);
                        /* Current Data*/
                        m_current[i] = Decode((UInt16)((read_data_buf[2] & 0xff) * 256 + (read_data_buf[3] & 0xff)));
                        m_voltage[i] = (Int16)((read_data_buf[0] & 0xff) * 256 + (read_data_buf[1] & 0xff)) * PT_Config.Voltage_Coeff_log;
                        m_power[i] = m_current[i] * m_voltage[i] / 1000.0;

                        Chart_current_buff_log[i] = m_current[i] * Current_Display_log.K;
                        Chart_voltage_buff_log[i] = m_voltage[i] * Voltage_Display_log.K;
                        Chart_power_buff_log[i] = m_power[i] * Power_Display_log.K;
                    }
                    /* AUTO CURRENT*/
                    if (Chart_current_buff_log[i] > 1000000)
                    {
                        Chart_current_buff_log[i] = 1000000;
                    }
                    if (Chart_current_buff_log[i] < (-1000000))
                    {
                        Chart_current_buff_log[i] = -1000000;
                    }
                    /* AUTO POWER*/
                    if (Chart_power_buff_log[i] > 1000000)
                    {
                        Chart_power_buff_log[i] = 1000000;
                    }
                    if (Chart_power_buff_log[i] < (-1000000))
                    {
                        Chart_power_buff_log[i] = -1000000;
                    }
                }
            }
            #endregion

            #region Button4 adjust  graph Sizebutton4 & TrackBar
            int button_width;
            // An empty file gets a full-width thumb, which avoids dividing by zero.
            if (Data_Attributs.Data_Length != 0)
            {
                // The thumb's width is the window's share of the track (panel width minus 4). For
                // example, 1000 of 10000 records on a 400-pixel track give 40 pixels, kept between
                // 20 and the full track.
                button_width = (int)(((double)read_data_num / Data_Attributs.Data_Length) * (panel22.Width - 4));
            }
            else
            {
                button_width = panel22.Width - 4;
            }
            if (button_width < 20)
            {
                button_width = 20;
            }
            if (button_width > (panel22.Width - 4))
            {
                button_width = panel22.Width - 4;
            }

            if ((button_width <= 0) || (log_offset_value_Left < 0))
            {
                button4.Width = panel22.Width - 4;
                button4.Left = 0;
            }
            else
            {
                if (button4.Width != button_width)
                {
                    button4.Width = button_width;
                }
                // Offset 1 puts the thumb at the left edge and offset 0 at the right, the same
                // direction as the data it shows.
                button4.Left = (int)((panel22.Width - 4 - button4.Width) * (1.0 - Display_Chart_Attributs.Data_offset));
            }
            #endregion

            #region Read Data
            read_data_buf = new byte[800 * 5];

            // Header offsets 12 to 76 hold, 8 bytes each, the max, min and average of current,
            // then of voltage, then of power. These are the values stored in the file, not values
            // computed from the window.
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 12, 8);
            Current_Data.Max_Data_log = BitConverter.ToDouble(read_data_buf, 0);
            C_H.Text = Current_String(Current_Data.Max_Data_log);

            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 20, 8);
            Current_Data.Min_Data_log = BitConverter.ToDouble(read_data_buf, 0);
            C_L.Text = Current_String(Current_Data.Min_Data_log);

            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 28, 8);
            Current_Data.Ave_data_log = BitConverter.ToDouble(read_data_buf, 0);
            C_A.Text = Current_String(Current_Data.Ave_data_log);

            // The logged average current is the value the Battery dialog divides a capacity by.
            PT_Config.Current_Trans = Current_Data.Ave_data_log;
            // The real-time labels show the *_log values already held in memory; nothing is read
            // from the file for them here.
            C_R.Text = Current_String(Current_Data.Realtime_data_log);

            /*Voltage*/
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 36, 8);
            Voltage_Data.Max_Data_log = BitConverter.ToDouble(read_data_buf, 0);
            V_H.Text = Voltage_String(Voltage_Data.Max_Data_log);

            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 44, 8);
            Voltage_Data.Min_Data_log = BitConverter.ToDouble(read_data_buf, 0);
            V_L.Text = Voltage_String(Voltage_Data.Min_Data_log);

            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 52, 8);
            Voltage_Data.Ave_data_log = BitConverter.ToDouble(read_data_buf, 0);
            V_A.Text = Voltage_String(Voltage_Data.Ave_data_log);

            V_R.Text = Voltage_String(Voltage_Data.Realtime_data_log);

            /*Power*/
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 60, 8);
            Power_Data.Max_Data_log = BitConverter.ToDouble(read_data_buf, 0);
            P_H.Text = Power_String(Power_Data.Max_Data_log);
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 68, 8);
            Power_Data.Min_Data_log = BitConverter.ToDouble(read_data_buf, 0);
            P_L.Text = Power_String(Power_Data.Min_Data_log);
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 76, 8);
            Power_Data.Ave_data_log = BitConverter.ToDouble(read_data_buf, 0);
            P_A.Text = Power_String(Power_Data.Ave_data_log);

            P_R.Text = Power_String(Power_Data.Realtime_data_log);
            #endregion

            #region charge energy
            // Offsets 84 and 92 hold charge and energy. The radio buttons choose between C and Ah,
            // and between J and Wh, for display only.
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 84, 8);
            Charge_Value_log = BitConverter.ToDouble(read_data_buf, 0);
            if (radio_Charge1.Checked == true)
            {
                CHARGE_R.Text = Charge_C_String(Charge_Value_log);
            }
            else
            {
                CHARGE_R.Text = Charge_Ah_String(Charge_Value_log);
            }

            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 92, 8);
            Energy_Value_log = BitConverter.ToDouble(read_data_buf, 0);
            if (radio_Power1.Checked == true)
            {
                E_R.Text = Energy_J_String(Energy_Value_log);
            }
            else
            {
                E_R.Text = Energy_Wh_String(Energy_Value_log);
            }
            #endregion

            #region display time / num
            // Splits the seconds into hours, minutes and seconds; for example, 3725 gives
            // 1h2min5s.
            label29.Text = System.Convert.ToString(Measure_time_log / 3600) + "h" + System.Convert.ToString((Measure_time_log / 60) % 60) + "min" + System.Convert.ToString(Measure_time_log % 60) + "s";
            label21.Text = label29.Text;
            // Shows the file's record count, not the size of the window.
            label14.Text = Data_Attributs.Data_Length.ToString();

            #endregion

            #region Refresh the chart
            /* draw the chart */
            Main_Chart_log.Series[0].Points.Clear();
            Main_Chart_log.Series[1].Points.Clear();
            Main_Chart_log.Series[2].Points.Clear();

            // A series whose box is unticked stays empty after the clear above.
            if ((Check_Voltage_log.Checked == true) && (Test_status_log != -1))
            {
                /* add voltage wave*/
                Main_Chart_log.Series[0].Points.DataBindY(Chart_voltage_buff_log);
            }

            if ((Check_Current_log.Checked == true) && (Test_status_log != -1))
            {

                /* add current wave*/
                Main_Chart_log.Series[1].Points.DataBindY(Chart_current_buff_log);
            }

            if ((Check_Power_log.Checked == true) && (Test_status_log != -1))
            {

                /* add power wave*/
                Main_Chart_log.Series[2].Points.DataBindY(Chart_power_buff_log);
            }

            /* graph 2 */
            FileRW.Data_buffer_Read(Data_Attributs.File_full_name, ref read_data_buf, 3, 7);
            // Header bytes 7, 8 and 9 are taken as hours, minutes and seconds and converted to
            // hundredths of a second. The window's start is then added; for example, left 3990 at
            // 1000 Sa/s adds 399.
            int time_pos = (int)(read_data_buf[4] * 360000 + read_data_buf[5] * 6000 + read_data_buf[6] * 100 + (double)log_offset_value_Left / Data_Attributs.Sample_Rate * 100.0);


            // Nine strip-line labels, each a tenth of the window later than the one before. For
            // example, a 1000-record window at 1000 Sa/s steps by 10 hundredths, so the labels
            // fall at 1/10 to 9/10 of the window.
            for (int i = 0; i < 9; i++)
            {
                time_pos += (int)(((double)read_data_num / Data_Attributs.Sample_Rate) * 10);

                // Only the time of day is used, and the hour wraps at 24. The hundredths are
                // appended after the seconds.
                DateTime d = new DateTime(2024, 3, 27, (time_pos / (360000) % 24), (time_pos / (6000) % 60), ((time_pos / (100)) % 60));
                chart2.ChartAreas[0].AxisX.StripLines[i].Text = d.ToString("HH:mm:ss.", System.Globalization.DateTimeFormatInfo.InvariantInfo) + (time_pos % 100).ToString("00");
            }
            #endregion

            #region display stats
            // The start values are the same sentinels Measure_Data_Init uses, so the first point
            // replaces both extremes.
            double V_max = -99999;
            double V_min = 99999;
            double V_ave = 0;

            double I_max = -9.99;
            double I_min = 9.99;
            double I_ave = 0;

            double P_max = -999.9;
            double P_min = 999.9;
            double P_ave = 0;

            double Sum_V = 0;
            double Sum_I = 0;
            double Sum_P = 0;
            // With Stats_Display off, the window label keeps its last text.
            if (Stats_Display == true)
            {
                // Only the points read from the file count: a recording shorter than the window
                // leaves the rest of the buffers at zero. One point stays, so an empty file shows
                // zeros.
                long window_end = Math.Min((long)Main_Chart_log.ChartAreas[0].AxisX.Maximum, Math.Max(1, (long)(Data_Attributs.Data_Length / unit_point)));
                for (int j = (int)(Main_Chart_log.ChartAreas[0].AxisX.Minimum); j < window_end; j++)
                {
                    if (m_voltage[j] > V_max)
                    {
                        V_max = m_voltage[j];
                    }
                    if (m_voltage[j] < V_min)
                    {
                        V_min = m_voltage[j];
                    }

                    if (m_current[j] > I_max)
                    {
                        I_max = m_current[j];
                    }
                    if (m_current[j] < I_min)
                    {
                        I_min = m_current[j];
                    }

                    if (m_power[j] > P_max)
                    {
                        P_max = m_power[j];
                    }
                    if (m_power[j] < P_min)
                    {
                        P_min = m_power[j];
                    }

                    Sum_V += m_voltage[j];
                    Sum_I += m_current[j];
                    Sum_P += m_power[j];
                }
                // The averages divide by the number of points counted; for example, 300 when a
                // 300-record file is shown on a 1000-point axis, since Minimum is 0.
                V_ave = Sum_V / (window_end - Main_Chart_log.ChartAreas[0].AxisX.Minimum);
                I_ave = Sum_I / (window_end - Main_Chart_log.ChartAreas[0].AxisX.Minimum);
                P_ave = Sum_P / (window_end - Main_Chart_log.ChartAreas[0].AxisX.Minimum);

                label_window_log.Text = "Window Data\n" + "Voltage:  Max  "
                    + Voltage_String(V_max)
                    + "    Min  "
                    + Voltage_String(V_min)
                    + "    Average  "
                    + Voltage_String(V_ave)
                    + "\n" + "Current:   Max  "
                    + Current_String(I_max)
                    + "    Min  "
                    + Current_String(I_min)
                    + "    Average  "
                    + Current_String(I_ave)
                    + "\n" + "Power:    Max  "
                    + Power_String(P_max)
                    + "    Min  "
                    + Power_String(P_min)
                    + "    Average  "
                    + Power_String(P_ave);
            }

            #endregion
        }
        #endregion

        #region 
        /* Trigger*/
        private void Check_Current_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            // Ticking a series on the live view redraws the live chart through Ref_Chart.
            Ref_Chart();
        }

        private void Check_Voltage_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            Ref_Chart();
        }

        private void Combo_Trigger_Sig_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // The left-track handler runs first with the same arguments. The label then names the
            // chosen signal and its trigger level in that signal's unit. Indexes other than 0–2
            // leave the label unchanged.
            trackBar_Left_Scroll(sender, e);

            if (Combo_Trigger_Sig.SelectedIndex == 0)
            {
                label1.Text = "Voltage" + "  " + Voltage_String(Trigger_Set.Vol_Amp);
            }
            else if (Combo_Trigger_Sig.SelectedIndex == 1)
            {
                label1.Text = "Current" + "  " + Current_String(Trigger_Set.Cur_Amp);
            }
            else if (Combo_Trigger_Sig.SelectedIndex == 2)
            {
                label1.Text = "Power" + "  " + Power_String(Trigger_Set.Pwr_Amp);
            }

            // A change of signal, edge or style in any of these three handlers clears both the
            // single and the auto trigger flags set under the old setting.
            Trigger_single_flg = false;
            Trigger_auto_flg = false;
        }

        private void Combo_Trigger_Updown_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (Combo_Trigger_Updown.SelectedIndex == 0)
            {
                // Index 0 shows the UPPIC image; any other index shows DOWNPIC.
                pictureBox3.Image = UPPIC.Image;
            }
            else
            {
                pictureBox3.Image = DOWNPIC.Image;
            }

            Trigger_single_flg = false;
            Trigger_auto_flg = false;
        }

        private void Combo_Trigger_Style_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (Combo_Trigger_Style.SelectedIndex == 0)
            {
                label2.Text = "Trigger OFF";
            }
            else
            {
                label2.Text = "Trigger ON";
            }

            Trigger_single_flg = false;
            Trigger_auto_flg = false;
        }
        #endregion

        #region Measure data functions

        void Measure_Data_Init()
        {
            // Maxima start at the lowest sentinel and minima at the highest, so the first real
            // value replaces each of them. The same pairs seed the window statistics in
            // Ref_Chart_Log.
            Current_Data.Max_Data = -9.99;
            Current_Data.Max_Data_log = -9.99;
            Current_Data.Min_Data = 9.99;
            Current_Data.Min_Data_log = 9.99;
            Current_Data.Ave_data = 0;
            Current_Data.Ave_data_log = 0;
            Current_Data.Realtime_data = 0;
            Current_Data.Realtime_data_log = 0;

            Voltage_Data.Max_Data = -99999;
            Voltage_Data.Max_Data_log = -99999;
            Voltage_Data.Min_Data = 99999;
            Voltage_Data.Min_Data_log = 99999;
            Voltage_Data.Ave_data = 0;
            Voltage_Data.Ave_data_log = 0;
            Voltage_Data.Realtime_data = 0;
            Voltage_Data.Realtime_data_log = 0;

            Power_Data.Max_Data = -999.9;
            Power_Data.Max_Data_log = -999.9;
            Power_Data.Min_Data = 999.9;
            Power_Data.Min_Data_log = 999.9;
            Power_Data.Ave_data = 0;
            Power_Data.Ave_data_log = 0;
            Power_Data.Realtime_data = 0;
            Power_Data.Realtime_data_log = 0;
            Measure_time = 0;
            Real_Measure_time = 0;

            Measure_time_log = 0;
            Charge_Value = 0;
            Charge_Value_log = 0;
            Energy_Value = 0;
            Energy_Value_log = 0;

            C_R.Text = "0.00A";
            C_H.Text = "0.00A";
            C_L.Text = "0.00A";
            C_A.Text = "0.00A";
            // Zeroing the shared average makes the Battery dialog ask for a test until
            // Ref_Chart_Log sets the average again.
            PT_Config.Current_Trans = 0;

            V_R.Text = "0.000V";
            V_H.Text = "0.000V";
            V_L.Text = "0.000V";
            V_A.Text = "0.000V";

            P_R.Text = "0.000W";
            P_H.Text = "0.000W";
            P_L.Text = "0.000W";
            P_A.Text = "0.000W";

            // The zero texts use the unit the radio buttons select, as the labels in Ref_Chart_Log
            // do.
            if (radio_Charge1.Checked == true)
            {
                CHARGE_R.Text = "0.000C";
            }
            else
            {
                CHARGE_R.Text = "0.000Ah";
            }

            if (radio_Power1.Checked == true)
            {
                E_R.Text = "0.000J";
            }
            else
            {
                E_R.Text = "0.000Wh";
            }
        }
        #endregion
        #region 
        /*convert the number to string*/
		private string Current_String(double current_value) {

            // Picks the unit by magnitude and keeps the sign. For example, 0.0042 gives 4.20mA,
            // -2.5e-7 gives -250.00nA, and values of 1.0 or more stay in A.
            return	(Math.Abs(current_value) < 1.0e-6) ? ((current_value * 1.0e9).ToString("#0.00") + "nA") :
					(Math.Abs(current_value) < 1.0e-3) ? ((current_value * 1.0e6).ToString("#0.00") + "μA") :
					(Math.Abs(current_value) < 1.0) ? ((current_value * 1.0e3).ToString("#0.00") + "mA") :
					(current_value.ToString("#0.00") + "A");

        }

		private string Voltage_String(double voltage_value) {

            // Takes millivolts. For example, 950.7 gives 950mV, truncated toward zero, and 3300
            // gives 3.300V.
            return	(Math.Abs(voltage_value) < 1.0e3) ? (Convert.ToString((int)(voltage_value)) + "mV") :
					((voltage_value / 1.0e3).ToString("#0.000") + "V");

        }

		private string Power_String(double power_value) {

            // Uses the same scheme down to picowatts; for example, 0.0123 gives 12.30mW.
            return	(Math.Abs(power_value) < 1.0e-9) ? ((power_value * 1.0e12).ToString("#0.00") + "pW") :
					(Math.Abs(power_value) < 1.0e-6) ? ((power_value * 1.0e9).ToString("#0.00") + "nW") :
					(Math.Abs(power_value) < 1.0e-3) ? ((power_value * 1.0e6).ToString("#0.00") + "μW") :
					(Math.Abs(power_value) < 1.0) ? ((power_value * 1.0e3).ToString("#0.00") + "mW") :
					(power_value.ToString("#0.00") + "W");

        }

		private string Charge_C_String(double charge_value_) {

            // Coulombs, from nC up to kC; for example, 1500 gives 1.50kC.
            return	(Math.Abs(charge_value_) < 1.0e-6) ? ((charge_value_ * 1.0e9).ToString("#0.00") + "nC") :
					(Math.Abs(charge_value_) < 1.0e-3) ? ((charge_value_ * 1.0e6).ToString("#0.00") + "μC") :
					(Math.Abs(charge_value_) < 1.0) ? ((charge_value_ * 1.0e3).ToString("#0.00") + "mC") :
					(Math.Abs(charge_value_) < 1.0e3) ? (charge_value_.ToString("#0.00") + "C") :
					((charge_value_ / 1.0e3).ToString("#0.00") + "kC");

        }

		private string Energy_J_String(double energy_value) {

            // Joules, from pJ up to kJ; for example, 0.5 gives 500.00mJ.
            return	(Math.Abs(energy_value) < 1.0e-9) ? ((energy_value * 1.0e12).ToString("#0.00") + "pJ") :
					(Math.Abs(energy_value) < 1.0e-6) ? ((energy_value * 1.0e9).ToString("#0.00") + "nJ") :
					(Math.Abs(energy_value) < 1.0e-3) ? ((energy_value * 1.0e6).ToString("#0.00") + "μJ") :
					(Math.Abs(energy_value) < 1.0) ? ((energy_value * 1.0e3).ToString("#0.00") + "mJ") :
					(Math.Abs(energy_value) < 1.0e3) ? (energy_value.ToString("#0.00") + "J") :
					((energy_value / 1.0e3).ToString("#0.00") + "kJ");

        }

		private string Charge_Ah_String(double charge_value_) {

            // Coulombs are ampere-seconds, so dividing by 3600 gives ampere-hours; for example,
            // 7200 gives 2.00Ah.
            charge_value_ /= 3600.0;

            return	(Math.Abs(charge_value_) < 1.0e-12) ? ((charge_value_ * 1.0e15).ToString("#0.00") + "fAh") :
					(Math.Abs(charge_value_) < 1.0e-9) ? ((charge_value_ * 1.0e12).ToString("#0.00") + "pAh") :
					(Math.Abs(charge_value_) < 1.0e-6) ? ((charge_value_ * 1.0e9).ToString("#0.00") + "nAh") :
					(Math.Abs(charge_value_) < 1.0e-3) ? ((charge_value_ * 1.0e6).ToString("#0.00") + "μAh") :
					(Math.Abs(charge_value_) < 1.0) ? ((charge_value_ * 1.0e3).ToString("#0.00") + "mAh") :
					(Math.Abs(charge_value_) < 1.0e3) ? (charge_value_.ToString("#0.00") + "Ah") :
					 ((charge_value_ / 1.0e3).ToString("#0.00") + "kAh");

        }

		private string Energy_Wh_String(double energy_value) {

            // Joules divided by 3600 are watt-hours. For example, 3600 gives 1.00Wh, and 36 gives
            // 10.00mWh.
            energy_value /= 3600.0;

            return	(Math.Abs(energy_value) < 1.0e-12) ? ((energy_value * 1.0e15).ToString("#0.00") + "fWh") :
					(Math.Abs(energy_value) < 1.0e-9) ? ((energy_value * 1.0e12).ToString("#0.00") + "pWh") :
					(Math.Abs(energy_value) < 1.0e-6) ? ((energy_value * 1.0e9).ToString("#0.00") + "nWh") :
					(Math.Abs(energy_value) < 1.0e-3) ? ((energy_value * 1.0e6).ToString("#0.00") + "μWh") :
					(Math.Abs(energy_value) < 1.0) ? ((energy_value * 1.0e3).ToString("#0.00") + "mWh") :
					(Math.Abs(energy_value) < 1.0e3) ? (energy_value.ToString("#0.00") + "Wh") :
					((energy_value / 1.0e3).ToString("#0.00") + "kWh");

		}
		#endregion

		#region 
		/*chart*/
		private void button1_MouseLeave(System.Object sender, System.EventArgs e)
        {
            // Leaving the button hands focus back to the live chart.
            Main_Chart.Focus();
        }

        private void label_Cur_MouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Moving over the label likewise gives the focus to the live chart.
            Main_Chart.Focus();
        }

        #endregion

        #region 
        /*menu functions*/
        #region SaveSetting
        private void Menu_SaveSetting_Click(object sender, EventArgs e)
        {
            Dia_save_setting.Title = Language.daochupeizhi_str[PT_Config.Lang_Value];

            // Cancelling writes nothing and leaves the tip as it was. The success tip is set once
            // Save_set_file returns.
            if (Dia_save_setting.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Save_set_file(Dia_save_setting.FileName);
                TIP1.Text = Language.peizhichenggong_str[PT_Config.Lang_Value];
            }
        }
        #endregion
        #endregion
    }
}
