/*
 * A borderless splash window, centred on screen and kept out of the taskbar, holding only a large
 * title label that fills it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PowerTracer
{
    /// <summary>
    /// The splash shown while the main window is built; Start_TIM_Tick closes it.
    /// </summary>
    public class LoadForm : Form
    {
        private Label label_Name;

        public LoadForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            label_Name = new Label();
            SuspendLayout();
            label_Name.Dock = DockStyle.Fill;
            label_Name.Font = new Font("Microsoft Sans Serif", 26f, FontStyle.Bold);
            label_Name.ForeColor = Color.WhiteSmoke;
            label_Name.Name = "label_Name";
            label_Name.Text = "PowerTracer";
            label_Name.TextAlign = ContentAlignment.MiddleCenter;
            BackColor = SystemColors.ControlDarkDark;
            ClientSize = new Size(420, 220);
            Controls.Add(label_Name);
            FormBorderStyle = FormBorderStyle.None;
            Name = "LoadForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PowerTracer";
            ResumeLayout(false);
        }
    }
}
