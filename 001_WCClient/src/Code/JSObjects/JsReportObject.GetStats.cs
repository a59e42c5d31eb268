/*
 * Builds a statistics report for the date range held in startDate and endDate, limited to the
 * pages that ResolvePageList derives from where. It sums the per-item counters into one totals
 * object, adds percentage rates, and sends both as JSON to the page's __initData function in the
 * reportFrame frame. Any exception is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Data;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        public void getstats(string where)
        {
            Exception exception;
            try
            {
                var report = new JObject();

                HistoryData chatdata = new HistoryData();
                List<StatisticsItem> ls = chatdata.GetKeyWordDomainStatisticsList(this.startDate, this.endDate, this.ResolvePageList(where));
                var items = new StatisticsTotalItem();

                // When the query returns null, the totals stay at their defaults and "tc" is sent
                // as null.
                if (ls != null)
                {
                    foreach(var item in ls)
                    {
                        items.goodcount += item.goodcount;
                        items.bestcount += item.bestcount;
                        items.generalcount += item.generalcount;
                        items.invalidcount += item.invalidcount;
                        items.scoregood += item.scoregood;
                        items.scoregeneral += item.scoregeneral;
                        items.scorebad += item.scorebad;
                        items.visitorcount += item.visitorcount;
                        items.msgcount += item.msgcount;
                        items.visitcount += item.visitcount;
                        items.scorecount += item.scorecount;
                        items.chatcount += item.chatcount;
                        items.pagecount += item.pagecount;
                        items.validchat += item.validchat;
                    }
                }

                // The check avoids dividing by zero, so with no visits chatrate keeps its default.
                // Example: 3 chats over 12 visits gives 3/12*100 = 25, which becomes "25%".
                if (items.visitcount > 0)
                {
                    items.chatrate = (Convert.ToDouble(items.chatcount) / Convert.ToDouble(items.visitcount) * 100).ToString("") + "%";
                }
                if (items.visitcount > 0)
                {
                    items.validrate = (Convert.ToDouble(items.validchat) / Convert.ToDouble(items.visitcount) * 100).ToString("") + "%";
                }
                // The numerator is the sum of the three score buckets divided by chatcount. The
                // scorecount total only decides whether the rate is computed.
                if (items.scorecount > 0 && items.chatcount > 0)
                {
                    items.scorerate = (Convert.ToDouble(items.scoregood + items.scoregeneral + items.scorebad) / Convert.ToDouble(items.chatcount) * 100).ToString("") + "%";
                }

                // "tc" carries the per-item rows and "tt" carries the summed totals.
                report.Add("tc", ls == null? null : JToken.FromObject(ls));
                report.Add("tt", JToken.FromObject(items));

                // If the form has no handle or has been disposed, nothing is sent to the page.
                if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                {
                    // BeginInvoke runs the script call on the form's UI thread and does not wait
                    // for it to finish.
                    this.reportForm.BeginInvoke(new Action(
                        () =>
                        {
                            var frame = this.reportForm.Chromium.Browser.GetFrame("reportFrame");

                            frame.ExecuteJavaScript("__initData(" + JsonConvert.SerializeObject(report, Formatting.None) + ")");
                        }));
                }
            }
            catch (Exception e)
            {
                exception = e;
                LogHelper.Log("_initData  Exception    :    " + exception.ToString());
            }
        }

    }
}
