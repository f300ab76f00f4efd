using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoCatcher.Tests
{
    /// <summary>
    /// Starts the search stand-in of stubs/ once, and points the default proxy at it as the
    /// start script's http_proxy does; also drives the forms as a user would.
    /// </summary>
    static class Stand
    {
        public const int Port = 8124;
        static Process server;

        public static void Start()
        {
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
            if (server != null) return;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "search_server.py"))) dir = Path.GetDirectoryName(dir);
            // The stand-in stops when this process closes its input, even if the process dies.
            server = Process.Start(new ProcessStartInfo("bash", "-c \"python3 stubs/search_server.py " + Port + " 2>/dev/null & read; kill $!\"")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true });
            AppDomain.CurrentDomain.DomainUnload += (s, e) => server.StandardInput.Close();
            for (int i = 0; i < 100; i++)
            {
                try { new WebClient().DownloadString("http://127.0.0.1:" + Port + "/images?q="); return; }
                catch (WebException) { Thread.Sleep(100); }
            }
        }

        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "pc-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Answers the next shown form for which answer returns true, from the timer of the
        /// message loop that runs while it is modal.
        /// </summary>
        public static System.Windows.Forms.Timer Answer(Func<Form, bool> answer)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.Visible && answer(f)) { t.Dispose(); return; }
                }
            };
            t.Start();
            return t;
        }

        /// <summary>The next SettingForm gets this folder and OK, or キャンセル when folder is null.</summary>
        public static System.Windows.Forms.Timer AnswerSetting(string folder)
        {
            return Answer(f =>
            {
                if (!(f is SettingForm)) return false;
                if (folder == null) { ((Button)f.CancelButton).PerformClick(); return true; }
                f.Controls.OfType<TextBox>().First().Text = folder;
                ((Button)f.AcceptButton).PerformClick();
                return true;
            });
        }

        /// <summary>Closes the next message box and keeps its text here.</summary>
        public static string Message;
        public static System.Windows.Forms.Timer AnswerMessage()
        {
            Message = null;
            return Answer(f =>
            {
                if (f.GetType().Name != "MessageBoxForm") return false;
                Message = Field<string>(f, "msgbox_text");
                f.Close();
                return true;
            });
        }

        public static void WaitFor(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < 30000, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            WaitFor(() => sw.ElapsedMilliseconds > ms);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }
    }
}
