// Stand-in for the HTML window framework (namespace Net.HtmlUI): windows are real WinForms forms
// with a blank panel where the page would be. Once a window is shown it raises LoadEnd for the
// main frame and then does the page's part (PagePart.cs).
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;

namespace Net.HtmlUI
{
    public class Formium : Form
    {
        readonly Panel blankPage;
        /// <summary>Values the window hands to its page.</summary>
        public System.Collections.Generic.Dictionary<string, object> Data { get; } = new System.Collections.Generic.Dictionary<string, object>();
        public Formium() : this(null, null) { }
        public Formium(string url) : this(url, null) { }
        public Formium(string url, Size? size)
        {
            Chromium = new ChromiumWebBrowser { Url = url };
            if (size.HasValue && size.Value.Width > 0) Width = size.Value.Width;
            if (size.HasValue && size.Value.Height > 0) Height = size.Value.Height;
            blankPage = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            Controls.Add(blankPage);
            Shown += (s, e) => BeginInvoke(new Action(PageLoaded));
        }

        void PageLoaded()
        {
            if (IsDisposed) return;
            Chromium.LoadHandler.RaiseLoadEnd(Chromium, new CfxOnLoadEndEventArgs(Chromium.Browser, Chromium.Browser.MainFrame, 200));
            PagePart.RunFor(this);
        }

        public ChromiumWebBrowser Chromium { get; }
        public CfxLoadHandler LoadHandler => Chromium.LoadHandler;
        public CfxDragHandler DragHandler => Chromium.DragHandler;
        public CfxRequestHandler RequestHandler => Chromium.RequestHandler;
        public CfxContextMenuHandler ContextMenuHandler => Chromium.ContextMenuHandler;
        public CfxLifeSpanHandler LifeSpanHandler => Chromium.LifeSpanHandler;
        public JSObject GlobalObject => Chromium.GlobalObject;
        public bool ExecuteJavascript(string code) => Chromium.ExecuteJavascript(code);
        public void LoadUrl(string url) => Chromium.LoadUrl(url);
        public void ExecuteJavaScript(string code) => Chromium.ExecuteJavascript(code);
        public System.Collections.Generic.Dictionary<string, WebResource> WebResources => Chromium.WebResources;
        public void ShowDevTools(IntPtr? parent = null) { }
        public void RegisterJsObject(string name, JSObject obj) => Chromium.GlobalObject.Add(name, obj);
        public void InvokeOnUiThreadIfRequired(Action action) { if (InvokeRequired) Invoke(action); else action(); }
    }

    public class WinFormium : Formium
    {
        public WinFormium() { }
        public WinFormium(string url) : base(url) { }
        public WinFormium(string url, Size? size) : base(url, size) { }
        /// <summary>A window that sets up its browser itself overrides this and calls it.</summary>
        protected virtual void InitializeWebBrower() { }
    }

    public class CfxSettings
    {
        public string AcceptLanguageList { get; set; }
        public CfxLogSeverity LogSeverity { get; set; }
    }

    public class CfxCommandLine
    {
        public void AppendSwitch(string name) { }
    }

    public static class Bootstrap
    {
        public static string ApplicationDataDirectory { get; set; }
        public static bool Load(Action<CfxSettings> settings = null, Action<CfxCommandLine> commandLine = null)
        {
            settings?.Invoke(new CfxSettings());
            commandLine?.Invoke(new CfxCommandLine());
            return true;
        }
        public static void RegisterAssemblyResources(Assembly assembly, string baseNamespace, string domain) { }
    }
}
