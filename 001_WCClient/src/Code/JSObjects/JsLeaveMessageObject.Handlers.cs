/*
 * Bridges calls from the embedded Chromium page to leave-message work: each handler parses the V8
 * arguments on the calling thread, then queues the slow part (database writes, HTTP requests,
 * detail loading) on a thread pool thread with delegate BeginInvoke. HandleDateRangeSearch and
 * HandlePageRequest write the shared pageSize, pageIndex, StartTime and EndTime fields, and
 * LoadLeaveMessages reads them to build its request. Results go back to the page through
 * frm.BeginInvoke, so that script calls run on the form's UI thread.
 */
using Chromium.Remote;
using Chromium.Remote.Event;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Controls;
using WCClient.Resources;

namespace WCClient.Code.JSObjects
{
    public partial class JsLeaveMessageObject : Chromium.WebBrowser.JSObject
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleLeaveMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Expects a JSON object string in the first argument; with no arguments the call
                // does nothing.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject item = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (item != null)
                    {
                        // Fields are read here, before queuing, so the closure captures plain
                        // values and not the JObject.
                        long id = Utils.ParseToLong(item["id"]);
                        string notes = (string)(item["notes"]);
                        int send = Utils.ParseToInt(item["send"]);
                        Action insertItem = delegate
                        {
                            // This try is separate because the outer catch covers only parsing and
                            // queuing, not the work that runs later on another thread.
                            try
                            {
                                var leaveMessageItem = new LeaveMessageItem();
                                leaveMessageItem.id = id;
                                leaveMessageItem.notes = notes;
                                leaveMessageItem.send = send;
                                LeaveMessageService.Instance.AddLeaveMessage(leaveMessageItem);
                            }
                            catch (Exception ex)
                            {
                                FileLogger.WriteLog("客户端直接操作数据库异常---" + ex.ToString()+PrintStack());
                            }
                        };
                        // Delegate BeginInvoke runs the insert on a thread pool thread and returns
                        // at once, so the page is not blocked by the database write.
                        insertItem.BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteLog("新建留言异常---" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleMessageDetail(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The id comes through IntValue, so it is limited to the int range before
                    // being widened to long, unlike HandleMessageUpdate, which converts the
                    // argument itself.
                    long id = Utils.ParseToLong(e.Arguments[0].IntValue);
                    Action insertItem = () =>
                        {
                            // Deletes the leave-message row with this id; the id is formatted
                            // straight into the SQL text.
                            var sql = string.Format("DELETE FROM LeaveMessage WHERE id={0};", id);
                            LeaveMessageService.Instance.Delete(sql);
                        };
                    // Runs the delete on a thread pool thread; the catch below does not cover it.
                    insertItem.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteLog("删除留言异常---" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleMessageUpdate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    long id = Utils.ParseToLong(e.Arguments[0]);
                    // An id of 0 stops the call before any lookup.
                    if (id == 0)
                        return;
                    // The lookup runs on the calling thread, and a null result means nothing is
                    // queued.
                    var item = GetMessageItem(id);
                    if (item == null)
                        return;
                    Action action = () =>
                    {
                        LoadDetailsAndNotify(id, item);
                    };
                    action.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteLog("HandleMessageUpdate---" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleDateRangeSearch(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Expects a JSON object; an empty or null object leaves the previous paging
                    // and date fields unchanged.
                    JObject date = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (date == null || date.Count == 0)
                        return;
                    // pageSize is stored in the shared field before the date checks, so it stays
                    // changed even when the range is rejected below.
                    pageSize = Utils.ParseToInt(date["pagesize"]);
                    int state = Utils.ParseToInt(date["state"]);
                    // The default range is today from 00:00:00 to 23:59:59; any state other than
                    // 0, 2 or 3 keeps it.
                    DateTime dt = DateTime.Now;
                    StartTime = new DateTime(dt.Year, dt.Month, dt.Day, 00, 00, 00);
                    EndTime = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
                    if (state == 0)
                    {
                        //按时间段
                        StartTime = Utils.ParseToDateTime(date["begintime"]);
                        EndTime = Utils.ParseToDateTime(date["endtime"]);
                        // A missing or unparsable date, or an end before the start, falls back to
                        // today instead of failing.
                        if (StartTime == DateTime.MinValue || EndTime == DateTime.MinValue || EndTime < StartTime)
                        {
                            StartTime = new DateTime(dt.Year, dt.Month, dt.Day, 00, 00, 00);
                            EndTime = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
                        }
                        else
                        {
                            // Both ends are widened to whole days. For example, an end day 90 days
                            // after the start day gives a span of 90 days plus 23:59:59, which is
                            // just over 90, so the largest accepted range has 89 days between the
                            // start day and the end day.
                            StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, 00, 00, 00);
                            EndTime = new DateTime(EndTime.Year, EndTime.Month, EndTime.Day, 23, 59, 59);
                            TimeSpan ts = EndTime - StartTime;
                            if (ts.TotalDays > 90)
                            {
                                // Too long a range shows a tip on the UI thread and skips loading;
                                // StartTime and EndTime keep the widened values.
                                frm.BeginInvoke(new Action(LogWebClientInfo));
                                return;
                            }
                        }
                    }
                    else if (state == 2)
                    {
                        // State 2 runs from seven days before today at 00:00 to the end of today;
                        // for example, a search on the 10th starts on the 3rd.
                        StartTime = StartTime.AddDays(-7);
                    }
                    else if (state == 3)
                    {
                        StartTime = StartTime.AddDays(-30);
                    }
                    // pageIndex is not reset here, so a new search reuses the page last set by
                    // HandlePageRequest.
                    Action action = LoadLeaveMessages;
                    action.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteLog("同步客服留言异常---" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandlePageRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject condition = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (condition != null && condition.Count != 0)
                    {
                        int pageindex = Utils.ParseToInt(condition["pageindex"]);
                        Action action = () =>
                        {
                            // pageIndex is assigned inside the queued action, just before the load
                            // that reads it.
                            pageIndex = pageindex;
                            LoadLeaveMessages();
                        };
                        action.BeginInvoke(null, null);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteLog("HandlePageRequest---" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OpenDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            frm.ShowDevTools(null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleRefresh(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Calls SyncLeaveMessage on a thread pool thread.
                Action action = SyncLeaveMessage;
                action.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                FileLogger.WriteLog("HandleRefresh---" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LogWebClientInfo()
        {
            // The string from GetHostInstance is put inside single quotes in the script without
            // escaping.
            frm.Chromium.ExecuteJavascript("showTips('" + GetHostInstance() + "');");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadLeaveMessages()
        {
            try
            {
                // items stays null and the count stays 0 unless the response is parsed, and the
                // page is still notified with these values.
                List<LeaveMessageItem> items = null;
                int leavemessagecount = 0;
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("pagesize", pageSize.ToString());
                // Only the date part is sent, so the time of day set by HandleDateRangeSearch does
                // not reach the server.
                parameters.Add("begintime", StartTime.ToString("yyyy-MM-dd"));
                parameters.Add("endtime", EndTime.ToString("yyyy-MM-dd"));
                parameters.Add("type", "1");
                parameters.Add("pageindex", pageIndex.ToString());
                // operatorid is added only when the configured permissions include k46.
                if (HasPermission(Config.Permission, EnumOperatorPermission.k46))
                {
                    parameters.Add("operatorid", Config.OperatorID.ToString());
                }
                // The t parameter uses the current tick count so that each request URL differs.
                string url = Config.ServerURL + "/getleavemessage/?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                string data = RequestCommon.HttpGetData(url, "获取客服留言记录", parameters);
                // An empty response skips parsing and goes straight to building the reply.
                if (string.Compare(string.Empty, data) != 0)
                {
                    JObject jdata = JSONConvertHelper.DeserializeObject(data) as JObject;
                    // The list, the total count and the cache update are taken only in the branch
                    // this success check selects.
                    if (!Utils.ParseBool(jdata["success"]))
                    {
                        items = JsonConvert.DeserializeObject<List<LeaveMessageItem>>(jdata["list"].ToString());
                        leavemessagecount = Utils.ParseToInt(jdata["totalCount"]);
                        CacheMessageItems(items);
                    }
                }
                JObject result = new JObject();
                result.Add("pageindex", Utils.ParseToJValue(pageIndex));
                // record is JSON null when no list was read.
                result.Add("record", items == null ? null : JArray.FromObject(items));
                result.Add("totalcount", Utils.ParseToJValue(leavemessagecount));
                result.Add("type", Utils.ParseToJValue(1));
                // Posting to a form that has no window handle or that has been disposed would
                // throw, so the reply is dropped in that case.
                if (!frm.IsHandleCreated || frm.IsDisposed)
                    return;
                // CallJSMethod is posted to the UI thread, because this method runs on a thread
                // pool thread.
                frm.BeginInvoke(new Action(() =>
                {
                    frm.CallJSMethod("loadLeaveMessageComplete", new CfrV8Value[] { (CfrV8Value)result.ToString() });
                }));
            }
            catch (Exception ex)
            {
                FileLogger.WriteLog("同步客服留言异常---" + ex.ToString());
            }
        }
    }
}
