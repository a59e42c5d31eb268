/*
 * Builds a source/friend-link statistics report for the class's startDate–endDate range and page
 * filter, sums the per-item counters into one total, derives percentage rates, and pushes the
 * result as JSON into the report form's embedded browser. Failures are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Data;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Chromium;
using Net.HtmlUI;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// 获取周统计报告
        /// </summary>
        public void getSourceReport(string where)
        {
            try
            {
                JObject report = new JObject();
                HistoryData data = new HistoryData();

                // The where text is turned into a page list by ResolvePageList; a null result
                // leaves every total counter at its default.
                List<StatisticsItem> friend_statistics_list = data.GetSourceFriendLinkStatisticsList(this.startDate, this.endDate, this.ResolvePageList(where));
                StatisticsTotalItem total = new StatisticsTotalItem();

                if (friend_statistics_list != null)
                {
                    foreach (StatisticsItem item in friend_statistics_list)
                    {
                        total.msgcount += item.msgcount;
                        total.pagecount += item.pagecount;
                        total.chatcount += item.chatcount;
                        total.validchat += item.validchat;
                        total.visitcount += item.visitcount;
                        total.visitorcount += item.visitorcount;
                        total.scorecount += item.scorecount;
                        total.scoregood += item.scoregood;
                        total.scoregeneral += item.scoregeneral;
                        total.scorebad += item.scorebad;
                        total.invalidcount += item.invalidcount;
                        total.generalcount += item.generalcount;
                        total.goodcount += item.goodcount;
                        total.bestcount += item.bestcount;
                    }
                }

                if (total.visitcount > 0)
                {
                    // Example: 5 chats over 200 visits gives "2.50%". With no visits the rate
                    // keeps its default, avoiding division by zero.
                    total.chatrate = (((double)total.chatcount / (double)total.visitcount) * 100).ToString("F2") + "%";
                }

                if (total.visitcount > 0)
                {
                    total.validrate = (((double)total.validchat / (double)total.visitcount) * 100).ToString("F2") + "%";
                }

                if (total.scorecount > 0 && total.chatcount > 0)
                {
                    // The numerator is good plus general plus bad scores, not scorecount, divided
                    // by chats.
                    total.scorerate = (((double)(total.scoregood + total.scoregeneral + total.scorebad) / (double)total.chatcount) * 100).ToString("F2") + "%";
                }

                // A null list is sent as JSON null under "friends".
                report.Add("friends", friend_statistics_list == null ? null : JToken.FromObject(friend_statistics_list));

                report.Add("total", JToken.FromObject(total));

                // BeginInvoke needs a created, undisposed handle; it runs the script call on the
                // form's UI thread.
                if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                    this.reportForm.BeginInvoke(new Action(() =>
                    {
                        // Serializing twice turns the report JSON into a quoted, escaped
                        // JavaScript string literal, so setReportValue receives a string rather
                        // than an object.
                        this.reportForm.Chromium.Browser.GetFrame("childControl").ExecuteJavaScript("setReportValue(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(report, Formatting.None)) + ");");
                    }));
            }
            catch (Exception ex)
            {
                // The page gets no update when any step fails.
                LogHelper.Log("周统计报告异常：" + ex.ToString());
            }
        }
    }
}
