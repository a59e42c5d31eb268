using System;
using System.Collections.Generic;
using System.Linq;
using Chromium.Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members the built JsLeaveMessageObject files (.cs, .Handlers, .MessageSync, .MessageSaver, .SubmitMessage, .MessageLoader) call and no copy
    // declares (written from their callers).
    public partial class JsLeaveMessageObject
    {
        // The host window; .cs names it frm, .Handlers _browser, .MessageSync _plusbrowser, .MessageSaver/.SubmitMessage/.MessageLoader plQ08hPVR5o (pointed at frm).
        private frmLeaveMessage frm;

        internal static string LookupString(int id) => global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);

        internal static void LogMessage(object a) => LogHelper.Log((string)a);

        internal static object GetDownloadUrl() => Config.DownloadURL;

        internal static void OpenBrowser(object a) => CheckData.OpenBrowser((string)a);

        internal static object GetPictureViewer() => frmPictureViewer.Instance;

        internal static void ShowPicture2(object a, object b) => ((frmPictureViewer)a).ShowPicture((string)b);

        internal static void SetMessageStatus(object item, int status) => ((LeaveMessageItem)item).status = status;

        internal static bool HasPermission(long permission, EnumOperatorPermission bit) => PermissionHelper.CheckPermission(permission, bit);

        internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];

        internal static object GetTokenValue(object a, object b) => ((JToken)a)[(string)b];

        internal static object GetCustomId(object item) => ((LeaveMessageItem)item).customid;

        internal static void SetCustomId(object item, object id) => ((LeaveMessageItem)item).customid = (string)id;

        internal static string PrintStack() => Environment.StackTrace;

        // Texts the code hides (tips and messages sent to the page).
        internal static object GetHostInstance() => "#GetHostInstance";

        internal static object GetSessionContext() => "#GetSessionContext";

        internal static object WrFZ9iQYGftijYtTr6ip() => "#WrFZ9iQYGftijYtTr6ip";

        // Called by HandleMessageUpdate (.Handlers); no file holds a body for it.
        private void LoadDetailsAndNotify(long id, LeaveMessageItem item) => LogHelper.Log("JsLeaveMessageObject.LoadDetailsAndNotify: no body in the code " + id);

        private sealed partial class LeaveMessageLoader
        {
            public int pageindex;
            public JsLeaveMessageObject Owner;
        }

        // .Handlers' local leave-message table: no file defines the store or its schema (WCClient.sql has no LeaveMessage
        // table), so adding or deleting only logs.
        private sealed class LeaveMessageService
        {
            internal static readonly LeaveMessageService Instance = new LeaveMessageService();

            internal void AddLeaveMessage(LeaveMessageItem item) => LogHelper.Log("LeaveMessageService.AddLeaveMessage: no local store in the code " + item.id);

            internal void Delete(string sql) => LogHelper.Log("LeaveMessageService.Delete: no local store in the code " + sql);
        }

        private static class FileLogger
        {
            internal static void WriteLog(string text) => LogHelper.Log(text);
        }

        private static class JSONConvertHelper
        {
            internal static object DeserializeObject(string text) => JsonConvert.DeserializeObject(text);
        }

        // .Handlers' conversions; the same as CheckData's.
        private static class Utils
        {
            internal static long ParseToLong(object a) => CheckData.Check_Long(a);

            internal static int ParseToInt(object a) => CheckData.Check_Int(a);

            internal static DateTime ParseToDateTime(object a) => CheckData.Check_DateTime(a);

            internal static bool ParseBool(object a) => CheckData.Check_Bool(a);

            internal static JValue ParseToJValue(object a) => new JValue(a);
        }
    }

    internal static class JsLeaveMessageScripts
    {
        // Calls a page function with the given arguments (.Handlers sends one JSON text).
        internal static void CallJSMethod(this Net.HtmlUI.Formium form, string name, CfrV8Value[] args)
        {
            form.ExecuteJavascript(name + "(" + string.Join(",", args.Select(a => JsonConvert.ToString((string)a))) + ")");
        }
    }
}

namespace Session
{
    // A text the code hides (JsLeaveMessageObject.SubmitMessage's error tip); answers a placeholder like the other lookups.
    public static class SessionProvider
    {
        public static string wPB789Q0h6() { return "#wPB789Q0h6"; }
    }
}
