/*
 * Carries JSON messages between the add-in and the web editor running in a WebView2 control. Until
 * the page reports that it is loaded, outgoing messages wait in a queue, and they are flushed in
 * order afterwards. Each send runs on the synchronization context captured at construction. A
 * sender can attach a callback, which is stored under the message id, and the first incoming
 * message with that id completes it. Pings only refresh a liveness timestamp, and every other
 * incoming message is raised through MessageReceived.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using PowerPointAddIn4.ChartEditor.Model;
using Slider.Common.Utils;

namespace PowerPointAddIn4.ChartEditor.Service
{
    public class WebCommunicationService : IDisposable
    {
        /// <summary>
        /// success is false when the matching reply has type "error".
        /// </summary>
        public delegate void EditorActionCallback(BrowserMessage message, bool success);
        
        private bool _isEditorLoaded;
        private CoreWebView2 _webView;
        private SynchronizationContext _context;
        private readonly Queue<BrowserMessage> _messagesQueue = new Queue<BrowserMessage>();
        /// <summary>
        /// Pending reply callbacks keyed by message id; an entry is removed when its reply arrives,
        /// and all of them are dropped on Dispose.
        /// </summary>
        private readonly Dictionary<string, EditorActionCallback> _callbacks = new Dictionary<string, EditorActionCallback>();
        
        /// <summary>
        /// Time of the last ping that was not a reply to a pending request.
        /// </summary>
        public DateTime LastAliveCheckTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Updated on each outgoing post, each handled reply and each forwarded message, but not on
        /// pings.
        /// </summary>
        public DateTime LastActionTime { get; set; } = DateTime.Now;

        public event Action<BrowserMessage> MessageReceived;
        
        public WebCommunicationService()
        {
            // Captures the constructing thread's synchronization context. All posts to the WebView
            // are marshalled there, so construct this on the UI thread.
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
        }
        
        public void SetWebView(CoreWebView2 webview)
        {
            _webView = webview;
            webview.WebMessageReceived += OnMessageReceived;
        }

        public void SendMessage(string type, string data, string id = null)
        {
            SendMessage(new BrowserMessage(type, data, id));
        }
        
        public void SendMessage(BrowserMessage message, EditorActionCallback callback)
        {
            if (callback != null)
            {
                // An id the caller already set is kept; otherwise a new GUID makes the reply
                // matchable. A second callback under the same id replaces the first.
                message.Id ??= Guid.NewGuid().ToString();
                _callbacks[message.Id] = callback;
            }
            SendMessage(message);
        }

        public void SendMessage(BrowserMessage message)
        {
            // Before the load signal, messages are queued, and OnEditorLoaded later posts them in
            // the order they were sent.
            if (_isEditorLoaded)
            {
                Internal_SendToBrowser(message);
            }
            else
            {
                _messagesQueue.Enqueue(message);
            }
        }

        public void Dispose()
        {
            _isEditorLoaded = false;
            _callbacks.Clear();
            if (_webView != null) _webView.WebMessageReceived -= OnMessageReceived;
        }

        public void OnEditorLoaded()
        {
            // The flag is set before draining, so any send made from this point on goes straight
            // to the browser instead of joining the queue.
            _isEditorLoaded = true;
            while (_messagesQueue.Count > 0)
            {
                Internal_SendToBrowser(_messagesQueue.Dequeue());
            }
        }
        
        private void OnMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs ev)
        {
            string rawMessage = ev.TryGetWebMessageAsString();
            // Empty or whitespace-only text is dropped without parsing.
            if (string.IsNullOrWhiteSpace(rawMessage)) return;
            
            var message = JsonConvert.DeserializeObject<BrowserMessage>(rawMessage);

            // A ping that arrives before "loaded" also counts as the load signal, so queued
            // messages still get flushed; the message then continues through the checks below.
            if (message.Type == "loaded" || (message.Type == "ping" && !_isEditorLoaded))
            {
                OnEditorLoaded();
            }
            
            // A reply to a pending request goes only to its callback and is not raised as an
            // event; even a reply of type "ping" is handled this way.
            if (!string.IsNullOrEmpty(message.Id) && _callbacks.ContainsKey(message.Id))
            {
                LastActionTime = DateTime.Now;
                _callbacks[message.Id].Invoke(message, message.Type != "error");
                _callbacks.Remove(message.Id);
                return;
            }
            
            // A ping with no pending callback only marks the editor as alive.
            if (message.Type == "ping")
            {
                LastAliveCheckTime = DateTime.Now;
                return;
            }
            LastActionTime = DateTime.Now;
            MessageReceived?.Invoke(message);
        }
        
        private void Internal_SendToBrowser(BrowserMessage message)
        {
            // Send blocks the caller until the post has run on the UI thread.
            this._context.Send(_ =>
            {
                LastActionTime = DateTime.Now;
                _webView.PostWebMessageAsJson(JsonConvert.SerializeObject(message));
            }, null);
        }
    }
}
