/*
 * Declares the contract for a WebSocket client built on ClientWebSocket: callers connect with a
 * URI, headers and keep-alive interval, send string messages, close, and learn of outcomes through
 * events.
 */
namespace LansaTia.WebSockets {
    using System;
    using System.Net.WebSockets;
    using System.Collections.Generic;

    internal interface IWebSocketClient {
        ClientWebSocket Socket { get; }
        ClientWebSocketOptions Options { get; }
        WebSocketCloseStatus? CloseStatus { get; }
        string CloseStatusDescription { get; }
        string SubProtocol { get; }
        WebSocketState State { get; }

        event EventHandler<CloseEventArgs> OnClose;
        event EventHandler<ErrorEventArgs> OnError;
        /// <summary>
        /// Authentication failures are raised on their own event, apart from OnError.
        /// </summary>
        event EventHandler<AuthErrorEventArgs> OnAuthError;
        event EventHandler<MessageEventArgs> OnMessage;
        event EventHandler OnOpen;
        /// <summary>
        /// Status reports carry a plain string rather than EventArgs.
        /// </summary>
        event Action<string> OnReportStatus;

        void Connect(string uri, Dictionary<string, string> headers, TimeSpan keepAliveTimeSpan);
        void Close();
        void Send(string message);
    }
}
