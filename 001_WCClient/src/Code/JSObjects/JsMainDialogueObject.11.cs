/*
 * Provides two friend-request handlers that do their work on a thread-pool task and return nothing
 * directly. Each resolves per-account state from the uin argument, does the lookup or network call
 * off the UI thread, then uses mainForm.BeginInvoke so the script runs on the form's thread.
 * wx_add_user reports the outcome as a toast. wx_get_log sends a JSON profile of a recommended
 * user to the main dialogue frame. Exceptions inside the tasks are logged and not rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Forms;
using WCClient.Code.WeiXin;
using Chromium.Event;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {

        /// <summary>
        /// 添加好友
        /// </summary>
        /// <param name="uin"></param>
        /// <param name="username"></param>
        public void wx_add_user(string uin, string username)
        {
            // The context is fetched on the calling thread before the task starts, and the task
            // later reads the account's own nickname from it for the request text.
            ChatContext conttext = ChatContext.GetInstance(uin);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ChatService chatService = GlobalService.GetService(uin);
                    // With no service registered for this uin the call ends silently and no toast
                    // is shown.
                    if (chatService == null)
                    {
                        return;
                    }
                    var success = chatService.WxAddUser(username, String.Format(Localization.StringResources.LocalizedText20(), conttext.me.NickName));

                    // Script must run on the form's thread, so the result is sent back through
                    // BeginInvoke rather than executed from the task.
                    mainForm.BeginInvoke(new Action(() => {
                        if (success)
                        {
                            mainForm.ExecuteJavascript(String.Format(@"WCObject.showToast('{0}')", Localization.StringResources.LocalizedText21()));
                        }
                        else
                        {
                            mainForm.ExecuteJavascript(String.Format(@"WCObject.showToast('{0}')", Localization.StringResources.LocalizedText22()));
                        }
                    }));
                }
                catch (Exception exp)
                {
                    LogHelper.Log(StringResource.Log_ChatMessColDeal + exp);
                }
            });
        }


        /// <summary>
        /// 获取好友推荐消息信息
        /// </summary>
        /// <param name="uin"></param>
        /// <param name="ticket"></param>
        /// <param name="msgid"></param>
        public void wx_get_log(string uin, string ticket, string msgid)
        {
            ChatContext conttext = ChatContext.GetInstance(uin);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    WXUser WXUserTemp = conttext.GetContactInAll(StringResource.Dialogue_VerifyMsgUserName) as WXUser;
                    if (WXUserTemp == null)
                    {
                        return;
                    }

                    WXMsg msg = (WXMsg)WXUserTemp.GetMsg(msgid);
                    // Only type 37 messages are used for the recommendation data read below; any
                    // other type, or an unknown msgid, ends with no callback.
                    if (msg == null || msg.Type != 37)
                    {
                        return;
                    }

                    var profile = new JObject();
                    profile.Add(StringResource.Dialogue_JSONUin, uin);
                    profile.Add(StringResource.Dialogue_JSONTicket, ticket);
                    profile.Add(StringResource.Dialogue_JSONMsgId, msgid);
                    profile.Add(StringResource.Dialogue_JSONWXUin, msg.RecommendInfo.UserName);
                    profile.Add(StringResource.Dialogue_JSONNickname, msg.RecommendInfo.NickName);
                    // Province and city are joined with a separator, so an empty province still
                    // leaves the separator in front of the city.
                    profile.Add(StringResource.Dialogue_JSONArea, msg.RecommendInfo.Province + StringResource.Dialogue_AreaSeparator + msg.RecommendInfo.City);
                    profile.Add(StringResource.Dialogue_JSONSex, CheckData.Check_Int(msg.RecommendInfo.Sex));

                    //获取用户
                    object log = conttext.GetContactInAll(msg.RecommendInfo.UserName);

                    // A non-null lookup means the recommended user is already a contact; the
                    // remark name falls back to an empty string when that entry is not a WXUser.
                    if (log == null)
                    {
                        profile.Add(StringResource.Dialogue_JSONIsMPContact, false);
                    }
                    else
                    {
                        profile.Add(StringResource.Dialogue_JSONIsMPContact, true);
                        WXUser user = log as WXUser;
                        profile.Add(StringResource.Dialogue_JSONRemarkName, user != null ? user.RemarkName : "");
                    }

                    mainForm.BeginInvoke(new Action(() =>
                    {
                        // Backslashes are doubled before quotes are escaped, so the backslashes
                        // added for quotes are not doubled again; for example a'b\c becomes
                        // a\'b\\c, which stays intact inside the single-quoted literal.
                        string json = JsonConvert.SerializeObject(profile, Formatting.None).Replace("\\", "\\\\").Replace("'", "\\'");
                        // The frame is looked up by name when the script runs, and the profile is
                        // passed as a single JSON string argument.
                        mainForm.Chromium.Browser.GetFrame(StringResource.FrameName_MainDialogue).ExecuteJavaScript(@"top.setShareAppcationMsg('" + json + "')");
                    }));
                }
                catch (Exception exp)
                {
                    LogHelper.Log(StringResource.Log_RecommendMsgDeal + exp);
                }
            });
        }
    }
}
