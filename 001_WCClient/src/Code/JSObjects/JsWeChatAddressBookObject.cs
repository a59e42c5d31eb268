/*
 * Exposes address-book actions to page JavaScript and sends results back by calling the page's
 * global addressBookCallback function with JSON text. GetList, Save, Search and Del each parse
 * their first argument as a JSON object into a state object, set its owner to this instance, and
 * start that object's Run asynchronously, so the page gets no return value. returnJson chooses
 * which JSON to push, either from a plain status word or from the "type" field of a JSON status.
 * RequestContacts posts the access token to contact/list on the calling thread, then runs its
 * state's Run on the form's UI thread.
 */
using System;
using System.Windows.Forms;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatAddressBookObject : JSObject
    {
        /// <summary>
        /// Only the first argument is read, as JSON text; with no arguments nothing happens. Text
        /// that deserializes to null, such as "null", is dropped silently. Malformed JSON throws
        /// inside the try and is only logged.
        /// </summary>
        private void GetList(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    var state = new ContactLoadState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    // BeginInvoke with no callback returns at once, so the handler finishes before
                    // Run does. Exceptions thrown inside Run are raised on another thread and are
                    // not caught by this try.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Same steps as GetList, but hands the parsed JSON to a ContactSaveState.
        /// </summary>
        private void Save(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    var state = new ContactSaveState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Same steps as GetList, but hands the parsed JSON to a ContactSearchState.
        /// </summary>
        private void Search(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    var state = new ContactSearchState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Same steps as GetList, but hands the parsed JSON to a ContactRemoveState.
        /// </summary>
        private void Del(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    var state = new ContactRemoveState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Returns a JObject whose "success" is true only when statusIn is JSON with "callback"
        /// false. In every branch that calls addressBookCallback, success stays false. For example,
        /// {"callback":false} returns {"callback":false,"success":true}, while "reload" returns
        /// {"success":false}.
        /// </summary>
        private JObject returnJson(string statusIn)
        {
            bool success = false;
            JObject result = new JObject();
            // Built before the branch is chosen, so it is computed even when the chosen branch
            // pushes a different JSON.
            string addressBookJson = GetAddressBookJson();

            // The words "reload", "close" and "minimize" are matched exactly and case-sensitively.
            // All three push the full address book.
            if (string.Compare("reload", statusIn) == 0)
            {
                form.Chromium.ExecuteJavascript("addressBookCallback(" + addressBookJson + ")");
            }
            else if (string.Compare("close", statusIn) == 0)
            {
                form.Chromium.ExecuteJavascript("addressBookCallback(" + addressBookJson + ")");
            }
            else if (string.Compare("minimize", statusIn) == 0)
            {
                form.Chromium.ExecuteJavascript("addressBookCallback(" + addressBookJson + ")");
            }
            else
            {
                result = JsonConvert.DeserializeObject(statusIn) as JObject;
                // Any status that is not one of those words must parse as a JSON object with a
                // "callback" value that converts to bool. A missing or non-boolean value throws
                // here.
                if (!(bool)result["callback"])
                {
                    success = true;
                }
                else
                {
                    string type = result["type"].ToString();
                    if (type == "getFriendsUserInfo")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetFriendsUserInfoJson() + ")");
                    }
                    else if (type == "save")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetSavedContactJson() + ")");
                    }
                    else if (type == "del")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetRemovedContactJson() + ")");
                    }
                    else if (type == "getList")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetFriendsUserInfoJson() + ")");
                    }
                    else if (type == "tabLog")
                    {
                        // The extra argument 1 goes to addressBookCallback only for tabLog.
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetTabLogJson() + ", 1" + ")");
                    }
                    else if (type == "batchTagging")
                    {
                        // Tagging and remark batches push the same batch JSON, so the second
                        // argument, 'tag' or 'remark', is what tells them apart on the page.
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetBatchResultJson() + ", 'tag'" + ")");
                    }
                    else if (type == "batchAddRemarks")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetBatchResultJson() + ", 'remark'" + ")");
                    }
                    else if (type == "search")
                    {
                        // Friend and group searches share GetSearchResultJson; the second
                        // argument, 'friend' or 'group', tells them apart.
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetSearchResultJson() + ", 'friend'" + ")");
                    }
                    else if (type == "searchGroup")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetSearchResultJson() + ", 'group'" + ")");
                    }
                    else if (type == "batchCall")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetBatchCallJson() + ")");
                    }
                    else if (type == "export")
                    {
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetExportJson() + ")");
                    }
                    else if (type == "sync")
                    {
                        // SyncContacts runs first so that GetSyncJson is built after the sync call
                        // returns.
                        SyncContacts();
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + GetSyncJson() + ")");
                    }
                    else
                    {
                        // Any type not matched above falls back to the full address book.
                        form.Chromium.ExecuteJavascript("addressBookCallback(" + addressBookJson + ")");
                    }
                }
            }
            // JObject.Add throws if the parsed status already has a "success" property.
            result.Add("success", success);
            return result;
        }

        /// <summary>
        /// Pushes the whole address book again; the two methods after RequestContacts do the same.
        /// </summary>
        private void RefreshContactList()
        {
            form.Chromium.ExecuteJavascript("addressBookCallback(" + GetAddressBookJson() + ")");
        }

        private void RequestContacts()
        {
            var state = new TokenRequestState();
            state.owner = this;
            JObject json = new JObject();
            // If no token is returned, the method exits before any request is sent.
            TokenItem token = SettingCacheManager.GetWAccessToken(true);
            if (token == null)
            {
                return;
            }
            json.Add("access_token", token.token);
            // The HTTP request runs on the calling thread, and its reply is stored on the state
            // for Run to read.
            state.ret = form.WeChatKfHttpRequest("POST", "contact/list", json, "");
            // Control.Invoke throws when the form has no window handle or has been disposed, so
            // Run is skipped in those cases.
            if (!form.IsHandleCreated || form.IsDisposed)
            {
                return;
            }
            // Invoke runs state.Run on the UI thread and blocks the caller until Run finishes.
            form.Invoke(new Action(state.Run));
        }

        private void RefreshContactListAfterSave()
        {
            form.Chromium.ExecuteJavascript("addressBookCallback(" + GetAddressBookJson() + ")");
        }

        private void RefreshContactListAfterRemove()
        {
            form.Chromium.ExecuteJavascript("addressBookCallback(" + GetAddressBookJson() + ")");
        }
    }
}
