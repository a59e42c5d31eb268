/*
 * Handlers for JavaScript calls from the embedded Chromium work-order page, plus two date-range
 * and image-list helpers. Each handler reads its first argument as a JSON object string and stops
 * quietly when it is missing or empty. It then queues a delegate with BeginInvoke, so the reply
 * runs off the calling thread and calls page functions through
 * WinFormium.Chromium.ExecuteJavascript. The try/catch in each handler logs only parsing failures;
 * errors inside the queued delegate never reach it.
 */
using System;
using System.Collections.Generic;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using WCClient.Code.Service;
using Net.HtmlUI;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderLeftObject : JSObject
    {
        /// <summary>
        /// 获取日期信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleLoadOrder(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Only the first script argument is used; any further arguments are ignored.
                if (e.Arguments != null && ((object[])e.Arguments).Length > 0)
                {
                    // The argument is turned into text and parsed as JSON, so text that is not a
                    // JSON object throws and ends up in the log below.
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data == null || data.Count == 0)
                        return;
                    // The reply is built and sent on a delegate thread, which returns control to
                    // the page call at once.
                    new Action(() =>
                    {
                        var start_time = DateTime.MinValue;
                        var end_time = DateTime.MinValue;
                        // Kind 0 takes explicit start and end values from the page, and kind 1
                        // builds a range ending now from day_diff.
                        var time_info_kind = CheckData.Check_Int(data["time_info_kind"]);
                        switch (time_info_kind)
                        {
                            case 0:
                                start_time = CheckData.Check_DateTime(data["start_time"]);
                                end_time = CheckData.Check_DateTime(data["end_time"]);
                                break;
                            case 1:
                                // With day_diff 0 the range is today from 00:00:00 to 23:59:59,
                                // with 2 it is the last 30 days, and any other value gives the
                                // last 7 days, each ending at the current time.
                                int day_diff = CheckData.Check_Int(data["day_diff"]);
                                end_time = DateTime.Now;
                                if (day_diff == 0)
                                {
                                    start_time = new DateTime(end_time.Year, end_time.Month, end_time.Day, 0, 0, 0);
                                    end_time = new DateTime(end_time.Year, end_time.Month, end_time.Day, 23, 59, 59); ;
                                }
                                else if (day_diff == 2)
                                {
                                    start_time = DateTime.Now.AddDays(-30);
                                }
                                else
                                {
                                    start_time = DateTime.Now.AddDays(-7);
                                }
                                break;
                            // Any other kind leaves both bounds at DateTime.MinValue, so the page
                            // receives 0001-01-01 00:00:00 for both.
                            default:
                                break;
                        }
                        // A reversed range keeps the end value and moves the start to midnight of
                        // the end day; for example, an end at 09:15 gives a start of 00:00:00 that
                        // same day.
                        if (start_time > end_time)
                        {
                            start_time = new DateTime(end_time.Year, end_time.Month, end_time.Day, 0, 0, 0);
                        }
                        // Dates go to the page as 24-hour yyyy-MM-dd HH:mm:ss text inside
                        // single-quoted arguments.
                        WinFormium.Chromium.ExecuteJavascript(null, null, "showDateSelectInfo('" + time_info_kind + "','" + start_time.ToString("yyyy-MM-dd HH:mm:ss") + "','" + end_time.ToString("yyyy-MM-dd HH:mm:ss") + "')");
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(" -----> 错误信息为：" + ex.ToString());
            }
        }
        /// <summary>
        /// 获取待办信息
        /// 确认提交信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleOrderAction(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {

                if (e.Arguments != null && ((object[])e.Arguments).Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data == null || data.Count == 0)
                        return;
                    var act = CheckData.Check_String(data["act"]);
                    var orderkind = CheckData.Check_Int(data["orderkind"]);
                    // A request without an act value ends here, and the page gets no reply.
                    if (string.IsNullOrEmpty(act))
                        return;
                    new Action(() =>
                    {
                        if (string.IsNullOrEmpty(act))
                        {
                            WinFormium.Chromium.ExecuteJavascript(null, null, "showOrderList('" + orderkind + "')");
                        }
                        else
                        {
                            //确认操作
                            WinFormium.Chromium.ExecuteJavascript(null, null, "showMessage('操作成功','确认操作已成功,请等待其它人员执行操作','确认提示','success')");
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(" -----> 错误信息为：" + ex.ToString());
            }
        }
        /// <summary>
        /// 获取日期范围信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        private void ComputeDateRange(JObject data, ref DateTime start_time, ref DateTime end_time)
        {
            // Both bounds start as today's full day, from 00:00:00 to 23:59:59, which is also the
            // result for any kind other than 0, 2 or 3.
            var time_info_kind = CheckData.Check_Int(data["time_info_kind"]);
            var now = DateTime.Now;
            start_time = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            end_time = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
            switch (time_info_kind)
            {
                case 0:
                    start_time = CheckData.Check_DateTime(data["start_time"]);
                    end_time = CheckData.Check_DateTime(data["end_time"]);
                    // An explicit range falls back to today when either bound is missing, which
                    // shows up as MinValue, or when the end comes before the start.
                    if (start_time == DateTime.MinValue || end_time == DateTime.MinValue || end_time < start_time)
                    {
                        start_time = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        end_time = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else
                    {
                        // Valid explicit bounds are widened to whole days; a start at 10:30
                        // becomes 00:00:00 and an end at 14:00 becomes 23:59:59.
                        start_time = new DateTime(start_time.Year, start_time.Month, start_time.Day, 0, 0, 0);
                        end_time = new DateTime(end_time.Year, end_time.Month, end_time.Day, 23, 59, 59);
                    }
                    break;
                case 2:
                    // Only the start moves back, so the range covers seven days back from today's
                    // midnight through the end of today, eight calendar days in all.
                    start_time = start_time.AddDays(-7);
                    break;
                case 3:
                    // This works like kind 2 but goes 30 days back, giving 31 calendar days; these
                    // kind numbers do not match the day_diff codes in HandleLoadOrder.
                    start_time = start_time.AddDays(-30);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Adds the url prefix to every comma-separated entry and joins them again; for example,
        /// "a.jpg,,b.jpg" with "img/" gives "img/a.jpg,img/b.jpg".
        /// </summary>
        private string BuildFilterString(string imagesurl, string url)
        {
            string result = "";
            string[] arr = null;
            if (string.IsNullOrEmpty(imagesurl))
            {
                result = string.Empty;
            }
            else
            {
                // RemoveEmptyEntries drops blanks left by doubled or trailing commas, so input
                // made only of commas returns an empty string.
                arr = imagesurl.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (arr == null || arr.Length == 0)
                {
                    result = string.Empty;
                }
                else
                {

                    List<string> listimages = new List<string>();
                    foreach (string item in arr)
                    {
                        listimages.Add(url + item);
                    }
                    result = string.Join(",", listimages);
                }
            }
            return result;
        }
        /// <summary>
        /// 获取已办信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleOrderKind(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {

                if (e.Arguments != null && ((object[])e.Arguments).Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data == null || data.Count == 0)
                        return;
                    // orderkind is passed back unchanged, so the page decides which list to show.
                    var orderkind = CheckData.Check_Int(data["orderkind"]);
                    new Action(() =>
                    {
                        WinFormium.Chromium.ExecuteJavascript(null, null, "showOrderList('" + orderkind + "')");
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(" -----> 错误信息为：" + ex.ToString());
            }
        }
        /// <summary>
        /// 获取分页信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void HandlePageIndex(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && ((object[])e.Arguments).Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data == null || data.Count == 0)
                        return;
                    // The page index read from the JSON is sent back to the page's reload function
                    // as a quoted string.
                    var pageindex = CheckData.Check_Int(data["pageindex"]);
                    new Action(() =>
                    {
                        WinFormium.Chromium.ExecuteJavascript(null, null, "AddScriptUriReloadCurrPage('" + pageindex + "')");
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(" -----> 错误信息为：" + ex.ToString());
            }
        }
    }
}
