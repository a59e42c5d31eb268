using System;
using System.Collections.Generic;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members JsWeChatAddressBookObject.cs uses and no copy defines: written from its lines. The workers post
    // the page's object the way RequestContacts does (WeChatKfHttpRequest "POST", act "contact/<call>"), keep
    // each answer by the callback type returnJson names, and hand it to the page's addressBookCallback.
    public partial class JsWeChatAddressBookObject
    {
        private frmSetting form;
        private readonly Dictionary<string, string> answers = new Dictionary<string, string>();

        internal JsWeChatAddressBookObject(frmSetting frm)
        {
            form = frm;
            this.AddFunction(nameof(GetList)).Execute += new CfrV8HandlerExecuteEventHandler(GetList);
            this.AddFunction(nameof(Save)).Execute += new CfrV8HandlerExecuteEventHandler(Save);
            this.AddFunction(nameof(Search)).Execute += new CfrV8HandlerExecuteEventHandler(Search);
            this.AddFunction(nameof(Del)).Execute += new CfrV8HandlerExecuteEventHandler(Del);
        }

        private void Keep(string type, string ret)
        {
            lock (answers) answers[type] = ret;
        }

        /// <summary>The last answer of that type; "{}" before any (or an empty answer).</summary>
        private string Answer(string type)
        {
            string ret;
            lock (answers)
            {
                return answers.TryGetValue(type, out ret) && !String.IsNullOrEmpty(ret) ? ret : "{}";
            }
        }

        private string GetAddressBookJson() { return Answer("getList"); }
        private string GetFriendsUserInfoJson() { return Answer("getList"); }
        private string GetSavedContactJson() { return Answer("save"); }
        private string GetRemovedContactJson() { return Answer("del"); }
        private string GetTabLogJson() { return Answer("tabLog"); }
        private string GetBatchResultJson() { return Answer("batch"); }
        private string GetSearchResultJson() { return Answer("search"); }
        private string GetBatchCallJson() { return Answer("batchCall"); }
        private string GetExportJson() { return Answer("export"); }
        private string GetSyncJson() { return Answer("sync"); }

        private void SyncContacts()
        {
            Keep("sync", form.WeChatKfHttpRequest("POST", "contact/sync", null, ""));
        }

        /// <summary>Posts the page's object; an answer is kept under type (no token: nothing is sent).</summary>
        private bool Post(string type, JObject data)
        {
            string ret = form.WeChatKfHttpRequest("POST", "contact/" + type, data, "");
            if (String.IsNullOrEmpty(ret))
                return false;
            Keep(type, ret);
            return true;
        }

        private sealed class ContactLoadState
        {
            public JsWeChatAddressBookObject owner;
            public JObject data;
            internal void Run() { owner.RequestContacts(); }
        }

        private sealed class TokenRequestState
        {
            public JsWeChatAddressBookObject owner;
            public string ret;
            internal void Run()
            {
                owner.Keep("getList", ret);
                owner.RefreshContactList();
            }
        }

        private sealed class ContactSaveState
        {
            public JsWeChatAddressBookObject owner;
            public JObject data;
            internal void Run()
            {
                if (owner.Post("save", data))
                    owner.RequestContacts();
            }
        }

        private sealed class ContactRemoveState
        {
            public JsWeChatAddressBookObject owner;
            public JObject data;
            internal void Run()
            {
                if (owner.Post("del", data))
                    owner.RequestContacts();
            }
        }

        private sealed class ContactSearchState
        {
            public JsWeChatAddressBookObject owner;
            public JObject data;
            internal void Run()
            {
                if (!owner.Post("search", data) || !owner.form.IsHandleCreated || owner.form.IsDisposed)
                    return;
                owner.form.Invoke(new Action(() => owner.form.Chromium.ExecuteJavascript("addressBookCallback(" + owner.GetSearchResultJson() + ", 'friend'" + ")")));
            }
        }
    }
}
