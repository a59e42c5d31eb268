/*
 * Builds visit statistics for the range in the shared startDate and endDate fields, turns them
 * into JSON and passes it to page script by calling a JavaScript callback in the "_global" frame.
 * Each public entry point runs a query on cotrl and reshapes the result. The script call is then
 * posted to the Browser control's thread with BeginInvoke. Any exception is logged and the
 * callback is not called.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using WCClient.Code.Common;
using WCClient.Code.Controllers;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : Chromium.WebBrowser.JSObject
    {
        public void StatisticVisitByDay(string where, string parent = "_JsCallback.cb")
        {
            StatisticVisit(0, where, parent);
        }

        public void StatisticVisitByHour( string where, string parent = "_JsCallback.cb")
        {
            StatisticVisit(1, where, parent);
        }

        /// <summary>
        /// A mode of 0 queries per-day rows and any other value queries per-hour rows; parent is
        /// the JavaScript function that receives the report.
        /// </summary>
        private void StatisticVisit(int mode, string where, string parent)
        {
            // The Action is invoked directly, so the query runs synchronously on the calling
            // thread and only the script call is deferred.
            new Action(() =>
            {
                try
                {
                    var report = new JObject();

                    var items = mode == 0 ? cotrl.StatisticVisitByDay(startDate, endDate, where) : cotrl.StatisticVisitByHour(startDate, endDate, where);
					
                    // If the query returns null, the report stays an empty object and the callback
                    // still receives {}.
                    if (items != null)
                    {
                        // The four arrays are parallel and follow enumeration order, so two items
                        // keyed "01" and "02" give labels ["01","02"] and three count arrays of
                        // length 2.
                        JArray labels = new JArray();
                        JArray visitor = new JArray();
                        JArray visit = new JArray();
                        JArray page = new JArray();
                        foreach (var item in items)
                        {
                            labels.Add(item.Key);
                            visitor.Add(item.Value.visitorcount);
                            visit.Add(item.Value.visitcount);
                            page.Add(item.Value.pagecount);
                        }
                        // The label key is "day_label" in both modes, so hourly reports use it
                        // too.
                        report.Add("day_label", labels);
                        report.Add("visitor_count", visitor);
                        report.Add("view_count", visit);
                        report.Add("page_count", page);
                    }


                    // BeginInvoke needs a created, undisposed handle; otherwise the report is
                    // silently dropped.
                    if (Browser.IsHandleCreated && !Browser.IsDisposed)
                    {
                        Browser.BeginInvoke(
                           new Action(
                                () =>
                                {
                                    // parent is spliced in as raw script text, so it must be a
                                    // callable expression.
                                    Browser.Chromium.Browser.GetFrame("_global").ExecuteJavaScript($"{parent}({JsonConvert.SerializeObject(report, Formatting.None)})");
                                }
                           )
                       );
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.Log("[YuJing233]:" + ex.ToString());
                }

            }).Invoke();
        }

        public void GetStatisticVstSinceCount()
        {
            new Action(() =>
            {
                try
                {
                    var report = new OverviewItem();
                    // A null result throws on the next line and ends up only in the log.
                    var items = cotrl.GetVisitCntInfo(startDate, endDate);

                    report.sub_account = items.sub_account;
                    report.visitor_total = items.visitor_total;
                    report.view_total = items.view_total;
                    report.page_total = items.page_total;
                    report.info = new JObject();
                    // JObject.Add throws on a duplicate key, which aborts the whole report through
                    // the catch below.
                    foreach (var item in items.info)
                    {
                        report.info.Add(item.Key, item.Value);
                    }
                    
                    if( Browser.IsHandleCreated && !Browser.IsDisposed)
                    {
                        Browser.BeginInvoke(
                           new Action(
                                () =>
                                {
                                    // Unlike StatisticVisit, the callback here is always
                                    // _JsCallback.cb.
                                    Browser.Chromium.Browser.GetFrame("_global").ExecuteJavaScript("_JsCallback.cb(" + JsonConvert.SerializeObject(report, Formatting.None) + ")");
                                }
                           )
                       );
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.Log("[YuJing233]:" + ex.ToString());
                }

            }).Invoke();
        }
    }
}
