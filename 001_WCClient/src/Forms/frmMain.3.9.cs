using ChromeUI;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNewMessage(WCClient.Code.WeiXin.Models.WXMsg a, string b)
        {
            frmMain.ChatMessageState buBO = new frmMain.ChatMessageState();
            buBO.owner = this;
            buBO.msg = a;
            try
            {
                frmMain.ChatUserState btBO = new frmMain.ChatUserState();
                btBO.parent = buBO;
                WCClient.Code.WeiXin.Services.ChatContext context = (WCClient.Code.WeiXin.Services.ChatContext)JsonConvert.DeserializeObject(b, typeof(WCClient.Code.WeiXin.Services.ChatContext));
                if (context == null)
                {
                    // A payload that parses to null is dropped silently.
                    return;
                }
                btBO.user = context.GetUser(btBO.parent.msg.FromUserName) as WCClient.Code.WeiXin.Models.WXUser;
                if (btBO.user == null)
                {
                    // Messages from a sender unknown to this context are ignored.
                    return;
                }
                btBO.chatting = false;
                // The selection key is the raw context JSON from b, then a separator, then the
                // sender's user name. So b serves both as JSON to parse and as part of the key.
                // The chat counts as open only when the whole key matches CurrentSelected exactly.
                if (string.Compare(WCClient.Code.AppGlobal.CurrentSelected, string.Concat(b, WCClient.Code.MsgID.StringIndex(21354), btBO.parent.msg.FromUserName)) == 0)
                {
                    btBO.chatting = true;
                }
                // Invoke blocks this thread until Run finishes on the UI thread. An exception
                // thrown in Run comes back here and is logged.
                this.Invoke(new Action(btBO.Run));
            }
            catch (Exception ex)
            {
                WCClient.Code.AppGlobal.WriteDebugLog(WCClient.Code.MsgID.StringIndex(21516) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeJavaScript(string a)
        {
            try
            {
                // JavaScriptStringEncode escapes quotes and backslashes but adds no quotes. The
                // surrounding fragments must supply the string delimiters.
                this.WebView.Browser.GetFrame(WCClient.Code.MsgID.StringIndex(18698)).ExecuteJavaScript(string.Concat(WCClient.Code.MsgID.StringIndex(21580), HttpUtility.JavaScriptStringEncode(a), WCClient.Code.MsgID.StringIndex(8204)));
            }
            catch (Exception ex)
            {
                WCClient.Code.AppGlobal.WriteDebugLog(WCClient.Code.MsgID.StringIndex(21624) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncGroupContacts(string a)
        {
            frmMain.ContactSyncState bzObj = null;
            try
            {
                // Group contacts are pushed only while a user or friend entry is selected.
                // Otherwise the call does nothing.
                if (WCClient.Code.AppGlobal.CurrentSelectedKind != WCClient.Code.EnumSelectedKind.wuser && WCClient.Code.AppGlobal.CurrentSelectedKind != WCClient.Code.EnumSelectedKind.wfriend)
                {
                    return;
                }
                bzObj = new frmMain.ContactSyncState();
                bzObj.owner = this;
                List<WCClient.Code.WeiXin.Models.FriendGroupItem> list = null;
                WCClient.Code.WeiXin.Services.ChatContext context = (WCClient.Code.WeiXin.Services.ChatContext)JsonConvert.DeserializeObject(a, typeof(WCClient.Code.WeiXin.Services.ChatContext));
                if (context != null)
                {
                    list = context.Get_GroupContacts();
                }
                // A null list sends nothing. An empty list is still sent as an empty array.
                if (list == null)
                {
                    return;
                }
                bzObj.data = new JObject();
                bzObj.data.Add(WCClient.Code.MsgID.StringIndex(21674), WCClient.Code.AppGlobal.FormatJsonResult(a));
                bzObj.data.Add(WCClient.Code.MsgID.StringIndex(21684), JArray.FromObject(list));

                // Run executes synchronously on the UI thread. Its failures are caught and logged
                // below.
                this.Invoke(new Action(bzObj.Run));
            }
            catch (Exception ex)
            {
                WCClient.Code.AppGlobal.WriteDebugLog(WCClient.Code.MsgID.StringIndex(21700) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyChatlistSyncSetting(string a)
        {
            // The chat list is reloaded only when the sync setting is exactly 1.
            if (WCClient.Code.Config.UserSetting.WeChatSyncChatlist == 1)
            {
                WCClient.Code.AppGlobal.UIAction(new Action(this.LoadChatSessions), null, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendUserInfo(string a, WCClient.Code.WeiXin.Models.WXUser b, int c = 0)
        {
            try
            {
                if (b == null)
                {
                    return;
                }
                // The context is parsed only as a check. If a does not parse to a context, nothing
                // is sent.
                WCClient.Code.WeiXin.Services.ChatContext context = (WCClient.Code.WeiXin.Services.ChatContext)JsonConvert.DeserializeObject(a, typeof(WCClient.Code.WeiXin.Services.ChatContext));
                if (context == null)
                {
                    return;
                }
                // With c set to 0, the whole user goes to the page as a JSON object literal. Any
                // other value sends only the escaped UserName inside a string literal.
                if (c == 0)
                {
                    this.WebView.Browser.GetFrame(WCClient.Code.MsgID.StringIndex(18698)).ExecuteJavaScript(string.Concat(WCClient.Code.MsgID.StringIndex(21770), JsonConvert.SerializeObject(b.ToJObject(), Formatting.None), WCClient.Code.MsgID.StringIndex(702)));
                }
                else
                {
                    this.WebView.Browser.GetFrame(WCClient.Code.MsgID.StringIndex(18698)).ExecuteJavaScript(string.Concat(WCClient.Code.MsgID.StringIndex(21814), HttpUtility.JavaScriptStringEncode(b.UserName), WCClient.Code.MsgID.StringIndex(8204)));
                }
            }
            catch (Exception ex)
            {
                WCClient.Code.AppGlobal.WriteDebugLog(WCClient.Code.MsgID.StringIndex(21874) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeOnUiThread()
        {
            try
            {
                this.Invoke(new Action(this.OpenPrimaryLink));
            }
            catch (Exception ex)
            {
                WCClient.Code.AppGlobal.WriteDebugLog(WCClient.Code.MsgID.StringIndex(21932) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeUiRefresh(string a)
        {
            try
            {
                this.Invoke(new Action(this.OpenSecondaryLink));
            }
            catch (Exception ex)
            {
                WCClient.Code.AppGlobal.WriteDebugLog(WCClient.Code.MsgID.StringIndex(21994) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartBackgroundTaskA()
        {
            WCClient.Code.AppGlobal.UIAction(new Action(this.LoadDictionaryData), null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartBackgroundTaskB()
        {
            WCClient.Code.AppGlobal.UIAction(new Action(this.LoadReplyData), null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ScheduleChatListInit()
        {
            frmMain.ChatListInitState caBO = new frmMain.ChatListInitState();
            caBO.owner = this;
            // The list is built on the calling thread before the UI action is queued. dics may be
            // null.
            caBO.dics = this.BuildChatListItems();
            WCClient.Code.AppGlobal.UIAction(new Action(caBO.Run), null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<long, string> BuildChatListItems()
        {
            Dictionary<long, string> dictionary = null;
            if (Settings.Default.ChatListStyle == 0)
            {
                if (!string.IsNullOrEmpty(WCClient.Code.Config.UserSetting.FriendlyObjects) && WCClient.Code.PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, WCClient.Code.EnumOperatorPermission.k29))
                {
                    string[] array = WCClient.Code.Config.UserSetting.FriendlyObjects.Split(new char[]
                    {
                        '|'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    if (array.Length != 0)
                    {
                        dictionary = new Dictionary<long, string>();
                        int num = 0;
                        WCClient.Code.Models.DummyOperatorItem dummyOperatorItem = null;
                        dictionary.Add((long)WCClient.Code.Config.OperatorID, AccountService.LabelProvider.GetOwnLabel());
                        foreach (string value in array)
                        {
                            num = WCClient.Code.Common.CheckData.Check_Int(value);
                            // This skips values that are not positive and IDs already present,
                            // including the own ID added before the loop. With OperatorID 5 and
                            // FriendlyObjects "12|12|abc|7", the result is 5, then 12 once and 7
                            // if both are cached. "abc" is kept only if Check_Int turns it into a
                            // positive number.
                            if (num > 0 && !dictionary.ContainsKey((long)num))
                            {
                                // The robot is matched on the decimal text of the parsed ID. It
                                // takes RobotName and never needs an operator cache entry.
                                if (string.Compare(num.ToString(), WCClient.Code.Config.RobotID) == 0)
                                {
                                    dictionary.Add((long)num, WCClient.Code.Config.RobotName);
                                }
                                else
                                {
                                    // 获取对应账户的详情
                                    dummyOperatorItem = WCClient.Code.OperatorCacheManager.GetCacheModel<WCClient.Code.Models.DummyOperatorItem>(string.Concat(Helpers.CacheKeyBuilder.GetString(22050), num), "");
                                    // Accounts with no operator cache entry are left out without
                                    // logging.
                                    if (dummyOperatorItem == null)
                                    {
                                        continue;
                                    }
                                    dictionary.Add((long)num, dummyOperatorItem.operatorname);
                                }
                            }
                        }
                        // Only the agent's own entry is left, so there is nothing to choose
                        // between and no list is returned.
                        if (dictionary.Count <= 1)
                        {
                            dictionary = null;
                        }
                    }
                }
            }
            else
            {
                dictionary = new Dictionary<long, string>();
                int num2 = 0;
                WCClient.Code.Models.DummyOperatorItem dummyOperatorItem2 = null;
                dictionary.Add(0L, AccountService.LabelProvider.GetAllLabel());
                dictionary.Add((long)WCClient.Code.Config.OperatorID, AccountService.LabelProvider.GetOwnLabel());
                if (!string.IsNullOrEmpty(WCClient.Code.Config.UserSetting.FriendlyObjects) && WCClient.Code.PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, WCClient.Code.EnumOperatorPermission.k29))
                {
                    string[] array2 = WCClient.Code.Config.UserSetting.FriendlyObjects.Split(new char[]
                    {
                        '|'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    if (array2.Length != 0)
                    {
                        foreach (string value2 in array2)
                        {
                            num2 = WCClient.Code.Common.CheckData.Check_Int(value2);
                            if (num2 > 0 && !dictionary.ContainsKey((long)num2))
                            {
                                if (string.Compare(num2.ToString(), WCClient.Code.Config.RobotID) == 0)
                                {
                                    dictionary.Add((long)num2, WCClient.Code.Config.RobotName);
                                }
                                else
                                {
                                    dummyOperatorItem2 = WCClient.Code.OperatorCacheManager.GetCacheModel<WCClient.Code.Models.DummyOperatorItem>(string.Concat(Helpers.CacheKeyBuilder.GetString(22050), num2), "");
                                    if (dummyOperatorItem2 == null)
                                    {
                                        continue;
                                    }
                                    dictionary.Add((long)num2, dummyOperatorItem2.operatorname);
                                }
                            }
                        }
                    }
                }
                // These fixed entries are added after the loop, when their keys are not already
                // taken, so they come after the permitted accounts.
                if (!dictionary.ContainsKey(1L))
                {
                    dictionary.Add(1L, AccountService.LabelProvider.GetFirstExtraLabel());
                }
                if (!dictionary.ContainsKey(2L))
                {
                    dictionary.Add(2L, AccountService.LabelProvider.GetSecondExtraLabel());
                }
            }

            return dictionary;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshChatList()
        {
            frmMain.ChatListRefreshState cdBO = new frmMain.ChatListRefreshState();
            cdBO.owner = this;
            // The list is rebuilt on each refresh, so changes to FriendlyObjects, permissions or
            // the cache take effect here. dics may be null.
            cdBO.dics = this.BuildChatListItems();
            WCClient.Code.AppGlobal.UIAction(new Action(cdBO.Run), null, null);
        }
    }
}
