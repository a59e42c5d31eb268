// Stand-in for the page inside each window (Net.HtmlUI): prints every script as "js> SCRIPT" and,
// when HTMLUI_CALLS names a file, calls the functions the program registered, as the page would.
// Line: WINDOWCLASS OBJECT.FUNCTION [JSON array of args]   (FRAME/OBJECT.FUNCTION for a frame's object)
//       WINDOWCLASS !EVENT [JSON array of args]             (a browser event, see Raise)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Net.HtmlUI
{
    public static class PagePart
    {
        static readonly object outLock = new object();
        static List<string> lines;
        static string linesPath;
        static int pending = -1;
        static System.Threading.Timer exitTimer;

        static void Print(string text)
        {
            lock (outLock) { Console.Out.WriteLine(text); Console.Out.Flush(); }
        }

        internal static void Js(string code) => Print("js> " + code);

        static List<string> Lines()
        {
            var path = Environment.GetEnvironmentVariable("HTMLUI_CALLS");
            if (lines != null && path == linesPath) return lines;
            linesPath = path;
            lines = string.IsNullOrEmpty(path) || !File.Exists(path) ? new List<string>()
                : File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")).ToList();
            pending = lines.Count;
            return lines;
        }

        /// <summary>Runs, in order, the lines addressed to this window's class (each line runs once).</summary>
        internal static void RunFor(Formium form)
        {
            var name = form.GetType().Name;
            List<string> mine;
            lock (outLock)
            {
                mine = Lines().Where(l => l.Split(' ')[0] == name).ToList();
                foreach (var l in mine) lines.Remove(l);
            }
            RunNext(form, mine, 0);
        }

        static void RunNext(Formium form, List<string> mine, int i)
        {
            if (i < mine.Count && form.IsDisposed) { lock (outLock) pending -= mine.Count - i; i = mine.Count; }
            if (i >= mine.Count) { ArmExit(); return; }
            Call(form, mine[i]);
            lock (outLock) pending--;
            if (!form.IsDisposed && form.IsHandleCreated) form.BeginInvoke(new Action(() => RunNext(form, mine, i + 1)));
            else RunNext(form, mine, i + 1);
        }

        /// <summary>Runs one calls-file line on the window now; answers what the handler returned (null if nothing).</summary>
        public static string Call(Formium form, string line)
        {
            var rest = line.Substring(line.IndexOf(' ') + 1).Trim();
            int sp = rest.IndexOf(' ');
            var target = sp < 0 ? rest : rest.Substring(0, sp);
            var json = sp < 0 ? "[]" : rest.Substring(sp + 1).Trim();
            if (target.StartsWith("!")) return Raise(form, line, target.Substring(1), JArray.Parse(json));
            JSObject obj = form.Chromium.GlobalObject;
            int slash = target.LastIndexOf('/');
            if (slash >= 0) obj = form.Chromium.FrameObjectOrNull(target.Substring(0, slash));
            var path = (slash >= 0 ? target.Substring(slash + 1) : target).Split('.');
            for (int k = 0; k < path.Length - 1 && obj != null; k++) obj = obj.Get(path[k]) as JSObject;
            var fn = obj?.Get(path[path.Length - 1]) as JSFunction;
            if (fn == null || !fn.HasHandler) { Print("call> " + line + " : not registered"); return null; }
            Print("call> " + line);
            CfrV8HandlerExecuteEventArgs e = null;
            try
            {
                var args = JArray.Parse(json).Select(t => t.Type == JTokenType.String ? new CfrV8Value((string)t, true) : new CfrV8Value(t.ToString(Formatting.None), false)).ToArray();
                e = new CfrV8HandlerExecuteEventArgs(path[path.Length - 1], args);
                fn.Raise(fn, e);
            }
            catch (Exception ex) { Print("call> " + line + " : threw " + ex.GetType().Name + ": " + ex.Message); }
            if (e == null || !e.HasReturnValue) return null;
            var ret = e.ReturnValue == null ? "null" : e.ReturnValue.ToString();
            Print("ret> " + ret);
            return ret;
        }

        /// <summary>
        /// Raises a browser event on the window as the page would: !LoadEnd [FRAME], !BeforeResourceLoad [URL],
        /// !BeforePopup [URL, TARGETFRAME], !BeforeContextMenu [] (on the browser's default menu),
        /// !ContextMenuCommand [ID], !DragEnter []. Answers what the handler answered: the resource the window
        /// serves for the URL ("N bytes"), the menu's command ids left, or the value it returned.
        /// </summary>
        static string Raise(Formium form, string line, string name, JArray a)
        {
            var c = form.Chromium;
            var b = c.Browser;
            string arg = a.Count > 0 ? a[0].ToString() : null;
            var menu = new CfxMenuModel();
            foreach (var id in new[] { CfxMenuCommandId.Back, CfxMenuCommandId.Forward, CfxMenuCommandId.Reload, CfxMenuCommandId.Print, CfxMenuCommandId.ViewSource }) menu.AddItem(id, id.ToString());
            CfxEventArgs e =
                name == "LoadEnd" ? new CfxOnLoadEndEventArgs(b, b.GetFrame(arg), 200) :
                name == "BeforeResourceLoad" ? new CfxOnBeforeResourceLoadEventArgs { Browser = b, Frame = b.MainFrame, Request = new CfxRequest { Url = arg }, Callback = new CfxRequestCallback() } :
                name == "BeforePopup" ? new CfxOnBeforePopupEventArgs { Browser = b, Frame = b.MainFrame, TargetUrl = arg, TargetFrameName = a.Count > 1 ? a[1].ToString() : "" } :
                name == "BeforeContextMenu" ? new CfxOnBeforeContextMenuEventArgs { Browser = b, Frame = b.MainFrame, Model = menu } :
                name == "ContextMenuCommand" ? new CfxOnContextMenuCommandEventArgs { Browser = b, Frame = b.MainFrame, CommandId = (int)a[0] } :
                name == "DragEnter" ? new CfxOnDragEnterEventArgs { Browser = b } : (CfxEventArgs)null;
            // the handlers the window added to the event of that name (a field-like event keeps them in a field of its name)
            var handlers = e == null ? null : new object[] { c.LoadHandler, c.RequestHandler, c.LifeSpanHandler, c.ContextMenuHandler, c.DragHandler }
                .Select(h => h.GetType().GetField("On" + name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(h) as Delegate).FirstOrDefault(d => d != null);
            if (handlers == null) { Print("call> " + line + " : not registered"); return null; }
            Print("call> " + line);
            try { handlers.DynamicInvoke(c, e); }
            catch (TargetInvocationException ex) { Print("call> " + line + " : threw " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message); }
            WebResource served;
            var ret = e is CfxOnBeforeResourceLoadEventArgs ? (c.WebResources.TryGetValue(arg, out served) ? served.Data.Length + " bytes" : null)
                : e is CfxOnBeforeContextMenuEventArgs ? "[" + string.Join(",", menu.Ids) + "]" : e.returnValue?.ToString();
            if (ret != null) Print("ret> " + ret);
            return ret;
        }

        /// <summary>With HTMLUI_EXIT_AFTER=N, ends the program N seconds after the last line of the file ran.</summary>
        static void ArmExit()
        {
            int n;
            if (!int.TryParse(Environment.GetEnvironmentVariable("HTMLUI_EXIT_AFTER"), out n)) return;
            lock (outLock)
            {
                if (pending > 0) return;
                exitTimer?.Dispose();
                exitTimer = new System.Threading.Timer(_ => { Console.Out.Flush(); Environment.Exit(0); }, null, n * 1000, System.Threading.Timeout.Infinite);
            }
        }
    }
}
