using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Net.HtmlUI;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ChromeUI;

using WCClient.Code;
using WCClient.Forms;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Data;
using WCClient.Code.Common;
using WCClient.Code.Models;

using Interop.MSScriptControl;

using WCClient.Code.WeiXin.Common;
using System.Net.Sockets;
using ChromeUI.Win32;

namespace WCClient.Forms
{
    /// <summary>
    /// 写了一系列的接口
    /// 
    /// 前端调用这些接口，传入参数，调用C#方法
    /// 
    /// </summary>
    public partial class frmMain : Formium
    {
        //聊天内容、SYNC同步的时候広播
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BroadcastChatMessage(WXMsg msg, string operatorid)
        {
            // Any failure here is logged and swallowed, so a bad message never reaches the caller.
            try
            {
                bool chatting = false;

                var tmpChatContext = (ChatContext)WCService.Get_ChatContext(operatorid);
                if (tmpChatContext == null) return;

                WXUser user = tmpChatContext.Get_Contact(msg.GetSenderUserNameOrReceiveUserName()) as WXUser;
                if (user == null) return;

                // Chatting is true only when this contact under this operator is the current
                // selection. The UI then shows the message in the open conversation.
                if (AppGlobal.CurrentSelected == SelectedKeyHelper.GetNormalKey(operatorid, msg.GetSenderUserNameOrReceiveUserName()))
                    chatting = true;//收到的当前聊天窗口的内容，则直接显示到当前聊天窗口
                else
                    chatting = false;

                // Invoke runs the UI work on the form's thread. The single message goes as a
                // one-item batch keyed by the contact name.
                this.Invoke(new Action(() =>
                {
                    cyiqS58ZQq(new KeyValuePair<string, IEnumerable<WXMsg>>(msg.GetSenderUserNameOrReceiveUserName(), new List<WXMsg>() { msg }), operatorid, chatting);

                    ExecuteJs(AppGlobal.GenerateJsAlertString(user.NickName + "收到新消息"));
                }));
            }
            catch (Exception ex)
            {
                log.AppendLog(ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ExecuteJs(string js)
        {
            try
            {
                execCallback(Webview, "execjav", js);
            }
            catch (Exception ex)
            {
                log.AppendLog(ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PushFriendGroups(string operatorid)
        {
            try
            {
                // Groups are pushed only while a user or friend view is selected. Otherwise the
                // call does nothing.
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser
                    || AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    List<FriendGroupItem> groups = null;

                    var tmpChatContext = (ChatContext)WCService.Get_ChatContext(operatorid);
                    if (tmpChatContext != null)
                        groups = tmpChatContext.Get_GroupContacts();

                    // A missing chat context or a null group list sends nothing to the page.
                    if (groups == null) return;

                    JObject data = new JObject();
                    data.Add("operatorid", operatorid);
                    data.Add("groups", JToken.FromObject(groups));

                    this.Invoke(new Action(() =>
                    {
                        execCallback(Webview, "getFriend", data);
                    }));
                }
            }
            catch (Exception ex)
            {
                log.AppendLog(ex.ToString());
            }
        }


        //执行一次同步
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RunSyncOnce(string data)
        {
            // A background sync runs only when WeChatSyncChatlist is exactly 1. BeginInvoke keeps
            // it off the calling thread.
            bool runonce = WCClient.Code.Config.UserSetting.WeChatSyncChatlist != 1;

            if (runonce == false)
            {
                new Action(() =>
                {
                    WeChatService.SyncOnce();
                }).BeginInvoke(null, null);
            }
        }




        //发送消息广播
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PushContactUpdate(string operatorid, WXUser user, int dosend = 0)
        {
            try
            {
                if (user == null) return;

                var tmpChatContext = (ChatContext)WCService.Get_ChatContext(operatorid);
                if (tmpChatContext == null) return;

                // A non-zero dosend adds the "friend" argument, which makes the page show the
                // sender ahead of the name.
                if (dosend == 0)
                {
                    execCallback(Webview, "UpdateContact", JsonConvert.SerializeObject(user, Newtonsoft.Json.Formatting.None));
                }
                else
                {
                    execCallback(Webview, "UpdateContact", JsonConvert.SerializeObject(user), "friend");//好友发送消息会显示在姓名前
                }
            }
            catch (Exception ex)
            {
                log.AppendLog(ex.ToString());
            }
        }

        //打开群
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OpenGroup()
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                    safeuiLblContactCount.Visible = false;
                }));
            }
            catch (Exception ex)
            {
                log.AppendLog(ex.ToString());
            }
        }

        //打开好友列表
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OpenFriendList(string data)
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                }));
            }
            catch (Exception ex)
            {
                log.AppendLog(ex.ToString());
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void sDNqQn2Evn()
        {
            new Action(() =>
            {
            }).BeginInvoke(null, null);

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BeginRefreshChatList()
        {


            // RefreshChatList runs on the thread pool, so the caller returns at once.
            new Action(() =>
            {
                RefreshChatList();
            }).BeginInvoke(null, null);
        }




        //刷新聊天记录列表
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshChatRecords()
        {
            // The owner list is built on the calling thread, and only the script callback goes to
            // the thread pool. A null list is passed through as is.
            var dics = GetChatListOwners();

            new Action(() =>
            {
                execCallback(Webview, "refreshChatList", dics);
            }).BeginInvoke(null, null);

        }

        /// <summary>
        /// 根据设置的方式，决定哪些聊天记录需要更新到首页的聊天列表
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Dictionary<long, string> GetChatListOwners()
        {
            Dictionary<long, string> result = null;
            // The choice of owners depends on the ChatListStyle setting. Style 0 lists only self
            // and permitted colleagues and returns null when there are none. Any other style
            // always returns a list.
            switch (Properties.Settings.Default.ChatListStyle)
            {
                case 0:         //独立
                    // Colleagues are listed only when FriendlyObjects is non-empty and the k29
                    // permission is held. Otherwise this style returns null.
                    if (!string.IsNullOrEmpty(WCClient.Code.Config.UserSetting.FriendlyObjects)
                        && PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k29))//好友可见
                    {
                        //分割工号
                        var jhs = WCClient.Code.Config.UserSetting.FriendlyObjects.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (jhs.Length > 0)
                        {
                            result = new Dictionary<long, string>();

                            //工号来转名称
                            long tmpopid = 0;
                            DummyOperatorItem opiteminfo = null;
                            result.Add(Config.OperatorID, Wording.Me);
                            foreach (var item in jhs)
                            {
                                tmpopid = CheckData.Check_Int(item);
                                // This skips non-positive ids and ids already present. A listed id
                                // equal to self is therefore dropped, because self was added
                                // first.
                                if (tmpopid > 0 && !result.ContainsKey(tmpopid))
                                {
                                    // The robot is matched by comparing id text and named from
                                    // config. It never needs a cache entry.
                                    if (string.Compare(tmpopid.ToString(), Config.RobotID) == 0)
                                        result.Add(tmpopid, Config.RobotName);
                                    else
                                    {
                                        opiteminfo = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(Consts.GetSingleOperatorKey + tmpopid, "");
                                        // A colleague missing from the operator cache is left out
                                        // of the list.
                                        if (opiteminfo == null) continue;

                                        result.Add(tmpopid, opiteminfo.operatorname);
                                    }
                                }
                            }

                            // Self is always the first entry, so a count of one means no colleague
                            // was added. The method then returns null.
                            if (result.Count <= 1)      //如果只有自己，则不处理
                                result = null;
                        }
                    }
                    break;
                default:         //聚合
                    // Entry 0 comes first and entry 1 and 2 come last, so every list has this
                    // shape: 0, self, colleagues, 1, 2. For example, self 5 with FriendlyObjects
                    // "12||12|7" gives 0, 5, 12, 7, 1, 2 when 12 and 7 are cached.
                    result = new Dictionary<long, string>();

                    //工号来转名称
                    long tmpopid2 = 0;
                    DummyOperatorItem opiteminfo2 = null;
                    result.Add(0, Wording.Whole);
                    result.Add(Config.OperatorID, Wording.Me);

                    if (!string.IsNullOrEmpty(WCClient.Code.Config.UserSetting.FriendlyObjects)
                        && PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k29))//好友可见
                    {
                        //分割工号
                        var jhs = WCClient.Code.Config.UserSetting.FriendlyObjects.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (jhs.Length > 0)
                        {
                            foreach (var item in jhs)
                            {
                                tmpopid2 = CheckData.Check_Int(item);
                                if (tmpopid2 > 0 && !result.ContainsKey(tmpopid2))
                                {
                                    if (string.Compare(tmpopid2.ToString(), Config.RobotID) == 0)
                                        result.Add(tmpopid2, Config.RobotName);
                                    else
                                    {
                                        opiteminfo2 = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(Consts.GetSingleOperatorKey + tmpopid2, "");
                                        if (opiteminfo2 == null) continue;

                                        result.Add(tmpopid2, opiteminfo2.operatorname);
                                    }
                                }
                            }
                        }
                    }
                    //系统消息
                    result[1L] = Wording.System;
                    result[2L] = Wording.Global;
                    break;
            }
            return result;
        }

        //专门放到工作线程中
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RefreshChatList()
        {
            // The owner list is built on the calling thread, and only the script callback goes to
            // the thread pool. A null list is passed through as is.
            var dics = GetChatListOwners();

            new Action(() =>
            {
                execCallback(Webview, "refreshChatList", dics);
            }).BeginInvoke(null, null);
        }


    }
}
