/*
 * Submits a leave-message to the server and then updates the local visitor record and the browser
 * page from the reply. SubmitLeaveMessage builds the request fields from the worker's state, sends
 * the request and parses the reply into a JsonAccessHelper. It then queues the helper's
 * SyncVisitorInfo onto the owner form's UI thread. That method reads and writes the same worker's
 * fields and ends by running a script in the embedded browser. Which script runs depends on
 * whether the reply passed the check.
 */
using System;
using System.Collections.Generic;
using Chromium.WebBrowser;
using WCClient.Code.Models;
using WCClient.Code.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Data;
using System.Windows.Forms;
using System.Web;
namespace WCClient.Code.JSObjects
{
    public partial class JsLeaveMessageObject : JSObject
    {
        private sealed partial class LeaveMessageWorker
        {
            /// <summary>
            /// Any exception, including one from parsing or a missing reply field, is logged and
            /// swallowed. In that case SyncVisitorInfo is never queued, so no script runs in the
            /// page.
            /// </summary>
            internal void SubmitLeaveMessage()
            {
                try
                {
                    JsonAccessHelper helper = new JsonAccessHelper();
                    // SyncVisitorInfo reads column, tagact, value and messageitem through this
                    // link and writes customid back, so it must be set before queuing.
                    helper.Worker = this;

                    // Add throws on a repeated key, and the exception is handled by the catch
                    // below.
                    Dictionary<string, string> parms = new Dictionary<string, string>();
                    parms.Add(GetLocalizedText(7552), visitorid);
                    parms.Add(GetLocalizedText(24662), customid);
                    parms.Add(GetLocalizedText(95594), msgid.ToString());
                    parms.Add(GetLocalizedText(147464), visitorname);
                    parms.Add(GetLocalizedText(24682), column);
                    // Only the message value is URL-encoded; every other field is added as it is.
                    parms.Add(GetLocalizedText(24698), HttpUtility.UrlEncode(value));
                    // For channels 1, 2, 5 and 6, seven fields from messageitem are added. A null
                    // messageitem here throws and lands in the catch.
                    if (channel == 1 || channel == 2 || channel == 5 || channel == 6)
                    {
                        parms.Add(GetLocalizedText(8346), messageitem.appid);
                        parms.Add(GetLocalizedText(69512), messageitem.openid);
                        parms.Add(GetLocalizedText(41694), messageitem.appname);
                        parms.Add(GetLocalizedText(61086), messageitem.province);
                        parms.Add(GetLocalizedText(61106), messageitem.city);
                        parms.Add(GetLocalizedText(109780), messageitem.nickname);
                        parms.Add(GetLocalizedText(60918), messageitem.sex.ToString());
                    }
                    // The tag action and tag id are sent as a pair, and only when tagact is
                    // non-empty.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        parms.Add(GetLocalizedText(24712), tagact);
                        parms.Add(GetLocalizedText(24728), tagid.ToString());
                    }
                    parms.Add(GetLocalizedText(7574), channel.ToString());

                    // Appending the current tick count gives each request a distinct URL.
                    var url = Config.ServerURL + GetLocalizedText(68532) + Config.AccountID + GetLocalizedText(9726) + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(url, GetLocalizedText(421290), parms);

                    // These are reset before parsing so that a reply equal to the compared text
                    // leaves success false, and SyncVisitorInfo then runs its failure script.
                    helper.success = false;
                    helper.jData = null;
                    helper.visitor = null;
                    if (string.Compare(GetLocalizedText(25788), result) != 0)
                    {
                        // If the reply's top level is not a JSON object, the as-cast gives null
                        // and the next line throws into the catch.
                        helper.jData = JsonConvert.DeserializeObject(result) as JObject;
                        // Success means the checked flag field is not true. Success is set even
                        // when the nested payload below is absent.
                        if (!CheckData.Check_Bool(helper.jData[GetLocalizedText(25814)]))
                        {
                            helper.success = true;
                            if (helper.jData[GetLocalizedText(25868)][GetLocalizedText(24230)] != null)
                            {
                                string json = helper.jData[GetLocalizedText(25868)][GetLocalizedText(24230)].ToString();
                                // This overwrites the worker's data field, not a local variable.
                                data = JsonConvert.DeserializeObject<JObject>(json);
                                if (data != null)
                                {
                                    visitorid = CheckData.Check_String(data[GetLocalizedText(7552)]);
                                    customid = CheckData.Check_String(data[GetLocalizedText(24662)]);
                                    // If this key is missing, calling ToString on null throws, and
                                    // none of the UI sync happens.
                                    helper.visitor = JsonConvert.DeserializeObject<CustomItem>(data[GetLocalizedText(23564)].ToString());
                                    if (helper.visitor != null)
                                    {
                                        // The local CRM copy is updated on this thread, before the
                                        // UI-thread sync runs.
                                        CRMData crmData = new CRMData();
                                        crmData.UpdateCustomItem(helper.visitor);
                                    }
                                }
                            }
                        }
                    }

                    // BeginInvoke queues the sync and returns at once. If the form has no handle
                    // or is disposed, the result is dropped without a callback.
                    if (Owner.frm.IsHandleCreated && !Owner.frm.IsDisposed)
                        Owner.frm.BeginInvoke(new Action(helper.SyncVisitorInfo));
                }
                catch (Exception ex)
                {
                    LogHelper.Log(GetLocalizedText(147490) + ex.ToString());
                }
            }

            private static string GetLocalizedText(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class JsonAccessHelper
        {
            public bool success;
            public CustomItem visitor;
            public JObject jData;
            public LeaveMessageWorker Worker;

            /// <summary>
            /// Runs on the form's UI thread. On failure it only runs the failure script and
            /// returns.
            /// </summary>
            internal void SyncVisitorInfo()
            {
                if (!success)
                {
                    Worker.Owner.frm.Chromium.ExecuteJavascript(GetLocalizedText(147968) + GetSessionValue() + GetLocalizedText(7358));
                    return;
                }

                int accessway = Worker.messageitem.accessway;
                // This set of access ways (3, 4, 6, 7) is separate from the channel set used when
                // building the request.
                if (accessway == 3 || accessway == 4 || accessway == 6 || accessway == 7)
                {
                    if (visitor != null)
                    {
                        // With a visitor, the remark sync sends the visitor's name, group and
                        // tags. It happens when the edited column matches either text or a tag
                        // action was given.
                        if (string.Compare(Worker.column, GetLocalizedText(158)) == 0
                            || !string.IsNullOrEmpty(Worker.tagact)
                            || string.Compare(Worker.column, GetLocalizedText(41170)) == 0)
                        {
                            SynchCommonData.SynchVisitorRemarkName(accessway, Worker.messageitem.appid, Worker.messageitem.openid, visitor.name, visitor.groupid.ToString(), visitor.tags);
                        }
                    }
                    else if (string.Compare(Worker.column, GetLocalizedText(158)) == 0)
                    {
                        SynchCommonData.SynchVisitorRemarkName(accessway, Worker.messageitem.appid, Worker.messageitem.openid, Worker.value, null, null);
                    }
                }

                if (visitor != null)
                    CustomDataAccess.PushCardData(visitor);

                // Worker.customid is overwritten from the reply. jData is always set when success
                // is true.
                Worker.customid = GetTokenValue(GetJsonValue(jData, GetLocalizedText(25868)), GetLocalizedText(24662)).ToString();
                // The message item's custom id is set only when it is empty and the new id is not,
                // so an existing id is kept.
                if (string.IsNullOrEmpty((string)GetCustomId(Worker.messageitem)) && !string.IsNullOrEmpty(Worker.customid))
                    SetCustomId(Worker.messageitem, Worker.customid);

                Worker.Owner.frm.Chromium.ExecuteJavascript(GetLocalizedText(437310) + GetSessionContext() + GetLocalizedText(7358));
            }

            private static string GetLocalizedText(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            private static object GetSessionValue()
            {
                return global::Session.SessionProvider.wPB789Q0h6();
            }
        }
    }
}
