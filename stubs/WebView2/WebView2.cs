// Stand-in for the WebView2 browser (Microsoft.Web.WebView2.Core / .WinForms) where its runtime cannot
// run. The control is a console: it lists what the host posts and has a box to send a message as the
// page would. The page side (EditorPage.cs) answers by itself. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Settings
    {
        public bool IsZoomControlEnabled { get; set; } = true;
        public bool IsPinchZoomEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
    }

    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null)
        {
        }
    }

    public class CoreWebView2Environment
    {
        public static void SetLoaderDllFolderPath(string folderPath)
        {
        }

        public static string GetAvailableBrowserVersionString() => "stand-in";

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string _message;

        public CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            _message = message;
        }

        public string TryGetWebMessageAsString() => _message;
    }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public string ProcessFailedKind { get; set; }
    }

    public class CoreWebView2
    {
        private readonly SynchronizationContext _ui = SynchronizationContext.Current ?? new SynchronizationContext();
        private readonly EditorPage _page;

        internal CoreWebView2()
        {
            _page = new EditorPage(this);
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string Source { get; private set; }

        /// <summary>Every message the host posted, in order (what the console shows).</summary>
        public List<string> PostedMessages { get; } = new List<string>();

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
        internal event Action<string> MessagePosted;
        internal event Action<string> PageInput;

        public void Navigate(string uri)
        {
            Source = uri;
            if (File.Exists(new Uri(uri).LocalPath)) Later(() => PostFromPage("{\"type\":\"loaded\",\"data\":\"\"}"));
        }

        public void Reload() => Navigate(Source);

        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            PostedMessages.Add(webMessageAsJson);
            MessagePosted?.Invoke(webMessageAsJson);
            Later(() => _page.Receive(webMessageAsJson));
        }

        /// <summary>Sends a message to the host as the page's chrome.webview.postMessage does.</summary>
        public void PostFromPage(string message)
        {
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message));
        }

        /// <summary>Makes the browser process fail, as a crash of the real one does.</summary>
        public void FailProcess()
        {
            ProcessFailed?.Invoke(this, new CoreWebView2ProcessFailedEventArgs { ProcessFailedKind = "RenderProcessExited" });
        }

        internal void Later(Action action) => _ui.Post(_ => action(), null);

        internal void ShowInput(string text) => PageInput?.Invoke(text);
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox _log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false };
        private readonly TextBox _input = new TextBox { Dock = DockStyle.Top };
        private readonly Button _send = new Button { Text = "Send as page", Dock = DockStyle.Top, Height = 28 };

        public WebView2()
        {
            Controls.Add(_log);
            Controls.Add(_send);
            Controls.Add(_input);
            _send.Click += (s, e) => CoreWebView2?.PostFromPage(_input.Text);
        }

        public bool AllowExternalDrop { get; set; }
        public object CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>The text in the console's send box; the page fills it with a paste of the chart it gets.</summary>
        public string InputText { get => _input.Text; set => _input.Text = value; }

        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            // A browser starts asynchronously: the caller goes on before the core exists.
            await Task.Yield();
            if (CoreWebView2 != null) return;
            CoreWebView2 = new CoreWebView2();
            CoreWebView2.MessagePosted += message => _log.AppendText("host> " + message + Environment.NewLine);
            CoreWebView2.WebMessageReceived += (s, e) => _log.AppendText("page> " + e.TryGetWebMessageAsString() + Environment.NewLine);
            CoreWebView2.PageInput += text => InputText = text;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
