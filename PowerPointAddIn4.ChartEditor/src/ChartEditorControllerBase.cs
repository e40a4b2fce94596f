/*
 * Connects a chart editor window that hosts a web page to a shapes controller. The constructor
 * subscribes to the view's and the communication service's events. When the WebView loads, the
 * service is bound to it. When the page process is reloaded, the service is rebound and the
 * configuration, fonts and user info are sent again. Browser messages are dispatched by type: to
 * paste or delete a chart, to log an error, or to mark the page as loaded. Closing the view
 * removes every subscription, disposes the service and raises Closed.
 */
using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using PowerPointAddIn4.ChartEditor.Model;
using PowerPointAddIn4.ChartEditor.Service;
using PowerPointAddIn4.ChartEditor.Utils;

namespace PowerPointAddIn4.ChartEditor
{
    public abstract class ChartEditorControllerBase
    {
        public readonly WebCommunicationService CommunicationService = new WebCommunicationService();

        public bool UserInputAllowed;
        private string rawUserData;
        private readonly EditorConfig _config;
        private readonly ChartEditorForm _view;
        private readonly IShapesController _shapesController;
        
        public event Action<ChartEditorControllerBase> Closed;

        /// <summary>
        /// Runs once, before this type or any subclass is first used, so the web-side files are
        /// checked before any editor is built.
        /// </summary>
        static ChartEditorControllerBase() {
            FileUtils.EnsureWebSideAvailable();
        }
        internal ChartEditorControllerBase(EditorConfig config, ChartEditorForm view, IShapesController shapesController) {
            _config = config;
            _view = view;
            _shapesController = shapesController;
            // Background editors start with user input disallowed.
            UserInputAllowed = !config.IsBackground;
            
            SubscribeEvents();
        }
        
        /// <summary>
        /// Sends the configuration first, then the font list. OnWebViewReset calls this again after
        /// a reload, and isDebug is always false here.
        /// </summary>
        public void Initialize() {
            bool isDebug = false;
            SendMessageToBrowser("configuration", JsonConvert.SerializeObject(GetEditorConfiguration(isDebug)));
            SendMessageToBrowser("fonts", JsonConvert.SerializeObject(Utils.Utils.GetFontsFamilies()));
        }

        /// <summary>
        /// Background editors are shown modeless. Otherwise ShowDialog blocks the caller until the
        /// form closes.
        /// </summary>
        public void Open() {
            if (_config.IsBackground) {
                _view.Show();
                return;
            }
            
            _view.ShowDialog();
        }
        
        /// <summary>
        /// Keeps the raw data so OnWebViewReset can send it again to a reloaded page.
        /// </summary>
        public void SetUserInfo(string rawData) {
            rawUserData = rawData;
            SendMessageToBrowser("userInfo", rawData);
        }

        /// <summary>
        /// Setting NowClose first stops the form's FormClosing handler from cancelling. Invoke
        /// moves the close onto the UI thread when the call comes from another thread.
        /// </summary>
        public void Close() {
            _view.NowClose = true;
            if (_view.InvokeRequired) {
                _view.Invoke(new Action(() => {
                    _view.Close();
                }));
            }
            else {
                _view.Close();
            }
        }

        protected virtual WebEditorConfig GetEditorConfiguration(bool isDebug) {
            return new WebEditorConfig {
                isDebug = isDebug, authType = _config.AuthType, credentialsType = _config.CredentialsType, isBackground = _config.IsBackground
            };
        }

        /// <summary>
        /// Message types not listed here are ignored. "loaded" clears NowClose, so from then on a
        /// close started by the user is cancelled, and the page receives closingWindow instead.
        /// </summary>
        protected virtual void HandleBrowserMessage(BrowserMessage message) {
            switch (message.Type) {
                case "loaded":
                    _view.NowClose = false;
                    break;
                case "paste":
                    AddOrUpdateChart(message.Data);
                    break;
                case "error":
                    SliderEventLog.Logger.LogEvent("Ошибка в редакторе диаграмм", false, false, message.Data);
                    MessageBox.Show("Ошибка записана в логи. Пожалуйста, обратитесь к администратору", "Что-то пошло не так");
                    break;
                case "delete":
                    _shapesController.Delete(this, JsonConvert.DeserializeObject<MinimalChartData>(message.Data));
                    break;
            }
        }

        protected void SendMessageToBrowser(string type, string data, string id = null)
        {
            CommunicationService.SendMessage(type, data, id);
        }

        private void SubscribeEvents()
        {
            _view.WebViewLoaded += CommunicationService.SetWebView;
            _view.WebViewReloaded += ResetWebView;
            _view.FormClosed += OnViewClosed;
            CommunicationService.MessageReceived += HandleBrowserMessage;
        }

        /// <summary>
        /// Disposes the old binding before binding the new CoreWebView2. rawUserData is null if
        /// SetUserInfo was never called.
        /// </summary>
        protected virtual void OnWebViewReset(CoreWebView2 webview) {
            CommunicationService.Dispose();
            CommunicationService.SetWebView(webview);
            Initialize();
            SendMessageToBrowser("userInfo", rawUserData);
        }
        
        private void ResetWebView(CoreWebView2 webview) {
            OnWebViewReset(webview);
        }
        /// <summary>
        /// A payload that fails to deserialize or upsert is logged and not rethrown, so the message
        /// loop continues.
        /// </summary>
        private void AddOrUpdateChart(string rawData) {
            try {
                var data = JsonConvert.DeserializeObject<OfficeChartData>(rawData);
                _shapesController.Upsert(this, data);
            }
            catch (Exception e) {
                SliderEventLog.Logger.LogEvent("failed to upsert chart", false, false, e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Runs once, when the form closes, and undoes every subscription made in SubscribeEvents
        /// before notifying listeners.
        /// </summary>
        private void OnViewClosed(object s, object args) {
            _view.WebViewLoaded -= CommunicationService.SetWebView;
            _view.WebViewReloaded -= ResetWebView;
            _view.FormClosed -= OnViewClosed;
            CommunicationService.MessageReceived -= HandleBrowserMessage;
            CommunicationService.Dispose();
            Closed?.Invoke(this);
        }
    }
}
