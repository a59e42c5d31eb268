/*
 * Runs two lucky-draw requests for the embedded browser page: checking whether a draw code is
 * usable and fetching a page of draw orders. Each method starts a background task, posts form
 * fields with PostData and parses the JSON reply. It then switches to the UI thread with
 * BeginInvoke on the shared _control. There it either calls the page's CheckData.jsCallback
 * function or passes the order data to ShowOrderList.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterTurntableObject : JSObject
    {
        /// <summary>
        /// IsTTP_Code
        /// 判断抽奖码是否可用
        /// </summary>
        public void IsTTP_Code(string tid)
        {
            // The request runs off the UI thread, so the method returns at once and the result
            // only reaches the page later through the callback.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Dictionary<string, string> client = new Dictionary<string, string>();
                    client.Add("tid", tid);
                    string data = PostData(CheckData.strJalteLio1, client, "");
                    bool success = false;
                    JObject jData = null;
                    // An empty reply or the literal text "null" is not parsed, so success stays
                    // false and the page gets the error-message callback.
                    if (string.Compare("", data) != 0 && string.Compare("null", data) != 0)
                    {
                        jData = JsonConvert.DeserializeObject(data) as JObject;
                        if (!CheckData.Check_Bool(jData["success"]))
                        {
                            success = true;
                        }
                    }

                    // Posting to a control whose handle is not created or is disposed would fail,
                    // so the result is dropped instead.
                    if (!_control.IsHandleCreated || _control.IsDisposed)
                    {
                        return;
                    }
                    _control.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // The data field is passed to the callback as inline JSON, with dates
                            // written through Consts.DateTimeConverter.
                            _control.Chromium.ExecuteJavascript(CheckData.jsCallback + "(true," + JsonConvert.SerializeObject(jData["data"], Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + ")");
                        }
                        else
                        {
                            _control.Chromium.ExecuteJavascript(CheckData.jsCallback + "(false,\"" + MessageHelper.GetErrorMessage() + "\")");
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Only failures in the background part are logged here; the page gets no
                    // callback then. Exceptions inside the BeginInvoke delegate happen later on
                    // the UI thread and are not caught by this block.
                    LogHelper.Log(CheckData.ErrorUi + ex.ToString());
                }
            });
        }
        /// <summary>
        /// Get_TTP_Order_List
        /// 获取抽奖订单列表
        /// </summary>
        /// <param name="tid"></param> 奖品表id
        public void Get_TTP_Order_List(string ttpid, string prizecode, int num, int page, string sort, string tid, string state)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Dictionary<string, string> jsonObject = new Dictionary<string, string>();
                    jsonObject.Add("pagesize", num.ToString());
                    // The page argument is counted from 1 but sent counted from 0, so page 1
                    // becomes "0".
                    jsonObject.Add("page", (page - 1).ToString());
                    jsonObject.Add("ttpid", ttpid);
                    jsonObject.Add("prizecode", prizecode);
                    jsonObject.Add("sort", sort);
                    jsonObject.Add("tid", tid);
                    jsonObject.Add("state", state);
                    string date = PostData(CheckData.strPollList, jsonObject, "");
                    bool success = false;
                    JObject jData = null;
                    if (string.Compare("", date) != 0 && string.Compare("null", date) != 0)
                    {
                        jData = JsonConvert.DeserializeObject(date) as JObject;
                        if (!CheckData.Check_Bool(jData["success"]))
                        {
                            success = true;
                        }
                    }

                    if (!_control.IsHandleCreated || _control.IsDisposed)
                    {
                        return;
                    }

                    _control.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // The data field is read as a string and parsed again; if the result
                            // is not a JSON object, nothing is sent to the page.
                            JObject obj_data = JsonConvert.DeserializeObject(CheckData.Check_String(jData["data"])) as JObject;
                            if (obj_data != null)
                            {
                                int total = CheckData.Check_Int(obj_data["total"]);
                                // Example: total 45 with num 10 gives ceil(4.5) = 5 pages.
                                int totalpage = (int)Math.Ceiling((double)total / (double)num);
                                // This call is already on the UI thread, so it only queues
                                // ShowOrderList to run after the current message.
                                _control.BeginInvoke(new Action(() => ShowOrderList(obj_data, total, totalpage)));
                            }
                        }
                        else
                        {
                            _control.Chromium.ExecuteJavascript(CheckData.jsCallback + "(false,\"" + MessageHelper.GetErrorMessage() + "\")");
                        }
                    }));
                }
                catch (Exception ex)
                {
                    LogHelper.Log(CheckData.ErrorUi + ex.ToString());
                }
            });
        }
    }

}
