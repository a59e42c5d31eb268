/*
 * Loads landing-page statistics for a date range and a page filter, then sums every row into a
 * totals record and derives percentage rates from those sums. The rows and totals are sent as one
 * JSON object to the embedded browser's "report" frame through jsObj.loadPageReport. The date
 * range and the target form come from members of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium.Event;
using System.Security.Cryptography;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SQLite;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {

        /// <summary>
        /// Returns nothing; results reach the page only through the JavaScript callback, queued on
        /// the form's UI thread.
        /// </summary>
        public void GetLandPageStatisticsList(string where)
        {
            try
            {
                JObject report = new JObject();
                HistoryData data = new HistoryData();
                // The filter string is converted by ResolvePageList before the query runs.
                List<StatisticsItem> ret = data.GetLandPageStatisticsList(startDate, endDate, ResolvePageList(where));

                StatisticsTotalItem totalitem = new StatisticsTotalItem();
                // A null result leaves every total at zero, and "list" is then sent as null.
                if (ret != null)
                {
                     
                    foreach (StatisticsItem item in ret)
                    {
                        totalitem.visitcount += item.visitcount;
                        totalitem.visitorcount += item.visitorcount;
                        totalitem.chatcount += item.chatcount;
                        totalitem.goodcount += item.goodcount;
                        totalitem.generalcount += item.generalcount;
                        totalitem.invalidcount += item.invalidcount;
                        totalitem.msgcount += item.msgcount;
                        totalitem.validchat += item.validchat;
                        totalitem.pagecount += item.pagecount;
                        totalitem.scorecount += item.scorecount;
                        totalitem.scoregood += item.scoregood;
                        totalitem.scorebad += item.scorebad;
                        totalitem.scoregeneral += item.scoregeneral;
                        totalitem.bestcount += item.bestcount;
                    }
                }

                // The guard prevents division by zero; for example, 25 chats over 200 visits gives
                // "12.50%". Without visits, the rates keep their default values.
                if (totalitem.visitcount > 0) totalitem.chatrate = (CheckData.Check_Double(totalitem.chatcount) / (CheckData.Check_Double(totalitem.visitcount)) * 100).ToString("0.00") + "%";
                if (totalitem.visitcount > 0) totalitem.validrate = (CheckData.Check_Double(totalitem.validchat) / (CheckData.Check_Double(totalitem.visitcount)) * 100).ToString("0.00") + "%";
                // The rate divides good, general and bad scores by chatcount, not by scorecount:
                // 30 scores over 60 chats gives "50.00%".
                if (totalitem.scorecount > 0 && totalitem.chatcount > 0) totalitem.scorerate = (CheckData.Check_Double(totalitem.scoregood + totalitem.scoregeneral + totalitem.scorebad) / CheckData.Check_Double(totalitem.chatcount) * 100).ToString("0.00") + "%";

                report.Add("list", ret == null ? null : JToken.FromObject(ret));
                report.Add("total", JToken.FromObject(totalitem));

                // A form without a handle, or a disposed form, cannot take BeginInvoke, so the
                // report is dropped.
                if (!reportForm.IsHandleCreated || reportForm.IsDisposed) return;

                reportForm.BeginInvoke(new Action(() => {
                    reportForm.Chromium.Browser.GetFrame("report").ExecuteJavaScript("jsObj.loadPageReport(" + JsonConvert.SerializeObject(report) + ")");
                }));
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the page then gets no callback.
                LogHelper.Log("JSObjects-JsReportObject-Error:" + e.ToString());
            }
        }

    }

}
