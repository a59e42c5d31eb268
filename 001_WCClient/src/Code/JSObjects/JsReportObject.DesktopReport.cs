/*
 * Builds desktop statistics reports for the embedded browser page: each method queries HistoryData
 * for the startDate–endDate range and the page list resolved from the where argument, sums the
 * returned rows into one StatisticsChannelSubTotalItem, and sends both rows and total as one JSON
 * object to the page's setReportData function. The two methods differ only in which HistoryData
 * query they call. The query runs on the calling thread, while the script call is marshalled onto
 * reportForm's UI thread.
 */
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Controls;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 获取渠道汇总报表
        /// </summary>
        /// <param name="where"></param>
        public void GetReport_DesktopTotal(string where)
        {
            try
            {
                JObject report = new JObject();

                HistoryData data = new HistoryData();
                // A null result is kept as null rather than replaced with an empty list, so the
                // summing loop below is skipped.
                var ss = data.GetChannelDesktopStatisticsList(startDate, endDate, ResolvePageList(where));

                var total = new StatisticsChannelSubTotalItem();

                if (ss != null)
                {
                    foreach (var s in ss)
                    {
                        total.visitorcount += s.visitorcount;
                        total.visitcount += s.visitcount;
                        total.pagecount += s.pagecount;
                        total.chatcount += s.chatcount;
                        total.msgcount += s.msgcount;
                    }
                }

                // Guards the division: with no visits the rate keeps the item's default. Example:
                // 3 chats over 8 visits gives 37.5, formatted "37.50%".
                if (total.visitcount > 0)
                {
                    total.chatrate = ((((double)total.chatcount / (double)total.visitcount) * 100.0d).ToString("F2") + "%");
                }

                // The page receives a JSON null for records when the query returned null, while
                // total is still sent, possibly all zeros.
                report.Add("records", ss == null ? null : JToken.FromObject(ss));

                report.Add("total", JToken.FromObject(total));

                // Skipped when the form has no window handle yet or has been disposed, since
                // BeginInvoke needs a live handle; the report is then dropped without notice.
                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    reportForm.BeginInvoke(new Action(() =>
                    {
                        // The report is serialized without indentation and embedded directly as
                        // the argument in the script text.
                        reportForm.Chromium.Browser.GetFrame("").ExecuteJavaScript("setReportData(" + JsonConvert.SerializeObject(report, Formatting.None) + ")");
                    }));
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, including in the query, is only logged; the page then receives no
                // setReportData call.
                LogHelper.Log("获取桌面统计汇总失败：" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取域名统计报表
        /// </summary>
        /// <param name="where"></param>
        public void GetReport_DesktopDomain(string where)
        {
            try
            {
                JObject report = new JObject();

                HistoryData data = new HistoryData();
                // Same flow as the total report above; only the query differs.
                var ss = data.GetChannelDesktopDomainStatisticsList(startDate, endDate, ResolvePageList(where));

                var total = new StatisticsChannelSubTotalItem();

                if (ss != null)
                {
                    foreach (var s in ss)
                    {
                        total.visitorcount += s.visitorcount;
                        total.visitcount += s.visitcount;
                        total.pagecount += s.pagecount;
                        total.chatcount += s.chatcount;
                        total.msgcount += s.msgcount;
                    }
                }

                // Same rate rule as above: no visits leaves the rate at its default.
                if (total.visitcount > 0)
                {
                    total.chatrate = ((((double)total.chatcount / (double)total.visitcount) * 100.0d).ToString("F2") + "%");
                }

                report.Add("records", ss == null ? null : JToken.FromObject(ss));

                report.Add("total", JToken.FromObject(total));

                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    reportForm.BeginInvoke(new Action(() =>
                    {
                        reportForm.Chromium.Browser.GetFrame("").ExecuteJavaScript("setReportData(" + JsonConvert.SerializeObject(report, Formatting.None) + ")");
                    }));
                }
                    
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取桌面统计汇总失败：" + ex.ToString());
            }
        }
    }
}
