using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerTracer.Tests
{
    /// <summary>
    /// The main window as Program.Main creates it, with the meter stand-in fed from a samples file,
    /// and the means to work it as a user does: its handlers, its timers, its dialogs.
    /// </summary>
    static class App
    {
        /// <summary>
        /// Where the program keeps ini.psset and its Data folder: the folder of the process's
        /// executable, which under dotnet test is the test host's.
        /// </summary>
        public static readonly string Folder = Application.StartupPath;

        /// <summary>
        /// Where the build copies PowerTracer.exe, setup_wizarder.exe and the stand-ins.
        /// </summary>
        public static readonly string Build = AppDomain.CurrentDomain.BaseDirectory;

        static App()
        {
            // Open_set_file reads a console line; a failure shows up as an exception, not a dialog.
            Console.SetIn(TextReader.Null);
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            // The tests read the English texts.
            PowerTracer_Reg.RegeditKey.Write_Reg("Language", "0");
        }

        /// <summary>
        /// Plugs in the meter stand-in, playing these "mV A" lines.
        /// </summary>
        public static string Plug(params string[] samples)
        {
            string path = Temp(".txt");
            File.WriteAllLines(path, samples);
            Environment.SetEnvironmentVariable("PTDRIVER_SAMPLES", path);
            return path;
        }

        public static void Unplug()
        {
            Environment.SetEnvironmentVariable("PTDRIVER_SAMPLES", null);
        }

        /// <summary>
        /// A new main window with no ini.psset beside the exe, shown, the meter opened.
        /// </summary>
        public static MainForm Start(bool connect = true)
        {
            File.Delete(Path.Combine(Folder, "ini.psset"));
            MainForm form = new MainForm();
            form.Show();
            if (connect)
                Call(form, "Status_TIM_Tick", null, EventArgs.Empty);
            return form;
        }

        /// <summary>
        /// Stops the timers and lets the worker threads end (a meter check polls for up to a
        /// second), so that none of them talks to the next test's meter; then disposes.
        /// </summary>
        public static void Quit(MainForm form)
        {
            foreach (string timer in new[] { "Data_TIM", "Chart_TIM", "LOG_TIM", "Start_TIM" })
                Get<System.Windows.Forms.Timer>(form, timer).Enabled = false;
            MainForm.Status_TIM.Enabled = false;
            Pump(1200);
            Get<Form>(form, "Start_Form").Dispose();
            form.Dispose();
        }

        public static object Call(object target, string name, params object[] args)
        {
            try
            {
                return Method(target, name).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        static MethodInfo Method(object target, string name)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public static T Get<T>(object target, string name)
        {
            return (T)Field(target, name).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            Field(target, name).SetValue(target, value);
        }

        /// <summary>
        /// A member of one of MainForm's structs, e.g. Member(form, "Current_Data", "Ave_data").
        /// </summary>
        public static T Member<T>(object target, string name, string member)
        {
            object value = Field(target, name).GetValue(target);
            return (T)value.GetType().GetField(member).GetValue(value);
        }

        static FieldInfo Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public static T Ctl<T>(MainForm form, string name) where T : class
        {
            return Get<T>(form, name);
        }

        /// <summary>
        /// Runs the message loop, so that timers tick and worker threads' redraws arrive.
        /// </summary>
        public static void Pump(int ms)
        {
            Until(() => false, ms);
        }

        public static bool Until(Func<bool> done, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return done();
        }

        /// <summary>
        /// Answers the next dialog that opens while the program waits on it.
        /// </summary>
        public static void Answer(Action<Form> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null)
                    return;
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        /// <summary>
        /// Types a path into a file dialog and accepts it.
        /// </summary>
        public static Action<Form> FileName(string path)
        {
            return dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Click(dialog, "Open", "Save");
            };
        }

        /// <summary>
        /// Answers a file dialog with this path, then the message box that follows it; the result
        /// gives the box's caption once it has shown.
        /// </summary>
        public static Func<string> FileThenMessage(string path)
        {
            string caption = null;
            Answer(dialog =>
            {
                Answer(box => { caption = box.Text; Click(box, "OK"); });
                FileName(path)(dialog);
            });
            return () => caption;
        }

        /// <summary>
        /// A new file name in the temporary folder.
        /// </summary>
        public static string Temp(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        public static IEnumerable<Control> All(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                    yield return grandchild;
            }
        }

        public static void Click(Form form, params string[] texts)
        {
            All(form).OfType<Button>().First(b => texts.Contains(b.Text)).PerformClick();
        }

        public static string Text(MainForm form, string control)
        {
            return Ctl<Control>(form, control).Text;
        }

        public static string Texts(Form form)
        {
            return string.Join("\n", All(form).OfType<Label>().Select(l => l.Text));
        }
    }
}
