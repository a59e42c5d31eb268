/*
 * Handles two calls made from script in the embedded Chromium page, each taking its input from
 * e.Arguments[0]. One parses that argument as a numeric id and stops on values of zero or below
 * before handing off through ThreadInvoke. The other reads a JSON object, requires a non-empty
 * successCallBack string, lets the user pick a file, and rejects files larger than
 * Config.Pic_Size_Max with a confirm window. Exceptions in either handler are caught and logged
 * with the handler's name, not passed back to the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ChromeUI.Page;

using Chromium;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderLeftObject : Chromium.WebBrowser.JSObject
    {
        private void btn_cancelOrder_click(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                long id = e.Arguments[0].ToString().ToInt64();
                // Ids of zero or below, such as 0 or -5, end the call with no further work.
                if (id <= 0)
                {
                    return;
                }

                ThreadInvoke(() =>
                {

                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("btn_cancelOrder_click -> Exception=" + ex.ToString());
            }
        }
        private void btn_exportBaseData_click(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            OpenFileDialog filedialog = null;
            FileInfo fileInfo = null;

            try
            {
                var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                // A JSON null or a missing successCallBack key ends the call silently; an empty
                // string is caught by the next check.
                if (null == data ||  null == data["successCallBack"])
                {
                    return;
                }

                var successCallBack = data["successCallBack"].Value<string>();
                if (string.IsNullOrEmpty(successCallBack))
                {
                    return;
                }

                filedialog = new OpenFileDialog();

                // Cancelling or closing the dialog ends the call without any message.
                if (DialogResult.OK != filedialog.ShowDialog())
                {
                    return;
                }

                string filename = filedialog.FileName;
                fileInfo = new FileInfo(filename);

                // FileInfo.Length is in bytes, so the limit is compared as a byte count; a file
                // exactly at the limit passes.
                if (fileInfo.Length > Config.Pic_Size_Max)
                {
                    //文件过大请到工单系统进行查看
                    CustomControl.WindowsConfirm.Show(string.Concat("文件过大，请进入工单系统进行后处理"), UIKitHelper.skin, this.JsPage, () => { });
                    return;
                }

                ThreadInvoke(() =>
                {

                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("btn_exportBaseData_click -> Exception=" + ex.ToString());
            }
        }
    }
}
