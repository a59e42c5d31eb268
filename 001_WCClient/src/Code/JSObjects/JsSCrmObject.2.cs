/*
 * Turns calls from page JavaScript, which arrive as V8 handler events, into background work. Each
 * handler reads the first argument, usually a filter string, and passes it to a matching callback
 * field through delegate BeginInvoke, so the handler returns without waiting. The two download
 * handlers first check the operator's 下载客户 permission and ask for an Excel save path, then pass
 * both the filter and the path on. HandleData parses its argument into a JObject before dispatch,
 * GetFollowByList groups follow records by phone number, and MyDivision is a round-up division
 * helper.
 */
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    using WCClient.Code.Models;
    using WCClient.Properties;
    using NPOI.HSSF.UserModel;
    using NPOI.XSSF.UserModel;
    using NPOI.SS.UserModel;

    public partial class JsSCrmObject : JSObject
    {
        /// <summary>
        /// Returns null when the input is null or empty, or when it deserializes to an empty array.
        /// Otherwise it returns a JSON array with one entry per distinct PhoneNo, each holding
        /// every record with that number. Example: records with phones X, Y, X give two entries, X
        /// with two records and Y with one.
        /// </summary>
        private JToken GetFollowByList(string json)
        {
            var list = new List<DisplayItem>();

            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            var model = JsonConvert.DeserializeObject<List<ClueFollowItem>>(json);
            var phones = model.Select(q => q.PhoneNo).Distinct().ToList();

            foreach (var phone in phones)
            { 
                var item = new DisplayItem();
                item.phone = phone;
                // Rescans the whole record list for each phone, so the work grows with distinct
                // phones times records.
                item.val = model.Where(q => q.PhoneNo == phone).Select(q => q).ToList();

                list.Add(item);
            }

            return list.Count > 0 ? JToken.FromObject(list) : null;

        }

        /// <summary>
        /// Passes the first argument to callback on a background thread. With no arguments, nothing
        /// happens.
        /// </summary>
        private void SelectSaveFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                string filter = (string)e.Arguments[0];

                // BeginInvoke queues the delegate on a thread-pool thread, so the V8 handler
                // returns at once and nothing waits for the callback to finish.
                new Action(() =>
                {
                    callback(filter);
                }).BeginInvoke(null, null);
            }
        }

        private void HandleFilter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                string filter = (string)e.Arguments[0];

                new Action(() =>
                {
                    callbackFilter(filter);
                }).BeginInvoke(null, null);
            }
        }

        private void HandleAction(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            new Action(callbackAction).BeginInvoke(null, null);
        }

        /// <summary>
        /// Reads Arguments[0] directly, so the JavaScript caller must always pass a filter.
        /// </summary>
        private void HandleQuery(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string filter = (string)e.Arguments[0];

            new Action(() =>
            {
                callbackQuery(filter);
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Only an operator with the 下载客户 permission gets past the first check; anyone else sees an
        /// alert, and the handler returns before any dialog. The dialog limits choices to .xls and
        /// .xlsx, and cancelling it ends the handler with no callback.
        /// </summary>
        private void Download(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (!Config.Permission.Check(EnumOperatorPermission.下载客户))
            {
                MessageControl.alert("您无权下载客户资料");
                return;
            }
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                string filter = (string)e.Arguments[0];

                SaveFileDialog sf = new SaveFileDialog();
                sf.Filter = "Excel文件(*.xls,*.xlsx)|*.xls;*.xlsx";

                if (sf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filename = sf.FileName;


                    // The filter and the chosen path go to callback together on a background
                    // thread, while the dialog itself was shown on the handler's own thread.
                    new Action(() =>
                    {
                        callback(filter, filename);
                    }).BeginInvoke(null, null);
                }
            }  
        }
        
        /// <summary>
        /// Follows the same permission, dialog and cancel flow as Download, but sends the filter
        /// and path to callbackImport.
        /// </summary>
        private void DownloadImport(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (!Config.Permission.Check(EnumOperatorPermission.下载客户))
            {
                MessageControl.alert("您无权下载客户资料");
                return;
            }
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                string filter = (string)e.Arguments[0];

                SaveFileDialog sf = new SaveFileDialog();
                sf.Filter = "Excel文件(*.xls,*.xlsx)|*.xls;*.xlsx";

                if (sf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                { 
                    string filename = sf.FileName;

                    new Action(() =>
                    {
                        callbackImport(filter, filename);
                    }).BeginInvoke(null, null);
                }
            }
        }
        


        /// <summary>
        /// This handler, DownloadLog, HandleOpen and HandleShow all follow the HandleQuery pattern:
        /// each reads the first argument as the filter and forwards it to its own callback field in
        /// the background.
        /// </summary>
        private void DownloadClueGroup(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string filter = (string)e.Arguments[0];

            new Action(() =>
            {
                callbackClueGroup(filter);
            }).BeginInvoke(null, null);
        }

        private void DownloadLog(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string filter = (string)e.Arguments[0];

            new Action(() =>
            {
                callbackLog(filter);
            }).BeginInvoke(null, null);
        }

        private void HandleOpen(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string filter = (string)e.Arguments[0];

            new Action(() =>
            {
                callbackOpen(filter);
            }).BeginInvoke(null, null);
        }

        private void HandleShow(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string filter = (string)e.Arguments[0];

            new Action(() =>
            {
                callbackShow(filter);
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Converts the first argument to text and parses it as a JSON object. Parse errors are
        /// caught and logged with the full exception, and no callback runs. Because callbackData
        /// runs on another thread, exceptions it throws fall outside this try block.
        /// </summary>
        private void HandleData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    new Action(() =>
                    {
                        callbackData(data);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("JsSCrmObject.HandleData: " + ex.ToString());
            }
        }



        /// <summary>
        /// Rounds the quotient up for positive inputs and returns 0 when either input is 0, which
        /// also keeps it from dividing by zero. Example: 7 and 3 give 2 with remainder 1, so 3; 6
        /// and 3 divide evenly and give 2.
        /// </summary>
        private int MyDivision(int a, int b)
        {
            int res = 0;
            if (a == 0 || b == 0)
            {
                return 0;
            }

            res = a / b;

            int remainder = a % b;

            bool remainderIsZero = remainder == 0;

            if (remainderIsZero)
            {
                return res;
            }

            return res + 1;
        }

    }
}
