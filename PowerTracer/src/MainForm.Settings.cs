/*
 * Saves the form's display, trigger and unit settings to a plain text file with one value per
 * line, loads them back with range checks, and falls back to factory defaults. Save_set_file
 * copies the state of each control into Set_Parameter and then writes 28 lines in a fixed order.
 * Open_set_file reads those lines back in the same order, replaces out-of-range values with
 * defaults and applies them to the controls; any exception during loading makes it call
 * Interface_Default instead. After loading from the menu, ref_setting runs the controls' change
 * handlers so that state derived from the controls follows the new values. Closing the form saves
 * to ini.psset in the startup folder. The rest exports measurement results as CSV, either written
 * directly in analyzer mode or by a background thread in logger mode.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;

namespace PowerTracer
{
    public partial class MainForm : Form
    {
  
        //保存设置
        public void Save_set_file(string pathStr)
        {
            //折线图滑块位置保存
            Set_Parameter.Time_Div_Para = combo_Time.SelectedIndex;
            // Save_set_file copies every control state into Set_Parameter before it opens the
            // file, so Set_Parameter holds the current UI values even when the write fails. Each
            // setting has a plain copy and a _log copy, and the _log copy is read from the control
            // whose name ends in _log.
            Set_Parameter.Time_Div_Para_log = combo_Time_log.SelectedIndex;
            //第二页 时间、电流、电压、功率标尺位置
            Set_Parameter.Current_Div_Para = combo_Current.SelectedIndex;
            Set_Parameter.Current_Div_Para_log = combo_Current_log.SelectedIndex;
            //第三页 电流、电压、功率数据选择
            if (Check_Current.Checked)
                Set_Parameter.Current_Or_Para = 1;
            else
                Set_Parameter.Current_Or_Para = 0;
            // Check boxes are stored as 1 when checked and 0 when unchecked. Open_set_file reads
            // any nonzero value back as checked.
            if (Check_Current_log.Checked)
                Set_Parameter.Current_Or_Para_log = 1;
            else
                Set_Parameter.Current_Or_Para_log = 0;
            //第二页 时间、电流、电压、功率标尺位置
            Set_Parameter.Voltage_Div_Para = combo_Voltage.SelectedIndex;
            Set_Parameter.Voltage_Div_Para_log = combo_Voltage_log.SelectedIndex;
            //第三页 电流、电压、功率数据选择
            if (Check_Voltage.Checked)
                Set_Parameter.Voltage_Or_Para = 1;
            else
                Set_Parameter.Voltage_Or_Para = 0;
            if (Check_Voltage_log.Checked)
                Set_Parameter.Voltage_Or_Para_log = 1;
            else
                Set_Parameter.Voltage_Or_Para_log = 0;

            //第二页 时间、电流、电压、功率标尺位置
            Set_Parameter.Power_Div_Para = combo_Power.SelectedIndex;
            Set_Parameter.Power_Div_Para_log = combo_Power_log.SelectedIndex;
            //第三页 电流、电压、功率数据选择
            if (Check_Power.Checked)
                Set_Parameter.Power_Or_Para = 1;
            else
                Set_Parameter.Power_Or_Para = 0;
            if (Check_Power_log.Checked)
                Set_Parameter.Power_Or_Para_log = 1;
            else
                Set_Parameter.Power_Or_Para_log = 0;
            //触发方式
            Set_Parameter.Trigger_Style_Para = Combo_Trigger_Style.SelectedIndex;
            //边沿
            Set_Parameter.Trigger_Updown_Para = Combo_Trigger_Updown.SelectedIndex;
            //信源
            Set_Parameter.Trigger_Sig_Para = Combo_Trigger_Sig.SelectedIndex;
            //零位位置
            Set_Parameter.Zero_Para = trackBar_Left.Value;
            // Zero positions are stored as raw track bar values. On load they are checked against
            // the same track bars' Minimum and Maximum.
            Set_Parameter.Zero_Para_log = trackBar_Left_log.Value;
            //触发电平

            Set_Parameter.Trigger_I_Amp = Trigger_Set.Cur_Amp;
            // Trigger levels come from Trigger_Set, not from a control, and are stored as doubles.
            // On load, current must lie within ±10, voltage within ±48000 and power within
            // ±480000, and anything outside is replaced by 0.
            Set_Parameter.Trigger_V_Amp = Trigger_Set.Vol_Amp;
            Set_Parameter.Trigger_P_Amp = Trigger_Set.Pwr_Amp;
            Set_Parameter.Sample_index = combo_Sa.SelectedIndex;
            Set_Parameter.file_path = textBox_path.Text;
            // Trigger_Time_Para is taken from Trigger_Set.T_Offset. Open_set_file writes the
            // loaded value into trackBar_Top.Value, not back into Trigger_Set.
            Set_Parameter.Trigger_Time_Para = Trigger_Set.T_Offset;
            //电量单位
            if (radio_Charge1.Checked)
                Set_Parameter.Unit_CAh_Para = 0;
            else
                Set_Parameter.Unit_CAh_Para = 1;
            //能量单位
            if (radio_Power1.Checked)
                Set_Parameter.Unit_JWh_Para = 0;
            else
                Set_Parameter.Unit_JWh_Para = 1;
            if (Test_Mode)
                Set_Parameter.Mode = 1;
            else
                Set_Parameter.Mode = 1;
            // Any exception from creating or writing the file lands in the single catch below. The
            // method returns nothing, so callers such as MainForm_FormClosing cannot tell whether
            // the save succeeded.
            try
            {
                // FileMode.Create truncates an existing file at pathStr or creates a new one, so
                // each save replaces the whole previous content.
                FileStream F1 = new FileStream(pathStr, FileMode.Create);
                // The writer uses ASCII encoding, so any character outside ASCII, for example in
                // the folder path, is written as '?'.
                StreamWriter S1 = new StreamWriter(F1, Encoding.ASCII);
                // This write order is the file format. Open_set_file reads the same 28 lines in
                // the same order, so adding, removing or moving a line here needs the same change
                // there; otherwise every later value lands in the wrong setting.
                S1.WriteLine(Set_Parameter.Time_Div_Para.ToString());
                S1.WriteLine(Set_Parameter.Time_Div_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Current_Div_Para.ToString());
                S1.WriteLine(Set_Parameter.Current_Div_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Current_Or_Para.ToString());
                S1.WriteLine(Set_Parameter.Current_Or_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Voltage_Div_Para.ToString());
                S1.WriteLine(Set_Parameter.Voltage_Div_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Voltage_Or_Para.ToString());
                S1.WriteLine(Set_Parameter.Voltage_Or_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Power_Div_Para.ToString());
                S1.WriteLine(Set_Parameter.Power_Div_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Power_Or_Para.ToString());
                S1.WriteLine(Set_Parameter.Power_Or_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Trigger_Style_Para.ToString());
                S1.WriteLine(Set_Parameter.Trigger_Updown_Para.ToString());
                S1.WriteLine(Set_Parameter.Trigger_Sig_Para.ToString());
                S1.WriteLine(Set_Parameter.Zero_Para.ToString());
                S1.WriteLine(Set_Parameter.Zero_Para_log.ToString());
                S1.WriteLine(Set_Parameter.Trigger_I_Amp.ToString());
                S1.WriteLine(Set_Parameter.Trigger_V_Amp.ToString());
                S1.WriteLine(Set_Parameter.Trigger_P_Amp.ToString());
                S1.WriteLine(Set_Parameter.Trigger_Time_Para.ToString());
                S1.WriteLine(Set_Parameter.Unit_CAh_Para.ToString());
                S1.WriteLine(Set_Parameter.Unit_JWh_Para.ToString());
                S1.WriteLine(Set_Parameter.Sample_index.ToString());
                // file_path is written exactly as the text box holds it. An empty path becomes an
                // empty line, which Open_set_file replaces with the Data folder under the startup
                // path.
                S1.WriteLine(Set_Parameter.file_path.ToString());
                // The Mode value written to the file is taken from Test_Mode at this point: 1 when
                // Test_Mode is true, 0 otherwise. Open_set_file uses it to choose between the
                // logger view and the analyzer view.
                if (Test_Mode)
                    Set_Parameter.Mode = 1;
                else
                    Set_Parameter.Mode = 0;

                S1.WriteLine(Set_Parameter.Mode.ToString());
                // Closing S1 flushes the buffered lines and also closes F1, so the F1.Close that
                // follows is a repeat call on a closed stream.
                S1.Close();
                F1.Close();
            }
            catch (Exception)
            {
                // The warning text is picked from a language table by PT_Config.Lang_Value, like
                // every message in this file.
                MessageBox.Show(Language.peizhishibai_str[PT_Config.Lang_Value], this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        //打开设置
        public bool Open_set_file(string pathStr)
        {
            // S2 is declared outside the try block so the catch can close it when reading stops
            // part way.
            StreamReader S2 = null;
            try
            {
                S2 = new StreamReader(pathStr);
                //折线图滑块位置保存
                Set_Parameter.Time_Div_Para = Convert.ToInt32(S2.ReadLine());
                // Each integer is range checked before it reaches a control, and a value out of
                // range is replaced by the same default that Interface_Default uses. For example,
                // a stored 12 for the time scale is above 9 and becomes 3. A value that passes the
                // check but is not below the combo box's item count makes the SelectedIndex
                // assignment throw, which sends the whole load to the catch.
                if ((Set_Parameter.Time_Div_Para > 9) || (Set_Parameter.Time_Div_Para < 0))
                    Set_Parameter.Time_Div_Para = 3;//默认
                // The checked value is kept in Set_Parameter and also shown in the control, so
                // both agree after loading.
                combo_Time.SelectedIndex = Set_Parameter.Time_Div_Para;
                Set_Parameter.Time_Div_Para_log = Convert.ToInt32(S2.ReadLine());
                // The log time scale accepts 0 to 18 and defaults to 0, unlike the plain one,
                // which accepts 0 to 9 and defaults to 3.
                if ((Set_Parameter.Time_Div_Para_log > 18) || (Set_Parameter.Time_Div_Para_log < 0))
                    Set_Parameter.Time_Div_Para_log = 0;//默认
                combo_Time_log.SelectedIndex = Set_Parameter.Time_Div_Para_log;
                //第二页 时间、电流、电压、功率标尺位置
                Set_Parameter.Current_Div_Para = Convert.ToInt32(S2.ReadLine());
                // Both current scales accept 0 to 28 and default to 10.
                if ((Set_Parameter.Current_Div_Para > 28) || (Set_Parameter.Current_Div_Para < 0))
                    Set_Parameter.Current_Div_Para = 10;//默认
                combo_Current.SelectedIndex = Set_Parameter.Current_Div_Para;
                Set_Parameter.Current_Div_Para_log = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Current_Div_Para_log > 28) || (Set_Parameter.Current_Div_Para_log < 0))
                    Set_Parameter.Current_Div_Para_log = 10;//默认
                combo_Current_log.SelectedIndex = Set_Parameter.Current_Div_Para_log;
                //第三页 电流、电压、功率数据选择
                Set_Parameter.Current_Or_Para = Convert.ToInt32(S2.ReadLine());
                // Any nonzero stored flag, for example 5 or -1, is normalised to 1 before it sets
                // the check box, so afterwards Set_Parameter holds only 0 or 1.
                if ((Set_Parameter.Current_Or_Para != 0))
                    Set_Parameter.Current_Or_Para = 1;
                if ((Set_Parameter.Current_Or_Para == 0))
                    Check_Current.Checked = false;
                else
                    Check_Current.Checked = true;
                Set_Parameter.Current_Or_Para_log = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Current_Or_Para_log != 0))
                    Set_Parameter.Current_Or_Para_log = 1;
                if ((Set_Parameter.Current_Or_Para_log == 0))
                    Check_Current_log.Checked = false;
                else
                    Check_Current_log.Checked = true;
                //第二页 时间、电流、电压、功率标尺位置
                Set_Parameter.Voltage_Div_Para = Convert.ToInt32(S2.ReadLine());
                // Both voltage scales accept 0 to 12 and default to 2.
                if ((Set_Parameter.Voltage_Div_Para > 12) || (Set_Parameter.Voltage_Div_Para < 0))
                    Set_Parameter.Voltage_Div_Para = 2;//默认
                combo_Voltage.SelectedIndex = Set_Parameter.Voltage_Div_Para;
                Set_Parameter.Voltage_Div_Para_log = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Voltage_Div_Para_log > 12) || (Set_Parameter.Voltage_Div_Para_log < 0))
                    Set_Parameter.Voltage_Div_Para_log = 2;//默认
                combo_Voltage_log.SelectedIndex = Set_Parameter.Voltage_Div_Para_log;
                //第三页 电流、电压、功率数据选择
                Set_Parameter.Voltage_Or_Para = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Voltage_Or_Para != 0))
                    Set_Parameter.Voltage_Or_Para = 1;
                if ((Set_Parameter.Voltage_Or_Para == 0))
                    Check_Voltage.Checked = false;
                else
                    Check_Voltage.Checked = true;

                Set_Parameter.Voltage_Or_Para_log = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Voltage_Or_Para_log != 0))
                    Set_Parameter.Voltage_Or_Para_log = 1;
                if ((Set_Parameter.Voltage_Or_Para_log == 0))
                    Check_Voltage_log.Checked = false;
                else
                    Check_Voltage_log.Checked = true;

                Set_Parameter.Power_Div_Para = Convert.ToInt32(S2.ReadLine());
                // Both power scales accept 0 to 31 and default to 4.
                if ((Set_Parameter.Power_Div_Para > 31) || (Set_Parameter.Power_Div_Para < 0))
                    Set_Parameter.Power_Div_Para = 4;//默认
                combo_Power.SelectedIndex = Set_Parameter.Power_Div_Para;
                Set_Parameter.Power_Div_Para_log = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Power_Div_Para_log > 31) || (Set_Parameter.Power_Div_Para_log < 0))
                    Set_Parameter.Power_Div_Para_log = 4;//默认
                combo_Power_log.SelectedIndex = Set_Parameter.Power_Div_Para_log;
                //第三页 电流、电压、功率数据选择
                Set_Parameter.Power_Or_Para = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Power_Or_Para != 0))
                    Set_Parameter.Power_Or_Para = 1;
                if ((Set_Parameter.Power_Or_Para == 0))
                    Check_Power.Checked = false;
                else
                    Check_Power.Checked = true;

                Set_Parameter.Power_Or_Para_log = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Power_Or_Para_log != 0))
                    Set_Parameter.Power_Or_Para_log = 1;
                if ((Set_Parameter.Power_Or_Para_log == 0))
                    Check_Power_log.Checked = false;
                else
                    Check_Power_log.Checked = true;
                //触发方式
                Set_Parameter.Trigger_Style_Para = Convert.ToInt32(S2.ReadLine());
                // Trigger style accepts 0 to 2, edge accepts 0 to 1 and source accepts 0 to 2;
                // each defaults to 0.
                if ((Set_Parameter.Trigger_Style_Para > 2) || (Set_Parameter.Trigger_Style_Para < 0))
                    Set_Parameter.Trigger_Style_Para = 0;//默认
                Combo_Trigger_Style.SelectedIndex = Set_Parameter.Trigger_Style_Para;
                //边沿
                Set_Parameter.Trigger_Updown_Para = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Trigger_Updown_Para > 1) || (Set_Parameter.Trigger_Updown_Para < 0))
                    Set_Parameter.Trigger_Updown_Para = 0;//默认
                Combo_Trigger_Updown.SelectedIndex = Set_Parameter.Trigger_Updown_Para;
                //信源
                Set_Parameter.Trigger_Sig_Para = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Trigger_Sig_Para > 2) || (Set_Parameter.Trigger_Sig_Para < 0))
                    Set_Parameter.Trigger_Sig_Para = 0;//默认
                Combo_Trigger_Sig.SelectedIndex = Set_Parameter.Trigger_Sig_Para;
                //零位位置
                Set_Parameter.Zero_Para = Convert.ToInt32(S2.ReadLine());
                // The zero-position bounds come from the track bar's own Minimum and Maximum, so
                // they follow whatever range the control has. A value outside that range falls
                // back to 0.
                if ((Set_Parameter.Zero_Para > trackBar_Left.Maximum) || (Set_Parameter.Zero_Para < trackBar_Left.Minimum))
                    Set_Parameter.Zero_Para = 0;//默认
                trackBar_Left.Value = Set_Parameter.Zero_Para;
                Set_Parameter.Zero_Para_log = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Zero_Para_log > trackBar_Left_log.Maximum) || (Set_Parameter.Zero_Para_log < trackBar_Left_log.Minimum))
                    Set_Parameter.Zero_Para_log = 0;//默认
                trackBar_Left_log.Value = Set_Parameter.Zero_Para_log;
                //触发电平
                Set_Parameter.Trigger_I_Amp = Convert.ToDouble (S2.ReadLine());
                // A current trigger level beyond ±10 becomes 0. For example, 12.5 is replaced
                // while -9.9 is kept. The level goes straight into Trigger_Set, not into a
                // control.
                if ((Set_Parameter.Trigger_I_Amp >10)||(Set_Parameter.Trigger_I_Amp <-10))
                    Set_Parameter.Trigger_I_Amp = 0;
                Trigger_Set.Cur_Amp = Set_Parameter.Trigger_I_Amp;

                Set_Parameter.Trigger_V_Amp = Convert.ToDouble(S2.ReadLine());
                // A voltage trigger level beyond ±48000 becomes 0.
                if ((Set_Parameter.Trigger_V_Amp > 48000) || (Set_Parameter.Trigger_V_Amp < -48000))
                    Set_Parameter.Trigger_V_Amp = 0;
                Trigger_Set.Vol_Amp = Set_Parameter.Trigger_V_Amp;

                Set_Parameter.Trigger_P_Amp = Convert.ToDouble(S2.ReadLine());
                // A power trigger level beyond ±480000 becomes 0.
                if ((Set_Parameter.Trigger_P_Amp >  480000) || (Set_Parameter.Trigger_P_Amp < -480000))
                    Set_Parameter.Trigger_P_Amp = 0;
                Trigger_Set.Pwr_Amp = Set_Parameter.Trigger_P_Amp;

                Set_Parameter.Trigger_Time_Para = Convert.ToInt32(S2.ReadLine());
                // The trigger time accepts 0 to 1000 and defaults to 500, the same value
                // Interface_Default uses for trackBar_Top.
                if ((Set_Parameter.Trigger_Time_Para > 1000) || (Set_Parameter.Trigger_Time_Para < 0))
                    Set_Parameter.Trigger_Time_Para = 500;//默认
                trackBar_Top.Value = Set_Parameter.Trigger_Time_Para;
                //电量单位
                Set_Parameter.Unit_CAh_Para = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Unit_CAh_Para > 1) || (Set_Parameter.Unit_CAh_Para < 0))
                    Set_Parameter.Unit_CAh_Para = 0;//默认
                // The unit flag chooses which radio button of the pair is checked. Both buttons
                // are set explicitly, one to true and one to false.
                if (Set_Parameter.Unit_CAh_Para == 1)
                {
                    radio_Charge1.Checked = false;
                    radio_Charge2.Checked = true;
                }
                else
                {
                    radio_Charge1.Checked = true;
                    radio_Charge2.Checked = false;
                }
                //能量单位
                Set_Parameter.Unit_JWh_Para = Convert.ToInt32(S2.ReadLine());
                if ((Set_Parameter.Unit_JWh_Para > 1) || (Set_Parameter.Unit_JWh_Para < 0))
                    Set_Parameter.Unit_JWh_Para = 0;//默认
                if (Set_Parameter.Unit_JWh_Para == 1)
                {
                    radio_Power1.Checked = false;
                    radio_Power2.Checked = true;
                }
                else
                {
                    radio_Power1.Checked = true;
                    radio_Power2.Checked = false;
                }


                //采样率
                Set_Parameter.Sample_index = Convert.ToInt32(S2.ReadLine());
                // The sample rate index accepts 0 to 9 and defaults to 0.
                if ((Set_Parameter.Sample_index > 9) || (Set_Parameter.Sample_index < 0))
                    Set_Parameter.Sample_index = 0;//默认
                combo_Sa.SelectedIndex = Set_Parameter.Sample_index;
           
                //路径
                Set_Parameter.file_path = S2.ReadLine();
                // An empty path or a folder that no longer exists both lead to the Data folder
                // beside the program, which is then created if absent. A null line at end of file
                // also ends up there, because Directory.Exists(null) returns false.
                if (Set_Parameter.file_path == "")
                    Set_Parameter.file_path = Application.StartupPath + ("\\Data");
                if (!Directory.Exists(Set_Parameter.file_path))
                    Set_Parameter.file_path = Application.StartupPath + ("\\Data");
                if (!Directory.Exists(Set_Parameter.file_path))//如果不存在就创建file文件夹 
                {
                    // If CreateDirectory throws, for example without write access, the whole load
                    // goes to the catch and every setting is reset to its default.
                    Directory.CreateDirectory(Set_Parameter.file_path);
                }
                textBox_path.Text = Set_Parameter.file_path;
                // Data_Attributs.Data_Path receives the same folder that is shown in the text box.
                Data_Attributs.Data_Path = Set_Parameter.file_path;

                // Mode 1 switches to the logger view through Menu_Logger_Click; any other value
                // switches to the analyzer view through Menu_Analizer_Click.
                Set_Parameter.Mode = Convert.ToInt32(S2.ReadLine());
                if (Set_Parameter.Mode == 1)
                {
                    // The view is switched only when neither Test_status nor Test_status_log
                    // equals 1. Otherwise Test_Mode keeps its current value and the loaded Mode
                    // has no effect.
                    if (Test_status != 1 && Test_status_log != 1)
                    {
                        Test_Mode = true;
                        // The menu handler is called directly with null sender and arguments, so
                        // it must not depend on them.
                        this.Menu_Logger_Click(null, null);
                    }

                }
                else
                {
                    if (Test_status != 1 && Test_status_log != 1)
                    {
                        Test_Mode = false;
                        this.Menu_Analizer_Click(null, null);
                    }

                }
                S2.Close();
                Console.ReadLine();
                // Returning true means every line was parsed and applied without an exception.
                return true;
            }
            catch (Exception)
            {
                // Any failure part way through releases the file and restores every setting to
                // factory defaults, including the ones already loaded, so the form never keeps a
                // half-applied file.
                if (S2 != null)
                    S2.Close();
                // Interface_Default resets both Set_Parameter and the controls, and also switches
                // to the analyzer view.
                Interface_Default();
                MessageBox.Show(Language.peizhidaorushibai_str[PT_Config.Lang_Value], this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
        //界面恢复出厂默认状态
        private void Interface_Default()
        {
            //折线图滑块位置保存
            Set_Parameter.Time_Div_Para = 3;//默认
            // Every setting is given its factory value in both Set_Parameter and its control,
            // using the same defaults Open_set_file falls back to for out-of-range values.
            combo_Time.SelectedIndex = Set_Parameter.Time_Div_Para;
            Set_Parameter.Time_Div_Para_log = 0;//默认
            combo_Time_log.SelectedIndex = Set_Parameter.Time_Div_Para_log;
            //第二页 时间、电流、电压、功率标尺位置
            Set_Parameter.Current_Div_Para = 10;//默认
            combo_Current.SelectedIndex = Set_Parameter.Current_Div_Para;
            Set_Parameter.Current_Div_Para_log = 10;//默认
            combo_Current_log.SelectedIndex = Set_Parameter.Current_Div_Para_log;
            //第三页 电流、电压、功率数据选择
            Set_Parameter.Current_Or_Para = 1;
            Check_Voltage.Checked = true;
            Set_Parameter.Current_Or_Para_log = 1;
            Check_Voltage_log.Checked = true;
            //第二页 时间、电流、电压、功率标尺位置
            Set_Parameter.Voltage_Div_Para = 2;//默认
            combo_Voltage.SelectedIndex = Set_Parameter.Voltage_Div_Para;
            Set_Parameter.Voltage_Div_Para_log = 2;//默认
            combo_Voltage_log.SelectedIndex = Set_Parameter.Voltage_Div_Para_log;
            //第三页 电流、电压、功率数据选择
            Set_Parameter.Voltage_Or_Para = 1;
            Check_Current.Checked = true;
            Set_Parameter.Voltage_Or_Para_log = 1;
            Check_Current_log.Checked = true;

            Set_Parameter.Power_Div_Para = 4;//默认
            combo_Power.SelectedIndex = Set_Parameter.Power_Div_Para;
            Set_Parameter.Power_Div_Para_log = 4;//默认
            combo_Power_log.SelectedIndex = Set_Parameter.Power_Div_Para_log;
            //第三页 电流、电压、功率数据选择
            Set_Parameter.Power_Or_Para = 1;
            Check_Power.Checked = true;
            Set_Parameter.Power_Or_Para_log = 1;
            Check_Power_log.Checked = true;
            //触发方式
            Set_Parameter.Trigger_Style_Para = 0;
            Combo_Trigger_Style.SelectedIndex = Set_Parameter.Trigger_Style_Para;
            //边沿
            Set_Parameter.Trigger_Updown_Para = 0;
            Combo_Trigger_Updown.SelectedIndex = Set_Parameter.Trigger_Updown_Para;
            //信源
            Set_Parameter.Trigger_Sig_Para = 0;
            Combo_Trigger_Sig.SelectedIndex = Set_Parameter.Trigger_Sig_Para;
            //零位位置
            Set_Parameter.Zero_Para = 0;
            // Both zero positions reset to 0, the same fallback used when loading.
            trackBar_Left.Value = Set_Parameter.Zero_Para;
            Set_Parameter.Zero_Para_log = 0;
            trackBar_Left_log.Value = Set_Parameter.Zero_Para_log;
            //触发电平
            Set_Parameter.Trigger_I_Amp = 0;
            // All three trigger levels reset to 0 in Trigger_Set.
            Trigger_Set.Cur_Amp = Set_Parameter.Trigger_I_Amp;
            Set_Parameter.Trigger_V_Amp = 0;
            Trigger_Set.Vol_Amp  = Set_Parameter.Trigger_V_Amp;
            Set_Parameter.Trigger_P_Amp = 0;
            Trigger_Set.Pwr_Amp  = Set_Parameter.Trigger_P_Amp;
            //触发时间
            Set_Parameter.Trigger_Time_Para = 500;//默认
            // The trigger time resets to 500 on trackBar_Top.
            trackBar_Top.Value = Set_Parameter.Trigger_Time_Para;
            //电量单位
            Set_Parameter.Unit_CAh_Para = 0;
            radio_Charge1.Checked = true;
            radio_Charge2.Checked = false;
            //能量单位
            Set_Parameter.Unit_JWh_Para = 0;
            radio_Power1.Checked = true;
            radio_Power2.Checked = false;
            //采样率
            Set_Parameter.Sample_index = 0;
            combo_Sa.SelectedIndex = Set_Parameter.Sample_index;


            //路径
            Set_Parameter.file_path = Application.StartupPath + ("\\Data");
            // The Data folder beside the program is created when it is missing.
            if (!Directory.Exists(Set_Parameter.file_path))//如果不存在就创建file文件夹 
            {
                Directory.CreateDirectory(Set_Parameter.file_path);
            }
            textBox_path.Text = Set_Parameter.file_path;
            Data_Attributs.Data_Path = Set_Parameter.file_path;
            // Unlike Open_set_file, this also points File_full_name at Data.PSF inside the Data
            // folder, which Menu_SaveData_Click checks for in logger mode.
            Data_Attributs.File_full_name = Set_Parameter.file_path + ("\\Data.PSF");
            // The analyzer view is forced here without the Test_status checks that Open_set_file
            // makes.
            Test_Mode = false;
            this.Menu_Analizer_Click(null, null);
        }
        //导入配置
        private void Meun_Loadsetting_Click(object sender, EventArgs e)
        {
            // The dialog lists only .psset files. Clearing FileName keeps an earlier choice from
            // being preselected.
            Dia_open_setting.Title = Language.daorupeizhi_str[PT_Config.Lang_Value];
            Dia_open_setting.FileName = "";
            Dia_open_setting.DefaultExt = "psset";
            Dia_open_setting.Filter = "PowerScope Setting | *.psset";
            // Cancelling the dialog, or ending with an empty file name, leaves every setting
            // unchanged.
            if (Dia_open_setting.ShowDialog() == DialogResult.OK && (Dia_open_setting.FileName != ""))
            {

                // When loading fails, Open_set_file has already restored the defaults and shown a
                // warning, so ref_setting still runs on whatever values the controls hold now.
                bool loaded = Open_set_file(Dia_open_setting.FileName);
                // The change handlers are run again so that state derived from the controls
                // follows the loaded values. Only a file that loaded is reported as imported.
                ref_setting();
                if (loaded)
                    TIP1.Text = Language.peizhidaoruchenggong_str[PT_Config.Lang_Value];
            }
        }
        //电量显示
        private void radio_Charge1_CheckedChanged(object sender, EventArgs e)
        {
            // Test_Mode decides which accumulated charge is shown: Charge_Value_log in logger
            // mode, Charge_Value otherwise. The radio button picks the coulomb or ampere-hour
            // formatter.
            if (Test_Mode)
            {
                if (radio_Charge1.Checked)
                    CHARGE_R.Text = Charge_C_String(Charge_Value_log);
                else
                    CHARGE_R.Text = Charge_Ah_String(Charge_Value_log);
            }
            else
            {
                if (radio_Charge1.Checked)
                    CHARGE_R.Text = Charge_C_String(Charge_Value);
                else
                    CHARGE_R.Text = Charge_Ah_String(Charge_Value);
            }
        }
        //能量显示
        private void radio_Power1_CheckedChanged(object sender, EventArgs e)
        {
            // Energy follows the same pattern: Test_Mode picks the value, and radio_Power1 picks
            // the joule or watt-hour formatter.
            if (Test_Mode)
            {
                if (radio_Power1.Checked)
                    E_R.Text = Energy_J_String(Energy_Value_log);
                else
                    E_R.Text = Energy_Wh_String(Energy_Value_log);
            }
            else
            {
                if (radio_Power1.Checked)
                    E_R.Text = Energy_J_String(Energy_Value);
                else
                    E_R.Text = Energy_Wh_String(Energy_Value);
            }
        }
        /// <summary>
        /// Every close saves the settings to ini.psset in the startup folder. A failed write only
        /// shows a warning and does not cancel the closing.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Save_set_file(Application.StartupPath + ("\\ini.psset"));
        }
        //刷新配置
        private void ref_setting()
        {
            // Each change handler is called directly with null arguments so that state derived
            // from the controls follows their current values. The handlers therefore must not use
            // sender or e.
            combo_Time_SelectedIndexChanged(null, null);
            combo_Time_log_SelectedIndexChanged(null, null);
            combo_Current_SelectedIndexChanged(null, null);
            combo_Current_log_SelectedIndexChanged(null, null);
            combo_Voltage_SelectedIndexChanged(null, null);
            combo_Voltage_log_SelectedIndexChanged(null, null);
            combo_Power_SelectedIndexChanged(null, null);
            combo_Power_log_SelectedIndexChanged(null, null);
            Combo_Trigger_Sig_SelectedIndexChanged(null, null);
            Combo_Trigger_Updown_SelectedIndexChanged(null, null);
            Combo_Trigger_Style_SelectedIndexChanged(null, null);
            combo_Sa_SelectedIndexChanged(null, null);
            // A flag equal to 1 checks its box again. A flag of 0 leaves the box as Open_set_file
            // or Interface_Default already set it.
            if (Set_Parameter.Current_Or_Para == 1)
                Check_Current.Checked = true;
            if (Set_Parameter.Current_Or_Para_log == 1)
                Check_Current_log.Checked = true;
            if (Set_Parameter.Voltage_Or_Para == 1)
                Check_Voltage.Checked = true;
            if (Set_Parameter.Voltage_Or_Para_log == 1)
                Check_Voltage_log.Checked = true;
            if (Set_Parameter.Power_Or_Para == 1)
                Check_Power.Checked = true;
            if (Set_Parameter.Power_Or_Para_log == 1)
                Check_Power_log.Checked = true;
            // The charge and energy readouts are redrawn in the selected units.
            radio_Charge1_CheckedChanged(null, null);
            radio_Power1_CheckedChanged(null, null);
            // The scroll handlers for the zero positions and the trigger time run after the combo
            // handlers.
            trackBar_Left_Scroll(null, null);
       
            trackBar_Top_Scroll(null, null);
            
            trackBar_Left_log_Scroll(null, null);
        }
        //保存数据
        private void Menu_SaveData_Click(object sender, EventArgs e)
        {
            Dia_save_data.Title = Language.baocunshuju_str[PT_Config.Lang_Value];
            // In analyzer mode the in-memory results are written at once. In logger mode the
            // export requires the file named in Data_Attributs.File_full_name and runs on a
            // separate thread.
            if(Test_Mode==false)
            {
                // The format yyyyMMddHHmmss gives 14 digits, followed by a space and then the
                // fixed name, so repeated exports get distinct default names.
                Dia_save_data.FileName = System.DateTime.Now.ToString("yyyyMMddHHmmss ", DateTimeFormatInfo.InvariantInfo) + ("PowerScope Analyzer Data.csv");

                // Save_data_file is called with Append_ornot set to false, so an existing file of
                // the chosen name is overwritten.
                if (Dia_save_data.ShowDialog() == DialogResult.OK)
                {
                    // A failed export has warned already and shows no tip of success.
                    if (Save_data_file(Dia_save_data.FileName, false))
                        TIP1.Text = Language.shujuchenggong_str[PT_Config.Lang_Value];
                }
            }
            else
            {
                // Logger export needs the file at File_full_name. Without it, only a warning is
                // shown and no dialog opens.
                if (!System.IO.File.Exists(Data_Attributs.File_full_name))
                {
                    MessageBox.Show(Language.shujushibai_str[PT_Config.Lang_Value], this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                Dia_save_data.FileName = System.DateTime.Now.ToString("yyyyMMddHHmmss ", DateTimeFormatInfo.InvariantInfo) + ("PowerScope Logger Data.csv");
                if (Dia_save_data.ShowDialog() == DialogResult.OK)
                {
                    // The main split container and the toolbar are disabled so the user cannot
                    // change state while the thread writes.
                    Main_Split.Enabled = false;
                    Main_Tool.Enabled = false;

                    // label18 is moved onto the log chart with a transparent background and shows
                    // the progress text, starting at 0%.
                    label18.Parent = Main_Chart_log;
                    label18.BackColor = Color.Transparent;//设置背景颜色
                    //倒数
                    label18.Text = Language.daoshutishi[PT_Config.Lang_Value] + "\n" + "0%";
                    // The label is centred on the chart. For example, a chart 800 wide and a label
                    // 200 wide give Left = (800 - 200) / 2 = 300.
                    label18.Left = (Main_Chart_log.Width - label18.Width) / 2;
                    label18.Top = (Main_Chart_log.Height - label18.Height) / 2;
                    label18.Visible = true;

                    // The thread runs Save_data_file_log. Because IsBackground is true, the thread
                    // does not keep the process alive after the form closes.
                    Thread Save_Thread = new Thread(Save_data_file_log);
                    Save_Thread.IsBackground = true;
                    // The status timer reports success once the progress reaches 100%.
                    Save_Process = 0;
                    Save_Thread.Start();
                }
            }
           
        } 
        /// <summary>
        /// Writes an ASCII CSV in this order: a title line, a timestamp, a blank line, a table of
        /// average, maximum and minimum for current, voltage and power, charge and energy in the
        /// selected units, the measured duration, the sample rate, then 1000 numbered rows of
        /// voltage and current from the chart buffers, and finally "End".
        /// </summary>
        private bool Save_data_file(string pathStr, bool Append_ornot)
        {
            string cont;
            FileStream F1 = null;
            try
            {
                FileInfo F = new FileInfo(pathStr);
                // The file is appended to only when it already exists and Append_ornot is true;
                // otherwise it is created or truncated.
                if ((F.Exists == true) && Append_ornot == true)
                    F1 = new FileStream(pathStr, FileMode.Append);
                else
                    F1 = new FileStream(pathStr, FileMode.Create);
                StreamWriter S1 = new StreamWriter(F1, Encoding.ASCII);
                S1.WriteLine("PowerScope Analyzer Data");
                S1.WriteLine(System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                S1.WriteLine();
                S1.WriteLine("Items,Average,Maximum,Minimum");
                // Numbers use the invariant culture, so the decimal separator is always '.' and
                // cannot be confused with the comma column separator.
                S1.WriteLine("Current(A)," + Current_Data.Ave_data.ToString(NumberFormatInfo.InvariantInfo) + "," + Current_Data.Max_Data.ToString(NumberFormatInfo.InvariantInfo) + "," + Current_Data.Min_Data.ToString(NumberFormatInfo.InvariantInfo));
                // Voltage values are divided by 1000 before they are written. For example, a
                // stored 3300 becomes 3.3 in the Voltage(V) column. Current and power are written
                // as stored.
                S1.WriteLine("Voltage(V)," + (Voltage_Data.Ave_data / 1000d).ToString(NumberFormatInfo.InvariantInfo) + "," + (Voltage_Data.Max_Data / 1000d).ToString(NumberFormatInfo.InvariantInfo) + "," + (Voltage_Data.Min_Data / 1000d).ToString(NumberFormatInfo.InvariantInfo));
                S1.WriteLine("Power(W)," + (Power_Data.Ave_data).ToString(NumberFormatInfo.InvariantInfo) + "," + (Power_Data.Max_Data).ToString(NumberFormatInfo.InvariantInfo) + "," + (Power_Data.Min_Data).ToString(NumberFormatInfo.InvariantInfo));
                // Charge and energy follow the radio buttons. Ampere-hour and watt-hour values are
                // divided by 3600, so 7200 C is written as 2 Ah.
                if (radio_Charge1.Checked)
                    cont = "Charge(C)," + (Charge_Value).ToString(NumberFormatInfo.InvariantInfo);
                else
                    cont = "Charge(Ah)," + (Charge_Value/3600d).ToString(NumberFormatInfo.InvariantInfo);
                S1.WriteLine(cont);
                if (radio_Power1.Checked)
                    cont = "Energy(J)," + (Energy_Value).ToString(NumberFormatInfo.InvariantInfo);
                else
                    cont = "Energy(Wh)," + (Energy_Value/3600d).ToString(NumberFormatInfo.InvariantInfo);
                S1.WriteLine(cont);
                int hour, minute, second;
                // Measure_time is split into hours, minutes and seconds. For example, 3725 gives
                // second 5, minute 62 % 60 = 2 and hour 1, written as "1h2min5s".
                second = (int)(Measure_time % 60);
                minute = (int)(Measure_time / 60 % 60);
                hour = (int)(Measure_time / 3600);
                cont = "Time Length," + Convert.ToString(hour) + "h" + Convert.ToString(minute) + "min" + Convert.ToString(second) + "s";
                S1.WriteLine(cont);
                S1.WriteLine();
                // The sample rate is copied from label_Sa exactly as it is shown on screen.
                S1.WriteLine("Sample rate:," + (label_Sa.Text));
                S1.WriteLine("Items,Voltage(V),Current(A)");
                // Exactly 1000 rows are written, numbered 1 to 1000. Both chart buffers need at
                // least 1000 elements; otherwise the export ends in the catch.
                for (int i=0;i<1000;i++)
                {
                    cont = (i+1).ToString() + "," + (Voltage_data_buff_chart[i]/1000d).ToString(NumberFormatInfo.InvariantInfo) + "," + Current_data_buff_chart[i].ToString(NumberFormatInfo.InvariantInfo);
                    S1.WriteLine(cont);
                }
                S1.WriteLine("End");
                // Closing S1 flushes it and also closes F1.
                S1.Close();
                F1.Close();
                return true;
            }
            catch (Exception)
            {
                // A failed export releases the file and warns the user. A partly written file is
                // left where it is.
                if (F1 != null)
                    F1.Close();
                // The warning is shown here, and false tells Menu_SaveData_Click not to show the
                // success tip.
                MessageBox.Show(Language.shujushibai_str[PT_Config.Lang_Value], this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
