/*
 * Builds a history statistics report for one page filter and sends it to the embedded browser. It
 * fetches per-source rows for the startDate to endDate range, sums their counters into one total,
 * derives percentage rates, and wraps both in a JSON object. The object is passed to
 * Report_History_Bind in the "app" frame on the control's UI thread, and failures are logged
 * instead of thrown.
 */
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using System;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Data;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        private void BuildReport(string where)
        {
            try
            {
                JObject report = new JObject();
                HistoryData _history = new HistoryData();
                var source_datas = _history.GetSourceDirectStatisticsList(startDate, endDate, ResolvePageList(where));
                Models.StatisticsTotalItem total = new Models.StatisticsTotalItem();
                if (source_datas != null)
                {
                    #region 其他来源
                    // Each counter is summed field by field; with a null list, total keeps its
                    // default values.
                    foreach (var item in source_datas)
                    {
                        total.generalcount = total.generalcount + item.generalcount;
                        total.bestcount = total.bestcount + item.bestcount;
                        total.goodcount = total.goodcount + item.goodcount;
                        total.invalidcount = total.invalidcount + item.invalidcount;
                        total.scorecount = total.scorecount + item.scorecount;
                        total.scoregood = total.scoregood + item.scoregood;
                        total.scorebad = total.scorebad + item.scorebad;
                        total.scoregeneral = total.scoregeneral + item.scoregeneral;
                        total.msgcount = total.msgcount + item.msgcount;
                        total.visitorcount = total.visitorcount + item.visitorcount;
                        total.visitcount = total.visitcount + item.visitcount;
                        total.pagecount = total.pagecount + item.pagecount;
                        total.chatcount = total.chatcount + item.chatcount;
                        total.validchat = total.validchat + item.validchat;
                    }
                    #endregion
                }

                // A rate is only set when its divisor is positive, which avoids dividing by zero;
                // for example, 3 chats over 40 visits gives "7.50%".
                if (total.visitcount > 0)
                {
                    total.chatrate = ((CheckData.Check_Double(total.chatcount) / CheckData.Check_Double(total.visitcount)) * 100).ToString("0.00") + "%";
                }
                if (total.visitcount > 0)
                {
                    total.validrate = ((CheckData.Check_Double(total.validchat) / CheckData.Check_Double(total.visitcount)) * 100).ToString("0.00") + "%";
                }
                // The good, bad and general scores together are measured against chats, so 5
                // scored out of 20 chats gives "25.00%".
                if (total.scorecount > 0 && total.chatcount > 0)
                {
                    total.scorerate = ((CheckData.Check_Double(total.scoregood + total.scorebad + total.scoregeneral) / CheckData.Check_Double(total.chatcount)) * 100).ToString("0.00") + "%";
                }

                // When no list was returned, "source" is sent as JSON null.
                report.Add("source", source_datas == null ? null : JToken.FromObject(source_datas));
                report.Add("total", JToken.FromObject(total));

                // BeginInvoke needs a live window handle, so delivery is skipped if there is none
                // or the control is disposed.
                if (_ctl.IsHandleCreated && !_ctl.IsDisposed)
                {
                    // The script is queued on the UI thread without waiting, so errors raised
                    // there are not caught by this try block.
                    _ctl.BeginInvoke(new Action(() =>
                    {
                        _ctl.Chromium.Browser.GetFrame("app").ExecuteJavaScript("Report_History_Bind(" + JsonConvert.SerializeObject(report, Formatting.None) + ");");
                    }));
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("动态报表加载错误：" + ex.ToString());
            }
        }
    }

}
