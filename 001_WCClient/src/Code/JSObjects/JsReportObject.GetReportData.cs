/*
 * Loads search-engine-domain statistics for the report's date range and the pages resolved from
 * the where argument, sums every counter into one total row, derives chat, valid-chat and score
 * rates as percentage strings, and sends the list and total to the embedded page's showReport
 * function. startDate, endDate, ResolvePageList and reportForm belong to the rest of the partial
 * class. Exceptions before the UI-thread hand-off are logged and not rethrown.
 */
using System;
using WCClient.Code.Common;
using Chromium.WebBrowser;
using WCClient.Code.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Chromium;
using Newtonsoft.Json.Linq;

using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    //报表页面的JS
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// 请求报表数据并返回给js客户端
        /// </summary>
        public void GetReportData(string where)
        {
            try
            {
                JObject report = new JObject();
                HistoryData hd = new HistoryData();
                var dataList = hd.GetSourceSearchEngineDomainStatisticsList(startDate, endDate, ResolvePageList(where));
                //总和
                StatisticsTotalItem totalItem = new StatisticsTotalItem();
                // A null list leaves every total at zero and is sent as a null "list".
                if (dataList != null)
                    foreach (StatisticsItem item in dataList)
                    {
                        totalItem.visitorcount += item.visitorcount;
                        totalItem.visitcount += item.visitcount;
                        totalItem.pagecount += item.pagecount;
                        totalItem.chatcount += item.chatcount;
                        totalItem.validchat += item.validchat;
                        totalItem.msgcount += item.msgcount;
                        totalItem.scorecount += item.scorecount;
                        totalItem.scoregood += item.scoregood;
                        totalItem.scorebad += item.scorebad;
                        totalItem.scoregeneral += item.scoregeneral;
                        totalItem.invalidcount += item.invalidcount;
                        totalItem.generalcount += item.generalcount;
                        totalItem.goodcount += item.goodcount;
                        totalItem.bestcount += item.bestcount;
                    }
                // Rates stay unset when there are no visits, which avoids dividing by zero; for
                // example, 3 chats over 40 visits gives "7.50%".
                if (totalItem.visitcount > 0)
                    totalItem.chatrate = ((CheckData.Check_Double(totalItem.chatcount) / CheckData.Check_Double(totalItem.visitcount)) * 100).ToString("0.00") + "%";
                if (totalItem.visitcount > 0)
                    totalItem.validrate = ((CheckData.Check_Double(totalItem.validchat) / CheckData.Check_Double(totalItem.visitcount)) * 100).ToString("0.00") + "%";
                
                
                // The numerator sums the general, good and bad scores rather than scorecount; for
                // example, 2+1+1 over 8 chats gives "50.00%".
                if (totalItem.scorecount > 0 && totalItem.chatcount > 0)
                    totalItem.scorerate = ((CheckData.Check_Double(totalItem.scoregeneral + totalItem.scoregood + totalItem.scorebad) / CheckData.Check_Double(totalItem.chatcount)) * 100).ToString("0.00") + "%";

                report.Add("list", dataList==null?null:JToken.FromObject(dataList));//数据列表
                report.Add("total", JToken.FromObject(totalItem));//总和
                // BeginInvoke needs a live window handle, so nothing is sent once the form is gone
                // or before its handle exists.
                if (!this.reportForm.IsHandleCreated || this.reportForm.IsDisposed)
                    return;
                // The script runs later on the form's thread, outside this catch, with the report
                // inlined as a compact JSON literal.
                this.reportForm.BeginInvoke(new Action(() => { this.reportForm.Chromium.Browser.GetFrame("MainFrame").ExecuteJavaScript("showReport(" + JsonConvert.SerializeObject(report, Formatting.None) + ");"); }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("请求报表数据失败-" + ex.ToString());
            }
        }
    }
}
