/*
 * Bridges a Chromium-hosted page to the client's customer-service features. Named JavaScript
 * functions are bound to handlers in the constructor, and each handler parses its first argument
 * as a JSON object. The handler then hands the slow work (rule storage, message sending, SQLite
 * reads, file download) to a background delegate. Results go back to the page by running a named
 * JavaScript callback such as WXKFAddRuleCB on the browser's main frame, not as return values. A
 * single reply-rule cache is shared: the rule-list handler fills it, and the add, modify and
 * delete handlers clear it.
 */
using Chromium.Remote.Event;
using WCClient.Code.Models;
using WCClient.Code.Web;
using WCClient.Forms;
using WCClient.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Data.SQLite;
using System.Web;

using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsWXKFObject : Chromium.WebBrowser.JSObject
    {

        /// <summary>
        /// Cached reply-rule list; null means it must be reloaded. It is filled lazily by
        /// OnWXKFGetRuleList and set back to null after every add, modify or delete, so the next
        /// list request re-reads WXKFRule.GetAllRuleIndex.
        /// </summary>
        private List<WXKFReplyRuleItem> cache_replyrule = null;

        /// <summary>
        /// Each this["name"] entry exposes a function of that exact name to the page's JavaScript,
        /// and its Execute event fires when the page calls it. The page must use these names
        /// verbatim, including their suffixes.
        /// </summary>
        internal JsWXKFObject(frmSetting frm)
        {
            this["WXKFGetMessageListZ30ZqHCD"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFGetMessageList);
            this["WXKFSendMyTextZqxvtJW6f"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFSendMyText);
            this["WXKFSayGreetingZAZY6s0Ml"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFSayGreeting);
            this["WXKFAction"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFAction);
            this["WXKFGetRuleListZF1BwtgkP"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFGetRuleList);
            this["WXKFAddRuleZzBTP1x4u"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFAddRule);
            this["WXKFModRuleZJPkTWzw9"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFModRule);
            this["WXKFDelRuleZEp281yO0"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFDelRule);


            // Kept for the send and greeting handlers, which read
            // settingForm.CurrentAccount.userid on every call rather than capturing it once here.
            settingForm = frm;

            this["WXKFGetContactListZxhcKlHTo"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFGetContactList);
            this["WXKFAddContactZnX2AzsZy"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFAddContact);
            this["WXKFModContactZaVB3NfY5"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFModContact);
            this["WXKFDelContactZDuJvvOGv"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFDelContact);
            this["WXKFModGrouping"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFModGrouping);
            this["WXKFGetGroupingList"].Execute += new CfrV8HandlerExecuteEventHandler(OnWXKFGetGroupingList);

            // The save-file function is bound alongside the customer-service functions but reports
            // back through SaveFileCB.
            this["GetSaveFileNameZHpYmP3SG"].Execute += new CfrV8HandlerExecuteEventHandler(OnGetSaveFileName);



        }


        private void OnWXKFDelRule(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    // The page passes one JSON string. Only Arguments[0] is read, and any extra
                    // arguments are ignored.
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data != null)
                    {
                        // BeginInvoke runs the delegate on a thread-pool thread, so the JavaScript
                        // call returns at once. The surrounding try/catch covers only parsing and
                        // scheduling, not the work inside the delegate.
                        new Action(delegate
                        {
                            // A missing rule_id token is null, and Convert.ToInt64(null) gives 0,
                            // so the delete is still attempted with id 0.
                            string reponse = WXKFRule.delRule(Convert.ToInt64(data["rule_id"]));
                            cache_replyrule = null;
                            // The response string is spliced unquoted into the callback, so it
                            // must already be a valid JavaScript expression, such as JSON text.
                            webBrowser.MainFrame.ExecuteJavaScriptAsyncExt(string.Format("WXKFDelRuleCB({0})", reponse));
                        }).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFDelRule" + ex.ToString());
            }
        }

        private void OnWXKFModRule(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data != null)
                    {
                        new Action(delegate
                        {
                            // Missing keys become defaults instead of failing:
                            // Convert.ToInt32/ToInt64(null) give 0, Convert.ToBoolean(null) gives
                            // false and Convert.ToString(null) gives an empty string.
                            string reponse = WXKFRule.modRule(
                                Convert.ToInt64(data["rule_id"]),
                                Convert.ToInt32(data["rule_index"]),
                                Convert.ToInt32(data["rule_type"]),
                                Convert.ToBoolean(data["rule_enable"]),
                                Convert.ToString(data["rule_addmsg"]),
                                Convert.ToString(data["rule_newmsg"]),
                                Convert.ToString(data["rule_helpmsg"]));
                            // The cache is cleared only after modRule returns, so a list request
                            // served in between can still see the old rules.
                            cache_replyrule = null;
                            webBrowser.MainFrame.ExecuteJavaScriptAsyncExt(string.Format("WXKFModRuleCB({0})", reponse));
                        }).BeginInvoke(null, null);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFModRule" + ex.ToString());
            }
        }

        private void OnWXKFAddRule(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data != null)
                    {
                        new Action(delegate
                        {
                            // Same field set as the modify call but with no rule_id.
                            string reponse = WXKFRule.addRule(Convert.ToInt32(data["rule_index"]),
                                Convert.ToInt32(data["rule_type"]),
                                Convert.ToBoolean(data["rule_enable"]),
                                Convert.ToString(data["rule_addmsg"]),
                                Convert.ToString(data["rule_newmsg"]),
                                Convert.ToString(data["rule_helpmsg"]));
                            cache_replyrule = null;
                            webBrowser.MainFrame.ExecuteJavaScriptAsyncExt(string.Format("WXKFAddRuleCB({0})", reponse));
                        }).BeginInvoke(null, null);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFAddRule" + ex.ToString());
            }
        }

        private void OnWXKFGetRuleList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data != null)
                    {
                        new Action(delegate
                        {
                            // Only the first request after a change hits storage. Later requests
                            // reuse the cached list until an add, modify or delete clears it.
                            if (cache_replyrule == null)
                            {
                                cache_replyrule = WXKFRule.GetAllRuleIndex();
                            }
                            // The list is sent as JSON. If GetAllRuleIndex returned null, the page
                            // receives WXKFGetRuleListCB(null).
                            webBrowser.MainFrame.ExecuteJavaScriptAsyncExt(string.Format("WXKFGetRuleListCB({0})", JsonConvert.SerializeObject(cache_replyrule)));
                        }).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFGetRuleList" + ex.ToString());
            }
        }


        /// <summary>
        /// Sends a greeting built entirely from stored per-conversation data. Unlike the other
        /// handlers, it catches errors inside the background delegate as well.
        /// </summary>
        private void OnWXKFSayGreeting(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data != null)
                    {
                        new Action(delegate
                        {
                            try
                            {
                            // Every field of the outgoing TMessage except kfid and the message
                            // GUID comes from this stored record, including the welcomeCode as its
                            // last argument.
                            WXKFMemory cache_user = WXKFMemory.getMemoryByKFID(Convert.ToInt64(data["kfid"]));
                            // A new ms instance is created per call from the current account's
                            // userid. The same instance builds the GUID and sends the message.
                            ms qw = new ms(settingForm.CurrentAccount.userid);
                            string reponse = qw.sendMessage(new TMessage(
                                cache_user.corpid,
                                cache_user.corpname,
                                Convert.ToInt64(data["kfid"]),
                                cache_user.kfname,
                                cache_user.sendfromkf,
                                cache_user.channelid,
                                cache_user.openid_hash,
                                cache_user.username,
                                qw.GenWXMessageGUID(),
                                cache_user.recvfromkf,
                                cache_user.weixinid,
                                cache_user.headurl,
                                cache_user.iscome,
                                cache_user.reserve1,
                                cache_user.externalcontactName,
                                cache_user.welcomeCode));
                            webBrowser.MainFrame.ExecuteJavaScriptAsyncExt(string.Format("WXKFSayGreetingCB({0})", reponse));
                            }
                            catch (Exception ex)
                            {
                                WriteDebug("OnWXKFSayGreeting" + ex.ToString());
                            }
                        }).BeginInvoke(null, null);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFSayGreeting" + ex.ToString());
            }
        }

        private void OnWXKFSendMyText(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    // Empty or missing content is dropped here, and no WXKFSendMyTextCB callback
                    // is made for it. A missing key also counts as empty, because
                    // Convert.ToString(null) yields an empty string.
                    if ((data != null) && !string.IsNullOrEmpty(Convert.ToString(data["content"])))
                    {
                        new Action(delegate
                        {
                            WXKFMemory cache_user = WXKFMemory.getMemoryByKFID(Convert.ToInt64(data["kfid"]));
                            ms qw = new ms(settingForm.CurrentAccount.userid);
                            // MessageJsonBuilder turns the stored record and the text into the
                            // message, using qw for any message-specific values.
                            string reponse = qw.sendMessage(MessageJsonBuilder.sendKFTextMessage(cache_user, data["content"].ToString(), qw));
                            webBrowser.MainFrame.ExecuteJavaScriptAsyncExt(string.Format("WXKFSendMyTextCB({0})", reponse));
                        }).BeginInvoke(null, null);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFSendMyText" + ex.ToString());
            }
        }

        /// <summary>
        /// Generic entry point: the whole parsed object is forwarded to RunWXKFAction on a
        /// background thread, and that method decides what to do with it.
        /// </summary>
        private void OnWXKFAction(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data != null)
                    {
                        new Action(delegate
                        {
                            RunWXKFAction(data);
                        }).BeginInvoke(null, null);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFAction" + ex.ToString());
            }
        }

        private void OnWXKFGetMessageList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if ((data != null))
                    {
                        new Action(delegate
                        {
                            // Doubled braces in the format string become literal braces. For
                            // example, rows [a,b] give
                            // {"msgtype":"array","action":"concat","data":[a,b]}. The query takes
                            // the 20 rows with the highest wxmsgid for id 'wxkf' and slot equal to
                            // kfid, newest first.
                            String cmd = String.Format("{{\"msgtype\":\"array\",\"action\":\"concat\",\"data\":{0}}}",
                                SQLiteHelper.executeDataJSONArray("SELECT *FROM WXMSG WHERE id=\'wxkf\' AND slot=" + Convert.ToInt64(data["kfid"]) + " ORDER BY wxmsgid DESC LIMIT 20;", 1).ToString());
                            // The built JSON object text is passed straight to
                            // WXKFGetMessageListCB as its argument.
                            webBrowser.MainFrame.ExecuteJavaScriptAsyncExt(string.Format("WXKFGetMessageListCB({0})", cmd));
                        }).BeginInvoke(null, null);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnWXKFGetMessageList" + ex.ToString());
            }
        }


        /// <summary>
        /// Unlike the other handlers, the dialog runs synchronously on the calling thread. Only the
        /// download moves to the background.
        /// </summary>
        private void OnGetSaveFileName(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    JObject args = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (args != null)
                    {
                        string url = Convert.ToString(args["url"]);
                        // Missing width or height become 0 through Convert.ToInt32(null) and are
                        // passed as such to DownloadToFile.
                        int width = Convert.ToInt32(args["width"]);
                        int height = Convert.ToInt32(args["height"]);
                        // An empty or missing url ends the call silently, and SaveFileCB is not
                        // invoked.
                        if (string.IsNullOrEmpty(url))
                        {
                            return;
                        }
                        // The page sends the url percent-encoded. For example, "a%2Fb" becomes
                        // "a/b" here.
                        url = HttpUtility.UrlDecode(url);

                        SaveFileDialog file = new SaveFileDialog();
                        file.Filter = "X6vngCxqsyjPFDBq";
                        file.InitialDirectory = Application.StartupPath;
                        if (file.ShowDialog() == DialogResult.OK)
                        {
                            // FilterIndex starts at 1, so a successful save reports 1 or higher.
                            // That keeps it distinct from the 0 sent on failure. It is read before
                            // the background work starts.
                            int index = file.FilterIndex;
                            string savefile = file.FileName;
                            // If the user cancels the dialog, nothing is downloaded and no
                            // SaveFileCB is sent.
                            new Action(delegate
                            {
                                // DownloadToFile receives the decoded url, the chosen path and the
                                // requested dimensions. Its bool result picks the callback value.
                                if (DownloadToFile(url, savefile, width, height))
                                {
                                    webBrowser.MainFrame.ExecuteJavaScriptAsyncExt("SaveFileCB(" + JsonConvert.SerializeObject(index) + ")");
                                }
                                else
                                {
                                    webBrowser.MainFrame.ExecuteJavaScriptAsyncExt("SaveFileCB(0)");
                                }
                            }).BeginInvoke(null, null);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                WriteDebug("OnGetSaveFileName" + ex.ToString());
            }
        }
    }

}
