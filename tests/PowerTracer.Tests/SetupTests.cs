/*
 * Runs a copy of the setup helper under mono from a fresh temporary folder while the working
 * folder is another fresh one, then reads the log its scripts write into the working folder. The
 * helper must find both scripts beside itself, not in the working folder, and must run the driver
 * setup before the limit script.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PowerTracer.Tests
{
    public class SetupTests
    {
        [Fact]
        public void The_setup_helper_runs_the_driver_setup_then_the_limit_script_from_its_own_folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "PowerScope_Driver"));
            Directory.CreateDirectory(work);
            foreach (string file in new[] { "setup_wizarder.exe", "set_limit.bat", "PowerScope_Driver/setup_driver.bat" })
                File.Copy(Path.Combine(App.Build, file), Path.Combine(folder, file));
            // Launched from another folder; the scripts log into that working folder.
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(folder, "setup_wizarder.exe")) { WorkingDirectory = work, UseShellExecute = false };
            using (Process helper = Process.Start(start))
                Assert.True(helper.WaitForExit(20000));
            Assert.Equal(new[] { "setup_driver.bat", "set_limit.bat" }, File.ReadAllLines(Path.Combine(work, "setup_wizarder.log")));
        }
    }
}
