/*
 * Builds a friend-link-domain statistics report off the UI thread and pushes it into the report
 * form's embedded browser. LoadFriendlinkDomain starts a background thread that fetches per-item
 * statistics for the object's date range and the pages resolved from where. It sums them into one
 * totals item, derives rates, and packs both into a JSON object. The JSON is then handed to the
 * form's UI thread, which runs it as a script call in a named browser frame.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WCClient;
using Application = System.Windows.Forms.Application;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
  {
    public void LoadFriendlinkDomain(string where)
    {
      // The query and the summing run on a worker thread so the caller returns at once; the result
      // arrives later through the browser script.
      new Thread((ThreadStart)(() =>
      {
        try
        {
          JObject report = new JObject();
          HistoryData historyData = new HistoryData();
          List<StatisticsItem> friendLinkDomainStatisticsList = historyData.GetSourceFriendLinkDomainStatisticsList(this.startDate, this.endDate, this.ResolvePageList(where));
          StatisticsTotalItem statisticsTotalItem = new StatisticsTotalItem();
          // A null list leaves every total at zero, so no rate below is set and the list key is
          // sent as JSON null.
          if (friendLinkDomainStatisticsList != null)
          {
            foreach (StatisticsItem statisticsItem in friendLinkDomainStatisticsList)
            {
              statisticsTotalItem.visitcount += statisticsItem.visitcount;
              statisticsTotalItem.visitorcount += statisticsItem.visitorcount;
              statisticsTotalItem.invalidcount += statisticsItem.invalidcount;
              statisticsTotalItem.pagecount += statisticsItem.pagecount;
              statisticsTotalItem.chatcount += statisticsItem.chatcount;
              statisticsTotalItem.validchat += statisticsItem.validchat;
              statisticsTotalItem.msgcount += statisticsItem.msgcount;
              statisticsTotalItem.scorecount += statisticsItem.scorecount;
              statisticsTotalItem.scoregood += statisticsItem.scoregood;
              statisticsTotalItem.scorebad += statisticsItem.scorebad;
              statisticsTotalItem.scoregeneral += statisticsItem.scoregeneral;
              statisticsTotalItem.generalcount += statisticsItem.generalcount;
              statisticsTotalItem.goodcount += statisticsItem.goodcount;
              statisticsTotalItem.bestcount += statisticsItem.bestcount;
            }
          }
          // Each rate is a ratio times 100, formatted and suffixed with looked-up strings; for
          // example, chatcount 3 over visitcount 12 gives 25.0 before formatting. The guards
          // prevent division by zero and leave the rate unset.
          if (statisticsTotalItem.visitcount > 0)
            statisticsTotalItem.chatrate = ((double)statisticsTotalItem.chatcount / (double)statisticsTotalItem.visitcount * 100.0).ToString(StringTable.ResourceLookup.GetString(175524)) + StringTable.ResourceLookup.GetString(85878);
          if (statisticsTotalItem.visitcount > 0)
            statisticsTotalItem.validrate = ((double)statisticsTotalItem.validchat / (double)statisticsTotalItem.visitcount * 100.0).ToString(StringTable.ResourceLookup.GetString(175524)) + StringTable.ResourceLookup.GetString(85878);
          // This rate adds the good, general and bad scores and divides by chatcount, not by
          // scorecount.
          if (statisticsTotalItem.scorecount > 0 && statisticsTotalItem.chatcount > 0)
            statisticsTotalItem.scorerate = ((double)(statisticsTotalItem.scoregood + statisticsTotalItem.scoregeneral + statisticsTotalItem.scorebad) / (double)statisticsTotalItem.chatcount * 100.0).ToString(StringTable.ResourceLookup.GetString(175524)) + StringTable.ResourceLookup.GetString(85878);
          report.Add(StringTable.ResourceLookup.GetString(175538), friendLinkDomainStatisticsList == null ? (JToken) null : JToken.FromObject(friendLinkDomainStatisticsList));
          report.Add(StringTable.ResourceLookup.GetString(175550), JToken.FromObject(statisticsTotalItem));
          // If the form has no handle or is disposed, the report is dropped silently, since
          // BeginInvoke would fail.
          if (!this.reportForm.IsHandleCreated || this.reportForm.IsDisposed)
            return;
          // BeginInvoke moves the script call onto the UI thread that owns the browser control.
          this.reportForm.BeginInvoke((Action) (() => this.reportForm.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(StringTable.ResourceLookup.GetString(450048) + JsonConvert.SerializeObject((object) report, Formatting.None) + StringTable.ResourceLookup.GetString(500))));
        }
        catch (Exception ex)
        {
          // Any failure is only logged; an unhandled exception on this thread would end the
          // process.
          LogHelper.Log(StringTable.ResourceLookup.GetString(174246) + ex.ToString());
        }
      }))
      {
        // A background thread does not keep the application alive on exit.
        IsBackground = true
      }.Start();
    }
  }
}
