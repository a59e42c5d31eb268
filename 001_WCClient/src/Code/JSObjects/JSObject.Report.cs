/*
 * Two JavaScript-callable report methods fetch per-page or per-domain chat statistics through
 * HistoryData for startDate to endDate and a page list resolved from the where string. Each sums
 * every item's counters into one StatisticsTotalItem, derives percentage rates from those sums,
 * and packs the list and the total into a JObject. The JSON is handed back by running a named
 * callback in the browser's "Report" frame on the form's UI thread. Both return void, so that
 * callback, or a log line on failure, is their only output.
 */
using Chromium;
using Chromium.WebBrowser;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;
using System.Windows.Forms;
using WCClient.Code.Data;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// 查询按条件查询的统计数据
        /// </summary>
        /// <param name="where"></param>
        [JavaScriptMethod]
        public void GetChatPageDomainStatisticsList(string where = "")
        {
            try
            {
                JObject report = new JObject();
                HistoryData hd = new HistoryData();
                //聊天转化率统计
                List<StatisticsItem> statisticsItems = hd.GetChatPageDomainStatisticsList(startDate, endDate, ResolvePageList(where));
                StatisticsTotalItem total = new StatisticsTotalItem();
                // A null list leaves every sum at zero, so the rate branches below are skipped and
                // the list key is sent as JSON null.
                if (statisticsItems != null)
                {
                    foreach (var item in statisticsItems)
                    {
                        total.chatcount += item.chatcount;
                        total.validchat += item.validchat ;
                        total.scorecount +=item.scorecount  ;
                        total.scoregood +=item.scoregood  ;
                        total.scorebad += item.scorebad ;
                        total.scoregeneral +=item.scoregeneral  ;
                        total.pagecount +=item.pagecount  ;
                        total.visitorcount += item.visitorcount ;
                        total.visitcount +=item.visitcount  ;
                        total.msgcount +=item.msgcount  ;
                        total.invalidcount +=item.invalidcount  ;
                        total.generalcount +=item.generalcount  ;
                        total.goodcount +=item.goodcount  ;
                        total.bestcount +=item.bestcount ;
                    }
                }
                // Rates are percentages to two decimals: 12 chats over 400 visits gives 12 / 400 *
                // 100 = 3.00%. The zero check matters because double division by zero would
                // produce Infinity or NaN rather than throw.
                if (total.visitcount > 0)
                {
                    total.chatrate = ((double)total.chatcount / total.visitcount * 100.00).ToString("0.00") + "%";
                }

                if (total.visitcount > 0)
                {
                    total.validrate = ((double)total.validchat / total.visitcount * 100.00).ToString("0.00") + "%";
                }
                // The numerator adds the bad, good and general rating counts and divides by chats,
                // not by scorecount. For example, 3 + 5 + 2 ratings over 20 chats gives 50.00%.
                if (total.scorecount > 0 && total.chatcount > 0)
                {
                    total.scorerate = ((double)(total.scorebad+total.scoregood+total.scoregeneral) / total.chatcount * 100.00).ToString("0.00") + "%";
                }
                report.Add("ChatPageDomainList", statisticsItems == null?null: JToken.FromObject(statisticsItems));
                report.Add("ChatPageDomainTotal", JToken.FromObject(total));

                // 回调给JS运行环境
                if(HostForm.IsHandleCreated  && !HostForm.IsDisposed){
                    // BeginInvoke queues the callback on the UI thread without waiting. The guard
                    // matters because BeginInvoke fails on a form with no handle. When the guard
                    // is false, the page gets no callback and nothing is logged.
                    HostForm.BeginInvoke(new Action(() =>
                    {
                        // The JSON is inlined unformatted as the argument to
                        // ChatPageDomainCallback, so that function must exist in the Report frame.
                        HostForm.Chromium.Browser.GetFrame("Report").ExecuteJavaScript("ChatPageDomainCallback(" + JsonConvert.SerializeObject(report, Newtonsoft.Json.Formatting.None) + ");");	// 回调
                    }));
                }
            }
            catch (Exception e)
            {
                // A failure in the query, the sums or the queuing is only logged, and the page
                // receives no callback. Exceptions inside the queued lambda happen later on the UI
                // thread and are not caught here.
                LogHelper.Log("GetChatPageDomainStatisticsList:" + e.ToString());
            }
        }

        /// <summary>
        /// 查询按条件查询的统计数据
        /// </summary>
        /// <param name="where"></param>
        [JavaScriptMethod]
        public void GetChatDomainStatisticsList(string where = "")
        {
            try
            {
                JObject report = new JObject();
                HistoryData hd = new HistoryData();
                //聊天转化率统计
                List<StatisticsItem> statisticsItems = hd.GetChatDomainStatisticsList(startDate, endDate, ResolvePageList(where));
                StatisticsTotalItem total = new StatisticsTotalItem();
                if (statisticsItems != null)
                {
                    foreach (var item in statisticsItems)
                    {
                        total.chatcount += item.chatcount;
                        total.validchat += item.validchat;
                        total.scorecount += item.scorecount;
                        total.scoregood += item.scoregood;
                        total.scorebad += item.scorebad;
                        total.scoregeneral += item.scoregeneral;
                        total.pagecount += item.pagecount;
                        total.visitorcount += item.visitorcount;
                        total.visitcount += item.visitcount;
                        total.msgcount += item.msgcount;
                        total.invalidcount += item.invalidcount;
                        total.generalcount += item.generalcount;
                        total.goodcount += item.goodcount;
                        total.bestcount += item.bestcount;
                    }
                }
                if (total.visitcount > 0)
                {
                    total.chatrate = ((double)total.chatcount / total.visitcount * 100.00).ToString("0.00") + "%";
                }

                if (total.visitcount > 0)
                {
                    total.validrate = ((double)total.validchat / total.visitcount * 100.00).ToString("0.00") + "%";
                }

                if (total.chatcount > 0 && total.scorecount > 0)
                {
                    total.scorerate = ((double)(total.scorebad+total.scoregood+total.scoregeneral) / total.chatcount * 100.00).ToString("0.00") + "%";
                }
                report.Add("ChatDomainList", statisticsItems == null?null: JToken.FromObject(statisticsItems));
                report.Add("ChatDomainTotal", JToken.FromObject(total));

                // This if has no braces, so it governs only the BeginInvoke statement, and the
                // callback invoked is ChatDomainCallback.
                if(HostForm.IsHandleCreated && !HostForm.IsDisposed)
                HostForm.BeginInvoke(new Action(() =>
                {
                    HostForm.Chromium.Browser.GetFrame("Report").ExecuteJavaScript("ChatDomainCallback(" + JsonConvert.SerializeObject(report, Newtonsoft.Json.Formatting.None) + ");");	// 回调
                }));
            }
            catch (Exception e)
            {
                // Logging works as in the method above: on any exception the page receives no
                // ChatDomainCallback.
                LogHelper.Log("GetChatDomainStatisticsList:" + e.ToString());
            }
        }
    }
}
