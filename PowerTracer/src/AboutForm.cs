/*
 * A fixed-size About dialog that opens centred on its parent. Its OK button, which Enter also
 * presses, closes it with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;
using PowerTracer;

namespace PowerScope
{
    /// <summary>
    /// Program version, and the serial and firmware version of the meter that Get_SN read last.
    /// </summary>
    public class AboutForm : Form
    {
        private Label label_Name;
        private Label label_Info;
        private Button button_OK;

        public AboutForm()
        {
            InitializeComponent();
            // The text is built once, here, so a serial number or firmware version read while the
            // dialog is open appears only the next time it is opened.
            label_Info.Text = "Version " + Application.ProductVersion
                + "\nSerial number: " + PT_Config.My_SN
                + "\nFirmware: " + MainForm.Version_str;
        }

        private void InitializeComponent()
        {
            label_Name = new Label();
            label_Info = new Label();
            button_OK = new Button();
            SuspendLayout();
            label_Name.Font = new Font("Microsoft Sans Serif", 14f, FontStyle.Bold);
            label_Name.Location = new Point(20, 16);
            label_Name.Name = "label_Name";
            label_Name.Size = new Size(300, 30);
            label_Name.Text = "PowerTracer";
            label_Info.Location = new Point(20, 56);
            label_Info.Name = "label_Info";
            label_Info.Size = new Size(300, 60);
            button_OK.DialogResult = DialogResult.OK;
            button_OK.Location = new Point(240, 124);
            button_OK.Name = "button_OK";
            button_OK.Size = new Size(80, 28);
            button_OK.Text = "OK";
            AcceptButton = button_OK;
            ClientSize = new Size(340, 166);
            Controls.Add(label_Name);
            Controls.Add(label_Info);
            Controls.Add(button_OK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = Language.guanyu_str[PT_Config.Lang_Value];
            ResumeLayout(false);
        }
    }
}
