using System;
using System.Diagnostics;

namespace setup_wizarder {
    class Program {
        static void Main(string[] args) {
            // Resolved from the helper's own folder, where the driver package lies, so launching
            // it from elsewhere still finds the scripts.
            String folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            String path = folder;
            path+="\\PowerScope_Driver\\setup_driver.bat";
            System.Diagnostics.Process proc = new Process();

            proc.StartInfo.FileName = path;
            // runas needs shell execution, which .NET Framework enables by default.
            proc.StartInfo.Verb = "runas";
            // A declined elevation prompt throws; the setup is then reported as cancelled.
            try {
                proc.Start();
            } catch (System.ComponentModel.Win32Exception) {
                Console.WriteLine("Driver setup cancelled.");
                return;
            }
            // Waiting keeps the limit script from starting before driver setup ends.
            proc.WaitForExit();


           
            path = folder;
            path+="\\set_limit.bat";

            proc.StartInfo.FileName = path;
            proc.StartInfo.Verb = "runas";
            try {
                proc.Start();
            } catch (System.ComponentModel.Win32Exception) {
                Console.WriteLine("Driver setup cancelled.");
                return;
            }
            proc.WaitForExit();

            Process.GetCurrentProcess().Kill();
        }
    }
}
