using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Written from its callers (frmSetting.LoadModule's WeChat module creates it with the settings window;
    // JsWeChatProgramObject.AppletHandlers.cs and the ParseWeAppMessage it calls use the rest): no copy holds the constructor,
    // the host field or these helpers. Functions are named as .AppletHandlers' JSProperty attributes name them.
    public partial class JsWeChatProgramObject
    {
        private frmSetting settingForm;

        internal JsWeChatProgramObject(frmSetting frm)
        {
            settingForm = frm;
            AddFunction("wxapplet_userList").Execute += (s, e) => wxapplet_userList(ReadArg(e));
            AddFunction("wxapplet_Statistics").Execute += (s, e) => wxapplet_Statistics(ReadArg(e));
            AddFunction("wxapplet_export").Execute += (s, e) => wxapplet_export(ReadArg(e));
        }

        private static JObject ReadArg(CfrV8HandlerExecuteEventArgs e)
        {
            return e.Arguments != null && e.Arguments.Length > 0 ? JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString()) : new JObject();
        }

        /// <summary>The user id as the export writes it (no copy holds a conversion).</summary>
        private static string FormatUserId(string id) => id;

        private static string LookupText(int id) => global::StringTable.ResourceLookup.Get(id);
        private static int CompareStrings(object a, object b) => string.Compare((string)a, (string)b);
        private static bool AreStringsEqual(object a, object b) => (string)a == (string)b;
        private static object DeserializeJson(string json) => JsonConvert.DeserializeObject(json);
        private static JToken GetJsonValue(JObject json, object key) => json[(string)key];
        private static bool CheckBool(JToken value) => CheckData.Check_Bool(value);
        private static object CheckString(JToken value) => CheckData.Check_String(value);
        private static object FormatText(object a, object b) => (string)a + (string)b;
        private static string ConcatStrings(object a, object b) => (string)a + (string)b;
        private static string ConcatThreeStrings(object a, object b, object c) => (string)a + (string)b + (string)c;
        private static void AddJsonProperty(JObject json, object key, JToken value) => json[(string)key] = value;
        private static ChromiumWebBrowser GetChromiumBrowser(frmSetting form) => form.Chromium;
        private static void ExecuteScript(ChromiumWebBrowser browser, object script) => browser.ExecuteJavascript((string)script);
        private static void LogMessage(object text) => LogHelper.Log((string)text);
        private static void ResetAccessToken() => SettingCacheManager.ResetMPAccessToken();

        // The page texts of the reply codes (hidden resources no file holds): each answers its own name.
        private static object GetClientInfo() => nameof(GetClientInfo);
        private static object GetAppConfig() => nameof(GetAppConfig);
        private static object GetCacheValue() => nameof(GetCacheValue);
        private static object GetRequestInfo() => nameof(GetRequestInfo);
        private static object GetUserInfo() => nameof(GetUserInfo);
        private static object GetShareContext() => nameof(GetShareContext);
        private static object GetDeviceInfo() => nameof(GetDeviceInfo);
        private static object GetLoginState() => nameof(GetLoginState);
        private static object GetAccessRecord() => nameof(GetAccessRecord);
        private static object GetPageData() => nameof(GetPageData);
    }
}
