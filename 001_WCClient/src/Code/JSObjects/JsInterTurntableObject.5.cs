/*
 * Lets the page's script query the turntable draw service for event info, a draw result and one
 * user's past draws. Each method runs the same steps on a pool task: build a form dictionary, send
 * it through TickPost, parse the reply as a JSON object, then hop back to the WinFormium form's UI
 * thread to call either a named page callback with the reply's "data" node or showErrorTip. The
 * methods share no state beyond the form and its Chromium browser, need no call order, and
 * concurrent calls may finish in any order.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WCClient.Code.Common;
using static WCClient.Code.Consts;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterTurntableObject : JSObject
    {
        /// <summary>
        /// 获取转盘抽奖
        /// </summary>
        /// <param name="tid"></param>
        public async void GetPanEventInfo(string tid)
        {
            // The method is async void, so callers cannot await it or see its failures; the work
            // runs on a pool thread and the catch below handles every exception, so none reaches
            // the caller.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    postData.Add("tid", tid);
                    string raw = string.Empty;
                    // The tid goes out as a form field to the GetPanEventInfo endpoint, with an
                    // empty third argument.
                    raw = TickPost(Consts.HttpConsts.GetPanEventInfo, postData, "");
                    bool success = false;
                    JObject jData = null;
                    string msg = string.Empty;
                    // An empty reply or the SessionErr marker skips parsing and leaves success
                    // false, so the page gets showErrorTip rather than a callback.
                    if (!string.Empty.Equals(raw) && !HttpConsts.SessionErr.Equals(raw))
                    {
                        // The as cast yields null when the reply is a JSON array or scalar; the
                        // next line then throws, the catch logs it, and no script runs in the
                        // page.
                        jData = JsonConvert.DeserializeObject(raw) as JObject;
                        // success is true only when Check_Bool returns false for the "success"
                        // field: a false there leads to the data callback, a true to the error
                        // tip.
                        success = !CheckData.Check_Bool(jData["success"]);
                        if (success == false)
                        {
                            msg = CheckData.Check_String(jData["Msg"]);
                        }
                    }
                    // BeginInvoke needs a created, undisposed handle; once the window has closed,
                    // the result is dropped without any script call.
                    if (WinFormium.IsHandleCreated == true && WinFormium.IsDisposed == false)
                    {
                        // BeginInvoke queues the lambda on the UI thread without blocking this
                        // pool thread, and the browser call runs there.
                        WinFormium.BeginInvoke(new System.Action(() =>
                        {
                            if (success)
                            {
                                // The "data" node is serialized on one line with
                                // Consts.DateTimeConverter and spliced in as a script literal,
                                // e.g. {"a":1} becomes panEventInfoCallback({"a":1});.
                                WinFormium.Chromium.ExecuteJavascript("panEventInfoCallback(" + JsonConvert.SerializeObject(jData["data"], Formatting.None, Consts.DateTimeConverter) + ");");
                            }
                            else
                            {
                                // The error text is placed inside single quotes exactly as
                                // GetErrorMessage returns it.
                                WinFormium.Chromium.ExecuteJavascript("showErrorTip('" + Tips.GetErrorMessage() + "');");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text goes to the log; the page receives nothing for this
                    // call.
                    LogHelper.Log("获取转盘抽奖异常：" + ex.ToString());
                }
            });
        }
        /// <summary>
        /// 获取转盘抽奖返回
        /// </summary>
        /// <param name="tid"></param>
        public async void GetPanEventRes(string tid)
        {
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    postData.Add("tid", tid);
                    string raw = string.Empty;
                    // Same flow as GetPanEventInfo, but posted to the GetPanEventRes endpoint and
                    // answered through panEventResCallback.
                    raw = TickPost(Consts.HttpConsts.GetPanEventRes, postData, "");
                    bool success = false;
                    JObject jData = null;
                    string msg = string.Empty;
                    if (!string.Empty.Equals(raw) && !HttpConsts.SessionErr.Equals(raw))
                    {
                        jData = JsonConvert.DeserializeObject(raw) as JObject;
                        // Same rule as above: a false from Check_Bool for "success" selects the
                        // callback.
                        success = !CheckData.Check_Bool(jData["success"]);
                        if (success == false)
                        {
                            msg = CheckData.Check_String(jData["Msg"]);
                        }
                    }
                    if (WinFormium.IsHandleCreated == true && WinFormium.IsDisposed == false)
                    {
                        WinFormium.BeginInvoke(new System.Action(() =>
                        {
                            if (success)
                            {
                                WinFormium.Chromium.ExecuteJavascript("panEventResCallback(" + JsonConvert.SerializeObject(jData["data"], Formatting.None, Consts.DateTimeConverter) + ");");
                            }
                            else
                            {
                                WinFormium.Chromium.ExecuteJavascript("showErrorTip('" + Tips.GetErrorMessage() + "');");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("获取转盘抽奖返回异常：" + ex.ToString());
                }
            });
        }
        /// <summary>
        /// 获取转盘已抽奖记录
        /// </summary>
        /// <param name="tid"></param>
        /// <param name="openid"></param>
        public async void DataReslutsOne(string tid, string openid)
        {
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    postData.Add("tid", tid);
                    // Both tid and openid travel as form fields, so the server can narrow the
                    // record list to one user.
                    postData.Add("openid", openid);
                    string raw = string.Empty;
                    raw = TickPost(Consts.HttpConsts.DataReslutsOne, postData, "");
                    bool success = false;
                    JObject jData = null;
                    string msg = string.Empty;
                    if (!string.Empty.Equals(raw) && !HttpConsts.SessionErr.Equals(raw))
                    {
                        jData = JsonConvert.DeserializeObject(raw) as JObject;
                        success = !CheckData.Check_Bool(jData["success"]);
                        if (success == false)
                        {
                            msg = CheckData.Check_String(jData["Msg"]);
                        }
                    }
                    if (WinFormium.IsHandleCreated == true && WinFormium.IsDisposed == false)
                    {
                        WinFormium.BeginInvoke(new System.Action(() =>
                        {
                            if (success)
                            {
                                // The reply's "data" node reaches dataReslutsOneCallback; a
                                // missing node serializes as null.
                                WinFormium.Chromium.ExecuteJavascript("dataReslutsOneCallback(" + JsonConvert.SerializeObject(jData["data"], Formatting.None, Consts.DateTimeConverter) + ");");
                            }
                            else
                            {
                                WinFormium.Chromium.ExecuteJavascript("showErrorTip('" + Tips.GetErrorMessage() + "');");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are logged the same way, with no script call and no retry.
                    LogHelper.Log("获取转盘已抽奖记录异常：" + ex.ToString());
                }
            });
        }
    }
}
