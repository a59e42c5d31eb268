/*
 * Builds per-page chat statistics for the class's start and end dates, sums them into one total
 * row with percentage rates, and sends both to the report form's embedded browser. Only the script
 * call is marshalled to the form's UI thread through BeginInvoke; any exception is logged, not
 * rethrown.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Data;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// The where value goes through ResolvePageList to pick the pages queried; the result is
        /// delivered only by calling CreatePageHtml in the page.
        /// </summary>
        public  void GetStatisticsInfo(string where)
        {
            try
            {
                JObject report = new JObject();
                HistoryData hid = new HistoryData();
                List<StatisticsItem> list = hid.GetChatPageStatisticsList(startDate, endDate, ResolvePageList(where));
                StatisticsTotalItem total = new StatisticsTotalItem();
                // A null list leaves every total at zero, so a zero total row is still sent, with
                // date set to null.
                if (list != null)
                {
                    foreach (StatisticsItem item in list)
                    {

                        total.visitorcount = (total.visitorcount + item.visitorcount);

                        total.visitcount = (total.visitcount + item.visitcount);

                        total.pagecount = (total.pagecount + item.pagecount);

                        total.chatcount = (total.chatcount + item.chatcount);

                        total.validchat = (total.validchat + item.validchat);

                        total.msgcount = (total.msgcount + item.msgcount);

                        total.scorecount = (total.scorecount + item.scorecount);

                        total.scoregood = (total.scoregood + item.scoregood);

                        total.scorebad = (total.scorebad + item.scorebad);

                        total.scoregeneral = (total.scoregeneral + item.scoregeneral);

                        total.invalidcount = (total.invalidcount + item.invalidcount);

                        total.generalcount = (total.generalcount + item.generalcount);

                        total.goodcount = (total.goodcount + item.goodcount);

                        total.bestcount = (total.bestcount + item.bestcount);
                    }
                }
                // Each rate is filled only when its divisor is positive, so there is no division
                // by zero; 12 chats over 400 visits gives 3.00%.
                if (total.visitcount > 0)
                {

                    total.chatrate = ((((double)total.chatcount / (double)total.visitcount) * 100).ToString("0.00") + "%");
                }
                if (total.visitcount > 0)
                {

                    total.validrate = ((((double)total.validchat / (double)total.visitcount) * 100).ToString("0.00") + "%");
                }
                // Good, general and bad ratings are counted against chats: 5+2+1 ratings over 40
                // chats gives 20.00%.
                if (total.scorecount > 0 && total.chatcount > 0)
                {

                    total.scorerate = ((((double)(total.scoregood + total.scoregeneral + total.scorebad) / (double)total.chatcount) * 100).ToString("0.00") + "%");
                }
                report.Add("date", (list == null) ? null : JToken.FromObject(list));
                report.Add("today", JToken.FromObject(total));
                // Without a live window handle BeginInvoke cannot run, so the report is dropped
                // without notice.
                if (reportForm.IsHandleCreated && (reportForm.IsDisposed == false))
                {
                    reportForm.BeginInvoke(new Action(delegate
                    {
                        // The compact JSON is placed directly into the script text as the call's
                        // argument.
                        reportForm.Chromium.Browser.GetFrame("CN").ExecuteJavaScript(("CreatePageHtml(" + JsonConvert.SerializeObject(report, Formatting.None)) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(("\u5df2\u8ba1\u62a5\u9519\u8bef,\u8bf7\u5c06\u5982\u4e0b\u9519\u8bef\u586b\u5199\u5230\u62a5\u9519\u72b6\u53cd\u9988\u7ed9\u6280\u672f\u4eba\u5458\n\r" + ex.ToString()));
            }
        }
    }
}
