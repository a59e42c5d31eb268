/*
 * Bridges page script to two SCRM server endpoints. Each method parses a JSON object of string
 * pairs sent from the page, sends those pairs with a GET request to a URL built from Config, and
 * reports back by running JavaScript in the callback control's browser. The network and parse work
 * runs on the calling thread. The script calls are posted with BeginInvoke onto the control's UI
 * thread, and only when its handle exists and it is not disposed; otherwise the result is dropped.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 与SCRM相关接口
    /// </summary>
    public partial class JsSCrmObject : JSObject
    {
        /// <summary>
        /// SCRM接口调用
        /// </summary>
        /// <param name="filter">字典</param>
        public void RequestHttp(String filter)
        {
            // These stay false and null unless the response parses and passes the check below; the
            // callback lambda reads them after the try block.
            bool success = false;
            JToken jt = null;
            try
            {
                //读取参数字典
                Dictionary<string, string> argDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(filter);
                
                //拼接实际请求接口
                String httpurl;
                // Appending the current tick count makes each request URL differ from the previous
                // one.
                httpurl = Config.ServerURL + "a=Interface_Scrm&c=Index&max_activity_id=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;

                //调接口
                String result = RequestCommon.HttpGetData(httpurl, "application/json;charset=UTF8", argDic);


                // An empty response skips parsing and leaves success false, so the page gets the
                // 8204 callback.
                if (result != "")
                {
                    JObject jo = JsonConvert.DeserializeObject<JObject>(result);
                    // The data branch is taken when Check_Bool on the response's success field
                    // returns false.
                    if (!CheckData.Check_Bool(jo["success"]))
                    {
                        success = true;
                        jt = jo["data"];
                    }
                }
                
            }
            catch (Exception ee)
            {
                // Any exception, including malformed filter JSON, lands here with success still
                // false.
                LogHelper.Log("SCRM接口调用失败：" + ee.ToString());
            }

            //回调
            if (callback.IsHandleCreated && !callback.IsDisposed)
                callback.BeginInvoke(new Action(() =>
                {
                    //调用主线程执行任务
                    if (success == true)
                    {
                        // The empty string adds nothing, so the first argument position is blank
                        // in the generated script text.
                        callback.Chromium.ExecuteJavascript("onCallBack_Start(" + "" + ",8204)");
                        // The raw data token is serialized straight into the script call, followed
                        // by the code 5000.
                        callback.Chromium.ExecuteJavascript("onCallBack(" + JsonConvert.SerializeObject(jt) + ",5000)");
                    }
                    else
                    {
                        callback.Chromium.ExecuteJavascript("onCallBack(" + "" + ",8204)");
                    }
                }
                ));
        }


        /// <summary>
        /// 拉取线索转跟进记录
        /// </summary>
        /// <param name="filter"></param>
        public void GetClueFollow(String filter)
        {
            // Starts empty, so if parsing fails, the response is empty or the check rejects it,
            // the page receives {}.
            JObject jdata = new JObject();

            try
            {
                //读取参数字典
                Dictionary<string, string> argDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(filter);

                //拼接实际请求接口
                String httpurl;
                httpurl = Config.ServerURL + "a=Scrm_Wstool&c=ScrmWstool&max_activity_id=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;

                //调接口
                String result = RequestCommon.HttpGetData(httpurl, "application/json;charset=UTF8", argDic);


                if (result != "")
                {
                    JObject jo = JsonConvert.DeserializeObject<JObject>(result);

                    if (!CheckData.Check_Bool(jo["success"]))
                    {
                        List<DisplayItem> list_display = new List<DisplayItem>();
                        if (!String.IsNullOrEmpty(jo["data"].ToString()))
                        {
                            List<ClueFollowItem> list_all = JsonConvert.DeserializeObject<List<ClueFollowItem>>(jo["data"].ToString());
                            // Distinct keeps each sortkey once, in first-seen order, and each key
                            // becomes one display group.
                            List<string> distinctuser = list_all.Select(m => m.sortkey).Distinct().ToList();
                            foreach (var d in distinctuser)
                            {
                                DisplayItem item = new DisplayItem();
                                item.key = d;
                                // Membership is decided by createtime formatted as yyyy-MM-dd, not
                                // by sortkey. Example: records with sortkeys K1, K1 and K2 give
                                // two groups, K1 and K2. Each group holds only the records whose
                                // date string equals that key, so a record whose date matches no
                                // key appears in no group.
                                item.val = list_all.Where(m => m.createtime.ToString("yyyy-MM-dd") == d).Select(m => m).ToList();
                                list_display.Add(item);
                            }
                        }
                        // If there are no groups, cfp is set to null rather than to an empty
                        // array.
                        jdata["cfp"] = list_display.Count == 0 ? null : JToken.FromObject(list_display);
                    }
                }

            }
            catch (Exception ee)
            {
                // The failure is only logged, and the callback below still sends whatever jdata
                // holds.
                LogHelper.Log("拉取线索转跟进记录失败：" + ee.ToString());
            }

            //回调
            if (callback.IsHandleCreated && !callback.IsDisposed)
                callback.BeginInvoke(new Action(() =>
                {
                    //调用主线程执行任务
                    callback.Chromium.ExecuteJavascript("onCallBack_GetClueFollow(" + JsonConvert.SerializeObject(jdata) + ",5000)");
                }
                ));
        }

    }
}
