/*
 * Status-side handlers of the main form. A timer tick refreshes the clock and the connection LED,
 * tooltip and menus from the shared USB_Conn_Status (-1, 0 or 1). It also advances the measurement
 * counter, shows the readouts and reports export progress. When the status is 0 or 1 and no test
 * is running, the tick starts USB_Check_loop on a background thread. That thread sets the status
 * to 1 once the meter answers, or to 0 after a reset. Other handlers toggle the chart cursor,
 * switch and persist the language, drag a scroll button that pans the chart's X axis, and scale
 * the chart buffers into the three series.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using PowerTracer_Reg;
using System.Threading;
using System.Globalization;

namespace PowerTracer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Toggles Cursor_Display and shows the state by highlighting the menu item; turning it off
        /// also hides both cursor value labels.
        /// </summary>
        private void Menu_Cursor_Click(object sender, EventArgs e)
        {
            if (Cursor_Display == false)
            {
                Cursor_Display = true;
                Menu_Cursor.BackColor = SystemColors.Highlight;
                Menu_Cursor.ForeColor = SystemColors.Control;
            }
            else      
            {
                Cursor_Display = false;
                label_Cur.Visible = false;
                label_Cur_log.Visible =false;
                Menu_Cursor.BackColor = Color.Transparent;
                Menu_Cursor.ForeColor = Menu_Device.ForeColor;
            }
            // Both charts' X and Y cursors are moved to a pixel position as large as the primary
            // screen, past the plotting area, so a cursor left from before does not stay drawn at
            // its old place.
            Main_Chart.ChartAreas[0].CursorX.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
            Main_Chart.ChartAreas[0].CursorY.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
            Main_Chart_log.ChartAreas[0].CursorX.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
            Main_Chart_log.ChartAreas[0].CursorY.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
        }
        private void Main_Chart_MouseLeave(object sender, EventArgs e)
        {
            // Only Main_Chart's cursors are moved out of view here, while both value labels are
            // hidden.
            Main_Chart.ChartAreas[0].CursorX.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
            Main_Chart.ChartAreas[0].CursorY.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
            this.label_Cur.Visible = false;
            this.label_Cur_log.Visible = false;
        }

        /// <summary>
        /// Runs on the thread from Start_USB_Check and writes USB_Conn_Status, which
        /// Status_TIM_Tick reads on the UI thread.
        /// </summary>
        private void USB_Check_loop()
        {
            // Up to 100 reads are tried, with a 10 ms pause after each failure, so a silent meter
            // is given roughly one second plus the time of the calls.
            ushort Longtimeout = 100;
            int result = 0;
            byte[] recv_byte = new byte[2];
            byte send_byte = 0;
            while (Longtimeout-- > 0 )
            {                
                // The read counts as answered only when exactly 2 bytes come back into recv_byte,
                // the length asked for.
                result = Get_PT_Data(0x80 | 0x01, 0x01, 0, 1, ref send_byte, ref recv_byte[0], 2, 20);
                if (result == 2)
                {
                    USB_Conn_Status = 1;
                    break;
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            // Success can only come from the break above, because an answered read ends the loop
            // at once.
            if (result == 2)
            {
                USB_Conn_Status = 1;
            }
            else
            {
                // After the retries fail, the status drops to 0, the device is reset and the
                // serial number is read again. A time-base byte is then written, and the meter
                // counts as back only if that one-byte exchange returns 1.
                USB_Conn_Status = 0;
                Reset_USB(0x7BC7, 0x59D9);
                Get_SN();

                if (Test_Mode == false)
                {
                    // Time_Div_Para picks the byte sent. Settings 0 to 3 give 10, 4 gives 20, 5
                    // gives 40, and 9 or any other value gives 100.
                    switch (Set_Parameter.Time_Div_Para)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:   //10ms
                            {
                                send_byte = 10;
                                break;
                            }
                        case 4:
                            {
                                send_byte = 20;  //20ms
                                break;
                            }
                        case 5:
                            {
                                send_byte = 40;   //40ms
                             break;
                              }
                        case 9:             
                        default:
                            {
                                send_byte = 100;  //100ms
                                break;
                            }
                    }

                    if (Get_PT_Data(0x80 | 0x01, 0x01, 2, 1, ref send_byte, ref recv_byte[0], 1, 20) == 1)
                    {
                        USB_Conn_Status = 1;
                    }
                }
                else
                {
                    // In Test_Mode the time-base byte is always 100, whatever Time_Div_Para holds.
                    send_byte = 100;  //100ms
                     if (Get_PT_Data(0x80 | 0x01, 0x01, 2, 1, ref send_byte, ref recv_byte[0], 1, 20) == 1)
                     {
                         USB_Conn_Status = 1;
                     }
                  }
            }
        }

        /// <summary>
        /// Starts a meter check on a background thread, unless the last one is still running.
        /// </summary>
        private void Start_USB_Check()
        {
            // A new thread is made only when none exists or the last one has ended, so at most one
            // check runs at a time however often the timer fires.
            if (USB_Check_thread == null || !USB_Check_thread.IsAlive)
            {
                USB_Check_thread = new Thread(new ThreadStart(USB_Check_loop));
                // As a background thread it does not keep the process alive when the form closes.
                USB_Check_thread.IsBackground = true;
                USB_Check_thread.Start();
            }
        }

        private void Status_TIM_Tick(object sender, EventArgs e)
        {
            // The clock is formatted with the invariant culture, so separators do not change with
            // the user's locale.
            Time_Label.Text = DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
            Time_Label_log.Text = Time_Label.Text;
          
            switch (USB_Conn_Status)
            {
                // State -1 means no device is open yet. The tick retries PT_Open every time until
                // it returns 1 and a non-empty serial number is read, and only then moves to state
                // 1.
                case -1:
                    {
                        if (MainForm.PT_Open(0x7BC7, 0x59D9) == 1)
                        {
                            string SNSTR = Get_SN();
                            // An empty serial number leaves the status at -1, so the open is
                            // retried on the next tick with the LED grey.
                            if (SNSTR != "")
                            {
                                TIP1.Text = Language.yilianjie_str[PT_Config.Lang_Value];
                                Menu_Device.Text = SNSTR;
                                if (Test_status == 1 || Test_status_log ==1 )
                                    LED.Image = LED_Rotate.Image;
                                else
                                    LED.Image = LED_GREEN.Image;
                                LED.ToolTipText = Language.yilianjie_str[PT_Config.Lang_Value];
                                USB_Conn_Status = 1;
                            }
                            else
                            {
                                TIP1.Text = Language.weishibie_str[PT_Config.Lang_Value];
                                Menu_Device.Text = Language.weishibie_str[PT_Config.Lang_Value];
                                LED.Image = LED_GRAY.Image;
                                LED.ToolTipText = Language.weishibie_str[PT_Config.Lang_Value];
                            }
                            Menu_Option_Cal.Enabled = true;
                            Menu_Stop.Enabled = ((Test_status == 1 || Test_status_log ==1) ? true : false);
                            Menu_Start.Enabled = ((Test_status != 1 && Test_status_log != 1 )? true: false);
                        }
                        else
                        {
                            TIP1.Text = Language.souxun_str[PT_Config.Lang_Value];
                            LED.Image = LED_GRAY.Image;
                            LED.ToolTipText = Language.weilianjie_str[PT_Config.Lang_Value];
                            Menu_Device.Text = Language.weilianjie_str[PT_Config.Lang_Value];
                            Menu_Option_Cal.Enabled = false;
                            Menu_Stop.Enabled = false;
                            Menu_Start.Enabled = false;
                        }
                        // In state -1 saving curves and data stays possible whether or not the
                        // open worked. Opening data is allowed only in Test_Mode.
                        Menu_SaveCurve.Enabled = true;
                        Menu_SaveData.Enabled = true;
                        Menu_OpenData.Enabled = Test_Mode;
                    }
                    break;
                case 1:                   
                    // The check thread is started only while no test is running, so polling does
                    // not compete with measurement traffic, and only once the last check ended.
                    if (Test_status != 1 && Test_status_log != 1)
                    {
                        Start_USB_Check();
                    }
                    // While a test runs, the LED shows the rotating image, and Save and Open are
                    // disabled until it stops.
                    if (Test_status == 1 || Test_status_log ==1)
                        LED.Image = LED_Rotate.Image;
                    else                       
                        LED.Image = LED_GREEN.Image;
                    LED.ToolTipText = Language.yilianjie_str[PT_Config.Lang_Value];

                    TIP1.Text = Language.yilianjie_str[PT_Config.Lang_Value];
                    // Menu_Device shows DIV_SN here, where state -1 shows the string returned by
                    // Get_SN.
                    Menu_Device.Text = DIV_SN;
                    Menu_Stop.Enabled = ((Test_status == 1 || Test_status_log ==1 ) ? true : false);
                    Menu_Start.Enabled = ((Test_status == 1 || Test_status_log == 1) ? false : true);
                    Menu_Option_Cal.Enabled = true;
                    if (Test_status == 1 || Test_status_log == 1)
                    {
                        Menu_SaveCurve.Enabled = false;
                        Menu_SaveData.Enabled = false;
                        Menu_OpenData.Enabled = false;
                    }
                    else
                    {
                        Menu_SaveCurve.Enabled = true;
                        Menu_SaveData.Enabled = true;
                        Menu_OpenData.Enabled = Test_Mode;
                    }
                    break;
                // State 0 is the lost connection set by USB_Check_loop. With no test running,
                // another check is started, which can bring the status back to 1. During a test
                // the test is stopped instead.
                case 0:
                    if (Test_status != 1 && Test_status_log != 1)
                    {
                        Start_USB_Check();
                    }
                    else
                    {
                        Menu_Stop_Click(sender, e);
                    }
                    LED.Image = LED_GRAY.Image;                  
                    TIP1.Text = Language.lianjiezhongduan_str[PT_Config.Lang_Value];
                    LED.ToolTipText = Language.lianjiezhongduan_str[PT_Config.Lang_Value];        
                    Menu_Device.Text = Language.weilianjie_str[PT_Config.Lang_Value];
                    Menu_Option_Cal.Enabled = false;
                    Menu_Stop.Enabled = false;
                    Menu_Start.Enabled = false;
                    Menu_SaveCurve.Enabled = true;
                    Menu_SaveData.Enabled = true;
                    Menu_OpenData.Enabled = Test_Mode;
                    break;
            }
            
            // Measure_time grows by one on each tick while either test runs and is shown as hours,
            // minutes and seconds. For example, 3725 gives s = 5, m = 62 % 60 = 2 and h = 1, shown
            // as "1h2min5s".
            if (Test_status == 1 || Test_status_log == 1 )
            {
                Measure_time++;
                int h, m, s;
                s = (int)(Measure_time % 60);
                m = (int)((Measure_time / 60) % 60);
                h = (int)(Measure_time / 3600);
                if (Test_Mode == false)
                {
                    label29.Text = Convert.ToString(h) + "h" + Convert.ToString(m) + "min" + Convert.ToString(s) + "s";
                    label21.Text = label29.Text;
                    label14.Text = Data_Attributs.Data_Length.ToString();
                }              
            }
            // The readouts keep being refreshed after a test stops, because Measure_time is not
            // cleared here. They are skipped in Test_Mode.
            if (Measure_time >= 1 && Test_Mode == false)
            {
                C_R.Text = Current_String(Current_Data.Realtime_data);
                C_H.Text = Current_String(Current_Data.Max_Data);
                C_L.Text = Current_String(Current_Data.Min_Data);
                C_A.Text = Current_String(Current_Data.Ave_data);
                // The average current is also copied into PT_Config.Current_Trans for use outside
                // this form.
                PT_Config.Current_Trans = Current_Data.Ave_data;
                V_R.Text = Voltage_String(Voltage_Data.Realtime_data);
                V_H.Text = Voltage_String(Voltage_Data.Max_Data);
                V_L.Text = Voltage_String(Voltage_Data.Min_Data);
                V_A.Text = Voltage_String(Voltage_Data.Ave_data);
                P_R.Text = Power_String(Power_Data.Realtime_data);
                P_H.Text = Power_String(Power_Data.Max_Data);
                P_L.Text = Power_String(Power_Data.Min_Data);
                P_A.Text = Power_String(Power_Data.Ave_data);
                // The radio buttons only choose which formatter shows Charge_Value and
                // Energy_Value; the stored values stay the same.
                if (radio_Charge1.Checked == true)
                    CHARGE_R.Text = Charge_C_String(Charge_Value);
                else
                    CHARGE_R.Text = Charge_Ah_String(Charge_Value);
                if (radio_Power1.Checked == true)
                    E_R.Text = Energy_J_String(Energy_Value);
                else
                    E_R.Text = Energy_Wh_String(Energy_Value);
            }
            if (label18.Visible == true)
            {
                // label18 is visible only while an export runs, and shows the prompt text above
                // the Save_Process percentage.
                label18.Text = Language.daoshutishi[PT_Config.Lang_Value] + "\n" + Save_Process.ToString() + "%";
                // Once saving reports 100%, the split and tool panels are re-enabled, the
                // progress label is hidden and the export is reported as done.
                if (Save_Process >= 100)
                {
                    Free_export_lock();
                    TIP1.Text = Language.shujuchenggong_str[PT_Config.Lang_Value];
                }
            }
        }
        /// <summary>
        /// Frees the panels that a logger export locked and hides its progress label.
        /// </summary>
        private void Free_export_lock()
        {
            Main_Split.Enabled = true;
            Main_Tool.Enabled = true;
            label18.Visible = false;
        }
        /// <summary>
        /// Each language item checks itself, unchecks the others, and stores its index in
        /// PT_Config.Lang_Value. That index selects the entry in every Language string array. It is
        /// written to the registry under "Language", then the UI is relabelled.
        /// </summary>
        private void Menu_Language_SCh_Click(object sender, EventArgs e)
        {
            Menu_Language_SCh.Checked = true;
            Menu_Language_English.Checked = false;
            Menu_Language_Jap.Checked = false;
            PT_Config.Lang_Value = 1;
            RegeditKey.Write_Reg("Language", PT_Config.Lang_Value.ToString());
            Language_Update(PT_Config.Lang_Value);
        }
        private void Menu_Language_English_Click(object sender, EventArgs e)
        {
            Menu_Language_SCh.Checked = false;
            Menu_Language_English.Checked = true;
            Menu_Language_Jap.Checked = false;
            PT_Config.Lang_Value = 0;
            RegeditKey.Write_Reg("Language", PT_Config.Lang_Value.ToString());
            Language_Update(PT_Config.Lang_Value);
        }
        private void Menu_Language_Jap_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Releasing the button ends a drag started in button1_MouseDown.
        /// </summary>
        private void button1_MouseUp(object sender, MouseEventArgs e)
        {
            Move_Flag = false;
        }

        /// <summary>
        /// e.X is relative to the button, so e.X - Btn_Xpos is how far the pointer moved since the
        /// grab. The button is moved by that amount and clamped between 0 and panel7.Width -
        /// button1.Width - 4.
        /// </summary>
        private void button1_MouseMove(object sender, MouseEventArgs e)
        {
            if (Move_Flag == true)
            {
                button1.Left = button1.Left + Convert.ToInt16(e.X - Btn_Xpos);
                if (button1.Left < 0)
                    button1.Left = 0;
                if (button1.Left > this.panel7.Width - button1.Width - 4)
                    button1.Left = panel7.Width - button1.Width - 4;
                // The button's place along its track gives the fraction of the axis to show, and
                // the visible window is 10 intervals wide out of 1000 points. For example, with a
                // 504-wide panel, a 100-wide button and Left 200, the fraction is 200/400 = 0.5.
                // An Interval of 50 then gives Minimum 0.5 × (1000 − 500) = 250 and Maximum 750.
                Main_Chart.ChartAreas[0].AxisX.Minimum = (1.0 * this.button1.Left / (this.panel7.Width - this.button1.Width-4)) * (1.0 * 1000 - 10 * Main_Chart.ChartAreas[0].AxisX.Interval);
                Main_Chart.ChartAreas[0].AxisX.Maximum = Main_Chart.ChartAreas[0].AxisX.Minimum + 10 * Main_Chart.ChartAreas[0].AxisX.Interval;

            }
           
           
        }

        private void button1_MouseDown(object sender, MouseEventArgs e)
        {
            // Dragging is allowed only when the button is narrower than its track; otherwise there
            // is no room to move. Btn_Xpos always records the grab point.
            if (button1.Width < panel7.Width - 4)
            {
                Move_Flag = true;
            }
            Btn_Xpos = e.X;
           
        }

        /// <summary>
        /// Each of the first 1000 buffered samples is mapped to display units as raw × K + B,
        /// taking K and B from the matching Display settings. For example, raw 2.5 with K = 1000
        /// and B = 0 gives 2500. Current and power are clamped to ±1,000,000, while voltage is not
        /// clamped.
        /// </summary>
        private void Ref_Chart()
        {          
            double[] Current_Chart = new double[2000];
            double[] Voltage_Chart = new double[2000];
            double[] Power_Chart = new double[2000]; 
            
            for (int i = 0; i < 1000; i++)
            {                              
                Current_Chart[i] = Current_data_buff_chart[i] * Current_Display.K + Current_Display.B;
                if (Current_Chart[i] > 1000000)
                {
                    Current_Chart[i] = 1000000;
                }
                if (Current_Chart[i] < -1000000)
                {
                    Current_Chart[i] = -1000000;
                }
                Voltage_Chart[i] = Voltage_data_buff_chart[i] * Voltage_Display.K + Voltage_Display.B;
                Power_Chart[i] = Power_data_buff_chart[i] * Power_Display.K + Power_Display.B;
                if (Power_Chart[i] > 1000000)
                {
                    Power_Chart[i] = 1000000;
                }
                if (Power_Chart[i] < -1000000)
                {
                    Power_Chart[i] = -1000000;
                }
                             
            }
            // All three series are cleared first, so a series whose check box is off, or every
            // series when Test_status is -1, stays empty. Series 0 is voltage, 1 is current and 2
            // is power.
            Main_Chart.Series[0].Points.Clear();
            Main_Chart.Series[1].Points.Clear();
            Main_Chart.Series[2].Points.Clear();
            if (Check_Voltage.Checked == true && Test_status != -1)
                Main_Chart.Series[0].Points.DataBindY(Voltage_Chart);
            if (Check_Current.Checked == true && Test_status != -1)
                Main_Chart.Series[1].Points.DataBindY(Current_Chart);
            if (Check_Power.Checked == true && Test_status != -1)
                Main_Chart.Series[2].Points.DataBindY(Power_Chart);
        }
       
    }
}
