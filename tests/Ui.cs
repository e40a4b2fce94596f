/*
 * Runs all UI work of the tests on one STA thread with a WinForms message loop. Invoke runs code
 * there and waits, rethrowing its exceptions on the caller; Post queues without waiting; WaitUntil
 * polls a condition on that thread. The other helpers find an editor form and its WebView2 page,
 * answer message boxes, and read or inject page messages.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using PowerPointAddIn4.ChartEditor;

namespace Tests
{
    /// <summary>One UI thread with a WinForms message loop for all tests, as the host has.</summary>
    public static class Ui
    {
        /// <summary>
        /// It is assigned once, in the static constructor, before any helper can use it.
        /// </summary>
        private static readonly SynchronizationContext Context;

        static Ui()
        {
            // The event holds the constructor until the new thread has created its context.
            var ready = new ManualResetEventSlim();
            SynchronizationContext context = null;
            var thread = new Thread(() =>
            {
                context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
                // Called on the new thread before the loop starts, so it sees this thread as the
                // current one.
                ChartEditorControllerFabric.SetUIThread();
                ready.Set();
                // Run with no form keeps the loop alive, and IsBackground lets the process exit
                // while it runs.
                Application.Run();
            }) { IsBackground = true };
            // WinForms and WebView2 need an STA thread, and the apartment can only be set before
            // Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            Context = context;
        }

        public static T Invoke<T>(Func<T> func)
        {
            T result = default;
            Exception error = null;
            // Send blocks until the delegate has run. The exception is caught there and rethrown
            // here, with the original as its inner exception.
            Context.Send(_ =>
            {
                try { result = func(); }
                catch (Exception e) { error = e; }
            }, null);
            if (error != null) throw new Exception("On the UI thread: " + error.Message, error);
            return result;
        }

        /// <summary>
        /// The dummy return value 0 lets the Func overload do the work.
        /// </summary>
        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        public static void Post(Action action) => Context.Post(_ => action(), null);

        public static void WaitUntil(Func<bool> condition, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before the deadline, so it is evaluated at least once, then
            // every 20 ms, until TimeoutException after 15 s by default.
            while (!Invoke(condition))
            {
                if (watch.ElapsedMilliseconds > milliseconds) throw new TimeoutException("Condition not met in time");
                Thread.Sleep(20);
            }
        }

        public static ChartEditorForm View(ChartEditorControllerBase editor) =>
            (ChartEditorForm)typeof(ChartEditorControllerBase).GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);

        /// <summary>The editor's browser, once the (asynchronous) web view exists.</summary>
        public static CoreWebView2 Page(ChartEditorControllerBase editor) => Page(View(editor));

        private static CoreWebView2 Page(ChartEditorForm view)
        {
            var webView = Invoke(() => view.Controls.OfType<Microsoft.Web.WebView2.WinForms.WebView2>().Single());
            // CoreWebView2 stays null until the control's asynchronous initialization finishes.
            WaitUntil(() => webView.CoreWebView2 != null);
            return webView.CoreWebView2;
        }

        /// <summary>The browser of the interactive editor window once it is open.</summary>
        public static CoreWebView2 OpenEditorPage()
        {
            // Hidden background editors are skipped, and the window must also be visible.
            WaitUntil(() => Application.OpenForms.OfType<ChartEditorForm>().Any(f => !f.IsHidden && f.Visible));
            return Page(Invoke(() => Application.OpenForms.OfType<ChartEditorForm>().First(f => !f.IsHidden)));
        }

        /// <summary>Answers the message box that is open, as a click on one of its buttons.</summary>
        public static void AnswerMessageBox(DialogResult answer)
        {
            // The lambda searches the open forms anew on each call, matching the message box by
            // its type name.
            Func<Form> box = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            WaitUntil(() => box() != null);
            // Setting DialogResult on a modally shown form closes it, just as a button click
            // would.
            Invoke(() => box().DialogResult = answer);
            WaitUntil(() => box() == null);
        }

        public static JObject[] Posted(CoreWebView2 page) => Invoke(() => page.PostedMessages.Select(JObject.Parse).ToArray());

        /// <summary>
        /// The data goes in as a JSON string field inside a {type, data, id} envelope, and the id
        /// is returned unchanged.
        /// </summary>
        public static string Send(CoreWebView2 page, string type, string data, string id = null)
        {
            Invoke(() => page.PostFromPage(new JObject { ["type"] = type, ["data"] = data, ["id"] = id }.ToString()));
            return id;
        }
    }
}
