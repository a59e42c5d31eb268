using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// Reads one JSON argument with mode, parent and where, fills a fresh context and starts
        /// its Run in the background. The handlers after this one follow the same pattern.
        /// </summary>
        private void OnShowReport(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                // If the page passes no arguments, the call is ignored rather than reaching
                // Arguments[0].
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new ShowReportContext();
                context.Owner = this;

                // The first argument is expected to hold JSON text. JSON that is just null
                // deserializes to null, which the next line turns into a quiet return.
                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                // The explicit casts throw if mode is missing or not numeric. The catch below then
                // logs the error, and no background work is started. A missing parent or where
                // becomes null instead.
                context.mode = (int)jobj["mode"];
                context.parent = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                // BeginInvoke runs Run on a thread-pool thread so the browser callback returns at
                // once. An exception thrown inside Run is not caught by the try around it.
                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("打开位置上报失败:" + ex.ToString());
            }
        }

        private void OnHideReport(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new HideReportContext();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                context.mode = (int)jobj["mode"];
                context.parent = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("打开事件上报失败：" + ex.ToString());
            }
        }

        private void OnSetReportMode(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new SetReportModeContext();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                context.mode = (int)jobj["mode"];
                context.parent = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("获取SnailTrack模式成功:" + ex.ToString());
            }
        }

        private void OnReportPosition(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new ReportPositionContext();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                context.mode = (int)jobj["mode"];
                context.parent = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("从指定时间读取SnailTrack数据成功::" + ex.ToString());
            }
        }

        /// <summary>
        /// The date-range handlers validate the dates before assigning anything else. A rejected
        /// range returns before mode, parent or where are read.
        /// </summary>
        private void OnReportDateRange(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new ReportDateRangeContext();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                // VerifyDateTime takes the owner's startDate and endDate by ref, so those fields
                // are what the report work sees as its range.
                bool validate = reportForm.VerifyDateTime(jobj, ref startDate, ref endDate);
                if (!validate)
                    return;

                // From here on, mode and parent go onto this object rather than the context, so
                // every report context owned by it reads the values from the latest call.
                ResultCode = (int)jobj["mode"];
                reportName = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("执行回调返回位置成功:" + ex.ToString());
            }
        }

        private void OnReportUpdate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new ReportUpdateContext();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                bool validate = reportForm.VerifyDateTime(jobj, ref startDate, ref endDate);
                if (!validate)
                    return;

                ResultCode = (int)jobj["mode"];
                reportName = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("发送者id成功:" + ex.ToString());
            }
        }

        private void OnReportExport(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new ReportExportContext();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                bool validate = reportForm.VerifyDateTime(jobj, ref startDate, ref endDate);
                if (!validate)
                    return;

                ResultCode = (int)jobj["mode"];
                reportName = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                // Export starts BuildReport instead of Run, which makes it the one handler here
                // with a different entry point.
                new System.Action(context.BuildReport).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("发送按模式读取成功:" + ex.ToString());
            }
        }

        private void OnReportPrint(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                // Print uses a ReportFilter as its context, but the setup and start are the same
                // as in the other date-range handlers.
                var context = new ReportFilter();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                bool validate = reportForm.VerifyDateTime(jobj, ref startDate, ref endDate);
                if (!validate)
                    return;

                ResultCode = (int)jobj["mode"];
                reportName = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("指定读取时间执行成功:" + ex.ToString());
            }
        }

        private void OnReportRefresh(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try {
                if (e.Arguments == null || e.Arguments.Length == 0)
                    return;

                var context = new ReportRefreshContext();
                context.Owner = this;

                var jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jobj == null) return;

                bool validate = reportForm.VerifyDateTime(jobj, ref startDate, ref endDate);
                if (!validate)
                    return;

                ResultCode = (int)jobj["mode"];
                reportName = (string)jobj["parent"];
                context.where = (string)jobj["where"];

                new System.Action(context.Run).BeginInvoke(null, null);
            } catch (System.Exception ex) {
                LogMessage("获取时间执行成功:" + ex.ToString());
            }
        }
    }
}
