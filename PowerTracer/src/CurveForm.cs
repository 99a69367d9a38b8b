/*
 * Edits the three curve styles and the refresh rate in a modal dialog. The constructor copies the
 * current PT_Config values into the controls, and each colour button holds its chosen colour as
 * its own BackColor. OK copies everything back into PT_Config, stores each value as text under its
 * own registry name, and then restyles both live charts through Apply. Only button_OK_Click
 * writes, so Cancel or closing the window leaves PT_Config, the registry and the charts unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PowerTracer_Reg;

namespace PowerTracer
{
    /// <summary>
    /// Width and colour of the voltage, current and power curves, and the logger's refresh rate.
    /// OK keeps them in PT_Config and the registry and applies them to both charts.
    /// </summary>
    public class CurveForm : Form
    {
        private Label label_Voltage;
        private Label label_Current;
        private Label label_Power;
        private Label label_Refresh;
        private ComboBox combo_VoltageW;
        private ComboBox combo_CurrentW;
        private ComboBox combo_PowerW;
        private ComboBox combo_Refresh;
        private Button button_VoltageC;
        private Button button_CurrentC;
        private Button button_PowerC;
        private Button button_OK;
        private Button button_Cancel;

        public CurveForm()
        {
            InitializeComponent();
            // The width lists hold 1 to 3 and the rate list holds 1 to 5, in order, so a stored
            // value v selects index v - 1. A stored value outside those ranges makes the
            // SelectedIndex setter throw.
            combo_VoltageW.SelectedIndex = PT_Config.Vol_Curve_Para.Width - 1;
            combo_CurrentW.SelectedIndex = PT_Config.Cur_Curve_Para.Width - 1;
            combo_PowerW.SelectedIndex = PT_Config.Pwr_Curve_Para.Width - 1;
            combo_Refresh.SelectedIndex = PT_Config.refresh_rate - 1;
            // Colours are kept as 32-bit ARGB integers: FromArgb reads them here, and ToArgb in
            // button_OK_Click produces them.
            button_VoltageC.BackColor = Color.FromArgb(PT_Config.Vol_Curve_Para.Color);
            button_CurrentC.BackColor = Color.FromArgb(PT_Config.Cur_Curve_Para.Color);
            button_PowerC.BackColor = Color.FromArgb(PT_Config.Pwr_Curve_Para.Color);
        }

        private void InitializeComponent()
        {
            label_Voltage = new Label();
            label_Current = new Label();
            label_Power = new Label();
            label_Refresh = new Label();
            combo_VoltageW = new ComboBox();
            combo_CurrentW = new ComboBox();
            combo_PowerW = new ComboBox();
            combo_Refresh = new ComboBox();
            button_VoltageC = new Button();
            button_CurrentC = new Button();
            button_PowerC = new Button();
            button_OK = new Button();
            button_Cancel = new Button();
            SuspendLayout();
            label_Voltage.Location = new Point(16, 20);
            label_Voltage.Size = new Size(90, 24);
            label_Voltage.Text = "Voltage";
            label_Current.Location = new Point(16, 56);
            label_Current.Size = new Size(90, 24);
            label_Current.Text = "Current";
            label_Power.Location = new Point(16, 92);
            label_Power.Size = new Size(90, 24);
            label_Power.Text = "Power";
            label_Refresh.Location = new Point(16, 128);
            label_Refresh.Size = new Size(90, 24);
            label_Refresh.Text = "Refresh rate";
            combo_VoltageW.Location = new Point(110, 16);
            combo_CurrentW.Location = new Point(110, 52);
            combo_PowerW.Location = new Point(110, 88);
            foreach (ComboBox combo in new ComboBox[] { combo_VoltageW, combo_CurrentW, combo_PowerW })
            {
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
                combo.Items.AddRange(new object[] { "1", "2", "3" });
                combo.Size = new Size(60, 24);
            }
            combo_Refresh.DropDownStyle = ComboBoxStyle.DropDownList;
            combo_Refresh.Items.AddRange(new object[] { "1", "2", "3", "4", "5" });
            combo_Refresh.Location = new Point(110, 124);
            combo_Refresh.Size = new Size(60, 24);
            button_VoltageC.Location = new Point(190, 16);
            button_CurrentC.Location = new Point(190, 52);
            button_PowerC.Location = new Point(190, 88);
            foreach (Button button in new Button[] { button_VoltageC, button_CurrentC, button_PowerC })
            {
                button.FlatStyle = FlatStyle.Flat;
                button.Size = new Size(60, 24);
                button.Click += Color_Click;
            }
            button_OK.DialogResult = DialogResult.OK;
            button_OK.Location = new Point(90, 170);
            button_OK.Size = new Size(80, 28);
            button_OK.Text = "OK";
            button_OK.Click += button_OK_Click;
            button_Cancel.DialogResult = DialogResult.Cancel;
            button_Cancel.Location = new Point(180, 170);
            button_Cancel.Size = new Size(80, 28);
            button_Cancel.Text = "Cancel";
            AcceptButton = button_OK;
            CancelButton = button_Cancel;
            ClientSize = new Size(272, 212);
            Controls.AddRange(new Control[] { label_Voltage, label_Current, label_Power, label_Refresh, combo_VoltageW,
                combo_CurrentW, combo_PowerW, combo_Refresh, button_VoltageC, button_CurrentC, button_PowerC, button_OK, button_Cancel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CurveForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = Language.quxianxianshi_str[PT_Config.Lang_Value];
            ResumeLayout(false);
        }

        private void Color_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // The picker opens on the button's current colour. Cancelling it leaves the button,
            // and so the value OK will save, unchanged.
            ColorDialog dialog = new ColorDialog();
            dialog.Color = button.BackColor;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                button.BackColor = dialog.Color;
            }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // This reverses the constructor's mapping: width index 2 becomes width 3, and refresh
            // index 0 becomes rate 1.
            PT_Config.Vol_Curve_Para.Width = (UInt16)(combo_VoltageW.SelectedIndex + 1);
            PT_Config.Cur_Curve_Para.Width = (UInt16)(combo_CurrentW.SelectedIndex + 1);
            PT_Config.Pwr_Curve_Para.Width = (UInt16)(combo_PowerW.SelectedIndex + 1);
            PT_Config.Vol_Curve_Para.Color = button_VoltageC.BackColor.ToArgb();
            PT_Config.Cur_Curve_Para.Color = button_CurrentC.BackColor.ToArgb();
            PT_Config.Pwr_Curve_Para.Color = button_PowerC.BackColor.ToArgb();
            PT_Config.refresh_rate = combo_Refresh.SelectedIndex + 1;
            // Values are written as decimal strings, and colours as signed ARGB integers; opaque
            // red, for example, is stored as -65536.
            RegeditKey.Write_Reg("VoltageW", PT_Config.Vol_Curve_Para.Width.ToString());
            RegeditKey.Write_Reg("CurrentW", PT_Config.Cur_Curve_Para.Width.ToString());
            RegeditKey.Write_Reg("PowerW", PT_Config.Pwr_Curve_Para.Width.ToString());
            RegeditKey.Write_Reg("VoltageC", PT_Config.Vol_Curve_Para.Color.ToString());
            RegeditKey.Write_Reg("CurrentC", PT_Config.Cur_Curve_Para.Color.ToString());
            RegeditKey.Write_Reg("PowerC", PT_Config.Pwr_Curve_Para.Color.ToString());
            RegeditKey.Write_Reg("RefreshRate", PT_Config.refresh_rate.ToString());
            // Series 0 is voltage, 1 current and 2 power on both charts, as the MainForm
            // constructor sets them at start.
            Apply(0, PT_Config.Vol_Curve_Para, MainForm.Label_Voltage, MainForm.Label_Voltage_log);
            Apply(1, PT_Config.Cur_Curve_Para, MainForm.Label_Current, MainForm.Label_Current_log);
            Apply(2, PT_Config.Pwr_Curve_Para, MainForm.Label_Power, MainForm.Label_Power_log);
        }

        /// <summary>
        /// Gives one series index on Main_Chart and on Main_Chart_log the same colour and width. It
        /// also tints the matching caption label on each view, so the live and logger displays stay
        /// alike.
        /// </summary>
        private static void Apply(int series, CURVE_PARA para, Label label, Label label_log)
        {
            MainForm.Main_Chart.Series[series].Color = Color.FromArgb(para.Color);
            MainForm.Main_Chart.Series[series].BorderWidth = para.Width;
            MainForm.Main_Chart_log.Series[series].Color = Color.FromArgb(para.Color);
            MainForm.Main_Chart_log.Series[series].BorderWidth = para.Width;
            label.ForeColor = Color.FromArgb(para.Color);
            label_log.ForeColor = Color.FromArgb(para.Color);
        }
    }
}
