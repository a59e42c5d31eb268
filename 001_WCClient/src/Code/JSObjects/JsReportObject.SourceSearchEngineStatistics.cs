/*
 * Builds the source and search-engine statistics report for the embedded browser page. It fetches
 * rows for the object's date range and page filter and sums them into one total row with derived
 * percentage rates. It then serializes both to JSON and hands them to a page script on the form's
 * UI thread. Exceptions raised while building the report are logged, and the page is then not
 * called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using System.Management;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using Chromium.Remote;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms.VisualStyles;
using WCClient.Code.JSObjects;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// The where text only narrows the query through ResolvePageList, while startDate and
        /// endDate are read from the object rather than passed in.
        /// </summary>
        public void getSourceSearchEngineStatisticsList(string where)
        {
            try
            {
                JObject report = new JObject();

                HistoryData hisData = new HistoryData();
                List<StatisticsItem> source = hisData.GetSourceSearchEngineStatisticsList(startDate, endDate, ResolvePageList(where));
                StatisticsTotalItem total = new StatisticsTotalItem();

                // A null list leaves every total at its default, so no rate is set and data goes
                // out as JSON null.
                if (source != null)
                {
                    foreach (StatisticsItem item in source)
                    {
                        total.chatcount += item.chatcount;
                        total.scorebad += item.scorebad;
                        total.scoregood += item.scoregood;
                        total.scoregeneral += item.scoregeneral;
                        total.scorecount += item.scorecount;
                        total.visitcount += item.visitcount;
                        total.visitorcount += item.visitorcount;
                        total.msgcount += item.msgcount;
                        total.pagecount += item.pagecount;
                        total.generalcount += item.generalcount;
                        total.goodcount += item.goodcount;
                        total.bestcount += item.bestcount;
                        total.invalidcount += item.invalidcount;
                        total.validchat += item.validchat;
                    }
                }
                if (total.visitcount > 0)
                {
                    // For example, 25 chats over 200 visits gives 12.50%.
                    total.chatrate = ((CheckData.Check_Double(total.chatcount) / CheckData.Check_Double(total.visitcount)) * 100).ToString("0.00") + "%";
                }
                if (total.visitcount > 0)
                {
                    total.validrate = ((CheckData.Check_Double(total.validchat) / CheckData.Check_Double(total.visitcount)) * 100).ToString("0.00") + "%";
                }
                // The rate counts all three score grades against chats, so 30 scored chats out of
                // 120 gives 25.00%.
                if (total.scorecount > 0 && total.chatcount > 0)
                {
                    total.scorerate = ((CheckData.Check_Double(total.scoregood + total.scoregeneral + total.scorebad) / CheckData.Check_Double(total.chatcount)) * 100).ToString("0.00") + "%";
                }

                report.Add("data", source == null ? null : JToken.FromObject(source));
                report.Add("total", JToken.FromObject(total));

                // BeginInvoke needs a live window handle, so the call is skipped before the form
                // is shown or after it is closed.
                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    // The JSON is escaped into a single-quoted JavaScript string, so the page
                    // receives text that it must parse itself.
                    string reportLiteral = JsonConvert.ToString(JsonConvert.SerializeObject(report, Formatting.None), '\'');
                    // The script call is queued onto the form's thread without waiting, so errors
                    // inside it escape the catch below.
                    reportForm.BeginInvoke(new Action(() =>
                        {
                            reportForm.Chromium.Browser.GetFrame("setSourceSearchEngineReport").ExecuteJavaScript("setSourceSearchEngineReport(" + reportLiteral + ");");
                        }));
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("getSourceSearchEngineStatisticsList error:" + ex.ToString());
            }
        }
    }
}
