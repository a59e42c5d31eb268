// Stand-in for the browser control (namespace Chromium.WebBrowser): keeps what the program registers
// for the page (objects, functions, resources) for real; no page is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using Chromium.Event;
using Chromium.Remote.Event;

namespace Chromium.WebBrowser
{
    public class JSProperty
    {
    }

    public class JSFunction : JSProperty
    {
        public event CfrV8HandlerExecuteEventHandler Execute;
        internal bool HasHandler => Execute != null;
        internal void Raise(object sender, CfrV8HandlerExecuteEventArgs e) => Execute?.Invoke(sender, e);
    }

    /// <summary>A page object: what is added to it stays and can be looked up by name.</summary>
    public class JSObject : JSProperty
    {
        readonly Dictionary<string, JSProperty> members = new Dictionary<string, JSProperty>();
        public void Add(string name, JSProperty property) { lock (members) members[name] = property; }
        public JSFunction AddFunction(string name) { var f = new JSFunction(); Add(name, f); return f; }
        public JSFunction AddFunction(object name) => AddFunction((string)name);
        public JSObject AddObject(string name) { var o = new JSObject(); Add(name, o); return o; }
        public JSObject GetObject(string name)
        {
            lock (members)
            {
                JSProperty p;
                if (members.TryGetValue(name, out p) && p is JSObject) return (JSObject)p;
            }
            return AddObject(name);
        }
        public JSObject Object(string name) => GetObject(name);
        public void Clear() { lock (members) members.Clear(); }
        public bool ContainsKey(string name) { lock (members) return members.ContainsKey(name); }
        internal JSProperty Get(string name) { lock (members) { JSProperty p; return members.TryGetValue(name, out p) ? p : null; } }
        /// <summary>The function of that name, added when there is none yet.</summary>
        public JSFunction this[string name] => Get(name) as JSFunction ?? AddFunction(name);
        /// <summary>Runs the action on the first open window's thread when called from another thread.</summary>
        public void InvokeOnUiThreadIfRequired(Action action)
        {
            var f = System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0] : null;
            if (f != null && f.InvokeRequired) f.Invoke(action); else action();
        }
    }

    /// <summary>A resource the page would load: a file (read when asked for) or data.</summary>
    public class WebResource
    {
        readonly string path;
        byte[] data;
        WebResource(string path, byte[] data, string mimeType) { this.path = path; this.data = data; MimeType = mimeType; }
        public string MimeType { get; }
        public byte[] Data => data ?? (data = File.ReadAllBytes(path));
        public static WebResource FromFile(string path) => File.Exists(path) ? new WebResource(path, null, null) : null;
        internal static WebResource FromData(object data, string mimeType)
        {
            var image = data as System.Drawing.Image;
            if (image == null) return new WebResource(null, (byte[])data, mimeType);
            using (var ms = new MemoryStream()) { image.Save(ms, System.Drawing.Imaging.ImageFormat.Png); return new WebResource(null, ms.ToArray(), mimeType); }
        }
    }

    /// <summary>The browser behind a window. Scripts are printed, handlers and objects are kept.</summary>
    public class BrowserCore
    {
        public BrowserCore() { Browser = new CfxBrowser(this); }
        public string Url { get; internal set; }
        public CfxBrowser Browser { get; }
        public JSObject GlobalObject { get; } = new JSObject();
        readonly Dictionary<string, JSObject> frameObjects = new Dictionary<string, JSObject>();
        public JSObject GlobalObjectForFrame(string frameName)
        {
            lock (frameObjects)
            {
                JSObject o;
                if (!frameObjects.TryGetValue(frameName ?? "", out o)) frameObjects[frameName ?? ""] = o = new JSObject();
                return o;
            }
        }
        internal JSObject FrameObjectOrNull(string frameName) { lock (frameObjects) { JSObject o; return frameObjects.TryGetValue(frameName, out o) ? o : null; } }
        public Dictionary<string, WebResource> WebResources { get; } = new Dictionary<string, WebResource>();
        public WebResource GetLocalFile(string path) => WebResource.FromFile(path);
        public WebResource GetFileResource(string path) => WebResource.FromFile(path);
        public WebResource LoadFileResource(string path) => WebResource.FromFile(path);
        public WebResource CreateWebResourceFromFile(string path) => WebResource.FromFile(path);
        public WebResource GetDataResource(object data, string mimeType) => WebResource.FromData(data, mimeType);
        public WebResource LoadDataResource(object data, string mimeType) => WebResource.FromData(data, mimeType);
        public WebResource CreateWebResource(object data, string mimeType) => WebResource.FromData(data, mimeType);
        public WebResource GetWebResourceFromImage(System.Drawing.Image image, string mimeType) => WebResource.FromData(image, mimeType);
        public JSObject JSObject => GlobalObject;
        public CfxFrame GetFrame(string name) => Browser.GetFrame(name);
        public CfxFrame MainFrame => Browser.MainFrame;
        public event EventHandler IsBrowserInitializedChanged;
        public CfxLoadHandler LoadHandler { get; } = new CfxLoadHandler();
        public CfxDragHandler DragHandler { get; } = new CfxDragHandler();
        public CfxRequestHandler RequestHandler { get; } = new CfxRequestHandler();
        public CfxContextMenuHandler ContextMenuHandler { get; } = new CfxContextMenuHandler();
        public CfxLifeSpanHandler LifeSpanHandler { get; } = new CfxLifeSpanHandler();
        public bool ExecuteJavascript(string code) { Net.HtmlUI.PagePart.Js(code); return true; }
        public void ExecuteScriptAsync(string code) => Net.HtmlUI.PagePart.Js(code);
        /// <summary>No page answers: the script is printed and the result is null.</summary>
        public object ExecuteJavascriptWithResult(string code) { Net.HtmlUI.PagePart.Js(code); return null; }
        public void ShowDevTools(object parent = null) { }
        public void LoadUrl(string url) { Url = url; }
        public void Load(string url) { Url = url; }
    }
}

namespace Chromium.WebBrowser
{
    /// <summary>The browser of a window, under the name some callers give it.</summary>
    public class ChromiumWebBrowser : BrowserCore { }
}
