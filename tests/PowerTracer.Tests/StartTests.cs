/*
 * Starts the window under several conditions and checks what it loads and shows: the splash and
 * default controls, a setup helper that cannot start, settings saved to ini.psset on close and
 * read by the next MainForm, settings saved and loaded through the menus, a broken settings file,
 * and the language kept in the registry. Each test plugs the meter first and quits every window it
 * opens.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PowerTracer_Reg;
using Xunit;

namespace PowerTracer.Tests
{
    /// <summary>
    /// The start, the settings files and the language.
    /// </summary>
    public class StartTests
    {
        static string Tip(MainForm form)
        {
            return App.Ctl<ToolStripStatusLabel>(form, "TIP1").Text;
        }

        [Fact]
        public void Start_shows_the_splash_then_the_window_with_defaults_and_runs_the_setup_helper()
        {
            App.Plug("4000 0.25");
            // Started from a folder without the helper: the one beside the program runs, and its
            // scripts log into the working folder.
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(work);
            string log = Path.Combine(work, "setup_wizarder.log");
            string folder = Environment.CurrentDirectory;
            // The working folder is changed only around Start, so the helper must be found beside
            // the program, and later tests see the old folder again.
            Environment.CurrentDirectory = work;
            MainForm form = App.Start(false);
            Environment.CurrentDirectory = folder;
            Form splash = App.Get<Form>(form, "Start_Form");
            Assert.True(splash.Visible);
            Assert.Equal(3, App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex);
            Assert.False(App.Get<bool>(form, "Test_Mode"));
            Assert.Equal(Path.Combine(App.Folder, "Data"), App.Ctl<TextBox>(form, "textBox_path").Text.Replace('\\', '/'));
            // The splash closes on its own and the window reaches full opacity within 5000 ms.
            Assert.True(App.Until(() => splash.IsDisposed && form.Opacity == 1, 5000));
            // The helper runs apart from the window, so the log is polled until both script lines
            // are in.
            Assert.True(App.Until(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 10000));
            Assert.Equal(new[] { "setup_driver.bat", "set_limit.bat" }, File.ReadAllLines(log));
            App.Quit(form);
        }

        [Fact]
        public void A_setup_helper_that_will_not_start_still_lets_the_window_open()
        {
            string helper = Path.Combine(App.Build, "setup_wizarder.exe");
            // The real helper is moved aside and put back in finally, so later tests that start
            // the window still find it.
            File.Move(helper, helper + ".kept");
            try
            {
                // Not executable: Start throws as it does when the elevation prompt is declined.
                File.WriteAllText(helper, "not a program");
                App.Plug("4000 0.25");
                MainForm form = App.Start();
                Assert.Equal("Connected", Tip(form));
                App.Quit(form);
            }
            finally
            {
                File.Delete(helper);
                File.Move(helper + ".kept", helper);
            }
        }

        [Fact]
        public void Closing_saves_ini_psset_and_the_next_start_loads_it()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Call(form, "Menu_Logger_Click", null, EventArgs.Empty);
            App.Ctl<ComboBox>(form, "combo_Time_log").SelectedIndex = 2;
            App.Ctl<CheckBox>(form, "Check_Power").Checked = false;
            // The closing handler writes ini.psset into App.Folder; the next MainForm's
            // constructor reads it back, giving logger mode, tab 1, log time base index 2 shown as
            // 40ms/Div and the unchecked power box.
            App.Call(form, "MainForm_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));
            App.Quit(form);
            Assert.True(File.Exists(Path.Combine(App.Folder, "ini.psset")));

            MainForm next = new MainForm();
            Assert.True(App.Get<bool>(next, "Test_Mode"));
            Assert.Equal(1, App.Ctl<TabControl>(next, "tabControl_mode").SelectedIndex);
            Assert.Equal(2, App.Ctl<ComboBox>(next, "combo_Time_log").SelectedIndex);
            Assert.Equal("40ms/Div", App.Ctl<Label>(next, "label_Time_log").Text);
            Assert.False(App.Ctl<CheckBox>(next, "Check_Power").Checked);
            App.Quit(next);
        }

        [Fact]
        public void A_saved_settings_file_loads_back_each_curve_box_as_it_was()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            string file = App.Temp(".psset");
            CheckBox current = App.Ctl<CheckBox>(form, "Check_Current");
            CheckBox voltage = App.Ctl<CheckBox>(form, "Check_Voltage");
            CheckBox current_log = App.Ctl<CheckBox>(form, "Check_Current_log");
            CheckBox voltage_log = App.Ctl<CheckBox>(form, "Check_Voltage_log");
            // The four boxes are set to differ, so the load must restore each one on its own.
            current.Checked = false;
            current_log.Checked = false;
            App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex = 5;
            App.Ctl<ComboBox>(form, "combo_Sa").SelectedIndex = 4;
            App.Answer(App.FileName(file));
            App.Call(form, "Menu_SaveSetting_Click", null, EventArgs.Empty);
            Assert.Equal("Config saved", Tip(form));

            // Changing them after the save makes the load's effect visible.
            current.Checked = true;
            current_log.Checked = true;
            App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex = 1;
            App.Answer(App.FileName(file));
            App.Call(form, "Meun_Loadsetting_Click", null, EventArgs.Empty);
            Assert.Equal("Config loaded", Tip(form));
            Assert.False(current.Checked);
            Assert.True(voltage.Checked);
            Assert.False(current_log.Checked);
            Assert.True(voltage_log.Checked);
            Assert.Equal(5, App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex);
            // Sample rate index 4 loads back as 500.
            Assert.Equal(500, App.Member<int>(form, "Data_Attributs", "Sample_Rate"));
            App.Quit(form);
        }

        [Fact]
        public void A_broken_settings_file_restores_the_defaults_with_a_warning()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex = 6;
            string file = App.Temp(".psset");
            // The second line is not a number, so the whole file is rejected.
            File.WriteAllText(file, "5\nnot a number\n");
            Func<string> warning = App.FileThenMessage(file);
            App.Call(form, "Meun_Loadsetting_Click", null, EventArgs.Empty);
            // The captured message matches form.Text, and the time base goes from 6 back to the
            // default 3.
            Assert.Equal(form.Text, warning());
            Assert.Equal(3, App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex);
            App.Quit(form);
        }

        [Fact]
        public void The_language_switches_and_is_kept_for_the_next_start()
        {
            App.Plug("4000 0.25");
            MainForm form = App.Start();
            try
            {
                App.Call(form, "Menu_Language_SCh_Click", null, EventArgs.Empty);
                Assert.Equal("开始", App.Ctl<ToolStripButton>(form, "Menu_Start").Text);
                // Simplified Chinese is stored as "1" under the Language key.
                Assert.Equal("1", RegeditKey.Read_Reg("Language"));
                App.Quit(form);

                // A new start reads the key, so the menu check, button text and status come up in
                // Chinese.
                form = App.Start();
                Assert.True(App.Ctl<ToolStripMenuItem>(form, "Menu_Language_SCh").Checked);
                Assert.Equal("停止", App.Ctl<ToolStripButton>(form, "Menu_Stop").Text);
                Assert.Equal("已连接", Tip(form));

                App.Call(form, "Menu_Language_English_Click", null, EventArgs.Empty);
                Assert.Equal("Start", App.Ctl<ToolStripButton>(form, "Menu_Start").Text);
                Assert.Equal("Current", App.Ctl<Label>(form, "label10").Text);
            }
            finally
            {
                // The key and PT_Config.Lang_Value go back to English, 0, even when an assert
                // fails, so other tests see English text.
                RegeditKey.Write_Reg("Language", "0");
                PT_Config.Lang_Value = 0;
                App.Quit(form);
            }
        }
    }
}
