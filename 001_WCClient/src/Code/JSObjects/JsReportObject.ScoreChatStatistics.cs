/*
 * Builds chart data from the history statistics and pushes it into the report form's browser page.
 * Each method picks a daily or hourly query from mode and turns the returned dictionary into
 * parallel JSON arrays. It then queues a script on the form's UI thread that passes the JSON along
 * with the parent argument. Both methods read the startDate, endDate, history and reportForm
 * members of the partial class, and they log errors instead of throwing them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// JS报表项目
    /// </summary>
    public partial class JsReportObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 获取统计评分
        /// mode=0 表示按天统计
        /// mode=1 表示按小时统计
        /// </summary>
        public void StatisticScores(int mode, string where, string parent)
        {
            try
            {
                JObject report = new JObject();
                // Any mode other than 0 takes the hourly query, not only 1. The page list is
                // derived from the where argument.
                Dictionary<string, StatisticsScoreItem> data = (mode == 0) ? history.StatisticScoreByDay(startDate, endDate, ResolvePageList(where)) : history.StatisticScoreByHour(startDate, endDate, ResolvePageList(where));
                // When data is null, report stays an empty object and is still sent to the page as
                // {}.
                if (data != null)
                {
                    // x holds the keys and each other array holds one series. All of them grow in
                    // the same loop pass, so index i in every array describes the same key.
                    JArray x = new JArray(), aa = new JArray(), ab = new JArray(), ac = new JArray(), ae = new JArray();
                    foreach (KeyValuePair<string, StatisticsScoreItem> item in data)
                    {
                        // For example, two dictionary entries give a keys array of length 2 and
                        // series arrays of length 2, in the dictionary's enumeration order.
                        x.Add((JToken)item.Key);
                        ab.Add((JToken)item.Value.scoregood);
                        ac.Add((JToken)item.Value.scoregeneral);
                        // The array names do not follow the field order: aa holds scorebad and ab
                        // holds scoregood. Only the property names given to report.Add reach the
                        // page.
                        aa.Add((JToken)item.Value.scorebad);
                        ae.Add((JToken)item.Value.scorerate);
                    }
                    report.Add("keys", x);
                    report.Add("scoregood", ab);
                    report.Add("scoregeneral", ac);
                    report.Add("scorebad", aa);
                    report.Add("scorerate", ae);
                }
                // BeginInvoke needs a window handle. Without one, nothing is sent and no error is
                // raised.
                if (reportForm.IsHandleCreated)
                {
                    // Queues the script on the UI thread. Exceptions thrown there happen later and
                    // fall outside this try block. The script joins parent, a string-table piece,
                    // the compact JSON and a closing piece.
                    if (!reportForm.IsDisposed) reportForm.BeginInvoke(new Action(delegate
                    {
                        ((Chromium.CfxBrowser)reportForm.Chromium.Browser).GetFrame(global::StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(parent + global::StringTable.ResourceLookup.GetString(448454) + JsonConvert.SerializeObject(report, Newtonsoft.Json.Formatting.None) + global::StringTable.ResourceLookup.GetString(500));
                    }));
                }
            }
            catch (Exception e)
            {
                // The error is not rethrown, so the page simply receives nothing.
                LogHelper.Log(global::StringTable.ResourceLookup.GetString(173026) + e.ToString());
            }
        }

        /// <summary>
        /// 获取统计聊天
        /// mode=0 表示按天统计
        /// mode=1 表示按小时统计
        /// </summary>
        public void StatisticChats(int mode, string where, string parent)
        {
            try
            {
                JObject report = new JObject();
                // Same mode rule as StatisticScores: 0 means daily and any other value means
                // hourly.
                Dictionary<string, StatisticsChatItem> data = (mode == 0) ? history.StatisticChatByDay(startDate, endDate, ResolvePageList(where)) : history.StatisticChatByHour(startDate, endDate, ResolvePageList(where));
                if (data != null)
                {
                    // Six arrays are needed because chat items carry five series. Here aa holds
                    // validrate and af holds chatrate.
                    JArray x = new JArray(), aa = new JArray(), ab = new JArray(), ac = new JArray(), ae = new JArray(), af = new JArray();
                    foreach (KeyValuePair<string, StatisticsChatItem> item in data)
                    {
                        x.Add((JToken)item.Key);
                        ac.Add((JToken)item.Value.chatcount);
                        ae.Add((JToken)item.Value.validchat);
                        ab.Add((JToken)item.Value.msgcount);
                        af.Add((JToken)item.Value.chatrate);
                        aa.Add((JToken)item.Value.validrate);
                    }
                    report.Add("keys", x);
                    report.Add("chatcount", ac);
                    report.Add("validchat", ae);
                    report.Add("msgcount", ab);
                    report.Add("chatrate", af);
                    report.Add("validrate", aa);
                }
                // Same handle and disposal guards as the score report. Only the string-table piece
                // placed before the JSON differs.
                if (reportForm.IsHandleCreated)
                {
                    if (!reportForm.IsDisposed) reportForm.BeginInvoke(new Action(delegate
                    {
                        ((Chromium.CfxBrowser)reportForm.Chromium.Browser).GetFrame(global::StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(parent + global::StringTable.ResourceLookup.GetString(448612) + JsonConvert.SerializeObject(report, Newtonsoft.Json.Formatting.None) + global::StringTable.ResourceLookup.GetString(500));
                    }));
                }
            }
            catch (Exception e)
            {
                // Uses its own log prefix, separate from the score report's.
                LogHelper.Log(global::StringTable.ResourceLookup.GetString(173092) + e.ToString());
            }
        }
    }
}
