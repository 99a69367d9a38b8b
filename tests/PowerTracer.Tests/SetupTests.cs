using System.Diagnostics;
using System.IO;
using Xunit;

namespace PowerTracer.Tests
{
    public class SetupTests
    {
        [Fact]
        public void The_setup_helper_runs_the_driver_setup_then_the_limit_script_from_its_working_folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "PowerScope_Driver"));
            foreach (string file in new[] { "setup_wizarder.exe", "set_limit.bat", "PowerScope_Driver/setup_driver.bat" })
                File.Copy(Path.Combine(App.Build, file), Path.Combine(folder, file));
            ProcessStartInfo start = new ProcessStartInfo("mono", "setup_wizarder.exe") { WorkingDirectory = folder, UseShellExecute = false };
            using (Process helper = Process.Start(start))
                Assert.True(helper.WaitForExit(20000));
            Assert.Equal(new[] { "setup_driver.bat", "set_limit.bat" }, File.ReadAllLines(Path.Combine(folder, "setup_wizarder.log")));
        }
    }
}
