/*
 * Bridges per-account chat contexts to the app's public events. WXLogin swaps out any previous
 * context for the same uin, stores the service and a freshly seeded ChatContext in the global
 * registries, subscribes the private relay methods below to that context's sync events, and then
 * starts its sync check. Each relay forwards its event to a stored delegate field, usually after a
 * null check, and most catch and log any exception a subscriber throws. The three public events
 * store their delegates in fields that are updated without locks, so subscribing from several
 * threads at once is allowed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Code.WeiXin
{
    public partial class WeiXinApp
    {
        /// <summary>
        /// 微信消息接收委托
        /// </summary>
        public event OnTelsaRenMsgRecvedEventHandler OnTelsaRenMsgRecved
        {
            add { AddHandler(ref msgRecvedHandler, value); }
            remove { RemoveHandler(ref msgRecvedHandler, value); }
        }
        public event OnTelsaRenWXSyncEventHandler OnTelsaRenWXSync
        {
            add { AddHandler(ref wxSyncHandler, value); }
            remove { RemoveHandler(ref wxSyncHandler, value); }
        }
        public event OnTelsaRenChatUpdateEventHandler OnTelsaRenChatUpdate
        {
            add { AddHandler(ref FI1FxQtyKt, value); }
            remove { RemoveHandler(ref FI1FxQtyKt, value); }
        }

        /// <summary>
        /// Lock-free add: the field is read, the combined delegate is built from that snapshot, and
        /// CompareExchange writes it only if the field still holds the snapshot. If another thread
        /// changed the field in between, CompareExchange returns the newer value and the loop
        /// retries from it, so no concurrent subscription is lost. When the field is null, Combine
        /// simply returns the new handler.
        /// </summary>
        private static void AddHandler<T>(ref T field, T value) where T : class
        {
            T current = field;
            T original;
            do
            {
                original = current;
                T combined = (T)(object)Delegate.Combine((Delegate)(object)original, (Delegate)(object)value);
                current = Interlocked.CompareExchange(ref field, combined, original);
            } while (current != original);
        }

        /// <summary>
        /// Same compare-and-swap retry as AddHandler, but it removes the handler. Delegate.Remove
        /// returns null once the last handler is gone, which leaves the field null again, so the
        /// null checks in the relays skip invoking it.
        /// </summary>
        private static void RemoveHandler<T>(ref T field, T value) where T : class
        {
            T current = field;
            T original;
            do
            {
                original = current;
                T remaining = (T)(object)Delegate.Remove((Delegate)(object)original, (Delegate)(object)value);
                current = Interlocked.CompareExchange(ref field, remaining, original);
            } while (current != original);
        }

        /// <summary>
        /// Acts only when CurrentStatus is 0. Logout__ is queued through BeginInvoke and not
        /// awaited, and EndInvoke is never called, so the caller returns at once and sees no
        /// exception from it.
        /// </summary>
        public void Logout()
        {
            if (CurrentStatus != 0) return;
            new Action(Logout__).BeginInvoke(null, null);
        }
        /// <summary>
        /// This is the mirror of Logout: Login__ is started asynchronously only when CurrentStatus
        /// is anything other than 0.
        /// </summary>
        public void Login()
        {
            if (CurrentStatus != 0)
            {
                new Action(Login__).BeginInvoke(null, null);
            }
        }

        #region 微信注册成功事件

        /// <summary>
        /// 微信登录事件，把返回的来了消息的处理堪称异步事件
        /// </summary>
        /// <param name="chatservice"></param>
        /// <param name="seq"></param>
        /// <param name="chatSets"></param>
        /// <param name="_contact_all"></param>
        /// <param name="_contact_latest"></param>
        public void WXLogin(ChatService _chatservice, WXUser _me,
                                int seq,
                                List<string> chatSets,
                                List<object> _contact_all,
                                List<WXUser> _contact_latest,
                                bool RestoreChatList)
        {
            try
            {
                // If this uin already has a context, its handlers are detached and its sync check
                // stopped before a new one is registered. Without this, both the old and the new
                // context would keep checking and would deliver each event twice. Removing with
                // new delegate instances works because delegates compare equal by target and
                // method.
                if (GlobalContext.GetChatContext(_chatservice.uin) != null)
                {
                    GlobalContext.GetChatContext(_chatservice.uin).WXMsgSync -= new WXSyncEventHandler(OnWXMsgSync);
                    GlobalContext.GetChatContext(_chatservice.uin).WXSyncStop -= new WXSyncStopEventHandler(OnWXSyncStop);
                    GlobalContext.GetChatContext(_chatservice.uin).WXChatListSync -= new WXChatListSyncEventHandler(OnWXChatListSync);
                    GlobalContext.GetChatContext(_chatservice.uin).WXDelContactSync -= new WXSyncUpdateEventHandler(OnWXDelContactSync);
                    GlobalContext.GetChatContext(_chatservice.uin).WXAddContactSync -= new WXSyncUpdateEventHandler(OnWXAddContactSync);
                    GlobalContext.GetChatContext(_chatservice.uin).WXLocalDataSync -= new WXSyncLocalDataEventHandler(OnWXLocalDataSync);
                    GlobalContext.GetChatContext(_chatservice.uin).WXContactUpdate -= new WXContactUpdateHandler(OnWXContactUpdate);
                    GlobalContext.GetChatContext(_chatservice.uin).WXTopChat -= new WXTopChatEventHandler(OnWXTopChat);
                    GlobalContext.GetChatContext(_chatservice.uin).WXNewContactSync -= new WXSyncUpdateEventHandler(WXNewContactSync);

                    GlobalContext.GetChatContext(_chatservice.uin).StopSyncCheck();
                }

                GlobalService.AddService(_chatservice.uin, _chatservice);
                ChatContext chatContext = new ChatContext { uin = _chatservice.uin };
                chatContext.seq = seq;
                // Each chat name in chatSets is queued on the new context for a batch contact
                // fetch. An empty list queues nothing.
                if (chatSets.Count > 0)
                {
                    foreach (var item in chatSets)
                    {
                        chatContext.AddToBatchGetContacts(item);
                    }
                }
                chatContext.me = _me;
                chatContext.Contact_All = _contact_all;

                chatContext.InitLatest(_contact_latest);
                chatContext.RestoreChatList = RestoreChatList;
                GlobalContext.AddChatContext(_chatservice.uin, chatContext);

                // Handlers are attached before Status is set and StartSyncCheck runs, so events
                // raised as soon as checking begins already reach these relays.
                chatContext.WXMsgSync += new WXSyncEventHandler(OnWXMsgSync);
                chatContext.WXSyncStop += new WXSyncStopEventHandler(OnWXSyncStop);
                chatContext.WXChatListSync += new WXChatListSyncEventHandler(OnWXChatListSync);
                chatContext.WXDelContactSync += new WXSyncUpdateEventHandler(OnWXDelContactSync);
                chatContext.WXAddContactSync += new WXSyncUpdateEventHandler(OnWXAddContactSync);
                chatContext.WXLocalDataSync += new WXSyncLocalDataEventHandler(OnWXLocalDataSync);
                chatContext.WXContactUpdate += new WXContactUpdateHandler(OnWXContactUpdate);
                chatContext.WXTopChat += new WXTopChatEventHandler(OnWXTopChat);
                chatContext.WXNewContactSync += new WXSyncUpdateEventHandler(WXNewContactSync);

                chatContext.Status = ChatStatus.online;
                //开启消息检查
                chatContext.StartSyncCheck();
            }
            catch (Exception e)
            {
                LogHelper.Log("WXLogin"+e.ToString());
            }

        }

        private void OnWXTopChat(string uin, WXUser user, int Top)
        {
        }


        /// <summary>
        /// The contacts list is ignored, and subscribers receive null instead of a uin.
        /// </summary>
        private void OnWXContactUpdate(List<WXUser> contacts)
        {
            if (contactUpdateHandler != null)
            {
                contactUpdateHandler(null);
            }
        }
        /// <summary>
        /// Unlike OnWXContactUpdate, this passes the account's uin to the same
        /// contactUpdateHandler, so subscribers can tell which account's local data changed.
        /// </summary>
        private void OnWXLocalDataSync(string uin)
        {

            if (this.contactUpdateHandler != null)
            {
                this.contactUpdateHandler(uin);
            }
        }
        /// <summary>
        /// 微信聊天记录同步
        /// </summary>
        /// <param name="uin">当前登录的微信号</param>
        /// <param name="msg">同步的消息</param>
        private void OnWXMsgSync(string uin, WXMsg msg)
        {
            try
            {
                if (wxSyncHandler != null)
                {
                    wxSyncHandler(uin, msg);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("微信聊天记录同步失败:" + e.ToString());
            }
        }
        /// <summary>
        /// A null contact is dropped. Otherwise FI1FxQtyKt is called with 1 as its third argument,
        /// while the add and new-contact relays pass 0.
        /// </summary>
        private void OnWXDelContactSync(string uin, WXUser contact)
        {
            try
            {
                if (contact == null) return;

                if (FI1FxQtyKt != null)
                {
                    FI1FxQtyKt(uin, contact, 1);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("微信删除好友失败:" + e.ToString());
            }
        }
        private void OnWXAddContactSync(string uin, WXUser contact)
        {
            try
            {
                if (contact == null)
                {
                    return;
                }
                if (this.FI1FxQtyKt != null)
                {
                    FI1FxQtyKt(uin, contact, 0);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("微信添加好友失败:" + e.ToString());
            }
        }
        /// <summary>
        /// This behaves exactly like OnWXAddContactSync: it is invoked with 0 and differs only in
        /// its log text.
        /// </summary>
        private void WXNewContactSync(string uin, WXUser contact)
        {
            try
            {
                if (contact == null) return;
                if (FI1FxQtyKt != null)
                {
                    FI1FxQtyKt(uin, contact, 0);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("微信更新好友失败:" + e.ToString());
            }
        }

        /// <summary>
        /// 最新聊天列表同步消息
        /// </summary>
        /// <param name="uin"></param>
        private void OnWXChatListSync(string uin)
        {
            try
            {
                if (chatListUpdateHandler != null)
                {
                    chatListUpdateHandler(uin);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("微信聊天列表同步失败:" + e.ToString());
            }
        }
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="uin"></param>
        private void OnWXSyncStop(string uin)
        {

            try
            {
                if (CurrentStatus == 4)//已退出登录
                {
                    return;
                }
                WXLogout(uin);
                if (this.wxOfflineHandler != null)
                {
                    wxOfflineHandler(uin);
                }

            }
            catch (Exception e)
            {

                LogHelper.Log("微信退出失败:" + e.ToString());
            }
        }
        #endregion

    }
}
