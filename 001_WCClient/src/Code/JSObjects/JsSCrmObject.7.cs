/*
 * Relays calls between the host form and the page in its embedded Chromium browser. Most methods
 * run a script function on the page object named by FormName, passing a JObject serialized to JSON
 * inline. The two export methods send a filter to the server through RequestCommon.HttpGetData and
 * then report the outcome to the page by running more script. exportUserReal does its request on a
 * background task and hands the script calls to the UI thread with BeginInvoke, while exportUser
 * makes its request on the calling thread. Exceptions in both export methods are logged through
 * LogHelper and are not passed on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsSCrmObject : JSObject
    {
        //通知可以SCRM保存值
        public void sfptzkzjd(JObject jdata)
        {
            // Runs on the calling thread with no Invoke. The function is looked up on the window
            // inside FormName's Html frame, not on the FormName object itself.
            this.form.Chromium.ExecuteJavascript(FormName + ".Html.contentWindow.sfptzkzjd(" + JsonConvert.SerializeObject(jdata) + ")");
        }

        public void topRefresh()
        {
            // The guard skips the refresh if the window handle does not exist yet or the form is
            // disposed, because Invoke would throw then.
            if (this.form.IsHandleCreated && !this.form.IsDisposed)
            {
                // Invoke blocks the caller until the UI thread has run the script.
                this.form.Invoke(new System.Action(() =>
                    {
                        this.form.Chromium.ExecuteJavascript(FormName + ".refreshSCrmDataGrid()");
                    }));
            }

        }

        public void exportExcel(JObject obj)
        {
            // BeginInvoke queues the call and returns at once. Unlike the other methods, there is
            // no handle or disposed check here.
            this.form.BeginInvoke(new System.Action(() =>
            {
                this.form.Chromium.ExecuteJavascript(FormName + ".exportExcel(" + JsonConvert.SerializeObject(obj) + ")");
            }));
        }

        public void exportUserReal(string filter, string filename)
        {
            // The request runs on a background task so the caller is not held up while the server
            // answers.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var postdata = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(filter);
                    // If the filter JSON lacks this key, the indexer throws KeyNotFoundException.
                    // The catch below only logs it, so the page gets no message.
                    bool isGiveUp = WCClient.Code.Common.CheckData.Check_Bool(postdata["_hbgZuolaqun"]);
                    // The key is removed after being read, so it is not sent to the server with
                    // the other filter fields.
                    postdata.Remove("_hbgZuolaqun");

                    // The Ticks value makes each URL unique, for example "&_=638…", so a cached
                    // response is not reused.
                    string url = Config.ServerURL + "SCrmUser/GetExportUserReal?key=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

                    var data = RequestCommon.HttpGetData(url, "filter=", postdata);
                    bool success = false;
                    // A literal "null" reply skips parsing, so success stays false and the failure
                    // message is shown.
                    if (string.Compare(data, "null") != 0)
                    {
                        JObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject(data) as JObject;
                        success = !WCClient.Code.Common.CheckData.Check_Bool(obj["success"]);

                    }

                    // The task may finish after the form has closed, so the script calls are only
                    // queued while the form is still alive.
                    if (this.form.IsHandleCreated && !this.form.IsDisposed)
                    {
                        this.form.BeginInvoke(new System.Action(() =>
                        {
                            if (success)
                            {
                                this.form.Chromium.ExecuteJavascript(FormName + ".exportTip('" + MessageTips.GetExportSuccess() + "')");
                                if (isGiveUp)
                                {
                                    this.form.Chromium.ExecuteJavascript(FormName + ".enableExport()");
                                }
                                else
                                {
                                    this.form.Chromium.ExecuteJavascript(FormName + ".closeExport()");
                                }
                            }
                            else
                            {
                                this.form.Chromium.ExecuteJavascript("layer.msg('" + MessageTips.GetExportFailed() + "')");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("执行exportUserReal出现异常：" + ex.ToString());
                }
            });
        }

        public void exportUser(string filter, string filename)
        {
            try
            {
                Dictionary<string, string> postdata = new Dictionary<string, string>();
                string url = "";

                url = Config.ServerURL + "SCrmUser/GetExportUser?key=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

                // Starts as true, so the method also returns early when the form has no handle or
                // is disposed.
                bool isGiveUp = true;
                if (this.form.IsHandleCreated && !this.form.IsDisposed)
                {
                    this.form.Invoke(new System.Action(() =>
                    {
                        // Here the key only needs to appear anywhere in the raw filter text for
                        // the method to stop before any request is sent.
                        isGiveUp = filter.Contains("_hbgZuolaqun");
                    }));
                }
                if (isGiveUp)
                {
                    return;
                }
                var data_filter = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(filter);
                postdata = data_filter;

                bool success = false;
                var data = RequestCommon.HttpGetData(url, "filter=", postdata);
                if (string.Compare(data, "null") != 0)
                {
                    JObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject(data) as JObject;
                    success = !WCClient.Code.Common.CheckData.Check_Bool(obj["success"]);

                }


                // When success is false, nothing is sent back to the page.
                if (success)
                {
                    if (this.form.IsHandleCreated && !this.form.IsDisposed)
                    {
                        this.form.Invoke(new System.Action(() =>
                        {
                            this.form.Chromium.ExecuteJavascript(FormName  + ".enableExport()");
                        }));
                    }
                    return;
                }



            }
            catch (Exception ex)
            {
                LogHelper.Log("执行exportUser出现异常：" + ex.ToString());
            }
        }
        public void exportExcelWitchCheck(JObject obj)
        {
            // Runs on the calling thread, like sfptzkzjd.
            this.form.Chromium.ExecuteJavascript(FormName  + ".exportExcelWitchCheck(" + JsonConvert.SerializeObject(obj) + ")");
        }

    }
}
