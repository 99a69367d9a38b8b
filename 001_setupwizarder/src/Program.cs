using System;
using System.Diagnostics;
using System.Windows;

namespace setup_wizarder {
    class Program {
        static void Main(string[] args) {
            // Resolved from the working directory, not the executable's folder, so launching from
            // elsewhere misses the scripts.
            String path = System.IO.Directory.GetCurrentDirectory();
            path+="\\PowerScope_Driver\\setup_driver.bat";
            string args1 = "";
            System.Diagnostics.Process proc = new Process();

            proc.StartInfo.FileName = path;
            proc.StartInfo.Arguments = args1;
            // runas needs shell execution, which .NET Framework enables by default.
            proc.StartInfo.Verb = "runas";
            proc.Start();
            // Waiting keeps the limit script from starting before driver setup ends.
            proc.WaitForExit();


           
            path = System.IO.Directory.GetCurrentDirectory();
            path+="\\set_limit.bat";

            args1 = "";
            proc.StartInfo.FileName = path;
            proc.StartInfo.Arguments = args1;
            proc.StartInfo.Verb = "runas";
            proc.Start();
            proc.WaitForExit();

            Process.GetCurrentProcess().Kill();
        }
    }
}
