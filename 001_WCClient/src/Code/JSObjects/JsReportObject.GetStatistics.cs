/*
 * Sums the keyword statistics rows for the report's date range and selected pages into one total
 * row, adds percentage rates, and passes both to the "tool" browser frame as JSON. It reads
 * startDate, endDate and reportForm from the shared partial class state. The result is built on
 * the calling thread, and only the JavaScript call is marshalled onto the form's UI thread.
 */
using System;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        public void GetStatistics(string where)
        {
            try
            {
                JObject report = new JObject();
                HistoryData data = new HistoryData();
                // The where text is resolved into a page list first, so the query gets page
                // identifiers rather than the raw string.
                var list = data.GetKeyWordStatisticsList(this.startDate, this.endDate, this.ResolvePageList(@where));
                StatisticsTotalItem total = new StatisticsTotalItem();
                // When the list is null, every total keeps its default value and "list" is sent as
                // null.
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        total.visitorcount += item.visitorcount;
                        total.validchat += item.validchat;
                        total.pagecount += item.pagecount;
                        total.chatcount += item.chatcount;
                        total.msgcount += item.msgcount;
                        total.scorecount += item.scorecount;
                        total.scoregood += item.scoregood;
                        total.scoregeneral += item.scoregeneral;
                        total.scorebad += item.scorebad;
                        total.invalidcount += item.invalidcount;
                        total.generalcount += item.generalcount;
                        total.goodcount += item.goodcount;
                        total.bestcount += item.bestcount;
                        total.visitcount += item.visitcount;
                    }
                }
                // A rate stays unset when its divisor is zero. For example, 25 chats over 200
                // visits gives "12.50%".
                if (total.visitcount > 0)
                    total.chatrate = (((double)total.chatcount / total.visitcount) * 100).ToString("#0.00") + "%";
                if (total.visitcount > 0)
                    total.validrate = (((double)total.validchat / total.visitcount) * 100).ToString("#0.00") + "%";
                // The three score buckets are summed and divided by chatcount. For example, 30
                // scored chats over 60 chats gives "50.00%".
                if (total.scorecount > 0 && total.chatcount > 0)
                    total.scorerate = (((double)(total.scoregood + total.scoregeneral + total.scorebad) / total.chatcount) * 100).ToString("#0.00") + "%";
                report.Add("list", list==null?null:JToken.FromObject(list));
                report.Add("total", JToken.FromObject(total));
                
                // BeginInvoke throws on a form without a handle, so the callback is skipped in
                // that case.
                if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                {
                    this.reportForm.BeginInvoke(new Action(()=>{
                        // The page receives the result only if it defines
                        // window.OnGetStatisticsComplete.
                        this.reportForm.Chromium.Browser.GetFrame("tool").ExecuteJavaScript("if(window.OnGetStatisticsComplete){window.OnGetStatisticsComplete(" + JsonConvert.SerializeObject(report, Formatting.None) + ");}");
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any failure stops here, and the page gets no callback.
                LogHelper.Log("错误," + ex.ToString());
            }
        }
    }
}
