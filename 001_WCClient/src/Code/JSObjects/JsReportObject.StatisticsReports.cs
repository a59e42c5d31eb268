/*
 * Builds four statistics reports and hands each one to a JavaScript function on the report form.
 * Each builder queries HistoryData for the period between the instance's startDate and endDate,
 * sums the per-row counts into a total object, and derives percentage strings from those sums. It
 * then packs the rows and the total into a JObject under ReportList and ReportTotal. The object is
 * passed on the UI thread through reportForm.Invoke, after the page's progress panel is shown. Any
 * exception, including one raised inside the invoked delegate, is caught and written with
 * LogMessage, so a failure ends the build without rethrowing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Gathers up to three rows, one per condition passed to GetSourceStatistics2, tags each
        /// with a source code and sums them into a StatisticsTotalItem. A null result for a
        /// condition drops that row, so the list holds zero to three items and the total covers
        /// only the rows present.
        /// </summary>
        private void BuildStatisticsReport()
        {
            try
            {
                var report = new JObject();

                var statisticsTotalList = new List<StatisticsItem>();                           //统计信息列表

                // One HistoryData instance serves all three queries.
                HistoryData historyData = new HistoryData();
                // The condition goes through PrepareCondition before the query. If a non-null
                // result is some other type, the cast throws InvalidCastException; the catch below
                // then logs it and no report is sent.
                StatisticsItem addStatisticsItem = (StatisticsItem)GetSourceStatistics2(historyData, startDate, endDate, PrepareCondition("add = 'Y'"));
                if (addStatisticsItem != null)
                {
                    // Source codes are the strings "1", "2" and "3" in the order add, del, online,
                    // and they travel with each row to the page.
                    SetItemSource(addStatisticsItem, "1");
                    statisticsTotalList.Add(addStatisticsItem);
                }

                StatisticsItem delStatisticsItem = (StatisticsItem)GetSourceStatistics2(historyData, startDate, endDate, PrepareCondition("del = 'Y'"));
                if (delStatisticsItem != null)
                {
                    SetItemSource(delStatisticsItem, "2");
                    statisticsTotalList.Add(delStatisticsItem);
                }

                StatisticsItem onlineStatisticsItem = (StatisticsItem)GetSourceStatistics2(historyData, startDate, endDate, PrepareCondition("online = 'Y'"));
                if (onlineStatisticsItem != null)
                {
                    SetItemSource(onlineStatisticsItem, "3");
                    statisticsTotalList.Add(onlineStatisticsItem);
                }


                // Each of the fourteen total counters gains the matching counter of every row in
                // the list, so the total is a plain sum over the rows that were found.
                var statisticsItemTotal = new StatisticsTotalItem();
                foreach (var statisticsItem in statisticsTotalList)
                {
                    SetTotalVisitorCount(statisticsItemTotal, GetTotalVisitorCount(statisticsItemTotal) + GetItemVisitorCount(statisticsItem));
                    SetTotalVisitCount(statisticsItemTotal, GetTotalVisitCount(statisticsItemTotal) + GetItemVisitCount(statisticsItem));
                    SetTotalPageCount(statisticsItemTotal, GetTotalPageCount(statisticsItemTotal) + GetItemPageCount(statisticsItem));
                    SetTotalChatCount(statisticsItemTotal, GetTotalChatCount(statisticsItemTotal) + GetItemChatCount(statisticsItem));
                    SetTotalValidChat(statisticsItemTotal, GetTotalValidChat(statisticsItemTotal) + GetItemValidChat(statisticsItem));
                    SetTotalMsgCount(statisticsItemTotal, GetTotalMsgCount(statisticsItemTotal) + GetItemMsgCount(statisticsItem));
                    SetTotalScoreCount(statisticsItemTotal, GetTotalScoreCount(statisticsItemTotal) + GetItemScoreCount(statisticsItem));
                    SetTotalScoreGood(statisticsItemTotal, GetTotalScoreGood(statisticsItemTotal) + GetItemScoreGood(statisticsItem));
                    SetTotalScoreBad(statisticsItemTotal, GetTotalScoreBad(statisticsItemTotal) + GetItemScoreBad(statisticsItem));
                    SetTotalScoreGeneral(statisticsItemTotal, GetTotalScoreGeneral(statisticsItemTotal) + GetItemScoreGeneral(statisticsItem));
                    SetTotalInvalidCount(statisticsItemTotal, GetTotalInvalidCount(statisticsItemTotal) + GetItemInvalidCount(statisticsItem));
                    SetTotalGeneralCount(statisticsItemTotal, GetTotalGeneralCount(statisticsItemTotal) + GetItemGeneralCount(statisticsItem));
                    SetTotalGoodCount(statisticsItemTotal, GetTotalGoodCount(statisticsItemTotal) + GetItemGoodCount(statisticsItem));
                    SetTotalBestCount(statisticsItemTotal, GetTotalBestCount(statisticsItemTotal) + GetItemBestCount(statisticsItem));
                }
                // Chat rate is chat count over visit count as a percentage with two decimals plus
                // "%": 25 chats in 80 visits gives 31.25%. The guard avoids dividing by zero, and
                // when there are no visits the rate is left unset. ToString("f2") uses the current
                // culture, so the decimal separator follows the machine's settings.
                if (GetTotalVisitCount(statisticsItemTotal) > 0)
                {
                    SetTotalChatRate(statisticsItemTotal, (((double) GetTotalChatCount(statisticsItemTotal)/
                                                     GetTotalVisitCount(statisticsItemTotal))*100).ToString("f2") + "%");
                }
                // Valid rate uses the same visit denominator and guard, with valid chats as
                // numerator; 12 valid chats of 80 visits gives 15.00%.
                if (GetTotalVisitCount(statisticsItemTotal) > 0)
                {
                    SetTotalValidRate(statisticsItemTotal, (((double) GetTotalValidChat(statisticsItemTotal)/
                                                     GetTotalVisitCount(statisticsItemTotal))*100).ToString("f2") + "%");
                }

                // Score rate divides the good, general and bad scores together by the chat count,
                // not by the score count. So 3 + 1 + 1 scores over 20 chats gives 25.00%. Both
                // counts must be positive, though only the chat count is a divisor.
                if (GetTotalScoreCount(statisticsItemTotal) > 0 && GetTotalChatCount(statisticsItemTotal) > 0)
                {
                    SetTotalScoreRate(statisticsItemTotal,
                        (((double)GetTotalScoreGood(statisticsItemTotal) + GetTotalScoreGeneral(statisticsItemTotal) +
                          GetTotalScoreBad(statisticsItemTotal)) /
                         ((double)GetTotalChatCount(statisticsItemTotal)) * 100).ToString("f2") + "%");
                }
                report.Add("ReportList", JArray.FromObject(statisticsTotalList));
                report.Add("ReportTotal", JObject.FromObject(statisticsItemTotal));

                // Invoke throws if the form has no window handle. The call is therefore skipped
                // when the handle is not yet created or the form is disposed, and the report is
                // dropped without any log entry.
                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    // Invoke runs the delegate on the form's UI thread and blocks this thread
                    // until it finishes. An exception inside the delegate is rethrown here and
                    // reaches the catch below.
                    reportForm.Invoke(new Action(() =>
                    {
                        // The progress panel is shown first. Then the global
                        // window.showReportStatistics is looked up as a function and called with
                        // null and the report.
                        reportForm.ExecuteScriptAsync("ProgressPanel.show()");
                        var result = reportForm.EvaluateScript("window.showReportStatistics").AsFunction();
                        result.InvokeAsync(null, report);
                    }));
                }
            }
            catch (Exception e)
            {
                // The whole exception text, stack trace included, goes to the log with the method
                // name as prefix.
                LogMessage("BuildStatisticsReport(): " + e);
            }
        }

        /// <summary>
        /// Builds up to four channel rows from GetChannelStatisticsData, each tagged with an access
        /// way code, and totals visits and chats per access way and overall. Unlike
        /// BuildStatisticsReport, it passes the condition strings unchanged, without
        /// PrepareCondition.
        /// </summary>
        private void BuildChannelStatisticsReport()
        {
            try
            {
                var report = new JObject();

                var statisticsTotalList = new List<StatisticsChannelItem>();                           //统计信息列表

                HistoryData historyData = new HistoryData();
                StatisticsChannelItem addStatisticsItem = (StatisticsChannelItem)GetChannelStatisticsData(historyData, startDate, endDate, "add = 'Y'");
                if (addStatisticsItem != null)
                {
                    // Access way codes are 0 for the add condition, 1 for del, 3 for channel_id =
                    // 1 and 4 for channel_id = 2. Code 2 is never assigned here, and the loop
                    // below keys its per-way sums on exactly these four values.
                    SetAccessWay(addStatisticsItem, 0);
                    statisticsTotalList.Add(addStatisticsItem);
                }

                StatisticsChannelItem delStatisticsItem = (StatisticsChannelItem)GetChannelStatisticsData(historyData, startDate, endDate, "del = 'Y'");
                if (delStatisticsItem != null)
                {
                    SetAccessWay(delStatisticsItem, 1);
                    statisticsTotalList.Add(delStatisticsItem);
                }

                StatisticsChannelItem onlineStatisticsItem = (StatisticsChannelItem)GetChannelStatisticsData(historyData, startDate, endDate, "channel_id = 1");
                if (onlineStatisticsItem != null)
                {
                    SetAccessWay(onlineStatisticsItem, 3);
                    statisticsTotalList.Add(onlineStatisticsItem);
                }

                StatisticsChannelItem appletsStatisticsItem = (StatisticsChannelItem)GetChannelStatisticsData(historyData, startDate, endDate, "channel_id = 2");
                if (appletsStatisticsItem != null)
                {
                    SetAccessWay(appletsStatisticsItem, 4);
                    statisticsTotalList.Add(appletsStatisticsItem);
                }

                var statisticsItemTotal = new StatisticsChannelTotalItem();
                foreach (var statisticsItem in statisticsTotalList)
                {
                    // Each row matches exactly one of the four flags because its access way was
                    // set to 0, 1, 3 or 4 above. As a result, the four per-way sums add up to the
                    // overall visit and chat sums.
                    bool isDesktop = GetAccessWay(statisticsItem) == 0;
                    bool isMobile = GetAccessWay(statisticsItem) == 1;
                    bool isMp = GetAccessWay(statisticsItem) == 3;
                    bool isApplet = GetAccessWay(statisticsItem) == 4;

                    if (isDesktop)
                    {
                        SetDesktopVisitCount(statisticsItemTotal, GetDesktopVisitCount(statisticsItemTotal) + GetChannelVisitCount(statisticsItem));
                        SetDesktopChatCount(statisticsItemTotal, GetDesktopChatCount(statisticsItemTotal) + GetChatCountItem(statisticsItem));
                    }
                    if (isMobile)
                    {
                        SetMobileVisitCount(statisticsItemTotal, GetMobileVisitCount(statisticsItemTotal) + GetChannelVisitCount(statisticsItem));
                        SetMobileChatCount(statisticsItemTotal, GetMobileChatCount(statisticsItemTotal) + GetChatCountItem(statisticsItem));
                    }
                    if (isMp)
                    {
                        SetMpVisitCount(statisticsItemTotal, GetMpVisitCount(statisticsItemTotal) + GetChannelVisitCount(statisticsItem));
                        SetMpChatCount(statisticsItemTotal, GetMpChatCount(statisticsItemTotal) + GetChatCountItem(statisticsItem));
                    }
                    if (isApplet)
                    {
                        SetAppletVisitCount(statisticsItemTotal, GetAppletVisitCount(statisticsItemTotal) + GetChannelVisitCount(statisticsItem));
                        SetAppletChatCount(statisticsItemTotal, GetAppletChatCount(statisticsItemTotal) + GetChatCountItem(statisticsItem));
                    }

                    // The overall sums include every row and serve as the denominators for the
                    // shares below.
                    SetVisitCountItem(statisticsItemTotal, GetVisitCountItem(statisticsItemTotal) + GetChannelVisitCount(statisticsItem));
                    SetChatCountTotal(statisticsItemTotal, GetChatCountTotal(statisticsItemTotal) + GetChatCountItem(statisticsItem));
                }

                // Each visit rate is that way's share of all visits: 30 desktop visits of 120
                // gives 25.00%. The four shares total about 100%, give or take rounding to two
                // decimals. With no visits the rates stay unset.
                if (GetVisitCountItem(statisticsItemTotal) > 0)
                {
                    SetDesktopVisitRate(statisticsItemTotal, (((double)GetDesktopVisitCount(statisticsItemTotal) / GetVisitCountItem(statisticsItemTotal)) * 100).ToString("f2") + "%");
                    SetMobileVisitRate(statisticsItemTotal, (((double)GetMobileVisitCount(statisticsItemTotal) / GetVisitCountItem(statisticsItemTotal)) * 100).ToString("f2") + "%");
                    SetMpVisitRate(statisticsItemTotal, (((double)GetMpVisitCount(statisticsItemTotal) / GetVisitCountItem(statisticsItemTotal)) * 100).ToString("f2") + "%");
                    SetAppletVisitRate(statisticsItemTotal, (((double)GetAppletVisitCount(statisticsItemTotal) / GetVisitCountItem(statisticsItemTotal)) * 100).ToString("f2") + "%");
                }

                // Chat rates are shares of the chat total and are guarded separately. With 120
                // visits and 0 chats, for example, the visit rates are set while the chat rates
                // are not.
                if (GetChatCountTotal(statisticsItemTotal) > 0)
                {
                    SetDesktopChatRate(statisticsItemTotal, (((double)GetDesktopChatCount(statisticsItemTotal) / GetChatCountTotal(statisticsItemTotal)) * 100).ToString("f2") + "%");
                    SetMobileChatRate(statisticsItemTotal, (((double)GetMobileChatCount(statisticsItemTotal) / GetChatCountTotal(statisticsItemTotal)) * 100).ToString("f2") + "%");
                    SetMpChatRate(statisticsItemTotal, (((double)GetMpChatCount(statisticsItemTotal) / GetChatCountTotal(statisticsItemTotal)) * 100).ToString("f2") + "%");
                    SetAppletChatRate(statisticsItemTotal, (((double)GetAppletChatCount(statisticsItemTotal) / GetChatCountTotal(statisticsItemTotal)) * 100).ToString("f2") + "%");
                }
                report.Add("ReportList", JArray.FromObject(statisticsTotalList));
                report.Add("ReportTotal", JObject.FromObject(statisticsItemTotal));

                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    reportForm.Invoke(new Action(() =>
                    {
                        reportForm.ExecuteScriptAsync("ProgressPanel.show()");
                        // Same hand-off as the first report, but the target is
                        // window.showReportChannelStatistics.
                        var result = reportForm.EvaluateScript("window.showReportChannelStatistics").AsFunction();
                        result.InvokeAsync(null, report);
                    }));
                }
            }
            catch (Exception e)
            {
                LogMessage("BuildChannelStatisticsReport(): " + e);
            }
        }

        /// <summary>
        /// Totals the row list returned by GetChannelMobileStatisticsList for the same date range.
        /// A null list leaves the total untouched and sends ReportList as null, while an empty list
        /// sends an empty array.
        /// </summary>
        private void BuildChannelMobileReport()
        {
            try
            {
                var report = new JObject();
                // A fresh HistoryData is created for each call, and startDate and endDate are
                // instance members read at call time.
                var statisticsChannelItemList = new HistoryData().GetChannelMobileStatisticsList(startDate, endDate, string.Empty);
                var statisticsTotalItem = new StatisticsChannelSubTotalItem();

                if (statisticsChannelItemList != null)
                {
                    foreach (var statisticsChannelItem in statisticsChannelItemList)
                    {
                        // Five counters are summed; the visitor, page and message counts get no
                        // derived rate.
                        SetSubVisitorCount(statisticsTotalItem, GetSubVisitorCount(statisticsTotalItem) + GetChannelVisitorCount(statisticsChannelItem));
                        SetSubVisitCount(statisticsTotalItem, GetSubVisitCount(statisticsTotalItem) + GetChannelVisitCount(statisticsChannelItem));
                        SetSubPageCount(statisticsTotalItem, GetSubPageCount(statisticsTotalItem) + GetChannelPageCount(statisticsChannelItem));
                        SetSubChatCount(statisticsTotalItem, GetSubChatCount(statisticsTotalItem) + GetChatCountItem(statisticsChannelItem));
                        SetSubMsgCount(statisticsTotalItem, GetSubMsgCount(statisticsTotalItem) + GetChannelMsgCount(statisticsChannelItem));
                    }
                }
                // Chat rate here is chats over visits: 9 chats in 60 visits gives 15.00%. With no
                // visits it stays unset.
                if (GetSubVisitCount(statisticsTotalItem) > 0)
                {
                    SetSubChatRate(statisticsTotalItem,
                        ((
                            (double) GetSubChatCount(statisticsTotalItem)/
                            GetSubVisitCount(statisticsTotalItem)) * 100).ToString("f2") + "%");
                }
                // The null check keeps JArray.FromObject from being given a null list.
                report.Add("ReportList", statisticsChannelItemList == null ? null : JArray.FromObject(statisticsChannelItemList));
                report.Add("ReportTotal", JObject.FromObject(statisticsTotalItem));

                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    reportForm.Invoke(new Action(() =>
                    {
                        reportForm.ExecuteScriptAsync("ProgressPanel.show()");
                        // The result goes to window.showReportChannelReceiveNano.
                        var result = reportForm.EvaluateScript("window.showReportChannelReceiveNano").AsFunction();
                        result.InvokeAsync(null, report);
                    }));
                }
            }
            catch (Exception e)
            {
                LogMessage("用户数统计(): " + e);
            }
        }

        /// <summary>
        /// Same steps as BuildChannelMobileReport, except the rows come from
        /// GetChannelMobileDomainStatisticsList and the result goes to
        /// window.showReportChannelReceiveNanoDomain. The two bodies differ only in these two calls
        /// and the log label.
        /// </summary>
        private void BuildChannelMobileDomainReport()
        {
            try
            {
                var report = new JObject();
                var statisticsChannelItemList = new HistoryData().GetChannelMobileDomainStatisticsList(startDate, endDate, string.Empty);
                var statisticsTotalItem = new StatisticsChannelSubTotalItem();

                if (statisticsChannelItemList != null)
                {
                    foreach (var statisticsChannelItem in statisticsChannelItemList)
                    {
                        SetSubVisitorCount(statisticsTotalItem, GetSubVisitorCount(statisticsTotalItem) + GetChannelVisitorCount(statisticsChannelItem));
                        SetSubVisitCount(statisticsTotalItem, GetSubVisitCount(statisticsTotalItem) + GetChannelVisitCount(statisticsChannelItem));
                        SetSubPageCount(statisticsTotalItem, GetSubPageCount(statisticsTotalItem) + GetChannelPageCount(statisticsChannelItem));
                        SetSubChatCount(statisticsTotalItem, GetSubChatCount(statisticsTotalItem) + GetChatCountItem(statisticsChannelItem));
                        SetSubMsgCount(statisticsTotalItem, GetSubMsgCount(statisticsTotalItem) + GetChannelMsgCount(statisticsChannelItem));
                    }
                }
                // Same guarded chat rate as the mobile report: chats over visits times 100, with
                // two decimals.
                if (GetSubVisitCount(statisticsTotalItem) > 0)
                {
                    SetSubChatRate(statisticsTotalItem,
                        ((
                            (double) GetSubChatCount(statisticsTotalItem)/
                            GetSubVisitCount(statisticsTotalItem)) * 100).ToString("f2") + "%");
                }
                report.Add("ReportList", statisticsChannelItemList == null ? null : JArray.FromObject(statisticsChannelItemList));
                report.Add("ReportTotal", JObject.FromObject(statisticsTotalItem));

                if (reportForm.IsHandleCreated && !reportForm.IsDisposed)
                {
                    reportForm.Invoke(new Action(() =>
                    {
                        reportForm.ExecuteScriptAsync("ProgressPanel.show()");
                        var result = reportForm.EvaluateScript("window.showReportChannelReceiveNanoDomain").AsFunction();
                        result.InvokeAsync(null, report);
                    }));
                }
            }
            catch (Exception e)
            {
                LogMessage("域名总数统计(): " + e);
            }
        }
    }
}
