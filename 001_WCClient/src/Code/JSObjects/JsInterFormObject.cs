/*
 * Handlers here serve calls from page JavaScript in an embedded Chromium browser, plus a session
 * check. The two query handlers read a JSON argument into a query object, turn its status code
 * into a date window, and start the query's Run off the calling thread. PushClientConfig sends a
 * JSON snapshot of client and login settings back to the page through a JavaScript callback.
 * ShowNotice and VerifySession forward to the host form, using the form's UI thread where needed.
 * Each handler catches and logs its own exceptions, so none of them reaches the caller.
 */
using Chromium.Remote;
using Chromium.Remote.Event;
using System;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterFormObject : JSObject
    {
        #region JsInterFormObject
        /// <summary>
        /// The first argument must be a JSON object holding formid, currpage, pagesize, status and
        /// searchtxt, plus begin and end when status is 0. If a value can't be converted, the cast
        /// throws, the catch logs it, and no query runs.
        /// </summary>
        private void ProcessSearchRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments == null || args.Arguments.Length == 0)
                    return;

                SearchQuery query = new SearchQuery();
                query.owner = this;
                query.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (query.data == null)
                    return;

                query.formid = (string)query.data["formid"];
                query.currpage = (int)query.data["currpage"];
                query.pagesize = (int)query.data["pagesize"];
                int status = (int)query.data["status"];
                query.searchtxt = (string)query.data["searchtxt"];

                // The default window is today, from 00:00:00 to 23:59:59. Status values with no
                // branch below, such as 1, keep this window.
                DateTime dt = DateTime.Now;
                query.begin = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                query.end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);

                if (status == 0)
                {
                    // Status 0 takes the range from the page.
                    query.begin = (DateTime)query.data["begin"];
                    query.end = (DateTime)query.data["end"];
                    // If either bound is DateTime.MinValue, or the range is reversed, the code
                    // quietly falls back to today's window rather than rejecting the request.
                    if (query.begin == DateTime.MinValue || query.end == DateTime.MinValue || query.end < query.begin)
                    {
                        query.begin = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                        query.end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
                    }
                    else
                    {
                        // Both bounds are widened to whole days. For example, begin 3 Jan 15:20
                        // and end 5 Jan 08:00 become 3 Jan 00:00:00 and 5 Jan 23:59:59, which is
                        // about 2.99999 days.
                        query.begin = new DateTime(query.begin.Year, query.begin.Month, query.begin.Day, 0, 0, 0);
                        query.end = new DateTime(query.end.Year, query.end.Month, query.end.Day, 23, 59, 59);
                        TimeSpan ts = query.end - query.begin;
                        // Because end is 23:59:59, a range from 1 Jan to 31 Mar in a non-leap year
                        // measures 89.99999 days and is accepted. A range from 1 Jan to 1 Apr
                        // measures 90.99999 days and is refused.
                        if (ts.TotalDays > 90)
                        {
                            // Invoke runs the warning on the form's UI thread and waits for it to
                            // finish. The query is then abandoned, not clipped to 90 days.
                            hostForm.Invoke(new Action(WarnSearchRangeTooLong));
                            return;
                        }
                    }
                }
                else if (status == 2)
                {
                    // End stays at today 23:59:59 and begin moves back 7 days, so the window
                    // covers eight calendar days including today.
                    query.begin = query.begin.AddDays(-7);
                }
                else if (status == 3)
                {
                    query.begin = query.begin.AddDays(-7);
                }
                else if (status == 4)
                {
                    // Moving begin back 30 days gives a window of 31 calendar days ending tonight.
                    query.begin = query.begin.AddDays(-30);
                }

                query.recordcount = 0;
                // Calling BeginInvoke on the delegate runs Run on a thread-pool thread. The
                // browser call returns at once, and this try block does not observe anything Run
                // throws.
                new Action(query.Run).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogUtil.Error("JsInterFormObject-ProcessSearchRequest->  " + ex.ToString());
            }
        }

        /// <summary>
        /// Parsing, the status windows and the 90-day limit match ProcessSearchRequest. Only the
        /// query type and the warning shown differ.
        /// </summary>
        private void ProcessListRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments == null || args.Arguments.Length == 0)
                    return;

                ListQuery query = new ListQuery();
                query.owner = this;
                query.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (query.data == null)
                    return;

                query.formid = (string)query.data["formid"];
                query.currpage = (int)query.data["currpage"];
                query.pagesize = (int)query.data["pagesize"];
                int status = (int)query.data["status"];
                query.searchtxt = (string)query.data["searchtxt"];

                DateTime dt = DateTime.Now;
                query.begin = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                query.end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);

                if (status == 0)
                {
                    query.begin = (DateTime)query.data["begin"];
                    query.end = (DateTime)query.data["end"];
                    if (query.begin == DateTime.MinValue || query.end == DateTime.MinValue || query.end < query.begin)
                    {
                        query.begin = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                        query.end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
                    }
                    else
                    {
                        query.begin = new DateTime(query.begin.Year, query.begin.Month, query.begin.Day, 0, 0, 0);
                        query.end = new DateTime(query.end.Year, query.end.Month, query.end.Day, 23, 59, 59);
                        TimeSpan ts = query.end - query.begin;
                        if (ts.TotalDays > 90)
                        {
                            hostForm.Invoke(new Action(WarnListRangeTooLong));
                            return;
                        }
                    }
                }
                else if (status == 2)
                {
                    query.begin = query.begin.AddDays(-7);
                }
                else if (status == 3)
                {
                    query.begin = query.begin.AddDays(-7);
                }
                else if (status == 4)
                {
                    query.begin = query.begin.AddDays(-30);
                }

                query.recordcount = 0;
                new Action(query.Run).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogUtil.Error("JsInterFormObject-ProcessListRequest->  " + ex.ToString());
            }
        }

        /// <summary>
        /// The page receives one flat object. Every value goes through Value2JSONString except IP1,
        /// which is either the account's ToString() or null.
        /// </summary>
        private void PushClientConfig(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            RoleItem rit = null;
            try
            {
                JObject jo = new JObject();
                jo.addValue("Version", JSObjectJSONHelp.Value2JSONString(Config.getEVRARAVersion()));
                jo.addValue("AccountID", JSObjectJSONHelp.Value2JSONString(Config.AccountID));
                jo.addValue("OperatorID", JSObjectJSONHelp.Value2JSONString(Config.OperatorID));
                jo.addValue("OperatorName", JSObjectJSONHelp.Value2JSONString(Config.OperatorName));
                jo.addValue("GroupID", JSObjectJSONHelp.Value2JSONString(Config.GroupID));
                jo.addValue("ServerURL", JSObjectJSONHelp.Value2JSONString(Config.ServerURL));
                jo.addValue("TaobaoUserProvince", JSObjectJSONHelp.Value2JSONString(JSON.LoginInfo.mTaobaoUserProvince));
                jo.addValue("AlipayLoginID", JSObjectJSONHelp.Value2JSONString(JSON.LoginInfo.mAlipayLoginID));
                jo.addValue("AFPServiceID", JSObjectJSONHelp.Value2JSONString(JSON.LoginInfo.mAFPServiceID));
                jo.addValue("MPHost", JSObjectJSONHelp.Value2JSONString(Config.MPHost));
                jo.addValue("WeChatHost", JSObjectJSONHelp.Value2JSONString(Config.WeChatHost));
                jo.addValue("Avatar", JSObjectJSONHelp.Value2JSONString(Config.Avatar));
                // The role is looked up in the operator cache under "RoleItem_" plus the
                // configured RoleID. If no entry is found, RoleItem is sent as an empty string
                // instead of an object.
                rit = OperatorCacheManager.GetCacheModel<RoleItem>("RoleItem_" + Config.RoleID, "");
                jo.addValue("RoleItem", JSObjectJSONHelp.Value2JSONString((rit == null) ? "" : rit.toJSON().ToString()));
                // The account permission string is split by the SplitPermission extension before
                // it is encoded.
                jo.addValue("AccountPermission", JSObjectJSONHelp.Value2JSONString(Config.AccountPermission.SplitPermission()));
                jo.addValue("BusinessType", JSObjectJSONHelp.Value2JSONString(Config.IPlatformModule.ToString()));
                jo.addValue("CloudPrintHost", JSObjectJSONHelp.Value2JSONString(Config.IPlatformHost));
                jo.addValue("IP1", hostForm.IPAccount == null ? null : hostForm.IPAccount.ToString());
                // statusCode, formId and callerId are fields shared with other parts of this
                // class. They are echoed back so the page can match this reply to its request.
                jo.addValue("StatusCode", JSObjectJSONHelp.Value2JSONString(statusCode));
                jo.addValue("formid", JSObjectJSONHelp.Value2JSONString(formId));
                jo.addValue("CallerID", JSObjectJSONHelp.Value2JSONString(callerId));
                // The object is serialized compactly and inlined as the argument of
                // onOperatorGetListCallback. The page must define that function before this runs.
                hostForm.Browser.ExecuteJavascript("onOperatorGetListCallback(" + JsonConvert.SerializeObject(jo, Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogUtil.Error("JsInterFromObject-->OperatorListCallback->  " + ex.ToString());
            }
        }

        /// <summary>
        /// The string value of the first argument is passed straight to the host form. If there are
        /// no arguments, the call does nothing.
        /// </summary>
        private void ShowNotice(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            string value = null;
            try
            {
                if (args.Arguments == null || args.Arguments.Length == 0)
                    return;
                value = args.Arguments[0].StringValue;
                hostForm.ShowNotice(value);
            }
            catch (Exception e)
            {
                LogUtil.Error("JsInterFormObject-initMemberGroupCallback->  " + e.ToString());
            }
        }

        /// <summary>
        /// A reply that is exactly "ERROR" or "FAIL" counts as failure. Any other reply is parsed
        /// as JSON and counts as success only when IsError is false. If the reply does not parse to
        /// an object, the code throws, the catch logs it, and Notify is never called.
        /// </summary>
        private void VerifySession()
        {
            try
            {
                SessionCheckResult result = new SessionCheckResult();
                string response = SendTokenGetRequest("CheckSession", null, "");
                result.success = false;
                JObject jo = null;
                if (string.Compare("ERROR", response) != 0 && string.Compare("FAIL", response) != 0)
                {
                    jo = JsonConvert.DeserializeObject(response) as JObject;
                    if (!(bool)jo["IsError"])
                    {
                        result.success = true;
                    }
                }
                // Invoke would throw on a form with no handle or one that is disposed, so the
                // result is dropped silently in that case.
                if (!hostForm.IsHandleCreated || hostForm.IsDisposed)
                    return;
                // Notify runs on the UI thread, and this thread waits until it completes.
                hostForm.Invoke(new Action(result.Notify));
            }
            catch (Exception ex)
            {
                LogUtil.Error("JsInterFormObject-VerifySession->  " + ex.ToString());
            }
        }
        #endregion
    }

}
