/*
 * A calibration dialog. Each Calibrate press sends one request through MainForm.Get_PT_Data and
 * reports success only when that call returns 1. Closing the dialog by Close, Escape or the window
 * frame resets the shared calibration flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PowerTracer
{
    /// <summary>
    /// Self-calibration: with the load removed, Calibrate sends the meter command 3 and shows
    /// whether it acknowledged. The caller set PT_Config.Cal_ON; closing clears it.
    /// </summary>
    public class CalForm : Form
    {
        private Label label_Tip;
        private Label label_Result;
        private Button button_Cal;
        private Button button_Close;

        public CalForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            label_Tip = new Label();
            label_Result = new Label();
            button_Cal = new Button();
            button_Close = new Button();
            SuspendLayout();
            label_Tip.Location = new Point(16, 16);
            label_Tip.Name = "label_Tip";
            label_Tip.Size = new Size(300, 40);
            label_Tip.Text = "Remove the load from the meter, then press Calibrate.";
            label_Result.Location = new Point(16, 60);
            label_Result.Name = "label_Result";
            label_Result.Size = new Size(300, 24);
            button_Cal.Location = new Point(140, 96);
            button_Cal.Name = "button_Cal";
            button_Cal.Size = new Size(84, 28);
            button_Cal.Text = "Calibrate";
            button_Cal.Click += button_Cal_Click;
            button_Close.DialogResult = DialogResult.Cancel;
            button_Close.Location = new Point(232, 96);
            button_Close.Name = "button_Close";
            button_Close.Size = new Size(84, 28);
            button_Close.Text = "Close";
            CancelButton = button_Close;
            ClientSize = new Size(332, 140);
            Controls.AddRange(new Control[] { label_Tip, label_Result, button_Cal, button_Close });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CalForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = Language.zijiaozhun_str[PT_Config.Lang_Value];
            FormClosed += CalForm_FormClosed;
            ResumeLayout(false);
        }

        private void button_Cal_Click(object sender, EventArgs e)
        {
            byte arg = 0;
            byte ack = 0;
            // Any return value other than 1 is reported as no answer. The ack byte is passed to
            // the call, but this handler does not examine it.
            if (MainForm.Get_PT_Data(0x81, 1, 3, 1, ref arg, ref ack, 1, 1000) == 1)
                label_Result.Text = "Calibration done.";
            else
                label_Result.Text = "Calibration failed: the meter did not answer.";
        }

        private void CalForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            PT_Config.Cal_ON = false;
        }
    }
}
