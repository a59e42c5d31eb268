/*
 * Builds an evaluation report for script in the report window, since LoadEvaluateReport is exposed
 * to the browser through JSInvokable. The argument becomes a yyyyMMdd begin/end pair, history
 * supplies per-evaluation dialogue counts, and each evaluation id is turned into a display name
 * through SettingCacheManager. The names, per-item counts and a dialogue total are sent as JSON to
 * the page's showEvaluateReport function on the form's UI thread. Any exception is logged and not
 * passed back to the script caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using System.Linq;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        [JSInvokable]
        public void LoadEvaluateReport(string times)
        {
            // If times is null or empty, both bounds stay empty strings and are passed to history
            // unchanged.
            string begintime = string.Empty, endtime = string.Empty;
            string ename = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(times))
                {
                    // A value containing ';' is read as "begin;end", and both halves are used as
                    // given; text after a second ';' is ignored.
                    if (times.IndexOf(';') > -1)
                    {
                        string[] var = times.Split(';');
                        if (var.Length > 1)
                        {
                            string begintimestr = times.Split(';')[0];
                            string endtimestr = times.Split(';')[1];
                            begintime = begintimestr;
                            endtime = endtimestr;
                        }
                    }
                    else
                    {
                        // Otherwise the value is a day offset. Below -1 it moves one day toward
                        // today so the range includes today: "-7" becomes -6, covering today-6
                        // through today, which is seven days. "-1" means yesterday only, and "0"
                        // means today only.
                        int dayintval = CheckData.Check_Int(times);
                        if (dayintval < -1) dayintval += 1;
                        begintime = DateTime.Now.AddDays(dayintval).ToString("yyyyMMdd");
                        endtime = DateTime.Now.ToString("yyyyMMdd");
                        if (dayintval == -1)
                        {
                            endtime = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
                        }
                    }
                }

                int totalcount = 0;
                List<EvaluateReportItem> reportlist = history.EvaluateReport(begintime, endtime, ref totalcount);
                JObject dataobj = new JObject();
                JArray names = new JArray();
                JArray items = new JArray();
                long chatsum = 0;
                if (reportlist != null)
                {
                    foreach (EvaluateReportItem item in reportlist)
                    {
                        JObject obj = new JObject();
                        // An id of 0 gets a fixed label and skips the cache lookup.
                        if (item.evaluateid == 0)
                        {
                            ename = "没有选择";
                        }
                        else
                        {
                            DictionaryItem eitem = SettingCacheManager.GetCacheModel<DictionaryItem>(string.Concat(new object[] { "dictionarybydbname", 4, "EvaluateItem:", item.evaluateid }), "");
                            if (eitem != null)
                            {
                                ename = eitem.name;
                            }
                        }
                        obj["times"] = item.dialoguenum;
                        obj["name"] = ename;
                        names.Add(ename);
                        items.Add(obj);
                        chatsum += item.dialoguenum;
                    }
                }
                // The payload has a names array, an items array of {times, name} objects, and
                // chatcount, which is the sum of all counts.
                dataobj.Add("names", names);
                dataobj.Add("items", items);
                dataobj.Add("chatcount", chatsum);
                // BeginInvoke needs a live window handle, so a form that is not yet created or
                // already disposed gets no report.
                if (!reportForm.IsHandleCreated || reportForm.IsDisposed) return;
                reportForm.BeginInvoke((Action)(() =>
                {
                    reportForm.Chromium.Browser.GetFrame("").ExecuteJavaScript("showEvaluateReport(" + JsonConvert.SerializeObject(dataobj, Newtonsoft.Json.Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("初始化对话统计数据错误 -> " + ex.ToString());
            }
        }
    }
}
