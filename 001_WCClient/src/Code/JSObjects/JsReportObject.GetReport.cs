/*
 * Builds the report summary off the UI thread and pushes it to the embedded browser. GetReport
 * loads per-engine statistics for the stored date range and the pages resolved from the given
 * filter. It sums them into one total row, derives chat, valid-chat and score rates as percentage
 * strings, and wraps both as JSON. It then marshals back to the form's thread to call
 * window.RefreshView in the "reporttong" frame.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using Chromium.WebBrowser;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        public void GetReport(string where)
        {
            // The query runs on a thread-pool thread, so the caller returns at once and the result
            // arrives later through RefreshView.
            ThreadPool.QueueUserWorkItem((x) => {
                try
                {
                    JObject report = new JObject();
                    HistoryData daHistory = new HistoryData();
                    // startDate and endDate are instance fields, so their values are those held
                    // when this background work runs.
                    List<StatisticsItem> statisticsItems = daHistory.GetSearchEngineStatisticsList(this.startDate, this.endDate, this.ResolvePageList(where));
                    StatisticsTotalItem statisticsTotalItem = new StatisticsTotalItem();
                    // With a null or empty list, every summed count stays at the total item's
                    // default and the rate guards below skip.
                    if (statisticsItems != null && statisticsItems.Count > 0)
                    {
                        foreach (var item in statisticsItems)
                        {
                            statisticsTotalItem.scorecount += item.scorecount;
                            statisticsTotalItem.scoregood += item.scoregood;
                            statisticsTotalItem.scorebad += item.scorebad;
                            statisticsTotalItem.scoregeneral += item.scoregeneral;
                            statisticsTotalItem.invalidcount += item.invalidcount;
                            statisticsTotalItem.generalcount += item.generalcount;
                            statisticsTotalItem.goodcount += item.goodcount;
                            statisticsTotalItem.bestcount += item.bestcount;
                            statisticsTotalItem.visitorcount += item.visitorcount;
                            statisticsTotalItem.pagecount += item.pagecount;
                            statisticsTotalItem.chatcount += item.chatcount;
                            statisticsTotalItem.visitcount += item.visitcount;
                            statisticsTotalItem.validchat += item.validchat;
                            statisticsTotalItem.msgcount += item.msgcount;
                        }
                    }
                    
                    // Example: chatcount 3 over visitcount 40 gives 7.50%. "N2" also follows the
                    // current culture's separators.
                    if (statisticsTotalItem.visitcount > 0)
                    {
                        statisticsTotalItem.chatrate = (((double)statisticsTotalItem.chatcount / (double)statisticsTotalItem.visitcount)*100).ToString("N2") + "%";
                    }
                    if (statisticsTotalItem.visitcount > 0)
                    {
                        statisticsTotalItem.validrate = (((double)statisticsTotalItem.validchat / (double)statisticsTotalItem.visitcount)*100).ToString("N2") + "%";
                    }
                    // scorerate divides scored chats by chatcount, not by scorecount. For example,
                    // 2 good + 1 general + 1 bad over 8 chats gives 50.00%.
                    if (statisticsTotalItem.scorecount > 0 && statisticsTotalItem.chatcount > 0)
                    {
                        statisticsTotalItem.scorerate = (((double)(statisticsTotalItem.scoregood + statisticsTotalItem.scoregeneral + statisticsTotalItem.scorebad) / (double)statisticsTotalItem.chatcount) * 100).ToString("N2") + "%";
                    }

                    // A null list is sent as a JSON null under "search", so the page must handle
                    // that case.
                    report.Add("search", statisticsItems == null ? null : JToken.FromObject(statisticsItems));
                    report.Add("total", JToken.FromObject(statisticsTotalItem));
                    // The form may close while the query runs. This check avoids BeginInvoke on a
                    // form with no handle or one already disposed.
                    if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                    {
                        this.reportForm.BeginInvoke(new Action(() => {
                            this.reportForm.Chromium.Browser.GetFrame("reporttong").ExecuteJavaScript("window.RefreshView(" + JsonConvert.SerializeObject(report, Newtonsoft.Json.Formatting.None) + ");");
                        }));
                    }

                }
                catch (Exception ex)
                {
                    // Every failure is only logged, and the page then gets no RefreshView call.
                    LogHelper.Log($"GetReport:{ex.ToString()}");
                }
            });
        }
    }
}
