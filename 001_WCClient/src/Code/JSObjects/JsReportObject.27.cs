/*
 * Nested helpers of JsReportObject turn channel visit and chat statistics into chart data and push
 * it into the embedded Chromium page. A builder (ReportNavigateContext for visits,
 * ChatReportBuilder for chats) queries zBll by day or by hour, using the owner's startDate,
 * endDate and the GetWhere filter. It packs the rows into parallel JSON arrays and then queues its
 * sender on the form's thread with BeginInvoke. The sender serializes the report and calls
 * onReportDataReady in the frame "frame_", prefixed with the builder's parent string.
 * ChannelReportState makes the same call with no prefix for a report that is already built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Parser;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Holds a finished report and its owner, so Send can deliver it with no parent prefix.
        /// </summary>
        private sealed class ChannelReportState
        {
            public JObject report;
            public JsReportObject owner;

            internal void Send()
            {
                owner.wfMain.Chromium.Browser.GetFrame("frame_").ExecuteJavaScript("onReportDataReady(" + JsonConvert.SerializeObject(report, Formatting.None) + ");");
            }
        }

        /// <summary>
        /// mode picks the grouping, where is handed to GetWhere as the filter, and parent is placed
        /// in front of the script call.
        /// </summary>
        private sealed class ReportNavigateContext
        {
            public int mode;
            public string where;
            public string parent;
            public JsReportObject owner;

            internal void BuildVisitReport()
            {
                try
                {
                    VisitReportSender sender = new VisitReportSender();
                    sender.builder = this;
                    sender.report = new JObject();

                    // mode 0 queries by day; any other value queries by hour.
                    Dictionary<string, StatisticsChannelReportItem> rows = mode == 0
                        ? owner.zBll.StatisticChannelVisitByDay(owner.startDate, owner.endDate, owner.GetWhere(where))
                        : owner.zBll.StatisticChannelVisitByHour(owner.startDate, owner.endDate, owner.GetWhere(where));
                    // When rows is null the report stays an empty object, but it is still sent, so
                    // the page receives {}.
                    if (rows != null)
                    {
                        JArray x = new JArray();
                        JArray pv = new JArray();
                        JArray mobile = new JArray();
                        JArray mp = new JArray();
                        JArray applet = new JArray();
                        // Each row adds to all five arrays, so index i in every array belongs to
                        // x[i]. For example, two rows give five arrays of length two. The order
                        // follows the dictionary's enumeration.
                        foreach (KeyValuePair<string, StatisticsChannelReportItem> row in rows)
                        {
                            x.Add(row.Key);
                            pv.Add(row.Value.desktopvisitcount);
                            mobile.Add(row.Value.mobilevisitcount);
                            mp.Add(row.Value.mpvisitcount);
                            applet.Add(row.Value.appletvisitcount);
                        }
                        sender.report.Add("x", x);
                        sender.report.Add("pv", pv);
                        sender.report.Add("mobile", mobile);
                        sender.report.Add("mp", mp);
                        sender.report.Add("applet", applet);
                    }

                    // BeginInvoke throws if the form's handle does not exist, so this check guards
                    // it. When the check fails, nothing is sent.
                    if (owner.wfMain.IsHandleCreated && !owner.wfMain.IsDisposed)
                    {
                        // BeginInvoke queues the sender on the form's thread and returns without
                        // waiting, so this try does not catch an exception thrown inside
                        // SendVisitReport.
                        owner.wfMain.BeginInvoke(new Action(sender.SendVisitReport));
                    }
                }
                catch (Exception ex)
                {
                    // If the query or the packing fails, the error is logged and the page gets no
                    // callback.
                    LogHelper.Log("statisticsChannelVisit error: " + ex.ToString());
                }
            }
        }

        private sealed class VisitReportSender
        {
            public JObject report;
            public ReportNavigateContext builder;

            internal void SendVisitReport()
            {
                // parent is joined directly to the function name. With parent "parent.", the
                // script becomes "parent.onReportDataReady({...});". A null parent adds nothing,
                // because C# concatenation treats null as empty.
                builder.owner.wfMain.Chromium.Browser.GetFrame("frame_").ExecuteJavaScript(builder.parent + "onReportDataReady(" + JsonConvert.SerializeObject(report, Formatting.None) + ");");
            }
        }

        private sealed class ChatReportBuilder
        {
            public int mode;
            public string where;
            public string parent;
            public JsReportObject owner;

            internal void BuildChatReport()
            {
                try
                {
                    ChatReportSender sender = new ChatReportSender();
                    sender.builder = this;
                    sender.report = new JObject();

                    // This is the visit report's logic, but it reads chat counts from the same
                    // item type.
                    Dictionary<string, StatisticsChannelReportItem> rows = mode == 0
                        ? owner.zBll.StatisticChannelChatByDay(owner.startDate, owner.endDate, owner.GetWhere(where))
                        : owner.zBll.StatisticChannelChatByHour(owner.startDate, owner.endDate, owner.GetWhere(where));
                    if (rows != null)
                    {
                        JArray x = new JArray();
                        JArray pv = new JArray();
                        JArray mobile = new JArray();
                        JArray mp = new JArray();
                        JArray applet = new JArray();
                        foreach (KeyValuePair<string, StatisticsChannelReportItem> row in rows)
                        {
                            x.Add(row.Key);
                            // The desktop chat count goes under the key "pv", so chat and visit
                            // reports share one JSON shape for the page.
                            pv.Add(row.Value.desktopchatcount);
                            mobile.Add(row.Value.mobilechatcount);
                            mp.Add(row.Value.mpchatcount);
                            applet.Add(row.Value.appletchatcount);
                        }
                        sender.report.Add("x", x);
                        sender.report.Add("pv", pv);
                        sender.report.Add("mobile", mobile);
                        sender.report.Add("mp", mp);
                        sender.report.Add("applet", applet);
                    }

                    if (owner.wfMain.IsHandleCreated && !owner.wfMain.IsDisposed)
                    {
                        owner.wfMain.BeginInvoke(new Action(sender.SendChatReport));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("statisticsChannelChat error: " + ex.ToString());
                }
            }
        }

        private sealed partial class ChatReportSender
        {
            public JObject report;
            public ChatReportBuilder builder;

            internal void SendChatReport()
            {
                // This builds the same script call as the visit sender, with this builder's parent
                // as the prefix.
                builder.owner.wfMain.Chromium.Browser.GetFrame("frame_").ExecuteJavaScript(builder.parent + "onReportDataReady(" + JsonConvert.SerializeObject(report, Formatting.None) + ");");
            }
        }
    }
}
