using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members the JsMarketingObject files call and no copy declares (written from their callers).
    public partial class JsMarketingObject
    {
        // The host window; the copies name it marketingForm, HostForm, PLB0ipNtQJK or WinFormium.
        private frmMarketing marketingForm;

        // Start-up hook and self-registration the constructor calls; JSObject's own constructor does the work.
        internal static void InitializeBridge() { }

        internal static void RegisterJsObject(object a) { }

        internal static object AddJsFunction(object a, object b) => ((Chromium.WebBrowser.JSObject)a).AddFunction((string)b);

        internal static void BindFunctionExecute(object a, object b) => ((Chromium.WebBrowser.JSFunction)a).Execute += (CfrV8HandlerExecuteEventHandler)b;

        internal static object BeginInvokeAction(object a, object b, object c) => ((Action)a).BeginInvoke((AsyncCallback)b, c);

        internal static void LogMessage(object a) => LogHelper.Log((string)a);

        internal static object ConcatStrings(object a, object b) => (string)a + (string)b;

        internal static object ConcatThreeStrings(object a, object b, object c) => (string)a + (string)b + (string)c;

        internal static object ConcatObjects(object[] a) => string.Concat(a);

        internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];

        internal static object CheckString(object a) => CheckData.Check_String(a);

        internal static int CheckInt(object a) => CheckData.Check_Int(a);

        internal static long CheckLong(object a) => CheckData.Check_Long(a);

        internal static bool IsNullOrEmptyString(object a) => string.IsNullOrEmpty((string)a);

        internal static bool StartsWithComparison(object a, object b, StringComparison c) => ((string)a).StartsWith((string)b, c);

        internal static object UrlDecodeString(object a) => System.Web.HttpUtility.UrlDecode((string)a);

        internal static void OpenBrowser(object a) => CheckData.OpenBrowser((string)a);

        internal static object GetDownloadUrl() => Config.DownloadURL;

        internal static object GetChromiumBrowser(object a) => ((Net.HtmlUI.WinFormium)a).Chromium;

        internal static bool ExecuteScript(object a, object b) => ((Chromium.WebBrowser.BrowserCore)a).ExecuteJavascript((string)b);

        internal static object GetPictureViewer() => frmPictureViewer.Instance;

        internal static void ShowPicture(object a, object b) => ((frmPictureViewer)a).ShowPicture((string)b);

        // Texts the code hides (the alert between the two script parts).
        internal static object GetAccountInfo() => SessionServices.SessionProvider.GetClientInfo();

        private static string GduTUuyXOhE0nWhLKiFv() => "#GduTUuyXOhE0nWhLKiFv";

        private static string eAh1ECyXSwPT446ecQI6() => "#eAh1ECyXSwPT446ecQI6";

        // UI-thread callbacks of the requests (an unreadable answer, a token or session to reset, done);
        // no file carries their bodies, so each only logs.
        private void SyncTokenToPage() => LogHelper.Log("JsMarketingObject: unreadable answer");

        private void SyncSessionToPage() => LogHelper.Log("JsMarketingObject: request refused");

        private void SyncAccountToPage() => LogHelper.Log("JsMarketingObject: upload answer unreadable");

        private void SyncProfileToPage() => LogHelper.Log("JsMarketingObject: upload refused");

        private void SyncSettingsToPage() => LogHelper.Log("JsMarketingObject: import answer unreadable");

        private void SyncVersionToPage() => LogHelper.Log("JsMarketingObject: import refused");

        private void SyncUserIdToPage() => LogHelper.Log("JsMarketingObject: import failed");

        private void NotifyBrowserStatus() => LogHelper.Log("JsMarketingObject: visitors done");

        // The data source of the page loaders in JsMarketingObject.ShareHandlers.cs (nothing calls those loaders);
        // no file holds it, so each answers a JavaScript null.
        private readonly MarketingPageData pageData = new MarketingPageData();

        private sealed class MarketingPageData
        {
            internal string GetShareNews() => "null";
            internal string GetAccountProxy(string url) => "null";
            internal string GetAccountOne(string url) => "null";
            internal string GetSetParam(string url) => "null";
            internal string getOtherGroup(string group) => "null";
            internal string GetScheduleTask() => "null";
            internal string getAccountInfor_Setting_js() => "";
        }

        private static class GlobalClass
        {
            internal static string Get_Machine_Code() => "";
        }

        private sealed partial class EvaluateState
        {
            public JObject data;
            public JsMarketingObject Owner;
            public string visitorid;
            public long sessionid;
            public int evaluateid;
            public string evaluateremark;

            // No copy holds the body of the evaluation request.
            internal void Execute() => LogMessage("JsMarketingObject.EvaluateState: no body in the code");
        }

        private sealed partial class SyncResultState
        {
            // No copy holds the UI-thread update after the visitor query.
            internal void Callback() => LogHelper.Log("JsMarketingObject.SyncResultState: no body in the code");
        }

        private sealed class SessionState
        {
            public JObject data;
            public JsMarketingObject Owner;

            // No copy holds the body of the session request.
            internal void Execute() => LogHelper.Log("JsMarketingObject.SessionState: no body in the code");
        }

        private sealed class PictureUploadState
        {
            public JObject data;
            public OpenFileDialog ofd;
            public string filename;
            public JsMarketingObject Owner;

            // No copy holds the body of the picture upload.
            internal void Upload() => LogHelper.Log("JsMarketingObject.PictureUploadState: no body in the code");
        }

        private sealed partial class JsHelpers
        {
            internal static bool RunScript(object a, object b) => ((Chromium.WebBrowser.BrowserCore)a).ExecuteJavascript((string)b);

            internal static object ConcatFour(object a, object b, object c, object d) => string.Concat((string)a, (string)b, (string)c, (string)d);

            internal static object CheckString(object a) => CheckData.Check_String(a);

            internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];
        }
    }
}
