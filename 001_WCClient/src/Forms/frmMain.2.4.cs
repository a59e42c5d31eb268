using iFramework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using FenneDexIm.Code;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        void OnRecieveMessage(WXMsg msg, string scid)
        {
            try
            {
                WXUser __user = null;
                ChatContext _context = null;
                bool _cin = false;
                _context = (ChatContext)WeiXinManager.GetContext(scid);
                // A message whose context or sender is unknown is dropped without reaching the
                // page.
                if (_context == null) return;
                __user = _context.GetUser(msg.FromUserName) as WXUser;
                if (__user == null) return;
                // The selection key is scid + "_" + sender, so the script can tell whether the
                // message belongs to the open chat. It is computed before the UI call is queued.
                _cin = string.Compare(AppGlobal.CurrentSelected, scid + "_" + msg.FromUserName) == 0;
                // The try block only covers queuing this call. An exception thrown when the script
                // call runs later on the UI thread is not logged here.
                BeginInvoke(new Action(() =>
                {
                    CEFSharpHelper.Browser.ExecuteScriptAsync("getmessage2", _cin, JsonConvert.SerializeObject(msg, Formatting.None));
                }));
            }
            catch (Exception ex)
            {
                LogManager.WriteError("获取消息出错" + ex.ToString());
            }
        }

        void OnReloadSessionListResponse(string param)
        {
            try
            {
                CEFSharpHelper.Browser.ExecuteScriptAsync("getsessionlist", param);
            }
            catch (Exception ex)
            {
                LogManager.WriteError("获取消息会话出错2" + ex.ToString());
            }
        }

        void OnGetContactsResponse(string sid)
        {
            try
            {
                // Contacts are only pushed while a user or friend view is selected. Otherwise the
                // response is ignored.
                if (AppGlobal.CurrentSelectedKind != EnumSelectedKind.wuser && AppGlobal.CurrentSelectedKind != EnumSelectedKind.wfriend)
                {
                    return;
                }

                List<FriendGroupItem> __groups = null;
                ChatContext _context = (ChatContext)WeiXinManager.GetContext(sid);
                if (_context != null)
                {
                    __groups = _context.Get_GroupContacts();
                }
                if (__groups == null)
                {
                    return;
                }
                JObject __json = new JObject();
                __json.Add("scid", sid);
                __json.Add("groups", JArray.FromObject(__groups));
                BeginInvoke(new Action(() =>
                {
                    CEFSharpHelper.RefreshWxFriend(JsonConvert.SerializeObject(__json, Formatting.None));
                }));
            }
            catch (Exception ex)
            {
                LogManager.WriteError("获取联系人出错" + ex.ToString());
            }
        }

        void OnReloadMessageListResponse(string param)
        {
            if (Config.UserSetting.WeChatSyncChatlist == 1)
            {
                // The reload runs on a thread-pool thread and only when list sync is set to 1.
                new Action(ReloadMessageList).BeginInvoke(null, null);
            }
        }

        void OnRecieveAllMessage(string param, WXUser user, int wsType = 0)
        {
            try
            {
                if (user == null) return;
                ChatContext _context = (ChatContext)WeiXinManager.GetContext(param);
                if (_context == null) return;
                // wsType 0 sends the whole user as JSON. Any other value sends only the user name.
                if (wsType == 0)
                {
                    CEFSharpHelper.Browser.ExecuteScriptAsync("getallmessage", JsonConvert.SerializeObject(user, Formatting.None));
                }
                else
                {
                    CEFSharpHelper.Browser.ExecuteScriptAsync("getallmessagews", user.UserName);
                }

            }
            catch (Exception ex)
            {
                LogManager.WriteError("获取聊天记录出错" + ex.ToString());
            }
        }

        void OnRefreshResponse()
        {
            try
            {
                BeginInvoke(new Action(RefreshView));
            }
            catch (Exception ex)
            {
                LogManager.WriteError("刷新界面出错" + ex.ToString());
            }
        }

        void OnUpdateResponse(string param)
        {
            try
            {
                BeginInvoke(new Action(UpdateView));
            }
            catch (Exception ex)
            {
                LogManager.WriteError("更新界面出错" + ex.ToString());
            }
        }

        void StartBackgroundRefresh()
        {
            new Action(BackgroundRefresh).BeginInvoke(null, null);
        }

        void StartBackgroundSync()
        {
            new Action(BackgroundSync).BeginInvoke(null, null);
        }

        void InitChatList()
        {
            // The dictionary, possibly null, is built on the calling thread. Only the push to the
            // page runs in the background, and its failures are written out rather than rethrown.
            Dictionary<long, string> dics = GetChatListDictionary();
            new Action(() =>
            {
                try
                {
                    CEFSharpHelper.RefreshChatList(dics);
                }
                catch (Exception ex)
                {
                    CLR.WriteLine(ex.ToString());
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Returns null when ChatListStyle is 0 and no friendly operator resolves; any other style
        /// always returns keys 0, the operator's own ID, 1 and 2, plus any friendly operators that
        /// resolve.
        /// </summary>
        Dictionary<long, string> GetChatListDictionary()
        {
            Dictionary<long, string> dics = null;
            if (WCClient.Properties.Settings.Default.ChatListStyle == 0)
            {
                //判断用户自己是否有friendly权限
                if (!string.IsNullOrEmpty(Config.UserSetting.FriendlyObjects)
                    && PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k29))
                {
                    // RemoveEmptyEntries makes "|3||" yield just "3".
                    string[] _friendlyarr = Config.UserSetting.FriendlyObjects.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (_friendlyarr.Length != 0)
                    {
                        dics = new Dictionary<long, string>();
                        int __fri = 0;
                        DummyOperatorItem __temp = null;
                        dics.Add(Config.OperatorID, "全员模式");
                        foreach (string __item in _friendlyarr)
                        {
                            __fri = WCClient.Code.Common.CheckData.Check_Int(__item);
                            // Non-positive IDs are skipped, and ContainsKey drops repeats and the
                            // operator's own ID. With OperatorID 5 and "3|5|3", only 3 is added
                            // besides 5.
                            if (__fri > 0 && !dics.ContainsKey(__fri))
                            {
                                // The robot is matched by comparing strings and named from
                                // settings, because it is not looked up in the operator cache.
                                if (string.Compare(__fri.ToString(), Config.RobotID) == 0)
                                    dics.Add(__fri, Config.RobotName);
                                else
                                {
                                    __temp = OperatorCacheManager.GetCacheModel<DummyOperatorItem>("operator" + __fri, "");
                                    // Operators missing from the cache are left out without any
                                    // error.
                                    if (__temp == null)
                                    {
                                        continue;
                                    }
                                    dics.Add(__fri, __temp.operatorname);
                                }
                            }
                        }
                        // Only the operator's own entry was added, so null is returned instead of
                        // a one-item filter.
                        if (dics.Count <= 1)
                        {
                            dics = null;
                        }
                    }

                }
            }
            else
            {
                // In this style, entries 0 and the operator's own ID are always present, even
                // without the friendly permission.
                dics = new Dictionary<long, string>();
                int __fri = 0;
                DummyOperatorItem __temp = null;
                dics.Add(0, "数据");
                dics.Add(Config.OperatorID, "全员模式");
                if (!string.IsNullOrEmpty(Config.UserSetting.FriendlyObjects)
                 && PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k29))
                {
                    string[] _friendlyarr = Config.UserSetting.FriendlyObjects.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (_friendlyarr.Length != 0)
                    {

                        foreach (string __item in _friendlyarr)
                        {
                            __fri = WCClient.Code.Common.CheckData.Check_Int(__item);
                            if (__fri > 0 && !dics.ContainsKey(__fri))
                            {
                                if (string.Compare(__fri.ToString(), Config.RobotID) == 0)
                                    dics.Add(__fri, Config.RobotName);
                                else
                                {
                                    __temp = OperatorCacheManager.GetCacheModel<DummyOperatorItem>("operator" + __fri, "");
                                    if (__temp == null)
                                    {
                                        continue;
                                    }
                                    dics.Add(__fri, __temp.operatorname);
                                }
                            }
                        }
                    }

                }
                dics[1] = "自己";
                dics[2] = "未读";
            }
            return dics;
        }

        public void RefreshChatList()
        {
            Dictionary<long, string> dics = GetChatListDictionary();
            new Action(() =>
            {
                try
                {
                    CEFSharpHelper.RefreshChatList(dics);
                }
                catch (Exception ex)
                {
                    CLR.WriteLine(ex.ToString());
                }
            }).BeginInvoke(null, null);
        }
    }
}
