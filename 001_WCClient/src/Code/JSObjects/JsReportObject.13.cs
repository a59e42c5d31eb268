/*
 * Builds a statistics report from search-engine domain history and hands it to a page in the
 * embedded Chromium browser. The list of items comes from HistoryData for the class's startDate
 * and endDate fields and the pages resolved from the filter. Every counter is summed into one
 * total, and the total gets three percentage rates. The list and total are then serialized to JSON
 * and passed into a browser frame's script on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Chromium.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Web;
using WCClient.Code.Controls;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.Codec;
using WCClient.Code.Common;
using WCClient.Code.Native;
using WCClient.Code.Emojis;
using WCClient.Code.WebControl;
using WCClient.Code.CommonUI;

//页面向JS公开对象JsReportObject 
namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// Nothing is returned: the result reaches the page only through the script call at the
        /// end, and on failure only a log entry is written.
        /// </summary>
        public void GetReport(string where)
        {            
            // The lambda runs synchronously when it is called below, so the history query blocks
            // the caller; only the script call is queued to the UI thread.
            System.Action run = () =>
            {
                try
                {
                    JObject report = new JObject();
                    HistoryData his = new HistoryData();
                    List<StatisticsItem> items = his.GetSearchEngineDomainStatisticsList(startDate, endDate, ResolvePageList(where));

                    //总计
                    StatisticsTotalItem stat = new StatisticsTotalItem();
                    if (items != null)
                    {
                        foreach (StatisticsItem item in items)
                        {
                            // If items is null or empty, every total stays at its default value.
                            stat.pagecount += item.pagecount;
                            stat.visitcount += item.visitcount;
                            stat.visitorcount += item.visitorcount;
                            stat.chatcount += item.chatcount;
                            stat.goodcount += item.goodcount;
                            stat.bestcount += item.bestcount;
                            stat.generalcount += item.generalcount;
                            stat.scoregood += item.scoregood;
                            stat.scoregeneral += item.scoregeneral;
                            stat.scorebad += item.scorebad;
                            stat.scorecount += item.scorecount;
                            stat.validchat += item.validchat;
                            stat.msgcount += item.msgcount;
                            stat.invalidcount += item.invalidcount;
                        }
                    }
                    // Guarding on visitcount avoids dividing by zero; chatrate then keeps its
                    // default. Example: 3 chats over 40 visits gives 7.50%.
                    if (stat.visitcount > 0)
                    {
                        stat.chatrate = (CheckData.Check_Double(stat.chatcount) / CheckData.Check_Double(stat.visitcount) * 100).ToString("0.00") + "%";
                    }
                    if (stat.visitcount > 0)
                    {
                        stat.validrate = (CheckData.Check_Double(stat.validchat) / CheckData.Check_Double(stat.visitcount) * 100).ToString("0.00") + "%";
                    }
                    if (stat.scorecount > 0 && stat.chatcount > 0)
                    {
                        // scorecount only gates this rate; the numerator is the sum of the three
                        // score buckets. Example: 2+1+1 over 8 chats gives 50.00%.
                        stat.scorerate = (CheckData.Check_Double(stat.scoregood + stat.scoregeneral + stat.scorebad) / CheckData.Check_Double(stat.chatcount) * 100).ToString("0.00") + "%";
                    }
                    // A null list is sent to the page as JSON null.
                    report["list"] = items == null ? null : JToken.FromObject(items);
                    report["total"] = JToken.FromObject(stat);

                    // Calling BeginInvoke on a control with no window handle throws, so delivery
                    // is skipped when the browser is not ready.
                    if (!_browser.IsHandleCreated || _browser.IsDisposed) return;

                    _browser.BeginInvoke(new System.Action(() =>
                    {
                        // The JSON is compact and sits between two resource strings to form the
                        // script, which runs in a frame chosen by name.
                        _browser.Chromium.Browser.GetFrame(SoftRes.STAT_300).ExecuteJavaScript(SoftRes.TEST169_ohyes11389_fun + JsonConvert.SerializeObject(report, Newtonsoft.Json.Formatting.None) + SoftRes.LANG_200);
                    }));
                    
                }
                catch (Exception ex)
                {
                    LogHelper.Log(SoftRes.MIX_FRAME2 + ex.ToString());
                }
            };

            run();
        }
    }
}
