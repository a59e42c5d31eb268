/*
 * Three report loaders each read statistics for the shared startDate to endDate range from
 * HistoryData and turn the result into JSON. Then, on reportForm's UI thread, each registers a
 * function that page script can call, and that function sends the JSON to a page script. The two
 * channel loaders also add up the counts of every row into a subtotal and work out a chat rate.
 * Work is handed to the UI thread only while the form has a handle and is not disposed; otherwise
 * the data is built and then dropped. Exceptions are logged with a prefix naming the statistic and
 * are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Web;
using WCClient.Code.Data;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        #region report

        private void LoadChannelPageStatistics()
        {
            try
            {
                JObject report = new JObject();

                HistoryData histData = new HistoryData();
                // A null result is allowed here; the steps below handle it.
                List<StatisticsChannelItem> list = histData.GetChannelMPStatisticsList(this.startDate, this.endDate, string.Empty);
				// The subtotal is sent even when the list is null or empty, in which case its
				// counts stay as constructed.
				StatisticsChannelSubTotalItem total= new StatisticsChannelSubTotalItem();
				if(list!=null){
					foreach (var item in list){
						total.visitcount+=item.visitcount;
						total.visitorcount+=item.visitorcount;
						total.pagecount+=item.pagecount;
						total.chatcount+=item.chatcount;
						total.msgcount+=item.msgcount;
					}
				}
				// Guards against dividing by zero: with no visits chatrate keeps its constructed
				// value. For example, 3 chats over 40 visits gives 3/40*100 = 7.5, formatted as
				// "7.50%".
				if(total.visitcount>0){
					total.chatrate=(((double)total.chatcount/(double)total.visitcount)*100).ToString("f2")+"%";
				}
				// A null list is added as a null value instead of being serialized, so the "list"
				// key is still present.
				report.Add("list", list== null ? null : JToken.FromObject(list));
				report.Add("total", JToken.FromObject(total));
				// Both checks are needed before BeginInvoke, which needs a live window handle to
				// pass the call to the UI thread.
				if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    // The callback is registered on the UI thread that owns reportForm,
                    // and BeginInvoke returns before it runs.
                    reportForm.BeginInvoke(new System.Action(
                    delegate ()
                    {
                        // The handler captures report, so every call from the page sends the data
                        // built above.
                        JSFunction reportTable = base.AddFunction("reportTable");
                        reportTable.Execute += (sender, e) =>
                        {
                            // A null first argument ends the call with no reply, and any string
                            // other than "reportTable" is ignored.
                            if (null == e.Arguments[0])
                            {
                                return;
                            }
                            switch (e.Arguments[0].ToString())
                            {
                                case "reportTable":
                                    this.ExecuteScriptAsync("nsClient.report.updatereportTable", 0, report);
                                    break;
                            }
                        };
                    }
                    ));
                }
            }
            catch (Exception ex)
            {
                // Only errors raised while loading, totalling, serializing or scheduling reach
                // this catch, because the delegate and handler run later on the UI thread.
                LogHelper.Log("GetChannelMPStatistics: " + ex.ToString());
            }
        }

        private void LoadChannelAppletStatistics()
        {
            try
            {
                JObject report = new JObject();

                HistoryData histData = new HistoryData();
                // Same flow as LoadChannelPageStatistics, but the rows come from
                // GetChannelAppletStatisticsList.
                List<StatisticsChannelItem> list = histData.GetChannelAppletStatisticsList(this.startDate, this.endDate, string.Empty);
				StatisticsChannelSubTotalItem total= new StatisticsChannelSubTotalItem();
				if(list!=null){
					foreach (var item in list){
						total.visitcount+=item.visitcount;
						total.visitorcount+=item.visitorcount;
						total.pagecount+=item.pagecount;
						total.chatcount+=item.chatcount;
						total.msgcount+=item.msgcount;
					}
				}
				// Same zero-visit guard and two-decimal percentage as the page loader.
				if(total.visitcount>0){
					total.chatrate=(((double)total.chatcount/(double)total.visitcount)*100).ToString("f2")+"%";
				}
				report.Add("list", list == null? null : JToken.FromObject(list));
				report.Add("total", JToken.FromObject(total));
				if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    reportForm.BeginInvoke(new System.Action(
                    delegate ()
                    {
                        // This registers the same function name, "reportTable", as the page
                        // loader, and captures this method's own report.
                        JSFunction reportTable = base.AddFunction("reportTable");
                        reportTable.Execute += (sender, e) =>
                        {
                            if (null == e.Arguments[0])
                            {
                                return;
                            }
                            switch (e.Arguments[0].ToString())
                            {
                                case "reportTable":
                                    this.ExecuteScriptAsync("nsClient.report.updatereportTable", 0, report);
                                    break;
                            }
                        };
                    }
                    ));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetChannelAppletStatistics: " + ex.ToString());
            }
        }

        private void LoadOverviewStatistics()
        {
            try
            {
                // The overview result becomes a single JObject, with no list or subtotal step.
                JObject reportOverview = JObject.FromObject(new HistoryData().GetOverviewStatistic(this.startDate, this.endDate));
                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    reportForm.BeginInvoke(new System.Action(
                    delegate ()
                    {
                        JSFunction reportOverviewTable = base.AddFunction("reportOverviewTable");
                        reportOverviewTable.Execute += (sender, e) =>
                        {
                            if (null == e.Arguments[0])
                            {
                                return;
                            }
                            switch (e.Arguments[0].ToString())
                            {
                                // Only the argument "reportOverviewTable" causes the overview to
                                // be sent to updatereportOverview.
                                case "reportOverviewTable":
                                    this.ExecuteScriptAsync("nsClient.report.updatereportOverview", 0, reportOverview);
                                    break;
                            }
                        };
                    }
                    ));
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so the page gets no overview data.
                LogHelper.Log("GetOverviewStatistic: " + ex.ToString());
            }
        }

        #endregion

    }
}
