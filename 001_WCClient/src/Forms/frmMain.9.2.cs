/*
 * Runs the main form's background and loading work. A polling loop takes items from the shared
 * GlobalData.MsgSynchQueue and writes each one through GlobalData.DBManger. Another routine
 * gathers the latest contacts from every online chat context, orders them by message time, moves
 * online users to the front and passes the list to the page on the main thread. Other routines
 * read settings and reply rules, store them as JSON in AppContent.AppData on the UI thread, or
 * open a window at a given route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Net.HtmlUI;
using ChromeUI;
using WCClient.Code;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Forms;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Data;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using WCClient.Resources.Html;
namespace WCClient.Forms
{
    public class frmMain : Formium
    {
        #region 保存线程队列的新数据
        private void UpdataQueue()
        {
            try
            {
                StateSynchItem stateitem = null;
                // The loop stops only when the form is disposed or an exception escapes; a failed
                // UpdateQueue call is logged and affects only that item, not the whole loop.
                while (true)
                {
                    //竞争消息队列 
                    if (GlobalData.MsgSynchQueue.TryDequeue(out stateitem))
                    {
                        try
                        {
                            GlobalData.DBManger.UpdateQueue(stateitem);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("线程sql ：" + ex.ToString());
                        }
                    }
                    // The dispose check comes after the dequeue, so an item already taken is still
                    // written before the loop exits.
                    if (this.IsDisposed)
                        return;
                    // While items remain, the loop skips the sleep so a backlog drains at once.
                    // When the queue is empty, it polls every 100 ms.
                    if (GlobalData.MsgSynchQueue.Count > 0)
                        continue;
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                Log.Error("线程sql ：" + ex.ToString());
            }
        }
        #endregion

        #region 更新好友、群消息列表
        private void UpdateOnlineSession()
        {
            WXUser user = null;
            try
            {

                var chats = GlobalContext.GetAllOnlineChatContexts();
                List<object> mesges = new List<object>();
                foreach (var onChat in chats)
                {
                    mesges.AddRange(onChat.GetLatestContacts());
                }

                // The sort casts every non-null element to WXMessage. An element of any other type
                // throws here, so the catch below logs the error and the session list is not
                // updated.
                var query = from obj in mesges.Where(a => a != null)
                            orderby ((WXMessage)obj).WXMessageTime ascending
                            select obj;
                List<ChatWXUser> wsessions = new List<ChatWXUser>();
                foreach (var q in query)
                {

                    if (q != null)
                    {
                        // Elements that are not WXUser are skipped. Those that are must also cast
                        // to ChatWXUser, or the whole update fails.
                        user = q as WXUser;
                        if (user != null)
                        {
                            // A user counts as online when some chat context's task name equals
                            // the user's RemarkName.
                            var over = chats.Find(dr => dr.CurrentController.TaskName == user.RemarkName);
                            if (over != null)
                            {
                                //在线用户置顶
                                wsessions.Insert(0, (ChatWXUser)user);

                            }
                            else
                            {
                                wsessions.Add((ChatWXUser)user);
                            }

                        }

                    }
                }
                // The finished list is handed to the page only on the main thread.
                this.InvokeOnMainThread(() =>
                {
                    AppContent.contentDoc.SetSessionList(wsessions);
                });

            }
            catch (Exception ex)
            {
                Log.Error("线程 UpdateOnlineSession：" + ex.ToString());
            }
        }
        #endregion

        #region 执行客户端
        private void PlayMe()
        {
            // The route after "#" selects the robot page. PlayMeL uses the drawing sub-route and
            // PlayMeView an empty route.
            var window = AppContentHelp.DocWindowL("index.html#/robot");
            WindowHelper.WindowPlay(window);
        }

        #endregion
        #region 执行客户端
        private void PlayMeL()
        {
            var window = AppContentHelp.DocWindowL("index.html#/robot/drawing");
            WindowHelper.WindowPlay(window);
        }
        #endregion

        #region 获取智能链列表
        private void LoadChatCache()
        {
            try
            {
                // A null result is stored as null rather than as JSON text.
                List<DictionaryItem> list = SettingCacheManager.GetCacheList<DictionaryItem>(DictionaryTypeIds.GroupResource.ToUrl(), "");

                //确保在主UI按钮线程执行
                this.Invoke(new Action(() =>
                {
                            AppContent.AppData.Set("chatcache", list == null ? null : list.ToJSON());
                        }));


            }
            catch (Exception ex)
            {
                Log.Error("LoadChatCache" + ex.ToString());
            }

        }
        #endregion
        #region 显示规则
        private void LoadAnswerRule()
        {
            try
            {
                var datas = new ReplyData();
                // Both lists are read before switching threads, so the UI-thread delegate only
                // serializes and stores them.
                var ltype = datas.GetReplyTypeItemList(Config.OperatorID);
                var ls = datas.GetReplyItemList(Config.OperatorID);
                //确保在主UI按钮线程执行
                this.Invoke(new Action(() =>
                {
                    AppContent.AppData.Set("anwType", ltype == null ? null : ltype.ToJSON());
                    AppContent.AppData.Set("anwlist", ls == null ? null : ls.ToJSON());
                }));


            }
            catch (Exception ex)
            {
                Log.Error("LoadChatCache" + ex.ToString());
            }

        }
        #endregion
        #region 执行客户端
        private void PlayMeView()
        {
            var window = AppContentHelp.DocWindowL("");
            WindowHelper.WindowPlay(window);
        }
        #endregion

        #region 加载未读红包、公告
        private void LoadUnreadNotice()
        {
            try
            {
                int all = 0;
                // The refresh runs on the main thread. Its list and the count written to all are
                // not used afterward.
                this.InvokeOnMainThread(() =>
                {
                    List<BoardEntity> list = frmUnreadNotice.RefreshList(out all);
                });
            }
            catch (System.Exception ex)
            {
                Log.Error("获取UnreadNoticeListDiv异常:" + ex.ToString());
            }

        }
        #endregion
    }
}
