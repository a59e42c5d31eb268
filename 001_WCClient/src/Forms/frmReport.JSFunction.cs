/*
 * Connects the report page's script to the history sync. When the main frame finishes loading,
 * OnLoadEnd gathers the settings, permissions and cached dictionary, group and operator lists into
 * one JSON object and passes it to the page's GetHistorySearchGroupOperator. JsStartDownload
 * parses the page's JSON argument, resolves the date range with VerifyDateTime, stores the
 * callback script and calls StartDownLoad. StartDownLoad either runs the callback at once for an
 * already synced range or starts a sync and subscribes the handlers from the form's other part.
 * Errors in both script entry points are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using Chromium.Event;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmReport
    {
        private void JsShowDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools();
        }
        #region JS函数
        //页面加载完成，传入初始数据
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes raise this event too, so returning here means the startup data is sent
                // once for each load of the main page.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                JObject loginForm_StartupData;
                RoleItem role;
                List<DictionaryItem> operatorlogtype;
                List<OperatorGroupItem> operatorgrouplist;
                List<SimpleOperatorItem> operatorlist;

                loginForm_StartupData = new JObject();
                loginForm_StartupData.Add("AppTitle", Resource.AppTitle);
                loginForm_StartupData.Add("OperatorID", Config.OperatorID);
                loginForm_StartupData.Add("OperatorName", Config.OperatorName);
                loginForm_StartupData.Add("GroupID", Config.GroupID);
                loginForm_StartupData.Add("ServerURL", Config.ServerURL);
                loginForm_StartupData.Add("UploadURL", Config.UploadURL);
                loginForm_StartupData.Add("FaceURL", Config.FaceURL);
                loginForm_StartupData.Add("AvatarURL", Config.AvatarURL);
                loginForm_StartupData.Add("Avatar", Config.Avatar);

                // The cache key is "role" followed by the id, e.g. RoleID 3 gives "role3". A
                // missing role gives an empty permission string instead of an error.
                role = OperatorCacheManager.GetCacheModel<RoleItem>("role" + Config.RoleID, "");
                loginForm_StartupData.Add("RolePermission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                loginForm_StartupData.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));

                // The concatenation gives the key "dictionary4".
                operatorlogtype = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary" + 4, "");
                loginForm_StartupData.Add("operatorlogtype", JToken.FromObject(operatorlogtype));

                operatorgrouplist = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                // A null list is added as JSON null, so the page always receives the key.
                loginForm_StartupData.Add("operatorgrouplist", operatorgrouplist == null ? null : JToken.FromObject(operatorgrouplist));

                operatorlist = OperatorCacheManager.GetOperators();
                loginForm_StartupData.Add("operatorlist", operatorlist == null ? null : JToken.FromObject(operatorlist));

                // Formatting.None keeps the JSON on one line, so it can be placed directly in the
                // script as the function argument.
                ExecuteJavascript("GetHistorySearchGroupOperator(" + JsonConvert.SerializeObject(loginForm_StartupData, Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("加载页面数据失败：" + ex.ToString());
            }
        }
        #endregion

        #region 页面操作---日志导出
        //获取执行时的参数
        private void JsStartDownload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Only the first argument is read; it is JSON text holding the search fields and
                // CallBackJS.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (param == null)
                    {
                        return;
                    }
                    DateTime begin = DateTime.MinValue;
                    DateTime end = DateTime.MinValue;
                    // VerifyDateTime returns false only when a custom range exceeds 90 days. In
                    // that case it has already shown the page a message, and no callback runs.
                    if (!VerifyDateTime(param, ref begin, ref end))
                    {
                        return;
                    }
                    // The callback is stored before StartDownLoad because every path there, and
                    // each sync handler, runs it.
                    CallBackJS = param["CallBackJS"].ToString();
                    StartDownLoad(begin, end);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("下载历史数据失败：" + ex.ToString());
            }
        }
        #region 公共函数
        //执行下载
        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // Same range as the last request, once its sync has completed: no new sync is started,
            // and the callback runs at once.
            if (historyRangeSynced && begin == HistoryStartTime && end == HistoryEndTime)
            {
                Chromium.ExecuteJavascript(CallBackJS);
                return;
            }
            // The range is recorded before Start, but counts as synced only on completion, so
            // repeating it after Start returned false or the sync failed syncs again.
            historyRangeSynced = false;
            HistoryStartTime = begin;
            HistoryEndTime = end;
            // Removing the handlers before adding them back keeps each one registered at most once
            // across repeated calls.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(OnHistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(OnHistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(OnHistorySyncProgress);
            bool flag = SynchHistoryData.Start(begin, end, "frmReport");
            // If Start returns false, no handlers are attached and the callback runs at once, so
            // the page is not left waiting.
            if (!flag)
            {
                Chromium.ExecuteJavascript(CallBackJS);
                return;
            }
            AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(OnHistorySyncCompleted);
            AppGlobal.HistorySyncFail += new HistorySyncFailHandler(OnHistorySyncFail);
            AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(OnHistorySyncProgress);
        }
        #endregion

        #region 私有函数
        //验证导出时的时间返回开始时间和结束时间
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            // Every type starts from today 00:00:00 to now. 0 reads a custom range, 2 uses the
            // previous day, 3 and 4 move the start back 7 or 30 days, and any other value keeps
            // today.
            int type = CheckData.Check_Int(data["search_datetime"]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;
            if (type == 0)
            {
                beginTime = CheckData.Check_DateTime(data["search_date_begin"]);
                endTime = CheckData.Check_DateTime(data["search_date_end"]);
                // A missing or reversed custom range falls back to today 00:00:00 through 23:59:59
                // instead of failing.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else
                {
                    TimeSpan span = endTime - beginTime;
                    // Example: 1 Mar 00:00 to 31 May 00:00 is 91 days and is rejected. A span of
                    // exactly 90 days passes, because only values above 90 are refused.
                    if (span.TotalDays > 90)
                    {
                        Chromium.ExecuteJavascript("showmessage('" + Resource.str_dateRangeTooLong + "')");
                        return false;
                    }
                }
            }
            else if (type == 2)
            {
                // Example: at 10 Mar 14:00, begin becomes 9 Mar 00:00:00 and end becomes 9 Mar
                // 23:59:59.
                beginTime = beginTime.AddDays(-1);
                endTime = beginTime.AddDays(1).AddSeconds(-1);
            }
            else if (type == 3)
            {
                // Example: at 10 Mar 14:00 the range is 3 Mar 00:00 to 10 Mar 14:00; type 4 goes
                // back 30 days in the same way.
                beginTime = beginTime.AddDays(-7);
            }
            else if (type == 4)
            {
                beginTime = beginTime.AddDays(-30);
            }
            return true;
        }
        #endregion
        #endregion
    }
}
