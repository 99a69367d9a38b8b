/*
 * Runs the main window of a USB power tracer. The constructor builds the form behind a loading
 * window and restores display settings, either from a settings file or from defaults. It then
 * reads registry values that override the language, curve colours, line widths and refresh cycles,
 * and applies them to the live chart and the log chart. Data comes from the native PTDriver.dll
 * through Cdecl P/Invoke calls. Receive_data_loop moves the previous batch of packets into the
 * lower half of a shared byte buffer and reads ten new packets into the upper half. When a packet
 * read fails, it marks the link lost, resets the device, calls Get_SN and resends a trigger
 * divider chosen from the time-base setting.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using PowerTracer_Reg;
using System.IO;

namespace PowerTracer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// DllImport binds lazily, so a missing PTDriver.dll or a missing export shows up as an
        /// exception on the first call to that function rather than when the form is built; the
        /// declared parameter order and types must match the native exports.
        /// </summary>
        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PT_Open(uint VID, uint PID);

        /// <summary>
        /// A ref byte parameter gives native code the address of one byte, so passing an array
        /// element such as ref buf[k] lets the driver work on size bytes starting there, and the
        /// array must have that many bytes from k onward.
        /// </summary>
        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PT_Bulk_Write(int ep, ref byte bytes, int size, int timeout);

        /// <summary>
        /// Same pointer rule as PT_Bulk_Write; the driver fills the bytes starting at the given
        /// element, so the caller must leave size bytes of room.
        /// </summary>
        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PT_Bulk_Read(int ep, ref byte bytes, int size, int timeout);

        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PT_Close();

        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Clear_Halt();

        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Reset_Ep(int ep);

        /// <summary>
        /// Receive_data_loop compares the return value with the requested read_size (4002 for a
        /// data packet, 1 for the trigger command) and treats any other result as a failed
        /// exchange; both ref arguments point into managed arrays, so the read target needs
        /// read_size bytes of room.
        /// </summary>
        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Get_PT_Data(ushort R_EP, ushort W_EP, byte CMD, byte write_length, ref byte write_char, ref byte read_char, ushort read_size, ushort timeout);

        /// <summary>
        /// Receive_data_loop calls this after a failed packet read and ignores its result.
        /// </summary>
        [DllImport("PTDriver.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Reset_USB(uint VID, uint PID);

        /// <summary>
        /// 160004 bytes (40001 * 4). Receive_data_loop treats it as two 40000-byte halves: the
        /// newest ten packets go to offset 40000 onward and the previous ten are copied down to
        /// 0–39999, with the last packet's two extra bytes landing at 80000–80001.
        /// </summary>
        private byte[] RX_data_buff = new byte[40001 * 4];

        /// <summary>
        /// One 2000-point buffer per quantity for the live chart: current, voltage and power, all
        /// the same length.
        /// </summary>
        private double[] Current_data_buff_chart = new double[2000];
        private double[] Voltage_data_buff_chart = new double[2000];
        private double[] Power_data_buff_chart = new double[2000];

        /// <summary>
        /// Created together with the form and shown at the start of the constructor while the
        /// transparent main window is still being built.
        /// </summary>
        LoadForm Start_Form = new LoadForm();

        /// <summary>
        /// 29 steps falling from 20000000000 to 10, each decade stepping 2, 1 and 0.4 times a power
        /// of ten (20, 10, 4, then 2, 1, 0.4 of the next decade).
        /// </summary>
        private readonly long[] Current_K = {20000000000, 10000000000, 4000000000, 2000000000, 1000000000, 400000000,
            200000000, 100000000, 40000000, 20000000, 10000000, 4000000, 2000000, 1000000, 400000, 200000, 100000, 40000, 20000, 10000,
            4000, 2000, 1000, 400, 200, 100, 40, 20, 10};

        /// <summary>
        /// 13 steps from 20 down to 0.002 in the same 2, 1, 0.4 pattern as Current_K, stored as
        /// doubles because most of them are fractions.
        /// </summary>
        private readonly double[] Voltage_K = { 20, 10, 4, 2, 1, 0.4, 0.2, 0.1, 0.04, 0.02, 0.01, 0.004, 0.002 };

        /// <summary>
        /// Repeats all 29 Current_K values and then adds 4, 2 and 1, giving 32 steps, so indexes 29
        /// to 31 are valid here but not in Current_K.
        /// </summary>
        private readonly long[] Power_K = {20000000000, 10000000000, 4000000000, 2000000000, 1000000000, 400000000,
            200000000, 100000000, 40000000, 20000000, 10000000, 4000000, 2000000, 1000000, 400000, 200000, 100000, 40000, 20000, 10000,
            4000, 2000, 1000, 400, 200, 100, 40, 20, 10,4,2,1};

        /// <summary>
        /// Ten steps from 100 to 100000 in a 1, 2, 4 pattern per decade.
        /// </summary>
        private readonly int[] Timer_Div = { 100, 200, 400, 1000, 2000, 4000, 10000, 20000, 40000, 100000 };

        /// <summary>
        /// Field initialisers run before the constructor body, so this text is chosen with whatever
        /// PT_Config.Lang_Value holds before the constructor reads the Language registry value.
        /// </summary>
        private string DIV_SN = Language.weilianjie_str[PT_Config.Lang_Value];
        /// <summary>
        /// Static, so every MainForm instance shares one timer; as a Windows Forms timer, its ticks
        /// run on the UI thread.
        /// </summary>
        public static Timer Status_TIM;

        /// <summary>
        /// -1 means never opened, 1 connected and 0 lost.
        /// </summary>
        public int USB_Conn_Status = -1;
        /// <summary>
        /// The meter check that the status timer started last; no second one starts beside it.
        /// </summary>
        private System.Threading.Thread USB_Check_thread;
        /// <summary>
        /// Firmware version read by Get_SN, shown by the About dialog.
        /// </summary>
        public static string Version_str = "";
        public int Test_status = -1;
        public int Test_status_log = -1;
        public int Stop_Div = 1;
        public ushort Pack_Start_index = 0;
        public bool Trigger_single_flg = false;
        public bool Trigger_auto_flg = false;
        public bool Cursor_Display = false;
        public bool Test_Mode = false;
        public string Save_data_path = "";
        public long Log_Get_length = 0;
        public int Save_Process = 0;
        public int Display_Pack_index = 10;
        public byte Sample_Cycle_us = 100;

        public double[] Chart_current_buff_log = new double[1000];
        public double[] Chart_voltage_buff_log = new double[1000];
        public double[] Chart_power_buff_log = new double[1000];

        private long read_data_num = 1000;
        private int RX_Data_Offset = 0;
        private SET_PARA Set_Parameter;
        private PWR_DIS Power_Display;
        private PWR_DIS_LOG Power_Display_log;
        private VOL_DIS Voltage_Display;
        private VOL_DIS_LOG Voltage_Display_log;
        private CUR_DIS Current_Display;
        private CUR_DIS_LOG Current_Display_log;
        private TRI_SET Trigger_Set;
        private CUR_MEA_DATA Current_Data;
        private VOL_MEA_DATA Voltage_Data;
        private PWR_MEA_DATA Power_Data;
        private DATA_ATTRIBUTS Data_Attributs;
        private DISPLAY_CHART_ATTRIBUTS Display_Chart_Attributs;
        public double Charge_Value = 0;
        public double Charge_Value_log = 0;
        public double Energy_Value = 0;
        public double Energy_Value_log = 0;
        public long Measure_time = 0;
        public long Measure_time_log = 0;
        public long Real_Measure_time = 0;
        public bool Move_Flag = false;
        private int Btn_Xpos = 0;
        public long log_offset_value_Left = 0;
        public bool button4_down_flg = false;
        public bool button4_up_flg = false;
        public bool button4_move_flg = false;
        private bool Chart_log_move = false;
        private int Chart_Xpos = 0;
        private int Chart_Ypos = 0;
        private int log_index_value = 0;
        private double unit_point = 1;
        public bool Move_Flag_log = false;
        private int Btn_Xpos_log = 0;
        public bool Chart2_move_log = false;
        private int chart2_Xpos = 0;
        private bool Stats_Display = false;

        private System.ComponentModel.IContainer components;
        private Timer Data_TIM;
        private Timer Chart_TIM;
        internal ToolStrip Main_Tool;
        internal ToolStripSeparator ToolStripSeparator3;
        internal ToolStripButton Menu_Start;
        internal ToolStripButton Menu_Stop;
        internal ToolStripSeparator ToolStripSeparator2;
        internal ToolStripButton Menu_SaveCurve;
        internal ToolStripLabel SSlogo;
        internal ToolStripSeparator ToolStripSeparator1;
        internal ToolStripSeparator toolStripSeparator4;
        private Panel Main_Panel;
        private SplitContainer Main_Split;
        private ToolStripSplitButton Menu_Language;
        private ToolStripSplitButton Menu_Help;
        private ToolStripMenuItem Menu_Help_Help;
        private ToolStripMenuItem Menu_Help_About;
        private Timer Start_TIM;
        private GroupBox groupBox2;
        internal StatusStrip Main_Strip;
        internal ToolStripStatusLabel TIP1;
        internal ToolStripButton Menu_SaveSetting;
        internal ToolStripButton Meun_Loadsetting;
        internal ToolStripButton Menu_Cursor;
        private ToolStripMenuItem Menu_Language_SCh;
        private ToolStripMenuItem Menu_Language_English;
        private ToolStripMenuItem Menu_Language_Jap;
        private SaveFileDialog Dia_save_image;
        private SaveFileDialog Dia_save_setting;
        private OpenFileDialog Dia_open_setting;
        internal ToolStripSeparator toolStripSeparator5;
        internal ToolStripButton Menu_SaveData;
        private Panel panel18;
        private Panel panel17;
        private ToolStripLabel LED;
        private Panel panel8;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel6;
        private Label V_A;
        private Label label43;
        private Label V_R;
        private Label V_L;
        private Label label46;
        private Label V_H;
        private Label label48;
        private Label label49;
        private TableLayoutPanel tableLayoutPanel5;
        private Label P_A;
        private Label label35;
        private Label P_R;
        private Label P_L;
        private Label label38;
        private Label P_H;
        private Label label40;
        private Label label41;
        private TableLayoutPanel tableLayoutPanel4;
        private Label label8;
        private Label label3;
        private Label CHARGE_R;
        private Label label29;
        private Label label33;
        private RadioButton radio_Charge1;
        private RadioButton radio_Charge2;
        private TableLayoutPanel tableLayoutPanel3;
        private Label label12;
        private Label label9;
        private Label E_R;
        private Label label21;
        private Label label25;
        private RadioButton radio_Power1;
        private RadioButton radio_Power2;
        private TableLayoutPanel tableLayoutPanel2;
        private Label C_A;
        private Label label16;
        private Label C_R;
        private Label C_L;
        private Label label13;
        private Label C_H;
        private Label label11;
        private Label label10;
        private SaveFileDialog Dia_save_data;
        internal ToolStripButton Menu_FA;
        private ToolStripSplitButton Meun_Option;
        private ToolStripMenuItem Menu_Option_Cal;
        private ToolStripMenuItem Menu_Option_Display;
        internal ToolStripLabel Menu_Device;
        private SplitContainer splitContainer1;
        private Panel panel3;
        private Panel panel15;
        private Label label_Sa;
        private Label label_Time;
        private Panel panel1;
        private Label Time_Label;
        private Panel panel13;
        private Panel panel6;
        private Panel panel4;
        private Panel panel14;
        private Label label1;
        private PictureBox pictureBox3;
        private Panel panel12;
        private Label label2;
        private Panel panel7;
        private Button button1;
        private Panel panel2;
        private Label label_Cur;
        private TrackBar trackBar_Left;
        private TrackBar trackBar_Right;
        private TrackBar trackBar_Top;
        private Panel panel25;
        private Panel panel26;
        private Label label_Sa_log;
        private Label label_Time_log;
        private Panel panel27;
        private Label Time_Label_log;
        private Panel panel28;
        private Panel panel31;
        private Panel panel19;
        private Panel panel20;
        private Label label14;
        private Panel panel21;
        private Label label15;
        private Panel panel22;
        private Button button4;
        private TrackBar trackBar_Left_log;
        private Panel panel32;
        public Chart chart_Vol;
        public Chart chart_Cur;
        public Chart chart_Pwr;
        private Panel panel33;
        private TableLayoutPanel tableLayoutPanel7;
        public Chart chart2;
        internal ToolStripSeparator toolStripSeparator6;
        internal ToolStripButton Menu_Analizer;
        internal ToolStripButton Menu_Logger;
        internal ToolStripButton Menu_OpenData;
        private Label label24;
        private Label label27;
        private Label label26;
        private TabControl tabControl_mode;
        private TabPage tabPage_analizer;
        private TabPage tabPage_logger;
        private GroupBox Display_Status;
        private ComboBox combo_Power;
        private CheckBox Check_Power;
        private TrackBar trackBar_Power;
        private ComboBox combo_Voltage;
        private CheckBox Check_Voltage;
        private ComboBox combo_Current;
        private CheckBox Check_Current;
        private Label label4;
        private ComboBox combo_Time;
        private TrackBar trackBar_Time;
        private TrackBar trackBar_Current;
        private TrackBar trackBar_Voltage;
        private GroupBox groupBox1;
        private ComboBox Combo_Trigger_Sig;
        private ComboBox Combo_Trigger_Updown;
        private Label label7;
        private Label label6;
        private ComboBox Combo_Trigger_Style;
        private Label label5;
        private Panel panel16;
        private PictureBox DOWNPIC;
        private PictureBox UPPIC;
        private PictureBox LED_GRAY;
        private PictureBox LED_GREEN;
        private GroupBox groupBox3;
        private Label label28;
        private Label label30;
        private ComboBox combo_Sa;
        private Label label31;
        private Panel panel34;
        private GroupBox Display_Status_log;
        private ComboBox combo_Power_log;
        private CheckBox Check_Power_log;
        private TrackBar trackBar_Power_log;
        private ComboBox combo_Voltage_log;
        private CheckBox Check_Voltage_log;
        private ComboBox combo_Current_log;
        private CheckBox Check_Current_log;
        private Label label32;
        private ComboBox combo_Time_log;
        private TrackBar trackBar_Time_log;
        private TrackBar trackBar_Current_log;
        private TrackBar trackBar_Voltage_log;
        private Label label17;
        private Label label_size;
        private TextBox textBox_path;
        private Button button2;
        private Timer LOG_TIM;
        private Label label_Cur_log;
        private Label label_window_log;
        private Label label_window;
        internal ToolStripButton Menu_stats;
        private PictureBox LED_Rotate;
        private ToolStripSplitButton Meun_Tool;
        private ToolStripMenuItem Menu_Tool_Batt;
        private Label label18;
        private PictureBox LED_Red;
        public static Label Label_Power_log;
        public static Label Label_Voltage_log;
        public static Label Label_Current_log;
        public static Chart Main_Chart_log;
        public static Label Label_Power;
        public static Label Label_Voltage;
        public static Label Label_Current;
        public static Chart Main_Chart;

        /// <summary>
        /// Order matters here. Controls are created first and settings are loaded next. Registry
        /// values then override the language, curve styles and refresh rate. Only after that are
        /// the combo handlers replayed and Measure_Data_Init run, so each step sees the state left
        /// by the steps before it.
        /// </summary>
        public MainForm()
        {
            // The window starts fully transparent while the loading window is on screen.
            Opacity = 0;
            Start_Form.Show();
            InitializeComponent();
            // Application.StartupPath is the executable's folder, so only an ini.psset stored
            // beside the program is loaded, whatever the working folder is.
            if (File.Exists(Application.StartupPath + "\\ini.psset"))
            {
                Open_set_file(Application.StartupPath + "\\ini.psset");
                ref_setting();
            }
            else
            {
                // Interface_Default runs once before the helper is launched and again after it,
                // followed by ref_setting; Start does not wait, so the second call can run while
                // the helper is still open.
                Interface_Default();
                // Only the helper in the program's own folder is run, never one that lies in the
                // working folder.
                string exefile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup_wizarder.exe");
                if (File.Exists(exefile))
                {
                    // The "runas" verb asks Windows to start the helper elevated, which can show a
                    // UAC prompt. Start returns without waiting for the helper to finish; a
                    // declined prompt throws, and the window then opens without the helper.
                    Process pro = new Process {StartInfo = {FileName = exefile, Verb = "runas"}};
                    try
                    {
                        pro.Start();
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }
                Interface_Default();
                ref_setting();
            }
            Menu_FA.Visible = false;
            // If Read_Reg gives null, Convert yields 0; a stored value that is not a number in
            // 0..65535 makes Convert throw, and construction fails.
            PT_Config.Lang_Value = Convert.ToUInt16(RegeditKey.Read_Reg("Language"));
            Language_Update(PT_Config.Lang_Value);
            // Only the value 1 ticks Simplified Chinese; every other value ticks English, and this
            // constructor leaves the Japanese item unticked in both branches.
            if (PT_Config.Lang_Value == 1)
            {
                Menu_Language_SCh.Checked = true;
                Menu_Language_English.Checked = false;
                Menu_Language_Jap.Checked = false;
            }
            else
            {
                Menu_Language_SCh.Checked = false;
                Menu_Language_English.Checked = true;
                Menu_Language_Jap.Checked = false;
            }
            // Each of these values is checked below before use, so an entry that is missing and
            // converts to 0 falls back to a default instead of drawing an invisible or zero-width
            // curve.
            PT_Config.Cur_Curve_Para.Width = Convert.ToUInt16(RegeditKey.Read_Reg("CurrentW"));
            PT_Config.Vol_Curve_Para.Width = Convert.ToUInt16(RegeditKey.Read_Reg("VoltageW"));
            PT_Config.Pwr_Curve_Para.Width = Convert.ToUInt16(RegeditKey.Read_Reg("PowerW"));
            PT_Config.Cur_Curve_Para.Color = Convert.ToInt32(RegeditKey.Read_Reg("CurrentC"));
            PT_Config.Vol_Curve_Para.Color = Convert.ToInt32(RegeditKey.Read_Reg("VoltageC"));
            PT_Config.Pwr_Curve_Para.Color = Convert.ToInt32(RegeditKey.Read_Reg("PowerC"));
            PT_Config.refresh_rate = Convert.ToInt32(RegeditKey.Read_Reg("RefreshRate"));
            // Widths outside 1..3 become 2; for example, a stored 0 or 5 draws a 2-pixel line.
            if (PT_Config.Cur_Curve_Para.Width > 3 || PT_Config.Cur_Curve_Para.Width <= 0)
            {
                PT_Config.Cur_Curve_Para.Width = 2;
            }
            if (PT_Config.Vol_Curve_Para.Width > 3 || PT_Config.Vol_Curve_Para.Width <= 0)
            {
                PT_Config.Vol_Curve_Para.Width = 2;
            }
            if (PT_Config.Pwr_Curve_Para.Width > 3 || PT_Config.Pwr_Curve_Para.Width <= 0)
            {
                PT_Config.Pwr_Curve_Para.Width = 2;
            }
            // refresh_rate is kept in 1..5 with a default of 3, because the cycle formulas below
            // assume that range.
            if (PT_Config.refresh_rate > 5 || PT_Config.refresh_rate <= 0)
            {
                PT_Config.refresh_rate = 3;
            }
            // An ARGB value of 0 is fully transparent black, so 0 is treated as unset and replaced
            // with a visible default for each curve.
            if (PT_Config.Vol_Curve_Para.Color == 0)
                PT_Config.Vol_Curve_Para.Color = Color.Yellow.ToArgb();
            if (PT_Config.Cur_Curve_Para.Color == 0)
                PT_Config.Cur_Curve_Para.Color = Color.LightSkyBlue.ToArgb();
            if (PT_Config.Pwr_Curve_Para.Color == 0)
                PT_Config.Pwr_Curve_Para.Color = Color.WhiteSmoke.ToArgb();
            // Each cycle grows linearly with refresh_rate. At rate 1 the three values are 500, 300
            // and 200; at the default 3 they are 800, 700 and 600; at 5 they are 1100, 1100 and
            // 1000, all well within ushort.
            PT_Config.Get_Cycle_Analizer_25k = (ushort)(500 + 150 * (PT_Config.refresh_rate - 1));
            PT_Config.Get_Cycle_Analizer_50k = (ushort)(300 + 200 * (PT_Config.refresh_rate - 1));
            PT_Config.Get_Cycle_Analizer_100k = (ushort)(200 + 200 * (PT_Config.refresh_rate - 1));
            // Series 0, 1 and 2 are voltage, current and power on both the live chart and the log
            // chart, and each label takes its curve's colour; these static charts and labels must
            // already hold controls by this point.
            Main_Chart.Series[0].Color = Color.FromArgb(PT_Config.Vol_Curve_Para.Color);
            Label_Voltage.ForeColor = Color.FromArgb(PT_Config.Vol_Curve_Para.Color);
            Main_Chart.Series[0].BorderWidth = PT_Config.Vol_Curve_Para.Width;
            Main_Chart_log.Series[0].Color = Color.FromArgb(PT_Config.Vol_Curve_Para.Color);
            Label_Voltage_log.ForeColor = Color.FromArgb(PT_Config.Vol_Curve_Para.Color);
            Main_Chart_log.Series[0].BorderWidth = PT_Config.Vol_Curve_Para.Width;
            Main_Chart.Series[1].Color = Color.FromArgb(PT_Config.Cur_Curve_Para.Color);
            Label_Current.ForeColor = Color.FromArgb(PT_Config.Cur_Curve_Para.Color);
            Main_Chart.Series[1].BorderWidth = PT_Config.Cur_Curve_Para.Width;
            Main_Chart_log.Series[1].Color = Color.FromArgb(PT_Config.Cur_Curve_Para.Color);
            Label_Current_log.ForeColor = Color.FromArgb(PT_Config.Cur_Curve_Para.Color);
            Main_Chart_log.Series[1].BorderWidth = PT_Config.Cur_Curve_Para.Width;
            Main_Chart.Series[2].Color = Color.FromArgb(PT_Config.Pwr_Curve_Para.Color);
            Label_Power.ForeColor = Color.FromArgb(PT_Config.Pwr_Curve_Para.Color);
            Main_Chart.Series[2].BorderWidth = PT_Config.Pwr_Curve_Para.Width;
            Main_Chart_log.Series[2].Color = Color.FromArgb(PT_Config.Pwr_Curve_Para.Color);
            Label_Power_log.ForeColor = Color.FromArgb(PT_Config.Pwr_Curve_Para.Color);
            Main_Chart_log.Series[2].BorderWidth = PT_Config.Pwr_Curve_Para.Width;
            for (int i = 0; i < RX_data_buff.Length; i++)
            {
                RX_data_buff[i] = 0x00;
            }
            // The live X axis spans 0..1000 in steps of 100, giving ten grid divisions.
            Main_Chart.ChartAreas[0].AxisX.Minimum = 0;
            Main_Chart.ChartAreas[0].AxisX.Maximum = 1000;
            Main_Chart.ChartAreas[0].AxisX.Interval = 100;
            // The selection handlers are replayed with a null sender and null arguments to apply
            // the loaded combo choices, so they must not use either parameter.
            combo_Time_SelectedIndexChanged(null,null);
            combo_Current_SelectedIndexChanged(null,null);
            combo_Voltage_SelectedIndexChanged(null,null);
            Combo_Trigger_Sig_SelectedIndexChanged(null,null);
            Combo_Trigger_Updown_SelectedIndexChanged(null,null);
            Combo_Trigger_Style_SelectedIndexChanged(null,null);
            // The wheel handlers are attached in code; button4 and panel22 share one handler, and
            // chart2 shares one with Main_Chart_log, so the wheel acts the same over either member
            // of a pair.
            button4.MouseWheel += button4_MouseWheel;
            panel22.MouseWheel += button4_MouseWheel;
            chart2.MouseWheel += Main_Chart_log_MouseWheel;
            Main_Chart_log.MouseWheel += Main_Chart_log_MouseWheel;
            chart_Cur.MouseWheel += chart_Cur_MouseWheel;
            chart_Vol.MouseWheel += chart_Vol_MouseWheel;
            chart_Pwr.MouseWheel += chart_Pwr_MouseWheel;
            Main_Chart.MouseWheel += Main_Chart_MouseWheel;
            // Runs only after the settings, the combo handlers and the wheel handlers are in
            // place.
            Measure_Data_Init();
        }

        /// <summary>
        /// Each call shifts the previous batch down and reads a new one, so after two calls bytes
        /// 0–39999 hold the first batch and 40000–79999 hold the second; a failed read does not
        /// stop the loop.
        /// </summary>
        private void Receive_data_loop()
        {
            // Receives the one-byte reply to the trigger command.
            byte[] data_cache = new byte[2];
            // Only used in the failure path, where it is replaced according to Time_Div_Para
            // before being sent.
            byte Trigger_Div = 10;
            // Copies bytes 40000–79999 down to 0–39999. The upper half is not cleared first, so
            // any slot the driver does not write below keeps the bytes it held on the previous
            // call.
            for (int i = 0; i < 40000; i++)
            {
                RX_data_buff[i] = RX_data_buff[i + 40000];
            }
            // Packet i (0..9) goes to offset 40000 + i * 4000. Each read asks for 4002 bytes, so a
            // packet's last two bytes land on the start of the next slot and are overwritten by
            // the next read.
            for (byte i = 0; i < 10; i++)
            {
                // The loop counter i is passed as the single write byte with command 0x01, so the
                // device is told which of the ten packets is being requested.
                if (Get_PT_Data(0x81, 0x01, 0x01, 1, ref i, ref RX_data_buff[i * 4000 + 40000], 4000 + 2, 20) == 4002)
                {
                    USB_Conn_Status=1;
                }
                else
                {
                     // On any other byte count the link is marked lost, the device is reset and
                     // Get_SN runs before the trigger divider is resent; the loop then moves to
                     // the next packet without retrying this one.
                     USB_Conn_Status=0;
                     Reset_USB(0x7BC7, 0x59D9);
                    Get_SN();
                    // Time_Div_Para 0 to 3 map to 10, 4 maps to 20, 5 maps to 40, and any other
                    // value maps to 100; for example, a setting of 5 sends 40.
                    switch (Set_Parameter.Time_Div_Para)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            Trigger_Div=10;
                            break;
                        case 4:
                            Trigger_Div=20;
                            break;
                        case 5:
                            Trigger_Div=40;
                            break;
                        case 9:
                        default:
                            Trigger_Div=100;
                            break;
                    }
                    // Only a one-byte reply restores the connected status; otherwise
                    // USB_Conn_Status stays 0 until a later packet read in this or another call
                    // returns 4002.
                    if(Get_PT_Data(0x81, 0x01, 0x02, 1, ref Trigger_Div, ref data_cache[0], 1, 20) == 1)
                    {
                        USB_Conn_Status=1;
                    }
                }
            }
            // Set to 10, the number of packets read per call, after every call whether or not the
            // reads succeeded.
            Display_Pack_index = 10;
        }
    }
}
