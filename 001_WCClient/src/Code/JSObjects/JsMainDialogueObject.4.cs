/*
 * Handles calls from the main dialogue page's script: each handler reads the first argument from
 * CfrV8HandlerExecuteEventArgs and returns early when there is none. When the selected kind is not
 * wchat, the handler passes the value straight to the main form. Otherwise it splits a
 * "context|user" parameter, resolves a ChatContext and a WXUser, and then acts on them. Replies go
 * back to the page as script text assembled from resolved string pieces and run through
 * RunJavascript or ExecuteInFrame on a named frame. Shared state includes mainForm,
 * AppGlobal.CurrentSelected and the session and operator caches.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {
        /// <summary>
        /// Replies to the page with the operator list for the selected value, or tells a frame that
        /// no cached session exists for it.
        /// </summary>
        private void HandleGetOperatorList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // With no argument there is nothing to look up, so the page gets no reply.
                if (e.Arguments == null || e.Arguments.Length <= 0)
                {
                    return;
                }
                string selected = (string)ValidateString(e.Arguments[0]);
                // The cache key wraps the selected value between two resolved pieces, so only an
                // exact match finds the session.
                SessionItem sessionItem = SessionCacheManager.GetCacheModel<SessionItem>((string)ConcatThreeStrings(ResolveString(7592), selected, ResolveString(382)), "");
                if (sessionItem == null)
                {
                    // The selected value is escaped because it is placed inside a script string
                    // literal that runs in the frame.
                    ExecuteInFrame(GetFrame(GetBrowser(GetFormBrowser(mainForm)), ResolveString(18300)), ConcatThreeStrings(ResolveString(21260), EscapeScriptString(selected), ResolveString(7358)));
                    return;
                }
                // The operator key comes from the session's id, not from the selected value.
                // Different selections that map to the same session therefore read the same list.
                string cacheKey = (string)FormatString(ResolveString(49212), GetSessionId(sessionItem));
                List<OperatorItem> operators = OperatorCacheManager.GetCacheList<OperatorItem>(cacheKey, "");
                JObject result = new JObject();
                result.Add((string)ResolveString(7552), selected);
                result.Add((string)ResolveString(26540), (JToken)ToJsonToken(operators));
                // Formatting.None keeps the JSON on one line so it fits inside a single script
                // expression.
                RunJavascript(mainForm, ConcatThreeStrings(ResolveString(151988), result.ToString(Newtonsoft.Json.Formatting.None), ResolveString(500)));
            }
            catch (Exception ex)
            {
                // Any failure, including a cache failure, is logged and swallowed, so the page
                // gets no reply.
                LogMessage(ConcatStrings(ResolveString(152032), ex.ToString()));
            }
        }

        private static string EscapeScriptString(string value)
        {
            if (value == null)
            {
                // Null is returned as null, and an empty string gives an empty string.
                return value;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // Characters below 0x20 cover tab and newline. U+2028 and U+2029 end a line inside
                // JavaScript literals. Escaping <, > and & keeps the text from closing a script
                // block or forming markup.
                if (c < 0x20 || c == '"' || c == '\'' || c == '\\' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private void OnShowNotice(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments == null || e.Arguments.Length <= 0)
            {
                return;
            }
            ShowNoticeOnForm(mainForm, ValidateString(e.Arguments[0]));
        }

        private void OnOpenChatSession(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length <= 0)
                {
                    return;
                }
                // Expects an object with a param string and an integer selectedKind. A missing
                // param makes the indexer return null, ToString then throws, and the catch below
                // logs it.
                JObject json = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                string str = json["param"].ToString();
                int num = Convert.ToInt32(json["selectedKind"]);
                EnumSelectedKind selectedKind = (EnumSelectedKind)num;
                bool isWx = selectedKind == EnumSelectedKind.wchat;
                if (!isWx)
                {
                    // Other kinds leave it to the form to open the chat from the raw param.
                    OpenChatOnForm(mainForm, str);
                    return;
                }
                // "ctx|user" yields array[0]="ctx" and array[1]="user". Without a '|', reading
                // array[1] throws and the exception is logged.
                string[] array = str.Split('|');
                // Opening the entry that is already selected clears AppGlobal.CurrentSelected. The
                // whole param string is compared, not just the user part.
                if (CompareStrings(str, AppGlobal.CurrentSelected) == 0)
                {
                    AppGlobal.CurrentSelected = string.Empty;
                }
                string contextName = array[0];
                string userName = array[1];
                WCClient.Code.WeiXin.Services.ChatContext chatContext = (WCClient.Code.WeiXin.Services.ChatContext)GetChatContextForUser(contextName);
                // An unknown context or contact ends the call silently, without telling the page.
                if (chatContext == null)
                {
                    return;
                }
                WCClient.Code.WeiXin.Models.WXUser wxUser = GetChatContact(chatContext, userName) as WCClient.Code.WeiXin.Models.WXUser;
                if (wxUser == null)
                {
                    return;
                }
                // The active user and the unread flag are updated before the frame receives the
                // serialized user data.
                SetActiveChatUser(chatContext, GetUserName(wxUser));
                SetUnreadFlag(wxUser, false);
                ExecuteInFrame(GetFrame(GetBrowser(GetFormBrowser(mainForm)), ResolveString(18300)), ConcatThreeStrings(ResolveString(21260), SerializeToJson(GetUserData(wxUser)), ResolveString(7358)));
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(ResolveString(152104), ex.ToString()));
            }
        }

        private void OnSetFormData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length <= 0)
                {
                    return;
                }
                JObject json = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                // The whole parsed object goes to the form unchanged.
                SetFormDataOnForm(mainForm, json);
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(ResolveString(152170), ex.ToString()));
            }
        }

        /// <summary>
        /// Lets the user pick a document and sends it to a WXUser. It has no try/catch, so parsing,
        /// dialog or lookup exceptions reach the V8 caller.
        /// </summary>
        private void OnSendFileToWxUser(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments == null || e.Arguments.Length <= 0)
            {
                return;
            }
            JObject json = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            string str = json["param"].ToString();
            int num = Convert.ToInt32(json["selectedKind"]);
            EnumSelectedKind selectedKind = (EnumSelectedKind)num;
            bool isWx = selectedKind == EnumSelectedKind.wchat;
            if (!isWx)
            {
                SendFileOnForm(mainForm, str);
                return;
            }
            // If the dialog is cancelled, the method returns without a message to the page.
            OpenFileDialog openDialog = new OpenFileDialog();
            SetDialogFilter(openDialog, GetFileFilter());
            if (ShowCommonDialog(openDialog) != DialogResult.OK)
            {
                return;
            }
            string fileName = (string)GetDialogFileName(openDialog);
            FileInfo fileInfo = new FileInfo(fileName);
            // The comparison is strict, so a file of exactly Config.Doc_Size_Max bytes is
            // accepted.
            if (GetFileLength(fileInfo) > Config.Doc_Size_Max)
            {
                RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetFileTooLargeNotice(), ResolveString(7358)));
                return;
            }
            // Same "context|user" layout as in OnOpenChatSession; a param without '|' throws here.
            string[] strArray = str.Split('|');
            string contextName = strArray[0];
            string userName = strArray[1];
            WCClient.Code.WeiXin.Services.ChatContext chatContext = (WCClient.Code.WeiXin.Services.ChatContext)GetChatContextForUser(contextName);
            if (chatContext == null)
            {
                return;
            }
            // Connection status is checked only after a file is chosen. An offline context sends
            // GetGlobalState to the page instead.
            if (GetChatStatus(chatContext) == WCClient.Code.WeiXin.Services.ChatStatus.offline)
            {
                RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetGlobalState(), ResolveString(20186)));
                return;
            }
            // The contact is found by the user name part; an unknown name returns without sending.
            WCClient.Code.WeiXin.Models.WXUser oUser = GetChatContact(chatContext, userName) as WCClient.Code.WeiXin.Models.WXUser;
            if (oUser == null)
            {
                return;
            }
            ((WCClient.Code.WeiXin.WeiXinApp)GetWeiXinAppInstance()).SendFileToWXUser(fileName, oUser, chatContext.me, "");
        }

        /// <summary>
        /// Follows OnSendFileToWxUser step for step. The differences are that the dialog filter
        /// comes from GetAppContextObject and the limit is Config.Pic_Size_Max. The file is still
        /// sent through SendFileToWXUser.
        /// </summary>
        private void OnSendImageToWxUser(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments == null || e.Arguments.Length <= 0)
            {
                return;
            }
            JObject json = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            string str = json["param"].ToString();
            int num = Convert.ToInt32(json["selectedKind"]);
            EnumSelectedKind selectedKind = (EnumSelectedKind)num;
            bool isWx = selectedKind == EnumSelectedKind.wchat;
            if (!isWx)
            {
                SendImageOnForm(mainForm, str);
                return;
            }
            OpenFileDialog openDialog = new OpenFileDialog();
            SetDialogFilter(openDialog, GetAppContextObject());
            if (ShowCommonDialog(openDialog) != DialogResult.OK)
            {
                return;
            }
            string fileName = (string)GetDialogFileName(openDialog);
            FileInfo fileInfo = new FileInfo(fileName);
            // Strictly greater than, so an image exactly at Config.Pic_Size_Max passes.
            if (GetFileLength(fileInfo) > Config.Pic_Size_Max)
            {
                RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetImageTooLargeNotice(), ResolveString(7358)));
                return;
            }
            string[] strArray = str.Split('|');
            string contextName = strArray[0];
            string userName = strArray[1];
            WCClient.Code.WeiXin.Services.ChatContext chatContext = (WCClient.Code.WeiXin.Services.ChatContext)GetChatContextForUser(contextName);
            if (chatContext == null)
            {
                return;
            }
            // Uses the same offline notice and script wrapping as the file handler.
            if (GetChatStatus(chatContext) == WCClient.Code.WeiXin.Services.ChatStatus.offline)
            {
                RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetGlobalState(), ResolveString(20186)));
                return;
            }
            WCClient.Code.WeiXin.Models.WXUser oUser = GetChatContact(chatContext, userName) as WCClient.Code.WeiXin.Models.WXUser;
            if (oUser == null)
            {
                return;
            }
            ((WCClient.Code.WeiXin.WeiXinApp)GetWeiXinAppInstance()).SendFileToWXUser(fileName, oUser, chatContext.me, "");
        }

        private void OnShowError(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments == null || e.Arguments.Length <= 0)
            {
                return;
            }
            // The validated text goes to the form as is, with no escaping here.
            ShowErrorOnForm(mainForm, ValidateString(e.Arguments[0]));
        }

        private void OnOpenDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Passes null to ShowDevTools, so the form's own defaults decide how the tools open.
            mainForm.ShowDevTools(null);
        }

        /// <summary>
        /// This method and the two after it build the same script: GetPageStatus between the prefix
        /// and suffix used for the offline notice.
        /// </summary>
        private void PushSessionStatus()
        {
            RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetPageStatus(), ResolveString(20186)));
        }

        private void RefreshPageStatus()
        {
            // Identical to PushSessionStatus; GetPageStatus is read fresh on each call.
            RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetPageStatus(), ResolveString(20186)));
        }

        private void SyncPageStatus()
        {
            // Identical to the two methods above, so any of the three pushes the current page
            // status.
            RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetPageStatus(), ResolveString(20186)));
        }
    }
}
