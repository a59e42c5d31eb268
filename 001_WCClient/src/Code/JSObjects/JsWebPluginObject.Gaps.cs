// Members of JsWebPluginObject that its built copy (.cs) calls and no copy declares, written from their callers.
using System.IO;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// The constructor (no copy has one: it keeps the settings window as .cs's InvokeHost and registers the 14
    /// handlers of .cs under their own names), LoadPageData, DictUtil and the per-call contexts the handlers fill
    /// and start. No file holds the work of any of them, so each only logs that.
    /// </summary>
    public partial class JsWebPluginObject
    {
        private frmSetting InvokeHost;

        internal JsWebPluginObject(frmSetting frm)
        {
            InvokeHost = frm;
            this.AddFunction(nameof(OnAppInfoSubmitted)).Execute += new CfrV8HandlerExecuteEventHandler(OnAppInfoSubmitted);
            this.AddFunction(nameof(OnAppNameAndUrlSubmitted)).Execute += new CfrV8HandlerExecuteEventHandler(OnAppNameAndUrlSubmitted);
            this.AddFunction(nameof(OnAppKeySubmitted)).Execute += new CfrV8HandlerExecuteEventHandler(OnAppKeySubmitted);
            this.AddFunction(nameof(OnDeferredActionRequested)).Execute += new CfrV8HandlerExecuteEventHandler(OnDeferredActionRequested);
            this.AddFunction(nameof(OnPayloadReceivedFirst)).Execute += new CfrV8HandlerExecuteEventHandler(OnPayloadReceivedFirst);
            this.AddFunction(nameof(OnPayloadReceivedSecond)).Execute += new CfrV8HandlerExecuteEventHandler(OnPayloadReceivedSecond);
            this.AddFunction(nameof(OnPayloadReceivedThird)).Execute += new CfrV8HandlerExecuteEventHandler(OnPayloadReceivedThird);
            this.AddFunction(nameof(OnParamListReceived)).Execute += new CfrV8HandlerExecuteEventHandler(OnParamListReceived);
            this.AddFunction(nameof(OnPayloadReceivedFourth)).Execute += new CfrV8HandlerExecuteEventHandler(OnPayloadReceivedFourth);
            this.AddFunction(nameof(OnPayloadReceivedFifth)).Execute += new CfrV8HandlerExecuteEventHandler(OnPayloadReceivedFifth);
            this.AddFunction(nameof(ShowSaveFileDialog)).Execute += new CfrV8HandlerExecuteEventHandler(ShowSaveFileDialog);
            this.AddFunction(nameof(ShowOpenFileDialog)).Execute += new CfrV8HandlerExecuteEventHandler(ShowOpenFileDialog);
            this.AddFunction(nameof(OnSettingsPairReceived)).Execute += new CfrV8HandlerExecuteEventHandler(OnSettingsPairReceived);
            this.AddFunction(nameof(OnPayloadReceivedSixth)).Execute += new CfrV8HandlerExecuteEventHandler(OnPayloadReceivedSixth);
        }

        private static void NoBody(string what, JToken data)
        {
            LogHelper.Log("JsWebPluginObject." + what + " data=" + (data == null ? "" : data.ToString(Formatting.None)) + ": no copy holds its body");
        }

        // OnDeferredActionRequested's work
        private void LoadPageData() { NoBody("LoadPageData", null); }

        private static class LogUtil
        {
            internal static void WriteLog(string text) => LogHelper.Log(text);
        }

        // OnSettingsPairReceived's update of the given type with the given data
        private static class DictUtil
        {
            internal static void UpadteDict(string type, string data) { NoBody("DictUtil.UpadteDict type=" + type, data); }
        }

        private class DataContext
        {
            public JsWebPluginObject Owner;
            public JObject data;
            internal void Run() { NoBody(GetType().Name + ".Run", data); }
        }
        private sealed class AppInfoContext : DataContext { public string appkey; public string appname; public string appurl; }
        private sealed class DataContextOne : DataContext { }
        private sealed class DataContextTwo : DataContext { }
        private sealed class DataContextThree : DataContext { }
        private sealed class DataContextFour : DataContext { }
        private sealed class DataContextFive : DataContext { }
        private sealed class DataContextSix : DataContext { }
        private sealed class OpenFileContext : DataContext { public string filename; public FileInfo fi; public string act; }

        private sealed class AppNameContext
        {
            public JsWebPluginObject Owner;
            public string appname;
            public string appurl;
            internal void Run() { NoBody("AppNameContext.Run appname=" + appname + " appurl=" + appurl, null); }
        }

        private sealed class AppKeyContext
        {
            public JsWebPluginObject Owner;
            public string appkey;
            internal void Run() { NoBody("AppKeyContext.Run appkey=" + appkey, null); }
        }

        private sealed class ParamListContext
        {
            public JsWebPluginObject Owner;
            public JArray paramlist;
            internal void Run() { NoBody("ParamListContext.Run", paramlist); }
        }

        private sealed class SaveFileContext
        {
            public JsWebPluginObject Owner;
            public string url;
            public int index;
            public string savefile;
            internal void Run() { NoBody("SaveFileContext.Run url=" + url + " savefile=" + savefile, null); }
        }
    }
}
