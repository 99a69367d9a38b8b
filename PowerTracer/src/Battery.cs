/*
 * A small dialog that turns a typed battery capacity into a run time. Each press of Calculate, or
 * of Enter, reads the shared average current again and rewrites the result label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PowerTracer;

namespace PowerScope
{
    /// <summary>
    /// Battery life: a capacity in mAh over the average current that MainForm keeps in
    /// PT_Config.Current_Trans.
    /// </summary>
    public class Battery : Form
    {
        private Label label_Capacity;
        private TextBox textBox_Capacity;
        private Button button_Calc;
        private Label label_Result;

        public Battery()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            label_Capacity = new Label();
            textBox_Capacity = new TextBox();
            button_Calc = new Button();
            label_Result = new Label();
            SuspendLayout();
            label_Capacity.Location = new Point(16, 20);
            label_Capacity.Name = "label_Capacity";
            label_Capacity.Size = new Size(130, 24);
            label_Capacity.Text = "Capacity (mAh):";
            textBox_Capacity.Location = new Point(150, 16);
            textBox_Capacity.Name = "textBox_Capacity";
            textBox_Capacity.Size = new Size(90, 24);
            button_Calc.Location = new Point(250, 14);
            button_Calc.Name = "button_Calc";
            button_Calc.Size = new Size(80, 28);
            button_Calc.Text = "Calculate";
            button_Calc.Click += button_Calc_Click;
            label_Result.Location = new Point(16, 56);
            label_Result.Name = "label_Result";
            label_Result.Size = new Size(314, 48);
            AcceptButton = button_Calc;
            ClientSize = new Size(346, 112);
            Controls.AddRange(new Control[] { label_Capacity, textBox_Capacity, button_Calc, label_Result });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Battery";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Language.dianchishoumingjisuan[PT_Config.Lang_Value];
            ResumeLayout(false);
        }

        private void button_Calc_Click(object sender, EventArgs e)
        {
            double capacity;
            // Text that does not parse, zero or a negative capacity only brings up the prompt, so
            // the division below never receives a bad capacity.
            if (!double.TryParse(textBox_Capacity.Text, out capacity) || capacity <= 0)
            {
                label_Result.Text = "Enter the battery capacity in mAh.";
            }
            else if (PT_Config.Current_Trans <= 0)
            {
                label_Result.Text = "No current measured yet: run a test first.";
            }
            else
            {
                // Current_Trans is in amperes, so ×1000 gives mA, and mAh divided by mA gives
                // hours. For example, 2000 mAh at 0.05 A shows 50.000 mA and 40.00 h.
                label_Result.Text = "Average current: " + (PT_Config.Current_Trans * 1000).ToString("0.000") + " mA\nBattery life: "
                    + (capacity / (PT_Config.Current_Trans * 1000)).ToString("0.00") + " h";
            }
        }
    }
}
