/*
 * Each worker class carries a request's inputs, does the blocking service call in one method, and
 * hands the outcome to the main form with BeginInvoke, so any page script or UI callback runs on
 * the form's thread. DataRequestState adds an access token to the request data and sends it by one
 * of two request paths. It then reads the JSON answer, updates the session cache and runs a script
 * in the page. EvaluateWorker submits a chat evaluation and passes the outcome to an
 * EvaluateResultWorker, which picks the script to run. Exceptions in the calling methods are
 * logged, not rethrown.
 */
using System;
using Net.HtmlUI;
using Chromium.WebBrowser;
using WCClient.Forms;
using WCClient.Code.Models;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Collections.Generic;
using Chromium;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 用于调用service的公众号接口
    /// 
    /// </summary>
    public partial class JsMainRightObject : JSObject
    {
        /// <summary>
        /// Looks up a resource string by integer id; every key, marker and script prefix below
        /// comes from here.
        /// </summary>
        private static string GetResourceString(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        private sealed class DataRequestState
        {
            /// <summary>
            /// Mutated by SyncSessionGroups: a "token" property is added, and JObject.Add throws if
            /// one already exists.
            /// </summary>
            public JObject data;
            public JsMainRightObject OwnerObject;

            internal void SyncSessionGroups()
            {
                try
                {
                    //检测空闲token
                    var t = SettingCacheManager.GetMPAccessToken(true);

                    //没有可用的token则直接返回
                    if (t == null)
                    {
                        // No token means no request and no UI callback at all, so the page is not
                        // told anything.
                        return;
                    }

                    //必填参数
                    data.Add("token", t.token);

                    string response = string.Empty;

                    // If the field matches neither value, no request is sent and response stays
                    // empty for the checks below.
                    if (CheckData.Check_String(data[GetResourceString(14878)]) == GetResourceString(104166))
                    {
                        response = SynchCommonData.WeChat_Token_HttpRequest(GetResourceString(152540), data, "");
                    }
                    else if (CheckData.Check_String(data[GetResourceString(14878)]) == GetResourceString(142142))
                    {
                        response = SynchCommonData.WeChatProgramClientHttpRequest(GetResourceString(152540), data, "");
                    }

                    // string.Compare returning 0 means the answer equals this resource string,
                    // which ends the call silently.
                    if (string.Compare(GetResourceString(25788), response) == 0)
                    {
                        return;
                    }

                    // The "as" cast yields null when the answer is valid JSON but not an object.
                    JObject o = JsonConvert.DeserializeObject(response) as JObject;

                    // BeginInvoke needs a live window handle, so a closed or not yet shown form
                    // drops the result here.
                    if (!OwnerObject.mainForm.IsHandleCreated || OwnerObject.mainForm.IsDisposed)
                    {
                        return;
                    }

                    if (o == null)
                    {
                        OwnerObject.mainForm.BeginInvoke(new Action(OwnerObject.OnSyncAnswerUnreadable));
                        return;
                    }

                    // A true flag here sends the call down the error path: one specific code
                    // resets the cached token, any other reports failure.
                    if (Convert.ToBoolean(o[GetResourceString(25814)]))
                    {
                        if (o[GetResourceString(25832)].ToString() == GetResourceString(25842))
                        {
                            //重置为可用
                            SettingCacheManager.ResetMPAccessToken();
                            OwnerObject.mainForm.BeginInvoke(new Action(OwnerObject.OnSyncTokenReset));
                        }
                        else
                        {
                            OwnerObject.mainForm.BeginInvoke(new Action(OwnerObject.OnSyncFailed));
                        }
                        return;
                    }

                    // The groups come from the request data, not the response, and only the first
                    // one is cached.
                    var ss = JsonConvert.DeserializeObject<List<SessionGroup>>(CheckData.Check_String(data[GetResourceString(439160)]));

                    if (ss != null && ss.Count > 0)
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic["data"] = ss[0].tags;

                        // Example: a first group with id 7 gives the key "客户列表" + "7" + the
                        // resource suffix.
                        SessionCacheManager.UpdateCacheModel<SessionItem>(dic, "客户列表" + ss[0].id + GetResourceString(382));
                    }

                    string script = "eval.change(" + AppContextProvider.RuntimeHelper.XvyJQBgdgD() + ")";
                    OwnerObject.mainForm.BeginInvoke(new Action(() => OwnerObject.mainForm.ExecuteJavascript(script)));
                }
                catch (Exception e)
                {
                    // Swallowed here, so an error leaves the page without any callback.
                    LogHelper.Log("【get cs list error:】" + e.ToString());
                }
            }
        }

        private sealed class EvaluateWorker
        {
            public string visitorid;
            public long sessionid;
            public int evaluateid;
            public string evaluateremark;
            public string evaluate;
            public JsMainRightObject Owner;

            internal void SubmitEvaluation()
            {
                try
                {
                    // The result keeps a link back to this worker so it can reach Owner's form
                    // later on the UI thread.
                    EvaluateResultWorker result = new EvaluateResultWorker();
                    result.Parent = this;
                    // The outcome is only a bool, so the page cannot tell which kind of failure
                    // occurred.
                    result.success = SynchCommonData.ChatEvaluate(visitorid, sessionid, evaluateid, evaluateremark, evaluate, false);

                    if (!Owner.mainForm.IsHandleCreated || Owner.mainForm.IsDisposed)
                    {
                        return;
                    }

                    Owner.mainForm.BeginInvoke(new Action(result.SendEvaluationResult));
                }
                catch (Exception e)
                {
                    LogHelper.Log("【save cs list error:】" + e.ToString());
                }
            }
        }

        private sealed class EvaluateResultWorker
        {
            public bool success;
            public EvaluateWorker Parent;

            /// <summary>
            /// Runs on the form's thread through BeginInvoke; both branches wrap provider output in
            /// a script call closed by ")".
            /// </summary>
            internal void SendEvaluationResult()
            {
                if (!success)
                {
                    Parent.Owner.mainForm.ExecuteJavascript(GetResourceString(20198) + SessionServices.SessionProvider.uRxiWRHjBN() + ")");
                }
                else
                {
                    Parent.Owner.mainForm.ExecuteJavascript("eval.change(" + SessionServices.SessionProvider.sM1iewoCia() + ")");
                }
            }
        }

        private sealed partial class AppointmentInviteData
        {
            public JObject frmdata;
            public AppointmentInviteContext Context;
        }
    }
}
