/*
 * Builds a landing-page domain report for the startDate–endDate range, filtered by the pages that
 * ResolvePageList derives from the where clause, and sends it to the embedded browser. The per-row
 * counters are summed into one total row, and percentage rates are derived from those sums. The
 * rows and the total are packed into one JSON object, and the UI thread then passes it to
 * mainControl.loadReportData in the "iframeLand" frame.
 */
using System;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        private void LoadLandPageDomainReport(string @where)
        {
            try
            {
                JObject report = new JObject();
                HistoryData historyData = new HistoryData();

                //统计汇总详情
                var statisticsList = historyData.GetLandPageDomainStatisticsList(startDate, endDate, ResolvePageList(@where));

                // Totals start at zero, so a null list yields an all-zero total with no rates set.
                StatisticsTotalItem totalItem = new StatisticsTotalItem();

                if (statisticsList != null)
                {
                    foreach (var item in statisticsList)
                    {
                        totalItem.invalidcount += item.invalidcount;
                        totalItem.goodcount += item.goodcount;
                        totalItem.visitcount += item.visitcount;
                        totalItem.chatcount += item.chatcount;
                        totalItem.visitorcount += item.visitorcount;
                        totalItem.pagecount += item.pagecount;
                        totalItem.generalcount += item.generalcount;
                        totalItem.scorebad += item.scorebad;
                        totalItem.scoregeneral += item.scoregeneral;
                        totalItem.scoregood += item.scoregood;
                        totalItem.scorecount += item.scorecount;
                        totalItem.msgcount += item.msgcount;
                        totalItem.validchat += item.validchat;
                        totalItem.bestcount += item.bestcount;
                    }
                }

                if (totalItem.visitcount > 0)
                {
                    // Example: 5 chats over 200 visits gives 2.5, formatted with at most two
                    // decimals.
                    totalItem.chatrate = (((double)totalItem.chatcount / (double)totalItem.visitcount) * 100).ToString(@"#.##");
                }

                // This guard keeps validrate unset instead of dividing by zero visits.
                if (totalItem.visitcount > 0)
                {
                    totalItem.validrate = (((double)totalItem.validchat / (double)totalItem.visitcount) * 100).ToString(@"#.##");
                }

                if (totalItem.scorecount > 0 && totalItem.chatcount > 0)
                {
                    // The numerator is the sum of good, general and bad ratings, not scorecount:
                    // 3+1+0 ratings over 8 chats gives "50".
                    totalItem.scorerate = (((double)(totalItem.scoregood + totalItem.scoregeneral + totalItem.scorebad) / (double)totalItem.chatcount) * 100).ToString(@"#.##");
                }

                report.Add("statistics", statisticsList == null ? null : JToken.FromObject(statisticsList));
                report.Add("total", JToken.FromObject(totalItem));

                //判断控件是否已经创建
                if (mainForm.IsHandleCreated && !mainForm.IsDisposed)
                {
                    //修改网页数据
                    mainForm.BeginInvoke(new Action(() =>
                    {
                        // The compact JSON is spliced into the script as an object literal, and
                        // BeginInvoke returns without waiting for the page call.
                        mainForm.Chromium.Browser.GetFrame("iframeLand").ExecuteJavaScript(";mainControl.loadReportData(" + JsonConvert.SerializeObject(report, Formatting.None) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so the page gets no data for this request.
                LogHelper.Log(@"JSFormReportObject_Exception：" + ex.ToString());
            }
        }
    }
}
