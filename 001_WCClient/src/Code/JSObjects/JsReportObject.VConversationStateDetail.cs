/*
 * Loads statistics for the object's startDate–endDate range and pushes them into the report form's
 * embedded browser by calling load_chart in its "main" frame. The conversation report groups rows
 * by day or hour, then builds parallel chart series and a summed total row. The state-detail
 * report sends only its detail rows. Both build the JSON first, then queue the script call on the
 * form's UI thread with BeginInvoke. Any exception is logged and not rethrown, so the page is
 * simply not updated.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;

using WCClient.Code.Data;
using WCClient.Code.Models;

using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Chromium.Remote.Event;

using Net.HtmlUI;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 报告相关类
    /// </summary>
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// 获得会话统计信息
        /// </summary>
        /// <param name="mode">0按天，1按小时</param>
        public void QueryStatisticsVConversationGroupBy(string where, int mode)
        {
            try
            {
                JObject report = new JObject();

                Dictionary<string, StatisticsVConversationItem> data = null;
                // Only 0 selects per-day grouping; any other mode value selects per-hour.
                if (mode == 0)
                    data = this.history.StatisticVConversationByDay(this.startDate, this.endDate, where);
                else data = this.history.StatisticVConversatioByHour(this.startDate, this.endDate, where);

                
                List<StatisticsVConversationItem> chatItems = new List<StatisticsVConversationItem>();

                // Totals start from the item's defaults; chatrate stays at its default unless both
                // counts end up positive.
                StatisticsTotalItem totalItem = new StatisticsTotalItem();
                if (data != null)
                {
                    JArray paseCountDate = new JArray();
                    JArray chatCount = new JArray();
                    JArray visitCount = new JArray();
                    JArray chatRate = new JArray();

                    // Each period adds one entry to each of the four arrays in dictionary order,
                    // so index i in every LineData array describes the same period.
                    foreach (KeyValuePair<string, StatisticsVConversationItem> item in data)
                    {
                        totalItem.pagecount = totalItem.pagecount + item.Value.pagecount;
                        chatItems.Add(item.Value);
                        paseCountDate.Add((JToken)item.Key);

                        chatCount.Add((JToken)item.Value.chatcount);
                        totalItem.chatcount = totalItem.chatcount + item.Value.chatcount;

                        visitCount.Add((JToken)item.Value.visitcount);
                        totalItem.visitcount = totalItem.visitcount + item.Value.visitcount;

                        chatRate.Add((JToken)item.Value.chatrate);

                        // visitorcount is summed into the total but gets no chart series of its
                        // own.
                        totalItem.visitorcount = totalItem.visitorcount + item.Value.visitorcount;
                    }

                    // These four keys are added only when data is non-null; with null data the
                    // page still gets an empty ChartDataTable and the Total.
                    report.Add("LineDataDate", paseCountDate);
                    report.Add("LineDataChat", chatCount);
                    report.Add("LineDataVisit", visitCount);
                    report.Add("LineDataRate", chatRate);
                }


                if (totalItem.chatcount > 0 && totalItem.visitcount > 0)
                {
                    // For example, 15 chats over 200 visits gives 7.50%; the guard above prevents
                    // dividing by a zero visit count.
                    totalItem.chatrate = ((CheckData.Check_Double(totalItem.chatcount) / CheckData.Check_Double(totalItem.visitcount)) * 100).ToString("0.00") + "%";
                }
                report.Add("ChartDataTable", chatItems == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(chatItems));
                report.Add("Total", Newtonsoft.Json.Linq.JToken.FromObject(totalItem));

                // BeginInvoke needs a live window handle, so the push is dropped if the form was
                // never shown or is already closed.
                if (!this.reportForm.IsHandleCreated || this.reportForm.IsDisposed) return;
                this.reportForm.BeginInvoke(new Action(delegate()
                {
                    // report is captured by the delegate and serialized when the UI thread runs
                    // it.
                    this.reportForm.Chromium.Browser.GetFrame("main").ExecuteJavaScript("load_chart(" + JsonConvert.SerializeObject(report, Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("错误代码：" + ex.ToString());
            }
        }


        /// <summary>
        /// 获得统计数据-状态统计报表
        /// </summary>
        public void QueryStateDetailStatistics(string name, string where)
        {
            try
            {
                JObject report = new JObject();

                // A fresh HistoryData is created here instead of using this.history.
                HistoryData client = new HistoryData();


                    List<StatisticsStateDetailItem> detailItems = null;

                    detailItems = client.GetStateDetailStatisticsList(this.startDate, this.endDate, name, where);


                    // A null result is sent as a JSON null for ChartDataTable.
                    report.Add("ChartDataTable", detailItems == null ? null : Newtonsoft.Json.Linq.JToken.FromObject(detailItems));


                    if (!this.reportForm.IsHandleCreated || this.reportForm.IsDisposed) return;
                    this.reportForm.BeginInvoke(new Action(delegate()
                    {
                        // Unlike the conversation report, serialization here passes
                        // Consts.DateTimeConverter.
                        this.reportForm.Chromium.Browser.GetFrame("main").ExecuteJavaScript("load_chart(" + JsonConvert.SerializeObject(report, Formatting.None, Consts.DateTimeConverter) + ")");
                    }));

                
                
            }
            catch (Exception ex)
            {
                LogHelper.Log("错误代码：" + ex.ToString());
            }
        }

    }
}
