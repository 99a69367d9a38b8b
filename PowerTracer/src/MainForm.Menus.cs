/*
 * Exports a recorded log file to one or more CSV files, and handles the form's menus, language
 * texts, range selectors and view switches. The export reads the log's start time and 4-byte
 * records straight from the file. It writes a summary header into every part and publishes its
 * progress through Save_Process; on failure it frees the export lock on the form's thread. Range
 * combo boxes and trackbars mirror each other through a negated index, and the log trackbar shifts
 * the Y window of four charts together. Choosing the analyzer or logger view sets Test_Mode, and
 * tab changes are undone while either test status equals 1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Globalization;

using PowerScope_RW;

namespace PowerTracer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Splits the log into parts of at most 1,000,000 samples, each written as its own CSV with
        /// the same summary header, start time, length and sample rows. The log file is read again
        /// for every record through FileRW.Data_buffer_Read, and numbers use invariant formatting
        /// so decimals always use a dot.
        /// </summary>
        private void Save_data_file_log()
        {
            int n;
            string Char_temp = "";
            string read_path = Data_Attributs.File_full_name;   //读取log数据的路径和文件名
            // Drops the last four characters of the chosen name, e.g. "run.csv" becomes "run", so
            // each part can get its own suffix.
            string save_path = Dia_save_data.FileName.Substring(0, Dia_save_data.FileName.Length - 4); //保存数据的路径和文件名
            // Declared outside the try so the catch can close a part left open by a failure.
            FileStream fs_log = null;

            try
            {
                // Records start after a 160-byte header and take 4 bytes each: a file of 160 + 4 ×
                // 2,500,000 bytes gives data_len = 2,500,000.
                Int64 data_len = (FileRW.Data_length_Read(Data_Attributs.File_full_name)-160) / 4; 

                // One part for each started million samples: 2,500,000 gives n = 3. An exact
                // multiple such as 2,000,000 also gives 3, and the last part then holds only the
                // header and "End".
                n = (int)(data_len / 1000000) + 1;
                for (int i = 1; i < n+1; i++)
                {
                    // With n = 3 and "run" the parts are "run (1of3).csv" to "run (3of3).csv";
                    // FileMode.Create overwrites an existing file of the same name.
                    fs_log = new FileStream(save_path + " (" + i.ToString() + "of" + n.ToString() + ").csv", FileMode.Create);
                    StreamWriter sw_log = new StreamWriter(fs_log, Encoding.ASCII);

                    sw_log.WriteLine("PowerScope Logger Data Part " + i.ToString() + "/" + n.ToString());
                    // This is the moment of export, not of recording; the recording start is read
                    // from the log file further down.
                    sw_log.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                    sw_log.WriteLine();
                    sw_log.WriteLine("Items,Average,Maximum,Minimum");
                    // The summary values are the same in every part, since they come from the
                    // whole log's statistics and not from the part's own rows.
                    sw_log.WriteLine("Current(A)," + Current_Data.Ave_data_log.ToString(NumberFormatInfo.InvariantInfo) + "," + Current_Data.Max_Data_log.ToString(NumberFormatInfo.InvariantInfo) + "," + Current_Data.Min_Data_log.ToString(NumberFormatInfo.InvariantInfo));
                    // Voltage statistics are kept in millivolts, so dividing by 1000.0 gives
                    // volts, e.g. 3300 becomes 3.3.
                    sw_log.WriteLine("Voltage(V)," + (Voltage_Data.Ave_data_log / 1000.0).ToString(NumberFormatInfo.InvariantInfo) + "," + (Voltage_Data.Max_Data_log / 1000.0).ToString(NumberFormatInfo.InvariantInfo) + "," + (Voltage_Data.Min_Data_log / 1000.0).ToString(NumberFormatInfo.InvariantInfo));
                    sw_log.WriteLine("Power(W)," + Power_Data.Ave_data_log.ToString(NumberFormatInfo.InvariantInfo) + "," + Power_Data.Max_Data_log.ToString(NumberFormatInfo.InvariantInfo) + "," + Power_Data.Min_Data_log.ToString(NumberFormatInfo.InvariantInfo));
                    // The charge unit follows the radio button: coulombs as stored, or
                    // ampere-hours after dividing by 3600, so 7200 C is written as 2 Ah.
                    if (radio_Charge1.Checked)
                        Char_temp = "Charge(C)," + Charge_Value_log.ToString(NumberFormatInfo.InvariantInfo);
                    else
                        Char_temp = "Charge(Ah)," + (Charge_Value_log / 3600.0).ToString(NumberFormatInfo.InvariantInfo);
                    sw_log.WriteLine(Char_temp);
                    // Energy works the same way: joules as stored, or watt-hours after dividing by
                    // 3600.
                    if (radio_Power1.Checked)
                        Char_temp = "Energy(J)," + Energy_Value_log.ToString(NumberFormatInfo.InvariantInfo);
                    else
                        Char_temp = "Energy(Wh)," + (Energy_Value_log / 3600.0).ToString(NumberFormatInfo.InvariantInfo);
                    sw_log.WriteLine(Char_temp);

                    Int32 Trg_Y, Trg_M, Trg_D, Trg_H, Trg_Min, Trg_S;
                    // Ten bytes cover both the 7-byte start-time read and the 4-byte record reads
                    // that reuse this buffer.
                    byte[] r_buffer = new byte[10];
                    // Seven bytes from position 3 of the log hold the start time: a year in two
                    // bytes, high byte first, then month, day, hour, minute and second in one byte
                    // each.
                    FileRW.Data_buffer_Read(read_path, ref r_buffer, 3, 7);
                    Trg_Y = r_buffer[0] * 256 + r_buffer[1];
                    Trg_M = r_buffer[2];
                    Trg_D = r_buffer[3];
                    Trg_H = r_buffer[4];
                    Trg_Min = r_buffer[5];
                    Trg_S = r_buffer[6];
                    // Hour, minute and second are padded to two digits, while month and day are
                    // not, e.g. "5/7 09:03:00" for the date and time part.
                    Char_temp = "Start Time," + Convert.ToString(Trg_Y) + "/" + Convert.ToString(Trg_M) + "/" + Convert.ToString(Trg_D) + " " + Trg_H.ToString("d2") + ":" + Trg_Min.ToString("d2") + ":" + Trg_S.ToString("d2");
                    sw_log.WriteLine(Char_temp);
                    // Measure_time_log is split as seconds: 3725 gives 1 h, 2 min and 5 s, written
                    // as "1h2min5s". Hours are not wrapped into days.
                    Trg_S = (int)(Measure_time_log % 60);
                    Trg_Min = (int)(Measure_time_log / 60 % 60);
                    Trg_H = (int)(Measure_time_log / 3600);
                    Char_temp = "Time Length," + Convert.ToString(Trg_H) + "h" + Convert.ToString(Trg_Min) + "min" + Convert.ToString(Trg_S) + "s";
                    sw_log.WriteLine(Char_temp);
                    sw_log.WriteLine();

                    // The sample rate is copied as the text shown in the log view's label.
                    sw_log.WriteLine("Sample rate:," + label_Sa_log.Text);
                    sw_log.WriteLine("Items,Voltage(V),Current(A)");
                    Int32 raw_vol;
                    double Real_current;
                    // This is the global sample range for part i, cut at the end of the log. For
                    // example, part 2 covers samples 1,000,000 to 1,999,999.
                    for (Int64 i2 = 1000000 * (i-1); i2 < 1000000 * i && i2 < data_len; i2++)
                    {
                        // Each record is read on its own at 160 + 4 × i2, so record 1,000,000
                        // starts at byte 4,000,160.
                        FileRW.Data_buffer_Read(read_path, ref r_buffer, 160 + 4 * i2, 4);
                        // Bytes 2 and 3 form the raw current word, high byte first, and Decode
                        // turns it into the value written under Current(A).
                        Real_current = Decode((UInt16)(r_buffer[2] * 256 + r_buffer[3]));
                        // The voltage word is read as signed 16-bit, so a value at or above 0x8000
                        // becomes negative. It is then scaled by the file's voltage coefficient into
                        // millivolts.
                        raw_vol = (Int16)(r_buffer[0] * 256 + r_buffer[1]);
                        // The scaled millivolt value is truncated toward zero by the int cast.
                        raw_vol = (int)(raw_vol * PT_Config.Voltage_Coeff_log);

                        // Rows are numbered from 1 across the whole log, so part 2 starts at row
                        // 1,000,001.
                        Char_temp = (i2 + 1).ToString() + "," + (raw_vol / 1000.0).ToString(NumberFormatInfo.InvariantInfo) + "," + Real_current.ToString(NumberFormatInfo.InvariantInfo);
                        // Progress runs over the whole log, not the part: row 500,000 of 2,000,000
                        // gives 25.
                        Save_Process = (int)((double)(i2 + 1) / data_len * 100);
                        sw_log.WriteLine(Char_temp);
                        if (i2 + 1 >= data_len)
                            break;
                    }

                    // Each part ends with an "End" line, and the writer is closed before its
                    // stream.
                    sw_log.WriteLine("End");
                    sw_log.Close();
                    fs_log.Close();
                }
                // Done, also for a log without records, whose rows never set the progress.
                Save_Process = 100;
            }
            catch (Exception)
            {
                // Any failure while reading or writing releases the open part and ends the whole
                // export with one warning. Parts already written stay on disk.
                if (fs_log != null)
                    fs_log.Close();
                // The warning text is picked from the string table by the current language index.
                MessageBox.Show(Language.shujushibai_str[PT_Config.Lang_Value], this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The panels locked for the export are freed again, with no tip of success.
                Invoke(new MethodInvoker(Free_export_lock));
            }
        }

        /// <summary>
        /// Opens a fixed web page through the shell's default handler for web addresses.
        /// </summary>
        private void SSlogo_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.telbenix.com/");
        }

        #region MenuEvent

        /// <summary>
        /// Cal_ON is raised before Menu_Stop_Click runs with the same arguments. The calibration
        /// dialog then opens modally and blocks this form until it closes.
        /// </summary>
        private void Menu_Option_Cal_Click(object sender, EventArgs e)
        {
            PT_Config.Cal_ON = true;     //禁用其他功能
            Menu_Stop_Click(sender, e);
            CalForm calform = new CalForm();
            calform.ShowDialog();
        }

        /// <summary>
        /// Same order as the calibration entry: the flag is set, the measurement is stopped, and
        /// then the FAForm dialog is shown modally.
        /// </summary>
        private void Menu_FA_Click(object sender, EventArgs e)
        {
            PT_Config.Cal_ON = true;     //禁用其他功能
            Menu_Stop_Click(sender, e);
            FAForm faform = new FAForm();
            faform.ShowDialog();
        }

        /// <summary>
        /// Shows the curve display options modally; this handler does not refresh any chart
        /// afterwards.
        /// </summary>
        private void Menu_Option_Display_Click(object sender, EventArgs e)
        {
            CurveForm curform = new CurveForm();
            curform.ShowDialog();
        }

        /// <summary>
        /// Any ID above 1 is clamped to 1, so only two string table slots are read through Lang_ID;
        /// ID 3, for example, uses slot 1. Texts go to menus, tabs, labels and combo items, and
        /// menu widths are picked per language.
        /// </summary>
        private void Language_Update(UInt16 Lang_ID)
        {
            if (Lang_ID > 1)  //仅提供英语与中文
                Lang_ID = 1;
            //菜单栏0
            Menu_SaveSetting.Text = Language.baocunpeizhi_str[Lang_ID];
            Meun_Loadsetting.Text = Language.jiazaipeizhi_str[Lang_ID];
            Menu_Analizer.Text = Language.fenxi_str[Lang_ID];
            tabControl_mode.TabPages[0].Text = Language.fenxi_str[Lang_ID];
            Menu_Logger.Text = Language.jilu_str[Lang_ID];
            tabControl_mode.TabPages[1].Text = Language.jilu_str[Lang_ID];
            Menu_OpenData.Text = Language.dakai_str[Lang_ID];
            groupBox3.Text = Language.shujuhuancun_str[Lang_ID];
            label30.Text = Language.caiyanglv_str[Lang_ID];
            label31.Text = Language.cipan_str[Lang_ID];
            label28.Text = Language.dizhi_str[Lang_ID];
            Menu_SaveData.Text = Language.baocunshuju_str[Lang_ID];
            Menu_SaveCurve.Text = Language.baocunquxian_str[Lang_ID];
            // Language 1 gets narrower save and load entries (68) but a wider language menu (90).
            // Every other value gets 80 and 72, and the device menu switches between 72 and 84.
            if (Lang_ID == 1)
            {
                Menu_SaveSetting.Width = 68;
                Meun_Loadsetting.Width = 68;
                Menu_SaveData.Width = 68;
                Menu_SaveCurve.Width = 68;
                Menu_Language.Width = 90;
                Menu_Device.Width = 72;
            }
            else
            {
                Menu_SaveSetting.Width = 80;
                Meun_Loadsetting.Width = 80;
                Menu_SaveData.Width = 80;
                Menu_SaveCurve.Width = 80;
                Menu_Language.Width = 72;
                Menu_Device.Width = 84;
            }

            //菜单栏1
            Menu_Start.Text = Language.kaishi_str[Lang_ID];
            Menu_Stop.Text = Language.tingzhi_str[Lang_ID];
            Meun_Option.Text = Language.xuanxiang_str[Lang_ID];
            Menu_Option_Display.Text = Language.quxianxianshi_str[PT_Config.Lang_Value];
            Menu_Option_Cal.Text = Language.zijiaozhun_str[Lang_ID];

            //菜单栏2
            Menu_Cursor.Text = Language.youbiao_str[Lang_ID];
            Menu_stats.Text = Language.tongji_str[Lang_ID];

            //菜单栏3
            Menu_Language.Text = Language.yuyan_str[Lang_ID];

            //菜单栏4
            Menu_Help.Text = Language.bangzhu_str[Lang_ID];
            Menu_Help_Help.Text = Language.bangzhu_str[Lang_ID];
            Menu_Help_About.Text = Language.guanyu_str[Lang_ID];
            Meun_Tool.Text = Language.gongju[Lang_ID];
            Menu_Tool_Batt.Text = Language.dianchishoumingjisuan[Lang_ID];

            //状态栏
            Display_Status.Text = Language.quxianshezhi_str[Lang_ID];

            //LOG
            Display_Status_log.Text = Language.quxianshezhi_str[Lang_ID];
            label4.Text = Language.shijianfenge_str[Lang_ID];
            label32.Text = Language.shijianfenge_str[Lang_ID];
            Check_Current.Text = Language.dianliufenge_str[Lang_ID];
            Check_Current_log.Text = Language.dianliufenge_str[Lang_ID];
            Check_Voltage.Text = Language.dianyafenge_str[Lang_ID];
            Check_Voltage_log.Text = Language.dianyafenge_str[Lang_ID];
            Check_Power.Text = Language.gonglvdiv_str[Lang_ID];
            Check_Power_log.Text = Language.gonglvdiv_str[Lang_ID];
            groupBox1.Text = Language.chufa_str[Lang_ID];
            label6.Text = Language.leixing_str[Lang_ID];
            label5.Text = Language.fangshi_str[Lang_ID];
            label7.Text = Language.xinhao_str[Lang_ID];
            // Items are replaced by position, so each combo's order must match these slots.
            // Combo_Trigger_Sig index 2 is the power entry that combo_Power_SelectedIndexChanged
            // checks.
            Combo_Trigger_Style.Items[0] = Language.guanbi_str[Lang_ID];
            Combo_Trigger_Style.Items[1] = Language.zidong_str[Lang_ID];
            Combo_Trigger_Style.Items[2] = Language.danci_str[Lang_ID];
            Combo_Trigger_Updown.Items[0] = Language.shangshengyan_str[Lang_ID];
            Combo_Trigger_Updown.Items[1] = Language.xiajiangyan_str[Lang_ID];
            Combo_Trigger_Sig.Items[0] = Language.dianya_str[Lang_ID];
            Combo_Trigger_Sig.Items[1] = Language.dianliu_str[Lang_ID];
            Combo_Trigger_Sig.Items[2] = Language.gonglv_str[Lang_ID];
            groupBox2.Text = Language.jieguo_str[Lang_ID];
            label10.Text = Language.dianliu_str[Lang_ID];
            label49.Text = Language.dianya_str[Lang_ID];
            label41.Text = Language.gonglv_str[Lang_ID];
            label33.Text = Language.dianhe_str[Lang_ID];
            label25.Text = Language.nengliang_str[Lang_ID];
            label11.Text = Language.zuida_str[Lang_ID];
            label48.Text = Language.zuida_str[Lang_ID];
            label40.Text = Language.zuida_str[Lang_ID];            
            label13.Text = Language.zuixiao_str[Lang_ID];
            label46.Text = Language.zuixiao_str[Lang_ID];
            label38.Text = Language.zuixiao_str[Lang_ID];
            label16.Text = Language.pingjun_str[Lang_ID];
            label43.Text = Language.pingjun_str[Lang_ID];
            label35.Text = Language.pingjun_str[Lang_ID];
            label3.Text = Language.danwei_str[Lang_ID];
            label9.Text = Language.danwei_str[Lang_ID];
            label8.Text = Language.shijian_str[Lang_ID];
            label12.Text = Language.shijian_str[Lang_ID];
        }

        /// <summary>
        /// The serial number is fetched only while USB_Conn_Status is 1, before the About dialog
        /// opens modally.
        /// </summary>
        private void Menu_Help_About_Click(object sender, EventArgs e)
        {
            if(USB_Conn_Status==1)
                Get_SN();
            PowerScope.AboutForm aboutform = new PowerScope.AboutForm();
            
            aboutform.ShowDialog();
        }

        private void Menu_Help_Help_Click(object sender, EventArgs e)
        {
            // Opens the help page through the shell's default handler.
            System.Diagnostics.Process.Start("http://www.telbenix.com/Help-center/");
        }

        #endregion


        /// <summary>
        /// Applies the chosen power range. A missing selection (-1) is forced to 0, the trackbar
        /// gets the negated index, the display scale comes from Power_K, and the chart is redrawn.
        /// Setting SelectedIndex to 0 raises this event again, so the nested call does the same
        /// work first.
        /// </summary>
        private void combo_Power_SelectedIndexChanged(object sender, EventArgs e)
        {
            int K_Index = combo_Power.SelectedIndex;
            if (K_Index < 0)
                combo_Power.SelectedIndex = 0;
            K_Index = combo_Power.SelectedIndex;
            //同步Trackbar
            trackBar_Power.Value = 0 - K_Index;

            // Power_K is indexed by the combo position, so both lists need the same length and
            // order.
            Power_Display.K = Power_K[K_Index];//设置量程
            Label_Power.Text = "—— Power " + combo_Power.Items[K_Index].ToString();//更新图片名称

            // When power is the trigger signal, the trigger trackbar's handler runs again with the
            // new range in effect.
            if (Combo_Trigger_Sig.SelectedIndex == 2)   //如果是功率触发
            {
                trackBar_Left_Scroll(sender, e);
            }

            Ref_Chart();
        }

        /// <summary>
        /// The trackbar runs over zero and negative values, so its negated value is the combo
        /// index; -4, for example, selects item 4. The combo's handler then does the rest. Setting
        /// Value in code does not raise Scroll, so the two controls do not call each other
        /// endlessly.
        /// </summary>
        private void trackBar_Power_Scroll(object sender, EventArgs e)
        {
            combo_Power.SelectedIndex = 0 - trackBar_Power.Value;        //同步Combo
        }

        /// <summary>
        /// Showing or hiding the power trace only needs a redraw.
        /// </summary>
        private void Check_Power_CheckedChanged(object sender, EventArgs e)
        {
            Ref_Chart();
        }

        #region trackbar



        /// <summary>
        /// Shifts a fixed 200-unit Y window by the trackbar value, on the log chart and on the
        /// current, voltage and power charts alike; Pos 30 gives -130 to 70. IntervalOffset = Pos %
        /// 20 moves the grid and tick marks by the same shift modulo 20, here 10. A negative Pos
        /// gives a negative offset, since -30 % 20 is -10. Each secondary axis copies the primary
        /// one so both scales stay aligned.
        /// </summary>
        private void trackBar_Left_log_Scroll(object sender, EventArgs e)
        {
            double Pos = trackBar_Left_log.Value;
            Main_Chart_log.ChartAreas[0].AxisY.Maximum = 100 - Pos;
            Main_Chart_log.ChartAreas[0].AxisY.Minimum = -100 - Pos;
            Main_Chart_log.ChartAreas[0].AxisY.IntervalOffset = Pos % 20;
            //同步副坐标轴
            Main_Chart_log.ChartAreas[0].AxisY2.Maximum = Main_Chart_log.ChartAreas[0].AxisY.Maximum;
            Main_Chart_log.ChartAreas[0].AxisY2.Minimum = Main_Chart_log.ChartAreas[0].AxisY.Minimum;
            Main_Chart_log.ChartAreas[0].AxisY2.IntervalOffset = Main_Chart_log.ChartAreas[0].AxisY.IntervalOffset;
            Main_Chart_log.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = Main_Chart_log.ChartAreas[0].AxisY.IntervalOffset;
            Main_Chart_log.ChartAreas[0].AxisY.MinorTickMark.IntervalOffset = Main_Chart_log.ChartAreas[0].AxisY.IntervalOffset;
            Main_Chart_log.ChartAreas[0].AxisY2.MajorTickMark.IntervalOffset = Main_Chart_log.ChartAreas[0].AxisY.IntervalOffset;
            Main_Chart_log.ChartAreas[0].AxisY2.MinorTickMark.IntervalOffset = Main_Chart_log.ChartAreas[0].AxisY.IntervalOffset;

            chart_Cur.ChartAreas[0].AxisY.Maximum = 100 - Pos;
            chart_Cur.ChartAreas[0].AxisY.Minimum = -100 - Pos;
            chart_Cur.ChartAreas[0].AxisY.IntervalOffset = Pos % 20;
            //同步副坐标轴
            chart_Cur.ChartAreas[0].AxisY2.Maximum = chart_Cur.ChartAreas[0].AxisY.Maximum;
            chart_Cur.ChartAreas[0].AxisY2.Minimum = chart_Cur.ChartAreas[0].AxisY.Minimum;
            chart_Cur.ChartAreas[0].AxisY2.IntervalOffset = chart_Cur.ChartAreas[0].AxisY.IntervalOffset;
            chart_Cur.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = chart_Cur.ChartAreas[0].AxisY.IntervalOffset;
            chart_Cur.ChartAreas[0].AxisY.MinorTickMark.IntervalOffset = chart_Cur.ChartAreas[0].AxisY.IntervalOffset;
            chart_Cur.ChartAreas[0].AxisY2.MajorTickMark.IntervalOffset = chart_Cur.ChartAreas[0].AxisY.IntervalOffset;
            chart_Cur.ChartAreas[0].AxisY2.MinorTickMark.IntervalOffset = chart_Cur.ChartAreas[0].AxisY.IntervalOffset;

            chart_Vol.ChartAreas[0].AxisY.Maximum = 100 - Pos;
            chart_Vol.ChartAreas[0].AxisY.Minimum = -100 - Pos;
            chart_Vol.ChartAreas[0].AxisY.IntervalOffset = Pos % 20;
            //同步副坐标轴
            chart_Vol.ChartAreas[0].AxisY2.Maximum = chart_Vol.ChartAreas[0].AxisY.Maximum;
            chart_Vol.ChartAreas[0].AxisY2.Minimum = chart_Vol.ChartAreas[0].AxisY.Minimum;
            chart_Vol.ChartAreas[0].AxisY2.IntervalOffset = chart_Vol.ChartAreas[0].AxisY.IntervalOffset;
            chart_Vol.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = chart_Vol.ChartAreas[0].AxisY.IntervalOffset;
            chart_Vol.ChartAreas[0].AxisY.MinorTickMark.IntervalOffset = chart_Vol.ChartAreas[0].AxisY.IntervalOffset;
            chart_Vol.ChartAreas[0].AxisY2.MajorTickMark.IntervalOffset = chart_Vol.ChartAreas[0].AxisY.IntervalOffset;
            chart_Vol.ChartAreas[0].AxisY2.MinorTickMark.IntervalOffset = chart_Vol.ChartAreas[0].AxisY.IntervalOffset;

            //Power坐标格点
            chart_Pwr.ChartAreas[0].AxisY.Maximum = 100 - Pos;
            chart_Pwr.ChartAreas[0].AxisY.Minimum = -100 - Pos;
            chart_Pwr.ChartAreas[0].AxisY.IntervalOffset = Pos % 20;
            //同步副坐标轴
            chart_Pwr.ChartAreas[0].AxisY2.Maximum = chart_Pwr.ChartAreas[0].AxisY.Maximum;
            chart_Pwr.ChartAreas[0].AxisY2.Minimum = chart_Pwr.ChartAreas[0].AxisY.Minimum;
            chart_Pwr.ChartAreas[0].AxisY2.IntervalOffset = chart_Pwr.ChartAreas[0].AxisY.IntervalOffset;
            chart_Pwr.ChartAreas[0].AxisY.MajorTickMark.IntervalOffset = chart_Pwr.ChartAreas[0].AxisY.IntervalOffset;
            chart_Pwr.ChartAreas[0].AxisY.MinorTickMark.IntervalOffset = chart_Pwr.ChartAreas[0].AxisY.IntervalOffset;
            chart_Pwr.ChartAreas[0].AxisY2.MajorTickMark.IntervalOffset = chart_Pwr.ChartAreas[0].AxisY.IntervalOffset;
            chart_Pwr.ChartAreas[0].AxisY2.MinorTickMark.IntervalOffset = chart_Pwr.ChartAreas[0].AxisY.IntervalOffset;
        }

        #endregion

        /// <summary>
        /// Switches to the analyzer view. The highlight colors swap, Test_Mode becomes false, which
        /// also disables Open Data, and the log panel is collapsed before the refresh loop runs.
        /// </summary>
        private void Menu_Analizer_Click(object sender, EventArgs e)
        {
            Menu_Analizer.BackColor = System.Drawing.SystemColors.Highlight; //活动背景色
            Menu_Logger.BackColor = System.Drawing.Color.Transparent; //背景色
            Menu_Analizer.ForeColor = System.Drawing.SystemColors.Control;//前景色
            Menu_Logger.ForeColor = Menu_Device.ForeColor;
            Test_Mode = false;//切换设备状态
            Menu_OpenData.Enabled = Test_Mode;

            // Changing the tab raises tabControl_mode_SelectedIndexChanged, which calls this
            // handler again. That second call sets the same index, so no further event follows.
            tabControl_mode.SelectedIndex = 0;

            // This hides the logger panel so that only the analyzer view shows. Mono, unlike
            // .NET, does not show the other panel when one is collapsed, so that is done first.
            splitContainer1.Panel1Collapsed = false;
            splitContainer1.Panel2Collapsed = true;

            Chart_refresh_loop();
        }

        /// <summary>
        /// Mirrors the analyzer switch: Test_Mode becomes true and Open Data is enabled. The log
        /// chart is redrawn only while Start_TIM is stopped, and a log status of -1 stretches
        /// button4 across panel22, 4 pixels short of its width.
        /// </summary>
        private void Menu_Logger_Click(object sender, EventArgs e)
        {
            Menu_Analizer.BackColor = System.Drawing.Color.Transparent; //背景色
            Menu_Logger.BackColor = System.Drawing.SystemColors.Highlight; //活动背景色
            Menu_Analizer.ForeColor = Menu_Device.ForeColor;
            Menu_Logger.ForeColor = System.Drawing.SystemColors.Control;//前景色
            Test_Mode = true;//切换设备状态
            Menu_OpenData.Enabled = Test_Mode;

            tabControl_mode.SelectedIndex = 1;
            splitContainer1.Panel2Collapsed = false;
            splitContainer1.Panel1Collapsed = true;


            if (Start_TIM.Enabled == false)
            {
                Ref_Chart_Log();
            }
            if (Test_status_log == -1)
            {
                button4.Left = 0;
                button4.Width = panel22.Width - 4;
            }
        }

        /// <summary>
        /// While either test status is 1, any tab click is undone by selecting the tab that matches
        /// Test_Mode, so the view cannot change during a run. Otherwise the new tab goes to the
        /// matching menu handler with null arguments, which those handlers do not read.
        /// </summary>
        private void tabControl_mode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(Test_status==1 || Test_status_log==1 )
            {
                if(Test_Mode)
                    tabControl_mode.SelectTab(1);
                else
                    tabControl_mode.SelectTab(0);
            }
            else
            {
                if (tabControl_mode.SelectedIndex == 0)
                    Menu_Analizer_Click(null, null);
                else if (tabControl_mode.SelectedIndex == 1)
                    Menu_Logger_Click(null, null);
            }
        }

        /// <summary>
        /// Applies the log current range the same way the power combo does, then relabels the
        /// current chart's grid. Indexes come in groups of three per unit: nA for 0–8, μA for 9–17,
        /// mA for 18–26 and A from 27 on. Within a unit the grid step is the number in the item's
        /// first 1, 2 or 3 characters, so an item at index 4 starting with "20" gives int_temp 20.
        /// </summary>
        private void combo_Current_log_SelectedIndexChanged(object sender, EventArgs e)
        {
            int K_Index;
            string str_temp = "A";
            int int_temp = 1;
            if (combo_Current_log.SelectedIndex < 0)
                combo_Current_log.SelectedIndex = 0;
            K_Index = combo_Current_log.SelectedIndex;
            trackBar_Current_log.Value = 0 - K_Index;    //同步Trackbar
            // Current_K is indexed by the combo position, so its order must match the items.
            Current_Display_log.K = Current_K[K_Index];      //设置量程
            Label_Current_log.Text = "—— Current " + combo_Current_log.Items[K_Index].ToString();//更新图片名称

            if (K_Index < 3)
            {
                str_temp = "(nA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 1));
            }
            else if (K_Index < 6)
            {
                str_temp = "(nA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 2));
            }
            else if (K_Index < 9)
            {
                str_temp = "(nA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 3));
            }
            else if (K_Index < 12)
            {
                str_temp = "(μA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 1));
            }
            else if (K_Index < 15)
            {
                str_temp = "(μA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 2));
            }
            else if (K_Index < 18)
            {
                str_temp = "(μA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 3));
            }
            else if (K_Index < 21)
            {
                str_temp = "(mA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 1));
            }
            else if (K_Index < 24)
            {
                str_temp = "(mA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 2));
            }
            else if (K_Index < 27)
            {
                str_temp = "(mA)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 3));
            }
            else
            {
                str_temp = "(A)";
                int_temp = Convert.ToInt32(combo_Current_log.Items[K_Index].ToString().Substring(0, 1));
            }
            // The unit label shows only the unit; the numbers go into the strip line texts.
            label24.Text = str_temp;
            //重新生成坐标栅格
            for (int i = 1; i < 11; i++)
            {
                chart_Cur.ChartAreas[0].AxisY.StripLines[i].Text = (int_temp * i).ToString();
            }
            for (int i = 11; i < 21; i++)
            {
                chart_Cur.ChartAreas[0].AxisY.StripLines[i].Text = (int_temp * (i - 10)).ToString();
            }
            // The log chart is redrawn here only when the log status is 0.
            if (Test_status_log == 0)
            {
                Chart_log_update();
            }
        }

    }
}
