using System;

namespace LansaTia.WebSockets
{
    /// <summary>
    /// The event arguments IWebSocketClient raises; nothing in the repo implements or handles it,
    /// so they carry no data of their own.
    /// </summary>
    internal class CloseEventArgs : EventArgs { }

    internal class ErrorEventArgs : EventArgs { }

    internal class AuthErrorEventArgs : EventArgs { }

    internal class MessageEventArgs : EventArgs { }
}
