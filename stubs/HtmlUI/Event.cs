// Stand-in for the browser engine's event types (namespace Chromium.Event): only what the client calls.
using System;
using System.Collections.Generic;

namespace Chromium.Event
{
    public abstract class CfxEventArgs : EventArgs
    {
        internal object returnValue;
        public void SetReturnValue(object value) { returnValue = value; }
    }

    public class CfxOnLoadEndEventArgs : CfxEventArgs
    {
        public CfxOnLoadEndEventArgs(CfxBrowser browser, CfxFrame frame, int httpStatusCode) { Browser = browser; Frame = frame; HttpStatusCode = httpStatusCode; }
        public CfxBrowser Browser { get; }
        public CfxFrame Frame { get; }
        public int HttpStatusCode { get; }
    }
    public delegate void CfxOnLoadEndEventHandler(object sender, CfxOnLoadEndEventArgs e);

    public class CfxOnLoadStartEventArgs : CfxEventArgs
    {
        public CfxBrowser Browser { get; internal set; }
        public CfxFrame Frame { get; internal set; }
    }
    public delegate void CfxOnLoadStartEventHandler(object sender, CfxOnLoadStartEventArgs e);

    public class CfxOnDragEnterEventArgs : CfxEventArgs
    {
        public CfxBrowser Browser { get; internal set; }
    }
    public delegate void CfxOnDragEnterEventHandler(object sender, CfxOnDragEnterEventArgs e);

    public class CfxOnBeforePopupEventArgs : CfxEventArgs
    {
        public CfxBrowser Browser { get; internal set; }
        public CfxFrame Frame { get; internal set; }
        public string TargetUrl { get; internal set; }
        public string TargetFrameName { get; internal set; }
        public bool NoJavascriptAccess { get; set; }
    }
    public delegate void CfxOnBeforePopupEventHandler(object sender, CfxOnBeforePopupEventArgs e);

    public class CfxOnBeforeResourceLoadEventArgs : CfxEventArgs
    {
        public CfxBrowser Browser { get; internal set; }
        public CfxFrame Frame { get; internal set; }
        public CfxRequest Request { get; internal set; }
        public CfxRequestCallback Callback { get; internal set; }
    }
    public delegate void CfxOnBeforeResourceLoadEventHandler(object sender, CfxOnBeforeResourceLoadEventArgs e);

    public class CfxGetResourceHandlerEventArgs : CfxEventArgs
    {
        public CfxResourceHandler Handler { get; set; }
        public CfxResourceHandler ResourceHandler { get => Handler; set => Handler = value; }
        public CfxBrowser Browser { get; internal set; }
        public CfxFrame Frame { get; internal set; }
        public CfxRequest Request { get; internal set; }
    }
    public delegate void CfxGetResourceHandlerEventHandler(object sender, CfxGetResourceHandlerEventArgs e);

    public class CfxProcessRequestEventArgs : CfxEventArgs
    {
        public CfxRequest Request { get; internal set; }
        public CfxCallback Callback { get; internal set; }
        public bool ReturnValue { get; set; }
    }
    public delegate void CfxProcessRequestEventHandler(object sender, CfxProcessRequestEventArgs e);

    public class CfxGetResponseHeadersEventArgs : CfxEventArgs
    {
        public CfxResponse Response { get; internal set; }
        public long ResponseLength { get; set; }
        public string RedirectUrl { get; set; }
    }
    public delegate void CfxGetResponseHeadersEventHandler(object sender, CfxGetResponseHeadersEventArgs e);

    public class CfxReadResponseEventArgs : CfxEventArgs
    {
        public IntPtr DataOut { get; internal set; }
        public int BytesToRead { get; internal set; }
        public int BytesRead { get; set; }
        public int DataRead { get => BytesRead; set => BytesRead = value; }
        public bool ReturnValue { get; set; }
        public CfxCallback Callback { get; internal set; }
    }
    public delegate void CfxReadResponseEventHandler(object sender, CfxReadResponseEventArgs e);

    public class CfxOnBeforeContextMenuEventArgs : CfxEventArgs
    {
        public CfxBrowser Browser { get; internal set; }
        public CfxFrame Frame { get; internal set; }
        public CfxMenuModel Model { get; internal set; }
    }
    public delegate void CfxOnBeforeContextMenuEventHandler(object sender, CfxOnBeforeContextMenuEventArgs e);

    public class CfxOnContextMenuCommandEventArgs : CfxEventArgs
    {
        public CfxBrowser Browser { get; internal set; }
        public CfxFrame Frame { get; internal set; }
        public int CommandId { get; internal set; }
    }
    public delegate void CfxOnContextMenuCommandEventHandler(object sender, CfxOnContextMenuCommandEventArgs e);
}
