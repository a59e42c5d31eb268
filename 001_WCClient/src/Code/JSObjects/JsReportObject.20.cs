/*
 * Aggregates per-source visit statistics for a date range and pushes them to the browser page.
 * GetReport loads rows for startDate to endDate, filtered by pages resolved from where. It sums
 * every counter into one total row and recomputes the percentage rates from those sums. It then
 * sends a JSON object holding "list" and "total" to the JavaScript GetReport function in the
 * "notify" frame, on the UI thread.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject: JSObject
    {
        public void GetReport (string where)
        {
            try
            {
                var report = new JObject();
                var data = new HistoryData();
                // A null result is tolerated below: "list" is then sent as null and the total
                // keeps its constructed values.
                var list = data.GetSourceDirectDomainStatisticsList(startDate, endDate, ResolvePageList(where));

                var totalItem = new StatisticsTotalItem();
                if (list != null)
                {
                    // Counters are summed across rows; rates are not summed but derived from the
                    // totals afterwards.
                    foreach (StatisticsItem item in list)
                    {
                        totalItem.visitorcount += item.visitorcount;
                        totalItem.visitcount += item.visitcount;
                        totalItem.pagecount += item.pagecount;
                        totalItem.chatcount += item.chatcount;
                        totalItem.validchat += item.validchat;
                        totalItem.msgcount += item.msgcount;
                        totalItem.scorecount += item.scorecount;
                        totalItem.scoregood += item.scoregood;
                        totalItem.scorebad += item.scorebad;
                        totalItem.scoregeneral += item.scoregeneral;
                        totalItem.invalidcount += item.invalidcount;
                        totalItem.generalcount += item.generalcount;
                        totalItem.goodcount += item.goodcount;
                        totalItem.bestcount += item.bestcount;
                    }
                }

                if (totalItem.visitcount > 0)
                {
                    // Two decimals plus a percent sign: chatcount 3 over visitcount 8 gives
                    // 37.50%. With no visits the rate is left as constructed, which avoids
                    // dividing by zero.
                    totalItem.chatrate = (CheckData.Check_Double(totalItem.chatcount) / CheckData.Check_Double(totalItem.visitcount) * 100).ToString("F2") + "%";
                }
                if (totalItem.visitcount > 0)
                {
                    totalItem.validrate = (CheckData.Check_Double(totalItem.validchat) / CheckData.Check_Double(totalItem.visitcount) * 100).ToString("F2") + "%";
                }
                if (totalItem.scorecount > 0 && totalItem.chatcount > 0)
                {
                    // Share of chats that got any rating: good plus general plus bad, divided by
                    // chatcount.
                    totalItem.scorerate = (CheckData.Check_Double(totalItem.scoregood + totalItem.scoregeneral + totalItem.scorebad) / CheckData.Check_Double(totalItem.chatcount) * 100).ToString("F2") + "%";
                }

                report.Add("list", list != null ? JToken.FromObject(list) : null);
                report.Add("total", JToken.FromObject(totalItem));

                // BeginInvoke needs a live window handle, so the result is dropped when there is
                // none.
                if (!Handle.IsHandleCreated || Handle.IsDisposed) return;

                Handle.BeginInvoke(new Action(() =>
                {
                    // This runs later on the UI thread, so an exception here is not caught by the
                    // catch below.
                    Handle.Chromium.Browser.GetFrame("notify").ExecuteJavaScript("GetReport(" + JsonConvert.SerializeObject(report, Formatting.None) + ");");
                }));
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the page then gets no callback.
                LogHelper.Log("Exception:"+ex.ToString());
            }
        }
    }
}
