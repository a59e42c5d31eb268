/*
 * Runs three report queries for the page script (service, state and appraisal statistics). Each
 * query runs on a background task using the class's startDate and endDate fields plus the caller's
 * filter string. The result is wrapped in a JObject and handed back to the page by running a
 * JavaScript call on the host form's UI thread. Any exception is logged rather than surfaced to
 * the script, so the page gets no callback on failure.
 */
using System;
using Chromium;
using Chromium.Base;
using System.Web;
using Chromium.WebBrowser;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Windows.Forms;
using Chromium.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using WCClient.Code.Data;
using Microsoft.CSharp;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// JS对象“report_object”
    /// </summary>
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// JS方法，应用数据报表统计（服务统计）
        /// </summary>
        [JSMethod(Name = "js_report_do_statistics0")]
        public void js_report_do_statistics0(string where)
        {
            // The query runs on a new Task so the browser's call into this method returns at once;
            // the result arrives later only through the JavaScript callback.
            Task task = new Task(() =>
            {
                try
                {
                    var report = new JObject();

                    HistoryData HistoryData = new HistoryData();

                    //开始赋值
                    var item = HistoryData.GetServiceStatisticsList(startDate, endDate, where);

                    // A null list is stored as a JSON null instead of being skipped, so the
                    // callback always receives the same key.
                    report.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(175538), item == null ? null : JToken.FromObject(item));

                    // This check stops BeginInvoke from being called on a form whose window was
                    // never created or is already disposed; in that case the result is silently
                    // dropped.
                    if (hostForm.IsHandleCreated && !hostForm.IsDisposed)
                    {
                        // ExecuteJavaScript is marshalled to the form's thread with BeginInvoke,
                        // so this task does not block waiting for the UI. The report is serialized
                        // unindented and placed between a lookup prefix and suffix to form a
                        // single script statement.
                        hostForm.BeginInvoke(new Action(() =>
                        {
                            //回调JS方法
                            (hostForm.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18260)) as CfxFrame).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(450224) + JsonConvert.SerializeObject(report, Formatting.None) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
                        }));
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.Log(StringTable.ResourceLookup.GDW0hjWIw4Y(9276) + ex.ToString());
                }
            });

            // Start is required because the Task was only constructed; without it the query would
            // never run.
            task.Start();
        }

        /// <summary>
        /// JS方法，应用数据报表统计（状态统计）
        /// </summary>
        [JSMethod(Name = "js_report_do_statistics1")]
        public void js_report_do_statistics1(string where)
        {
            // Same flow as the service statistics method, but it queries state statistics and
            // reads its frame name and script text through a different lookup class.
            Task task = new Task(() =>
            {
                try
                {
                    var report = new JObject();

                    HistoryData HistoryData = new HistoryData();

                    //开始赋值
                    var item = HistoryData.GetStateStatisticsList(startDate, endDate, where);

                    report.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(175538), item == null ? null : JToken.FromObject(item));

                    if (hostForm.IsHandleCreated && !hostForm.IsDisposed)
                    {
                        hostForm.BeginInvoke(new Action(() =>
                        {
                            //回调JS方法
                            (hostForm.Chromium.Browser.GetFrame(Dt8uHsGI8yiMJvXr7oMP.f6OENe2Igt8Bgsi2z9iP(325161)) as CfxFrame).ExecuteJavaScript(Dt8uHsGI8yiMJvXr7oMP.f6OENe2Igt8Bgsi2z9iP(325132) + JsonConvert.SerializeObject(report, Formatting.None) + Dt8uHsGI8yiMJvXr7oMP.f6OENe2Igt8Bgsi2z9iP(120));
                        }));
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.Log(StringTable.ResourceLookup.GDW0hjWIw4Y(174414) + ex.ToString());
                }
            });

            task.Start();
        }

        /// <summary>
        /// JS方法，应用数据报表统计（考评统计）
        /// </summary>
        [JSMethod(Name = "js_report_do_statistics2")]
        public void js_report_do_statistics2(string where)
        {
            Task task = new Task(() =>
            {
                try
                {
                    var report = new JObject();

                    HistoryData HistoryData = new HistoryData();

                    var item = HistoryData.GetAppraiseStatisticsList(startDate, endDate, where);

                    // Totals start at the defaults of a new StatisticsTotalItem, so an empty or
                    // null list still yields a total object.
                    StatisticsTotalItem itemSum = new StatisticsTotalItem();
                    if (item != null)
                    {
                        foreach (StatisticsAppraiseItem row in item)
                        {
                            itemSum.chatcount += row.chatcount;
                            itemSum.scorecount += row.scorecount;
                            itemSum.scoregood += row.scoregood;
                            itemSum.scorebad += row.scorebad;
                            itemSum.scoregeneral += row.scoregeneral;
                        }
                    }

                    // This guard avoids dividing by zero. scorecount only decides whether a rate
                    // is computed; it does not feed into the rate itself.
                    if (itemSum.scorecount > 0 && itemSum.chatcount > 0)
                    {
                        // The rate is the sum of good, general and bad scores divided by
                        // chatcount, as a percentage. Example: 3 + 1 + 1 = 5 over 10 chats gives
                        // 50, which is formatted and then given a lookup suffix.
                        itemSum.scorerate = (((double)(itemSum.scoregood + itemSum.scoregeneral + itemSum.scorebad) / itemSum.chatcount) * 100).ToString(StringTable.ResourceLookup.GDW0hjWIw4Y(175524)) + StringTable.ResourceLookup.GDW0hjWIw4Y(85878);
                    }

                    report.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(175538), item == null ? null : JToken.FromObject(item));
                    // The total is always added, even when the list is null, so the script gets
                    // both the rows and their sum.
                    report.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(175550), JToken.FromObject(itemSum));

                    if (hostForm.IsHandleCreated && !hostForm.IsDisposed)
                    {
                        hostForm.BeginInvoke(new Action(() =>
                        {
                            //回调JS方法
                            (hostForm.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GDW0hjWIw4Y(18260)) as CfxFrame).ExecuteJavaScript(StringTable.ResourceLookup.GDW0hjWIw4Y(450150) + JsonConvert.SerializeObject(report, Formatting.None) + StringTable.ResourceLookup.GDW0hjWIw4Y(500));
                        }));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log(StringTable.ResourceLookup.GDW0hjWIw4Y(174344) + ex.ToString());
                }
            });

            task.Start();
        }
    }
}
