/*
 * Two handlers send quick-reply data to the server's GetQuickReply.ashx endpoint and, when the
 * server reports success, store the returned item locally and refresh the settings form's embedded
 * browser. Both build a parameter dictionary in which errorValue decides the operator field, call
 * RequestCommon.HttpGetData, parse the JSON reply and read IsReturnSuccess. Only after the form is
 * confirmed alive is the UI work marshalled onto its thread: the reply handler updates the browser
 * itself through BeginInvoke, while the type handler hands the result to SendReply through Invoke.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Chromium.WebBrowser;
using Chromium;
using System.Web;
using Chromium.Event;
using Net.HtmlUI;
using ResourceLookup = StringTable.ResourceLookup;


namespace WCClient.Code.JSObjects
{
    public partial class JsFastReplyObject : JSObject
    {
        /// <summary>
        /// 提交快捷回复并刷新回复界面
        /// </summary>
        private void RunReplyRequest(JObject data)
        {
            try
            {
                // A missing or non-numeric errorValue is read by CheckData.Check_Int; only the
                // result 0 switches the operator field to the fixed resource string instead of
                // Config.OperatorID.
                int error = CheckData.Check_Int(data["errorValue"]);

                #region 访问接口获得最新数据

                Dictionary<string, string> dicNeedData = new Dictionary<string, string>();
                dicNeedData.Add(ResourceLookup.GetString(67882), 0 == error ? ResourceLookup.GetString(16536) : Config.OperatorID.ToString());
                dicNeedData.Add("ReplyCompanyID", data["ReplyCompanyID"].ToString());
                // Dictionary.Add throws on a duplicate key, so every key added here must be
                // distinct; free-text fields are URL-encoded before sending.
                dicNeedData.Add(ResourceLookup.GetString(95352), HttpUtility.UrlEncode(data[ResourceLookup.GetString(95352)].ToString()));
                dicNeedData.Add(ResourceLookup.GetString(24230), HttpUtility.UrlEncode(data[ResourceLookup.GetString(24230)].ToString()));
                // When this field is absent, it falls back to the same resource string used for
                // the operator field when error is 0.
                dicNeedData.Add(ResourceLookup.GetString(24204), null == data[ResourceLookup.GetString(24204)] ? ResourceLookup.GetString(16536) : data[ResourceLookup.GetString(24204)].ToString());
                // The last four fields are optional; a missing one is sent as an empty string
                // rather than dropped.
                dicNeedData.Add(ResourceLookup.GetString(338688), null == data[ResourceLookup.GetString(338688)] ? "" : HttpUtility.UrlEncode(data[ResourceLookup.GetString(338688)].ToString()));
                dicNeedData.Add(ResourceLookup.GetString(334022), null == data[ResourceLookup.GetString(334022)] ? "" : HttpUtility.UrlEncode(data[ResourceLookup.GetString(334022)].ToString()));
                dicNeedData.Add(ResourceLookup.GetString(334048), null == data[ResourceLookup.GetString(334048)] ? "" : HttpUtility.UrlEncode(data[ResourceLookup.GetString(334048)].ToString()));
                dicNeedData.Add(ResourceLookup.GetString(334072), null == data[ResourceLookup.GetString(334072)] ? "" : HttpUtility.UrlEncode(data[ResourceLookup.GetString(334072)].ToString()));

                // The tick count makes the query string differ on every call.
                string url = Config.ServerURL + "/Action/Mobile/GetQuickReply.ashx?AccountID=" + Config.AccountID
                    + "&TimeSpan=" + DateTime.Now.Ticks;

                string responseData = RequestCommon.HttpGetData(url, "建立快捷回复界面", dicNeedData);

                bool success = false;
                JObject jData = null;
                string consultMessage = string.Empty;

                // Any response other than the literal text "failed" is treated as JSON;
                // string.Compare here is case-sensitive, so "Failed" would go on to parsing.
                bool requestSuccess = string.Compare("failed", responseData) != 0;

                #endregion

                if (requestSuccess)
                {
                    // A top-level JSON array leaves jData null, so the next line throws and the
                    // catch block logs it.
                    jData = JsonConvert.DeserializeObject(responseData) as JObject;
                    bool returnSuccess = CheckData.Check_Bool(jData["IsReturnSuccess"]);
                    if (returnSuccess)
                    {
                        success = true;
                        AddReplyItem(JsonConvert.DeserializeObject<ReplyItem>(jData[ResourceLookup.GetString(25868)].ToString()));
                    }
                    else
                    {
                        // consultMessage is only filled on a server-side refusal; success stays
                        // false either way.
                        consultMessage = CheckData.Check_String(jData["ConsultMessage"]);
                    }
                }

                // BeginInvoke needs a live window handle, so the method ends here without touching
                // the UI if the form was never shown or is already closed.
                if (!settingForm.IsHandleCreated || settingForm.IsDisposed)
                {
                    return;
                }

                // BeginInvoke queues the update and returns at once, so the request thread does
                // not wait for the browser calls.
                settingForm.BeginInvoke(new Action(() =>
                {
                    if (success)
                    {
                        // The reply item is serialized on one line and passed to dxSynchData in
                        // the fast_reply_body frame, with false as its second argument.
                        settingForm.Chromium.Browser.GetFrame("fast_reply_body").ExecuteJavaScript("dxSynchData(" + JsonConvert.SerializeObject(jData[ResourceLookup.GetString(25868)], Formatting.None) + ",false)");
                        settingForm.Chromium.ExecuteJavascript(ResourceLookup.GetString(135962) + AppContextProvider.RuntimeHelper.GetSessionData() + ResourceLookup.GetString(7358));
                        // Runs after both script calls are issued on the UI thread.
                        SynchCommonData.SynchReply();
                    }
                    else
                    {
                        // On any failure, including a "failed" response where jData stays null,
                        // the script receives the record from RuntimeHelper instead of server
                        // data.
                        string message = AppContextProvider.RuntimeHelper.GetCommonDataRecord();
                        settingForm.Chromium.ExecuteJavascript(ResourceLookup.GetString(40680) + message + ResourceLookup.GetString(7358));
                    }
                }));
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failed request leaves the browser
                // unchanged.
                LogHelper.Log(":获取快捷回复数据:" + ex.ToString());
            }
        }

        /// <summary>
        /// 提交快捷回复类型并刷新回复界面
        /// </summary>
        private void RunTypeReplyRequest(JObject data)
        {
            try
            {
                int error = CheckData.Check_Int(data["errorValue"]);

                #region 访问接口获得最新数据

                Dictionary<string, string> dicNeedData = new Dictionary<string, string>();
                dicNeedData.Add(ResourceLookup.GetString(67882), 0 == error ? ResourceLookup.GetString(16536) : Config.OperatorID.ToString());
                // The type request sends only the operator field and one encoded value, unlike the
                // item request above.
                dicNeedData.Add(ResourceLookup.GetString(158), HttpUtility.UrlEncode(data[ResourceLookup.GetString(158)].ToString()));

                string url = Config.ServerURL + "/Action/Mobile/GetQuickReply.ashx?AccountID=" + Config.AccountID
                    + "&TimeSpan=" + DateTime.Now.Ticks;

                string responseData = RequestCommon.HttpGetData(url, ResourceLookup.GetString(433782), dicNeedData);

                bool success = false;
                JObject jData = null;
                string consultMessage = string.Empty;

                bool requestSuccess = string.Compare("failed", responseData) != 0;

                #endregion

                if (requestSuccess)
                {
                    jData = JsonConvert.DeserializeObject(responseData) as JObject;
                    bool returnSuccess = CheckData.Check_Bool(jData["IsReturnSuccess"]);
                    if (returnSuccess)
                    {
                        success = true;
                        AddReplyType(JsonConvert.DeserializeObject<ReplyTypeItem>(jData[ResourceLookup.GetString(25868)].ToString()));
                    }
                    else
                    {
                        consultMessage = CheckData.Check_String(jData["ConsultMessage"]);
                    }
                }

                if (!settingForm.IsHandleCreated || settingForm.IsDisposed)
                {
                    return;
                }

                // Invoke blocks this thread until SendReply finishes on the UI thread; jData may
                // be null when success is false.
                settingForm.Invoke(new Action(() => SendReply(success, jData)));
            }
            catch (Exception ex)
            {
                // As above, errors end in a log entry only, and SendReply is not called.
                LogHelper.Log(ResourceLookup.GetString(143418) + ex.ToString());
            }
        }
    }
}
