// Stand-in for the browser engine (namespace Chromium): only the members the client calls.
// No page is rendered; frames print the scripts handed to them (see PagePart.cs).
using System;
using System.Collections.Generic;
using Chromium.Event;

namespace Chromium
{
    public static class CfxRuntime
    {
        public static void EnableHighDpiSupport() { }
    }

    public enum CfxLogSeverity { SeverityDefault, SeverityVerbose, SeverityInfo, SeverityWarning, SeverityError, SeverityDisable }

    public enum CfxResourceType { MainFrame, SubFrame, Stylesheet, Script, Image, FontResource, SubResource, Object, Media, Worker, SharedWorker, Prefetch, Favicon, Xhr, Ping, ServiceWorker }

    public enum CfxMenuCommandId { Back = 100, Forward, Reload, ReloadNocache, Stopload, Undo = 110, Redo, Cut, Copy, Paste, Delete, SelectAll, Find = 130, Print, ViewSource = 132, DevTools = 26501, UserFirst = 26500, UserLast = 28500 }

    public class CfxBase { }

    /// <summary>One frame of the page; scripts handed to it are printed as "js> SCRIPT".</summary>
    public class CfxFrame : CfxBase
    {
        internal CfxFrame(CfxBrowser browser, string name) { Browser = browser; Name = name; }
        public string Name { get; }
        public CfxBrowser Browser { get; }
        public bool IsMain => string.IsNullOrEmpty(Name);
        public string Url => Browser?.Core?.Url;
        public void ExecuteJavaScript(string code, string scriptUrl = null, int startLine = 0) => Net.HtmlUI.PagePart.Js(code);
        public void ExecuteJavascript(string code, string scriptUrl = null, int startLine = 0) => Net.HtmlUI.PagePart.Js(code);
    }

    public class CfxBrowser : CfxBase
    {
        internal Chromium.WebBrowser.BrowserCore Core;
        readonly Dictionary<string, CfxFrame> frames = new Dictionary<string, CfxFrame>();
        internal CfxBrowser(Chromium.WebBrowser.BrowserCore core) { Core = core; }
        public CfxFrame MainFrame => GetFrame("");
        public CfxFrame GetMainFrame() => MainFrame;
        public CfxFrame GetFrame(string name)
        {
            name = name ?? "";
            lock (frames)
            {
                CfxFrame f;
                if (!frames.TryGetValue(name, out f)) frames[name] = f = new CfxFrame(this, name);
                return f;
            }
        }
        public List<string> GetFrameNames() { lock (frames) return new List<string>(frames.Keys); }
        public int FrameCount { get { lock (frames) return frames.Count; } }
    }

    public class CfxPostData : CfxBase { }

    public class CfxRequest : CfxBase
    {
        public string Url { get; set; }
        public string Method { get; set; } = "GET";
        public CfxResourceType ResourceType { get; set; }
    }

    public class CfxResponse : CfxBase
    {
        public int Status { get; set; }
        public string StatusText { get; set; }
        public string MimeType { get; set; }
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public void SetHeaderMap(IEnumerable<string[]> map) { foreach (var h in map) headers[h[0]] = h[1]; }
    }

    public class CfxCallback : CfxBase
    {
        public void Continue() { }
        public void Cancel() { }
        public void Ok() { }
    }

    public class CfxRequestCallback : CfxBase
    {
        public void Continue(bool allow) { }
        public void Cancel() { }
    }

    public class CfxMenuModel : CfxBase
    {
        readonly List<int> items = new List<int>();
        public void Clear() => items.Clear();
        public bool AddItem(int commandId, string label) { items.Add(commandId); return true; }
        public bool AddItem(CfxMenuItem item) { items.Add(item.CommandId); return true; }
        public bool AddItem(CfxMenuCommandId commandId, string label) => AddItem((int)commandId, label);
        public bool AddSeparator() => true;
        public int Count => items.Count;
        internal IEnumerable<int> Ids => items;
    }

    public class CfxMenuItem
    {
        public CfxMenuItem(string label) { Label = label; }
        public string Label { get; }
        public int CommandId { get; set; }
        public bool Enabled { get; set; }
    }

    public class CfxWebContext { }

    public class CfxDevTools { }

    public enum CfxReturnValue { Cancel, Continue, ContinueAsync }

    public class CfxResourceHandler : CfxBase
    {
        public event CfxProcessRequestEventHandler ProcessRequest;
        public event CfxGetResponseHeadersEventHandler GetResponseHeaders;
        public event CfxReadResponseEventHandler ReadResponse;
        public event CfxCancelEventHandler Cancel;
        public event CfxProcessRequestEventHandler OnProcessRequest { add => ProcessRequest += value; remove => ProcessRequest -= value; }
        public event CfxGetResponseHeadersEventHandler OnGetResponseHeaders { add => GetResponseHeaders += value; remove => GetResponseHeaders -= value; }
        public event CfxReadResponseEventHandler OnReadResponse { add => ReadResponse += value; remove => ReadResponse -= value; }
    }
    public delegate void CfxCancelEventHandler(object sender, EventArgs e);

    public class CfxLoadHandler
    {
        public event CfxOnLoadEndEventHandler OnLoadEnd;
        public event CfxOnLoadStartEventHandler OnLoadStart;
        internal void RaiseLoadEnd(object sender, CfxOnLoadEndEventArgs e) => OnLoadEnd?.Invoke(sender, e);
    }

    public class CfxDragHandler
    {
        public event CfxOnDragEnterEventHandler OnDragEnter;
    }

    public class CfxRequestHandler
    {
        public event CfxOnBeforeResourceLoadEventHandler OnBeforeResourceLoad;
        public event CfxGetResourceHandlerEventHandler GetResourceHandler;
    }

    public class CfxContextMenuHandler
    {
        public event CfxOnBeforeContextMenuEventHandler OnBeforeContextMenu;
        public event CfxOnContextMenuCommandEventHandler OnContextMenuCommand;
    }

    public class CfxLifeSpanHandler
    {
        public event CfxOnBeforePopupEventHandler OnBeforePopup;
    }
}
