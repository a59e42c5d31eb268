/*
 * Handles two kinds of browser request for a chat dialogue. ProcessMessage reads a request
 * dictionary and marks a stored message as played or a cached item as read. ContactMessageState
 * carries the inputs for a user verification. RunLogin calls the chat service with them, updates
 * one message on success, and then queues a ScriptCallback on the main form. That callback shows
 * one of two alerts and reaches the form through Parent.Owner, so every state field must be set
 * before RunLogin runs.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Common;
using Net.HtmlUI;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.LogInLogOut;
using Localization;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {
        private sealed partial class ProcessDataState
        {
            /// <summary>
            /// When num is 5, this walks from tab id to service, context, contact and message.
            /// Otherwise it finds a cached MessageItem by msgid. Any empty id or failed lookup
            /// returns quietly, with no reply or log.
            /// </summary>
            internal void ProcessMessage()
            {
                try
                {
                    int num = Common.CheckData.Check_Int(data["num"]);
                    string msgid = string.Empty;
                    bool isGroupChat = num == 5;
                    if (isGroupChat)
                    {
                        msgid = Common.CheckData.Check_String(data[GetLocalizedString(95594)]);
                        string tabid = Common.CheckData.Check_String(data["tabid"]);
                        string stringtosearch = Common.CheckData.Check_String(data["stringtosearch"]);
                        if (string.IsNullOrEmpty(msgid) || string.IsNullOrEmpty(tabid) || string.IsNullOrEmpty(stringtosearch))
                        {
                            return;
                        }
                        // A service and a context must both be registered under tabid. If either
                        // is absent, the message is left untouched.
                        ChatService server = (ChatService)GlobalService.GetService(tabid);
                        if (server == null)
                        {
                            return;
                        }
                        ChatContext conttext = (ChatContext)GlobalContext.GetChatContext(tabid);
                        if (conttext == null)
                        {
                            return;
                        }
                        WXUser contact = conttext.GetContactInAll(stringtosearch) as WXUser;
                        if (contact == null)
                        {
                            return;
                        }
                        WXMsg msg = contact.GetMsg(msgid);
                        if (msg == null)
                        {
                            return;
                        }
                        // The check skips the write when Played is already 1, so repeat requests
                        // change nothing.
                        if (msg.Played != 1)
                        {
                            msg.Played = 1;
                        }
                    }
                    else
                    {
                        msgid = Common.CheckData.Check_String(data[GetLocalizedString(95594)]);
                        // The cache key is a looked-up prefix, then msgid, then a looked-up
                        // suffix. The update below builds the key from item.msgid, so it hits this
                        // same entry only when that equals the requested msgid.
                        MessageItem item = MessageCacheManager.GetCacheModel<MessageItem>(GetLocalizedString(149446) + msgid + GetLocalizedString(382), "");
                        if (item == null)
                        {
                            return;
                        }
                        // Only items whose ReadFlag is 0 get the flag set to 1. Any other value is
                        // left as it is.
                        if (item.ReadFlag == 0)
                        {
                            MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { GetLocalizedString(125242), 1 } }, GetLocalizedString(149446) + item.msgid + GetLocalizedString(382));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so the caller never sees a failure.
                    Common.LogHelper.Log("发送信息失败2" + ex.ToString());
                }
            }

            /// <summary>
            /// Every key, field name and fixed value in this class is resolved by numeric id
            /// through this lookup.
            /// </summary>
            private static string GetLocalizedString(int id)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ContactMessageState
        {
            public string Uin;
            public string username;
            public string ticket;
            public ChatContext conttext;
            public string msgid;
            public JsMainDialogueObject Owner;

            /// <summary>
            /// A missing service returns before anything is queued, so no alert appears. Otherwise
            /// the alert is queued whether verification succeeded or failed.
            /// </summary>
            internal void RunLogin()
            {
                try
                {
                    ScriptCallback callback = new ScriptCallback();
                    callback.Parent = this;
                    ChatService server = (ChatService)GlobalService.GetService(Uin);
                    if (server == null)
                    {
                        return;
                    }
                    // The verification result is stored on the callback, which chooses the alert
                    // text from it later.
                    callback.success = server.WxVerifyUser(username, ticket);
                    if (callback.success)
                    {
                        // The contact is found by a fixed looked-up key, not by username. Only a
                        // message of Type 37 gets its Other value replaced.
                        WXUser contact = conttext.GetContactInAll(GetLocalizedString(89970)) as WXUser;
                        if (contact != null)
                        {
                            WXMsg msg = contact.GetMsg(msgid);
                            if (msg != null && msg.Type == 37)
                            {
                                msg.Other = GetLocalizedString(11000);
                            }
                        }
                    }
                    // BeginInvoke queues NotifyBrowser on the form's thread and returns without
                    // waiting for the script to run.
                    Owner.mainForm.BeginInvoke(new Action(callback.NotifyBrowser));
                }
                catch (Exception ex)
                {
                    Common.LogHelper.Log(GetLocalizedString(151152) + ex.ToString());
                }
            }

            private static string GetLocalizedString(int id)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// Holds the verification outcome and a link back to the state, through which it reaches
        /// the owning form.
        /// </summary>
        private sealed class ScriptCallback
        {
            public bool success;
            public ContactMessageState Parent;

            internal void NotifyBrowser()
            {
                if (success)
                {
                    // True shows the first localized alert text, false the second.
                    Parent.Owner.mainForm.ExecuteJavascript($"alert(\"{StringResources.LocalizedText24()}\");");
                }
                else
                {
                    Parent.Owner.mainForm.ExecuteJavascript($"alert(\"{StringResources.LocalizedText25()}\");");
                }
            }
        }

        private sealed partial class MessageRequestState
        {
            /// <summary>
            /// Holds the same context, message id, Uin, ticket and Owner fields as
            /// ContactMessageState, without username.
            /// </summary>
            public ChatContext conttext;
            public string msgid;
            public string Uin;
            public string ticket;
            public JsMainDialogueObject Owner;
        }
    }
}
