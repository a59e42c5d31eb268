/*
 * Sends data from the form into the embedded Chromium page by building script text and running it
 * in a frame. SendFrameData serializes any object to compact JSON, escaped by EscapeJsString.
 * UpdateSessionBlock sends a block flag only when the session belongs to the currently selected
 * visitor.
 */
using Chromium.Remote.Event;
using ChromiumFX;
using Newtonsoft.Json;
using System;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.Common;
using WCClient.Code.Models;
using WCClient.HTML;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// 向页面框架下发数据
        /// </summary>
        public void SendFrameData(object jdata)
        {
            var frm = this.Chromium.Browser.GetFrame("");
            frm.ExecuteJavaScript("" + EscapeJsString(Newtonsoft.Json.JsonConvert.SerializeObject(jdata, Formatting.None)) + "')");
        }

        /// <summary>
        /// 更新当前会话的屏蔽状态
        /// </summary>
        public void UpdateSessionBlock(SessionItem session, bool block)
        {
            if (!string.IsNullOrEmpty(AppGlobal.CurrentSelected) && string.Compare(AppGlobal.CurrentSelected, session.visitorid) == 0)
            {
                var frm = this.Chromium.Browser.GetFrame("");
                // Convert.ToInt32 turns the flag into 1 or 0 for the script text.
                frm.ExecuteJavaScript("" + Convert.ToInt32(block) + "')");
            }
        }
    }
}
