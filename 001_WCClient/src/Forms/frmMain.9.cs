/*
 * Pushes chat and session state from the form into frames of its embedded Chromium browser. Each
 * helper serializes a message, a user summary or a session list to JSON and runs a script made of
 * a string-table prefix, that JSON and a closing suffix. The helpers take their inputs from public
 * fields, which the caller must fill before invoking the one method each defines. Two frame
 * lookups are used: session summaries go to one frame, and message bodies go to the other.
 */
using System.Collections.Generic;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Forms {

    public partial class frmMain : Formium {

        private sealed partial class SessionSync
        {
            internal void RunSync()
            {
                // Kind 1 triggers the new-message reminder and also sets the payload flag to 1;
                // any other kind sends 0.
                bool isText = Holder.msg.Kind == 1;
                if (isText)
                {
                    // The reminder receives a one-element list holding only this message's id.
                    Holder.bki.ShowNewMessageReminder(new List<string>() { Holder.msg.MsgId });
                }
                // The user is flagged as chatting before the summary is built, whatever the
                // message kind.
                user.Chatting = true;

                JObject data = new JObject();
                data.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(7552), user.SessionID);
                // The last message is converted from HTML to plain text before it is sent.
                data.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(26928), StringHelper.HtmlToTxt(user.GetLastMsg()));
                data.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(49730), Holder.msg.Kind == 1 ? 1 : 0);
                // ChatUser is embedded as a nested JSON object, not as an escaped string.
                data.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(408820), JToken.FromObject(user.ChatUser));

                Holder.bki.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18300)).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(408834) + JsonConvert.SerializeObject(data) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
            }
        }

        private sealed class ChatStatePusher
        {
            public bool chatting;
            public MessageContext Context;

            internal void PushChattingState()
            {
                // Returns without touching the browser when chatting is false.
                if (!chatting)
                {
                    return;
                }
                // Consts.DateTimeConverter controls how the message's date values appear in the
                // JSON.
                Context.Owner.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18344)).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(408896) + JsonConvert.SerializeObject(Context.msg, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
            }
        }

        private sealed class MessageContext
        {
            public WXMsg msg;
            public frmMain Owner;
        }

        private sealed class UserPayloadBuilder
        {
            public bool chatting;
            public WXUser user;
            public MessageReplyContext Holder;

            internal void BuildUserPayload()
            {
                // The message body reaches the second frame only while chatting, but the session
                // summary below is sent in every case.
                if (chatting)
                {
                    Holder.Owner.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18344)).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(408964) + JsonConvert.SerializeObject(Holder.msg, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
                }

                JObject data = new JObject();
                data.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(63288), user.SessionID);
                // The same plain-text last-message conversion as in RunSync.
                data.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(26928), StringHelper.HtmlToTxt(user.GetLastMsg()));

                Holder.Owner.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18300)).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(409026) + JsonConvert.SerializeObject(data) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
            }
        }

        private sealed class MessageReplyContext
        {
            public WXMsg msg;
            public frmMain Owner;
        }

        private sealed class DataPusher
        {
            public JObject data;
            public frmMain Owner;

            internal void PushData()
            {
                // The object is serialized without indentation, so the script is one line.
                Owner.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18300)).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(409098) + JsonConvert.SerializeObject(data, Formatting.None) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
            }
        }

        private sealed partial class BrowserScriptHelpers
        {
            public List<ChatWXUser> wsessions;
            public frmMain Owner;

            internal void PushSessions()
            {
                // The whole session list is sent in a single script call.
                Owner.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18300)).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(409164) + JsonConvert.SerializeObject(wsessions, Formatting.None) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
            }
        }
    }
}
