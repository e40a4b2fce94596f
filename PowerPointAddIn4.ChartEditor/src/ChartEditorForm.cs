/*
 * A WinForms window that hosts a WebView2 control and loads a local HTML chart editor. The static
 * constructor points the WebView2 loader at a native folder chosen by process architecture. The
 * constructor either parks the form off-screen for background use or caps its height, then starts
 * async setup in this order: create an environment, ensure CoreWebView2, configure, navigate. If
 * setup fails, a label replaces the browser and NoWebViewOnPC makes later steps return early. A
 * crashed browser process is reloaded and reported through WebViewReloaded. When a visible form
 * closes, the page is told first, and the close is cancelled while NowClose is false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using PowerPointAddIn4.ChartEditor.Utils;

namespace PowerPointAddIn4.ChartEditor
{
    public class ChartEditorForm : Form
    {
        /// <summary>
        /// Any architecture not listed leaves targetFolder empty, and Path.Combine then skips it,
        /// giving "runtimes\native". A failure is logged and construction continues.
        /// </summary>
        static ChartEditorForm() {
            var targetFolder = "";
            switch (RuntimeInformation.ProcessArchitecture) {
                case Architecture.X86:
                    targetFolder = "win-x86";
                    break;
                case Architecture.X64:
                    targetFolder = "win-x64";
                    break;
                case Architecture.Arm:
                case Architecture.Arm64:
                    targetFolder = "win-arm64";
                    break;
            }
            try {
                CoreWebView2Environment.SetLoaderDllFolderPath(PowerPointAddIn4.ChartEditor.Utils.FileUtils.GetAbsolutePath(Path.Combine("runtimes", targetFolder, "native")));
            } catch (Exception e) {
                SliderEventLog.Logger.LogEvent("Ошибка при установке пути к WebViewLoader",false, false, e.Message, e.StackTrace);
            }
        }
        public bool IsHidden {
            get;
            private set;
        }
        
        /// <summary>
        /// Starts true, so closing is not cancelled until the page reports "loaded".
        /// </summary>
        public bool NowClose { private get; set; } = true;
        private bool NoWebViewOnPC;
        
        public event Action<CoreWebView2> WebViewLoaded;
        public event Action<CoreWebView2> WebViewReloaded;
        
        private const string RelativeHtmlFilePath = "ChartEditorWeb/index.html";

        private IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;

        public ChartEditorForm(bool isHidden) {
            InitializeComponent();
            if (isHidden) {
                IsHidden = true;
                Visible = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                // Manual start position with a far negative location keeps the hidden form off
                // every screen.
                Location = new Point(-2000, -2000);
            }
            else
            {
                // Caps the height at the working area of the screen under the mouse. For example,
                // a 931-pixel form on a screen with an 860-pixel working area becomes 860 high.
                Height = Math.Min(Height, Screen.GetWorkingArea(Control.MousePosition).Height);
            }
            InitializeWebView();
        }

        /// <summary>
        /// Needs CoreWebView2 to exist. ChartEditorForm_FormClosing wraps this call in try/catch.
        /// </summary>
        public void SendMessageToBrowser(string message) {
            webView.CoreWebView2.PostWebMessageAsJson(message);
        }

        /// <summary>
        /// async void, so the constructor returns before setup finishes. ConfigureBrowser runs only
        /// after EnsureCoreWebView2Async has completed or failed.
        /// </summary>
        private async void InitializeWebView() {
            await InitializeCoreWebView2Async();
            ConfigureBrowser();
        }
        private async Task InitializeCoreWebView2Async() {
            try {
                await webView.EnsureCoreWebView2Async(await CreateEnvironment());
            }
            catch (Exception e) {
                var label = new Label {
                    Text = "Для работы Слайдер-Диаграмм требуется WebView2", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter
                };
                Controls.Add(label);
                NoWebViewOnPC = true;
                // GetAvailableBrowserVersionString can itself throw when no runtime is present, so
                // the fallback text is kept for the log.
                var webviewVersion = "not found";
                try {
                    webviewVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
                }
                catch {
                }
                SliderEventLog.Logger.LogEvent("Ошибка при загрузке webview2",false, false, e.Message + " Версия WebView: " + webviewVersion, e.StackTrace);
            }
        }

        private async Task<CoreWebView2Environment> CreateEnvironment() {
            // The system temp folder serves as the browser's user data folder.
            var userData = Path.GetTempPath();
            var options = new CoreWebView2EnvironmentOptions("--disable-web-security");
            return await CoreWebView2Environment.CreateAsync(null, userData, options);
        }

        private void ConfigureBrowser() {
            if (NoWebViewOnPC) return;
            // Raised before Navigate so the controller binds its communication service before the
            // page starts sending messages.
            WebViewLoaded?.Invoke(webView.CoreWebView2);
            var uri = $"file:///{FileUtils.GetAbsolutePath(RelativeHtmlFilePath)}";
            webView.CoreWebView2.ProcessFailed += OnProcessFailed;
            webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            webView.CoreWebView2.Navigate(uri);
            if (!File.Exists(FileUtils.GetAbsolutePath(RelativeHtmlFilePath))) {
                var exceptionMessage = "Не найден файл редактора диаграмм. Путь: \n\r" + uri + "\n\rПуть dll: "  + Assembly.GetAssembly(typeof(FileUtils)).CodeBase + " Папка существует: " + Directory.Exists(Path.GetDirectoryName(uri.Substring(8)));
                SliderEventLog.Logger.LogEvent("", false, false, exceptionMessage);
                return;
            }
            SliderEventLog.Logger.LogEvent("Chart editor loaded successfully", true,false, "", "hidden: " + IsHidden);
        }

        /// <summary>
        /// Reloads the page, then raises WebViewReloaded so listeners can rebind and resend their
        /// state.
        /// </summary>
        private void OnProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e) {
            SliderEventLog.Logger.LogEvent("Webview process failed",false, false, JsonConvert.SerializeObject(e), "hidden: " + IsHidden);
            webView.CoreWebView2.Reload();
            WebViewReloaded?.Invoke(webView.CoreWebView2);
        }
        
        /// <summary>
        /// Hidden forms and forms without WebView2 close at once. Otherwise the page gets
        /// "closingWindow", and the close is cancelled unless NowClose was set.
        /// </summary>
        private void ChartEditorForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (NoWebViewOnPC || IsHidden) return;
            try {
                SendMessageToBrowser(JsonConvert.SerializeObject(new BrowserMessage("closingWindow", "")));
                e.Cancel = !NowClose;
            } catch (Exception ex) {
                SliderEventLog.Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Detaches the ProcessFailed handler before disposing, guarding against a control whose
        /// CoreWebView2 never initialized.
        /// </summary>
        private void ChartEditorForm_FormClosed(object sender, FormClosedEventArgs e) {
            if (webView != null) {
                if (webView.CoreWebView2 != null)
                {
                    webView.CoreWebView2.ProcessFailed -= OnProcessFailed;
                }
                webView.Dispose();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the WebView fills a 1154×931 client area, and both closing handlers
        /// are attached.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(ChartEditorForm));
            webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((ISupportInitialize)webView).BeginInit();
            SuspendLayout();
            // 
            // webView
            // 
            webView.AllowExternalDrop = true;
            webView.CreationProperties = null;
            webView.DefaultBackgroundColor = Color.White;
            webView.Dock = DockStyle.Fill;
            webView.Location = new Point(0, 0);
            webView.Name = "webView";
            webView.Size = new Size(1154, 931);
            webView.TabIndex = 1;
            webView.ZoomFactor = 1D;
            // 
            // ChartEditorForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1154, 931);
            Controls.Add(webView);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "ChartEditorForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Slider Диаграммы";
            FormClosing += ChartEditorForm_FormClosing;
            FormClosed += ChartEditorForm_FormClosed;
            ((ISupportInitialize)webView).EndInit();
            ResumeLayout(false);
        }
    }
}
