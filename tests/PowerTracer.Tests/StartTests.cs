using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PowerTracer.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_shows_the_splash_then_the_window_with_defaults_and_runs_the_setup_helper()
        {
            App.Plug("3300 0.25");
            string log = Path.Combine(Environment.CurrentDirectory, "setup_wizarder.log");
            File.Delete(log);
            MainForm form = App.Start(false);
            Form splash = App.Get<Form>(form, "Start_Form");
            Assert.True(splash.Visible);
            Assert.Equal(3, App.Ctl<ComboBox>(form, "combo_Time").SelectedIndex);
            Assert.False(App.Get<bool>(form, "Test_Mode"));
            Assert.True(App.Until(() => splash.IsDisposed && form.Opacity == 1, 5000));
            Assert.True(App.Until(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 10000));
            Assert.Equal(new[] { "setup_driver.bat", "set_limit.bat" }, File.ReadAllLines(log));
            App.Quit(form);
        }
    }
}
