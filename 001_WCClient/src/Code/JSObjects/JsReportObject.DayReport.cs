/*
 * Gathers report data from the history store and pushes it into the report page's frameReport
 * frame as JavaScript calls. GetDayReport turns a time-range string into start and end times,
 * fetches evaluation records and a count, and calls Lf_setChart. GetTotalTemplate groups quality
 * counts by day or by hour over the shared startDate and endDate, then calls the page function
 * whose name is passed in. Both serialize a JObject to JSON, escape it into a single-quoted
 * JavaScript string literal, and run the script on the form's UI thread through BeginInvoke;
 * exceptions are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;

using Chromium;
using Chromium.WebBrowser;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Resources;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;
using ThoughtWorks.QRCode.Codec;

using Chromium.Event;
using Chromium.Remote.Event;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// times is either "begin;end", whose two parts are used verbatim, or a whole-day offset
        /// from today; when times is empty, both bounds stay null and are passed to EvaluateReport
        /// as they are.
        /// </summary>
        public void GetDayReport(string type = "day",string times="")
        {
            string begintime = null;
            string endtime = null;
            try
            {
                JObject report = new JObject();
                HistoryData data = new HistoryData();
               
                //今日监控记录
                int count = 0;

                if (!string.IsNullOrEmpty(times))
                {
                    if (times.IndexOf(';') > -1)
                    {
                        string[] ss = times.Split(';');
                        if (ss.Length > 1)
                        {
                            begintime = ss[0];
                            endtime = ss[1];
                        }
                    }
                    else
                    {
                        int offset = CheckData.Check_Int(times);
                        // Offsets below -1 are moved one day toward today so that today counts as
                        // one of the days: "-7" becomes -6, so the range starts at midnight six
                        // days ago and ends now, seven calendar days in all.
                        if (offset < -1)
                        {
                            offset++;
                        }
                        begintime = DateTime.Now.AddDays(offset).ToString("yyyy-MM-dd");
                        endtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        // An offset of -1 means yesterday only: from yesterday's date up to the
                        // end of that day.
                        if (offset == -1)
                        {
                            endtime = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + " 23:59:59";
                        }
                    }
                }

                // count is filled through the ref argument alongside the returned list and is sent
                // as its own field.
                List<EvaluateReportItem> lst = history.EvaluateReport(begintime, endtime, ref count);

                report.Add("monitReport", JToken.FromObject(lst));
                report.Add("count", count);

                // BeginInvoke needs a window handle, so the call is skipped when the form has no
                // handle yet or is already disposed.
                if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                this.reportForm.BeginInvoke(new Action(() => 
                    this.reportForm.Chromium.Browser.GetFrame("frameReport").ExecuteJavaScript("Lf_setChart(" + JsonConvert.ToString(JsonConvert.SerializeObject(report, Formatting.None), '\'') + ");")));
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetDayReport: " + ex.ToString());
            }
        }

        /// <summary>
        /// parent is the name of the JavaScript function that receives the result; any mode other
        /// than 0 groups by hour, and where is turned into a page list by ResolvePageList.
        /// </summary>
        public void GetTotalTemplate(int mode = 0,string where="",string parent="")
        {
            //mode 0->bday, 1->chour
            try
            {
                JObject report = new JObject();
                Dictionary<string, StatisticsQualityItem> day = null;
                //按天统计
                if (mode == 0)
                {
                    day = history.StatisticQualityByDay(startDate, endDate, ResolvePageList(where));
                }
                //按小时统计
                else
                {
                    day = history.StatisticQualityByHour(startDate, endDate, ResolvePageList(where));
                }

                // When no statistics come back, an empty object is still sent to the page
                // function.
                if (day != null)
                {
                    JArray times = new JArray();
                    JArray total = new JArray();
                    JArray good = new JArray();
                    JArray general = new JArray();
                    JArray invalid = new JArray();

                    // The five arrays are parallel: index i in each one belongs to the i-th key in
                    // the dictionary's enumeration order.
                    foreach (KeyValuePair<string, StatisticsQualityItem> kv in day)
                    {
                        times.Add(kv.Key);
                        total.Add(kv.Value.bestcount);
                        good.Add(kv.Value.goodcount);
                        general.Add(kv.Value.generalcount);
                        invalid.Add(kv.Value.invalidcount);
                    }
                    report.Add("times", times);
                    report.Add("total", total);
                    report.Add("good", good);
                    report.Add("general", general);
                    report.Add("invalid", invalid);

                }
                if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                this.reportForm.BeginInvoke(new Action(() =>
                    this.reportForm.Chromium.Browser.GetFrame("frameReport").ExecuteJavaScript(parent + "(" + JsonConvert.ToString(JsonConvert.SerializeObject(report, Formatting.None), '\'') + ");")));

            }
            catch (Exception ex)
            {
                LogHelper.Log("GetTotalTemplate: " + ex.ToString());
            }
        }
    }
}
