/*
 * Handles the logged-data chart view of the main form: cursor shape on mouse enter, up and leave;
 * a toggle for statistics labels laid over both charts; mouse-wheel stepping through the scale
 * combo boxes; and opening a data file after checking its signature. While Test_status_log is -1
 * the cursor handlers fall back to the default cursor, and a successful open sets it to 0. Most
 * handlers finish by calling Chart_log_update, which redraws from shared form state such as
 * Stats_Display, Data_Attributs and Display_Chart_Attributs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace PowerTracer
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private void chart2_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // At -1, the value replaced by 0 after a successful open, the drag flag is left alone
            // and the default cursor is restored.
            if (Test_status_log == -1)
            {
                chart2.Cursor = Cursors.Default;
                return;
            }
            // Ends the drag. The custom cursor loads only if the file exists in the working
            // directory; otherwise the current cursor stays.
            Chart2_move_log = false;
            if (File.Exists("hand_1.cur"))
                chart2.Cursor = new Cursor("hand_1.cur");
        }

        /// <summary>
        /// All three series checkboxes just redraw the log chart through Chart_log_update.
        /// </summary>
        private void Check_Current_log_CheckedChanged(object sender, System.EventArgs e)
        {
            Chart_log_update();
        }

        private void Check_Voltage_log_CheckedChanged(object sender, System.EventArgs e)
        {
            Chart_log_update();
        }

        private void Check_Power_log_CheckedChanged(object sender, System.EventArgs e)
        {
            Chart_log_update();
        }

        private void Menu_stats_Click(object sender, System.EventArgs e)
        {
            // Turning off only hides both labels and restores the menu colours; the redraw happens
            // only when turning on.
            if (Stats_Display)
            {
                Stats_Display = false;
                label_window.Visible = false;
                label_window_log.Visible = false;
                Menu_stats.BackColor = Color.Transparent;
                Menu_stats.ForeColor = Menu_Device.ForeColor;
                return;
            }
            Stats_Display = true;
            // Parenting each label to its chart makes the Transparent background show the chart
            // beneath rather than the form.
            label_window.Parent = Main_Chart;
            label_window_log.Parent = Main_Chart_log;
            label_window.BackColor = Color.Transparent;
            label_window_log.BackColor = Color.Transparent;
            label_window.Left = 10;
            label_window.Top = 10;
            label_window_log.Left = 10;
            label_window_log.Top = 10;
            label_window.Visible = true;
            label_window_log.Visible = true;
            Menu_stats.BackColor = SystemColors.Highlight;
            Menu_stats.ForeColor = SystemColors.Control;
            Chart_log_update();
        }

        private void Menu_Tool_Batt_Click(object sender, System.EventArgs e)
        {
            // Every click opens a new, modeless Battery window; earlier ones are not reused.
            PowerScope.Battery form = new PowerScope.Battery();
            form.Show();
        }

        private void Main_Chart_log_MouseEnter(object sender, System.EventArgs e)
        {
            if (Test_status_log == -1)
            {
                Main_Chart_log.Cursor = Cursors.Default;
                return;
            }
            // With Cursor_Display off the chart shows a hand (the cursor file if present, else the
            // stock hand); with it on, a crosshair.
            if (Cursor_Display == false)
            {
                if (File.Exists("hand_1.cur"))
                    Main_Chart_log.Cursor = new Cursor("hand_1.cur");
                else Main_Chart_log.Cursor = Cursors.Hand;
            }
            else Main_Chart_log.Cursor = Cursors.Cross;
        }

        private void chart_Cur_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Wheel up lowers the index and wheel down raises it, within 0..28; at either end the
            // event is ignored. Example: index 5 with delta 120 becomes 4. The change handler is
            // then called with null arguments, so it must not use sender or e.
            int delta = e.Delta;
            int i = combo_Current_log.SelectedIndex;
            if (delta > 0)
            {
                if (i > 0) i--;
                else return;
            }
            else
            {
                if (i < 28) i++;
                else return;
            }
            combo_Current_log.SelectedIndex = i;
            combo_Current_log_SelectedIndexChanged(null, null);
        }

        private void Main_Chart_log_MouseLeave(object sender, System.EventArgs e)
        {
            // Moving both chart cursors to the primary screen's width and height in pixels puts
            // them outside the chart area, hiding the crosshair.
            Main_Chart_log.ChartAreas[0].CursorX.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
            Main_Chart_log.ChartAreas[0].CursorY.SetCursorPixelPosition(new PointF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height), true);
            label_Cur.Visible = false;
            label_Cur_log.Visible = false;
        }



        private void Menu_OpenData_Click(object sender, System.EventArgs e)
        {
            // Holds the first three bytes, which must decode as "PSF" in the system default
            // encoding or the file is rejected.
            byte[] Buffer = new byte[3];
            Dia_open_setting.Title = Language.dakaiwenjian_str[PT_Config.Lang_Value];
            Dia_open_setting.FileName = "";
            Dia_open_setting.DefaultExt = "PSF";
            Dia_open_setting.Filter = "PowerScope Data File | *.PSF";
            if (Dia_open_setting.ShowDialog() == DialogResult.OK)
            {
                if (Dia_open_setting.FileName != "")
                {
                    PowerScope_RW.FileRW.Data_buffer_Read(Dia_open_setting.FileName, ref Buffer, 0, 3);
                    if (Encoding.Default.GetString(Buffer) != "PSF")
                    {
                        MessageBox.Show(Language.wenjianshibieshibai_str[PT_Config.Lang_Value], this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    Data_Attributs.File_full_name = Dia_open_setting.FileName;
                    // Cuts the file name off the full path and keeps the trailing separator, e.g.
                    // C:\logs\a.PSF gives C:\logs\.
                    Data_Attributs.Data_Path = Data_Attributs.File_full_name.Substring(0, (Data_Attributs.File_full_name.Length - Path.GetFileName(Data_Attributs.File_full_name).Length));
                    textBox_path.Text = Data_Attributs.Data_Path;
                    label15.Text = Path.GetFileName(Data_Attributs.File_full_name);
                    // Marks a file as loaded and resets the view offset to 0 before redrawing.
                    Test_status_log = 0;
                    Display_Chart_Attributs.Data_offset = 0;
                    Chart_log_update();

                    TIP1.Text = Language.dakaichenggong_str[PT_Config.Lang_Value];
                }
            }
        }

        private void chart_Vol_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int delta = e.Delta;
            int i = combo_Voltage_log.SelectedIndex;
            if (delta > 0)
            {
                if (i > 0) i--;
                else return;
            }
            else
            {
                // Same stepping as the current scale, within 0..11.
                if (i < 11) i++;
                else return;
            }
            combo_Voltage_log.SelectedIndex = i;
            combo_Voltage_log_SelectedIndexChanged(null, null);
        }

        private void chart_Pwr_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int delta = e.Delta;
            int i = combo_Power_log.SelectedIndex;
            if (delta > 0)
            {
                if (i > 0) i--;
                else return;
            }
            else
            {
                // Same stepping, within 0..31.
                if (i < 31) i++;
                else return;
            }
            combo_Power_log.SelectedIndex = i;
            combo_Power_log_SelectedIndexChanged(null, null);
        }
        public static void ShiftArray(double[] array, int shift_count)
        {
            // Shifts left in place: element k receives old element k+shift_count. The last
            // shift_count slots become 0 because the temporary array starts zeroed, e.g. [1,2,3,4]
            // shifted by 1 gives [2,3,4,0]. A count of zero or less leaves the array unchanged.
            if (shift_count > 0)
            {
                double[] old_array = new double[array.Length];
                System.Buffer.BlockCopy(array, shift_count * sizeof(double), old_array, 0, (array.Length - shift_count) * sizeof(double));
                System.Buffer.BlockCopy(old_array, 0, array, 0, array.Length * sizeof(double));
            }
        }
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on explicit disposal; the base call runs in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
