/*
 * Handles calls from the browser's JavaScript by taking their first argument and passing it to the
 * main form or to AppGlobal. Most handlers first parse that argument as a JSON object and read
 * fields through the Validate helpers. HandleChatMessage does the most work. It checks that the
 * chat exists and is online, screens the text for sensitive words, saves each embedded image to
 * the media directory and sends it as a file, then sends whatever text is left. The handlers share
 * the mainForm field and static AppGlobal state.
 */
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text.RegularExpressions;
using WCClient.Code;
using WCClient.Code.CommonTools;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {
        #region 聊天窗口切换,用于单人聊天系统才有意义

        /// <summary>
        /// Returns quietly if there are no arguments, the JSON is null, the user ID is empty or no
        /// chat context matches. Any exception is logged, not rethrown.
        /// </summary>
        private void HandleChatMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                var args = e.Arguments;
                if (args == null || args.Length == 0)
                    return;
                JObject obj = JsonConvert.DeserializeObject<JObject>(args[0].ToString());
                if (obj == null)
                    return;
                string userID = (string)ValidateString(obj[ResolveString(86826)]);
                if (ClsConvert.IsNullOrEmpty(userID))
                    return;

                //确认当前昵称存在
                ChatContext context = WeiXinApp.FindContext<ChatContext>(userID);
                if (context == null)
                    return;

                // For an offline contact, it shows a message through a script built from the
                // global state and stops before building the message.
                if (context.Status == ChatStatus.offline)
                {
                    RunJavascript(mainForm, string.Concat(ResolveString(20198), GetGlobalState(), ResolveString(20186)));
                    return;
                }

                // The message is filled from seven JSON fields. Each value goes through a Validate
                // helper, so a missing key still reaches the setter.
                WXMsg msg = new WXMsg();
                SetFromUserName(msg, ValidateString(obj[ResolveString(95244)]));
                SetToUserName(msg, ValidateString(obj[ResolveString(95272)]));
                SetMessageContent(msg, ValidateString(obj[ResolveString(8026)]));
                SetMessageType(msg, ValidateInt(obj[ResolveString(73008)]));
                SetCreateTime(msg, ValidateDateTime(obj[ResolveString(72984)]));
                SetMsgId(msg, ValidateString(obj[ResolveString(72970)]));
                SetMessageStatus(msg, ValidateInt(obj[ResolveString(151546)]));

                //先判断是否接收到敏感词
                string sensitiveWords = string.Empty;
                // A sensitive-word hit reports the matched words back through a script and sends
                // nothing, not even images.
                if (WeiXin.WeiXinApp.FindSensitiveWords((string)GetWxMessageContent(msg), out sensitiveWords))
                {
                    RunJavascript(mainForm, string.Concat(ResolveString(20198), FormatString(GetRuntimeInstance(), sensitiveWords), ResolveString(20186)));
                    return;
                }

                //获取当前用户节点
                WXUser u = GetChatContact(context, GetToUserName(msg)) as WXUser;
                if (u == null)
                    return;

                //查找图片文件并转换
                string strContent = (string)GetWxMessageContent(msg);
                // Each match of this pattern is treated as an image tag. Every tag is removed from
                // the content, whether it was sent or skipped, so only the text is left for the
                // final send.
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex((string)ResolveString(151562));
                System.Text.RegularExpressions.MatchCollection matches = reg.Matches(strContent);
                string imageTag = string.Empty;
                string imageData = string.Empty;
                string suffix = string.Empty;
                string fileName = string.Empty;
                foreach (System.Text.RegularExpressions.Match i in matches)
                {
                    imageTag = i.ToString();
                    reg = new System.Text.RegularExpressions.Regex((string)ResolveString(151634), RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match m1 = reg.Match(imageTag);
                    // A tag is dropped without being sent if either sub-pattern fails or the
                    // suffix is empty.
                    if (!m1.Success)
                    {
                        strContent = strContent.Replace(imageTag, "");
                        continue;
                    }
                    imageData = m1.Groups[(string)ResolveString(151688)].Value;

                    reg = new System.Text.RegularExpressions.Regex((string)ResolveString(151698), RegexOptions.IgnoreCase);
                    m1 = reg.Match(imageTag);
                    if (!m1.Success)
                    {
                        strContent = strContent.Replace(imageTag, "");
                        continue;
                    }
                    suffix = m1.Groups[(string)ResolveString(151688)].Value;
                    if (ClsConvert.IsNullOrEmpty(suffix))
                    {
                        strContent = strContent.Replace(imageTag, "");
                        continue;
                    }

                    // The name is the first 8 characters of a new Guid in the resolved format,
                    // then a separator and the suffix. FileMode.Create below overwrites any file
                    // that already has this name.
                    fileName = Guid.NewGuid().ToString((string)ResolveString(59630)).Substring(0, 8) + ResolveString(18736) + suffix;
                    // Only the text after the first comma is decoded. For "x,QUJD", "QUJD" gives 3
                    // bytes. With no comma, IndexOf returns -1, the start becomes 0, and the whole
                    // string is decoded.
                    byte[] arr = Convert.FromBase64String(imageData.Substring(imageData.IndexOf(',') + 1));

                    //检查目录
                    if (!Directory.Exists(GetMediaDirectory()))
                        Directory.CreateDirectory(GetMediaDirectory());
                    // The directory and file name are joined with no separator, so
                    // GetMediaDirectory must end with one for the file to land inside it.
                    FileStream fs1 = new FileStream(GetMediaDirectory() + fileName, FileMode.Create);
                    fs1.Write(arr, 0, arr.Length);
                    fs1.Close();

                    //图片转换结束
                    ((WeiXinApp)GetWeiXinAppInstance()).SendFileToWXUser(GetMediaDirectory() + fileName, u, context.me, "");
                    strContent = strContent.Replace(imageTag, "");
                }

                // A message that held only images ends up empty here and is not sent as text.
                SetMessageContent(msg, strContent);
                if (!ClsConvert.IsNullOrEmpty((string)GetWxMessageContent(msg)))
                    SendMessageToUser(u, msg, false);
            }
            catch (Exception ex)
            {
                LogMessage(ResolveString(151768) + ex.ToString());
            }
        }

        /// <summary>
        /// Parses the first argument and hands the resulting object, which may be null, straight to
        /// the form. A parse exception is not caught here.
        /// </summary>
        private void ForwardJsonPayload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                ForwardPayloadToForm(mainForm, obj);
            }
        }

        #endregion

        #region 工具箱点击/输入状态

        /// <summary>
        /// Only the item ID is required. The text and value go through even when empty or
        /// defaulted.
        /// </summary>
        private void SendSelectedItem(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null)
                    return;

                string itemId = (string)ValidateString(obj[ResolveString(50440)]);
                string itemText = (string)ValidateString(obj[ResolveString(158)]);
                int itemValue = ValidateInt(obj[ResolveString(14878)]);
                if (ClsConvert.IsNullOrEmpty(itemId))
                    return;

                SendItemToForm(mainForm, itemId, itemText, itemValue);
            }
        }

        /// <summary>
        /// Together with OnInputEnded, this sets AppGlobal.IsInputState to 1 or 0. Calls are not
        /// counted, so the last call decides the state.
        /// </summary>
        private void OnInputStarted(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            AppGlobal.IsInputState = 1;
        }

        private void OnInputEnded(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            AppGlobal.IsInputState = 0;
        }
        #endregion

        #region 其他代码

        /// <summary>
        /// Stores the chosen value and kind in AppGlobal, then redraws the list and then the detail
        /// view. Errors are logged with the same prefix as HandleChatMessage.
        /// </summary>
        private void ApplySelection(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;
                string value = string.Empty;
                int kind = -1;
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (obj == null)
                    return;

                kind = ValidateInt(obj[ResolveString(12740)]);

                // Both tick fields go back to 0 before the new selection is stored.
                AppGlobal.CurrentSelectedTrackTicks = 0;
                AppGlobal.CurrentSelectedMsgTicks = 0;

                value = (string)ValidateString(obj[ResolveString(150622)]);
                AppGlobal.CurrentSelected = value;

                // The integer is cast to EnumSelectedKind without a range check, so any value read
                // from the JSON is stored.
                AppGlobal.CurrentSelectedKind = (EnumSelectedKind)kind;

                RefreshSelectionList(mainForm);
                RefreshSelectionDetail(mainForm);
            }
            catch (Exception ex)
            {
                LogMessage(ResolveString(151768) + ex.ToString());
            }
        }

        /// <summary>
        /// Reloads the main form. Failures are logged under their own prefix.
        /// </summary>
        private void RefreshMainForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                ReloadForm(mainForm);
            }
            catch (Exception ex)
            {
                LogMessage(ResolveString(151844) + ex.ToString());
            }
        }

        /// <summary>
        /// Passes the first argument, checked as a string, to the form without a try block.
        /// </summary>
        private void NotifyMainForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                NotifyForm(mainForm, ValidateString(e.Arguments[0]));
            }
        }

        private void SetMainFormValue(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The argument is turned into a string before ValidateLong reads it. Any error
                    // is logged.
                    SetFormValue(mainForm, ValidateLong(e.Arguments[0].ToString()));
                }
            }
            catch (Exception ex)
            {
                LogMessage(ResolveString(151912) + ex.ToString());
            }
        }

        private void UpdateMainFormText(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                // Like ShowMainFormText, this only forwards the first argument as a string. It
                // differs only in the form method it calls.
                UpdateFormText(mainForm, ValidateString(e.Arguments[0]));
            }
        }

        private void ShowMainFormText(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                ShowFormText(mainForm, ValidateString(e.Arguments[0]));
            }
        }

        #endregion
    }
}
