using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using EltaDor.SmoothUI;
using EltaDor.SmoothYoutubeDownloader.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EltaDor.Tests
{
    /// <summary>
    /// One UI thread for all tests, running the program's MainForm as Program.Main does; tests run
    /// their steps on it and pump its messages while they wait.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static Test.MainForm form;

        /// <summary>The main window, started on first use on its own thread.</summary>
        public static Test.MainForm Form
        {
            get
            {
                lock (typeof(Ui))
                {
                    if (form == null)
                    {
                        // No saved downloads from an earlier run: each run starts as a first start.
                        System.IO.File.Delete(SavedDownloads);
                        var ready = new ManualResetEvent(false);
                        Test.MainForm created = null;
                        var thread = new Thread(() => { created = new Test.MainForm(); created.Show(); ready.Set(); Application.Run(created); });
                        thread.IsBackground = true;
                        thread.Start();
                        ready.WaitOne();
                        form = created;
                    }
                    return form;
                }
            }
        }

        /// <summary>Downloads.xml beside the program's assemblies.</summary>
        public static string SavedDownloads
        {
            get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(EltaDor.SmoothYoutubeDownloader.Downloader).Assembly.Location), "Downloads.xml"); }
        }

        public static void Run(Action action)
        {
            Exception error = null;
            Form.Invoke(new MethodInvoker(() => { try { action(); } catch (Exception e) { error = e; } }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void PumpUntil(Func<bool> condition, int milliseconds = 20000, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    throw new TimeoutException("waited in vain, from line " + line);
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>Runs the action, answers the message box it shows and returns its text.</summary>
        public static string AnswerMessageBox(DialogResult answer, Action action)
        {
            string text = null;
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                    if (open is MessageBoxSmooth && open.Visible && text == null)
                    {
                        text = (string)Field(open, "Text");
                        open.DialogResult = answer;
                        break;
                    }
            };
            timer.Start();
            action();
            timer.Stop();
            return text;
        }

        public static object Field(object target, string name)
        {
            for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(target is Type ? null : target);
            }
            throw new MissingFieldException(name);
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, Any).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, Any | BindingFlags.DeclaredOnly);
                if (method != null)
                    return method.Invoke(target is Type ? null : target, args);
            }
            throw new MissingMethodException(name);
        }

        /// <summary>Touches an item of a SmoothList as a finger does: a press and a release on it.</summary>
        public static void Tap(SmoothList list, SmoothItem item)
        {
            var scrolling = (System.Windows.Forms.Timer)Field(list, "animationTimer");
            PumpUntil(() => !scrolling.Enabled);
            var touch = new MouseEventArgs(MouseButtons.Left, 1, 10, item.Bounds.Y + 5, 0);
            Call(list, "OnMouseDown", touch);
            Call(list, "OnMouseUp", touch);
        }

        /// <summary>Forgets AppConfig's cached values, so the next reads come from the registry as at a new start.</summary>
        public static void ReloadAppConfig()
        {
            foreach (string name in new[] { "downloadPath", "maxResult", "downloadDefaultFormat", "fullScreenMode" })
                typeof(AppConfig).GetField(name, Any).SetValue(null, null);
        }
    }
}
