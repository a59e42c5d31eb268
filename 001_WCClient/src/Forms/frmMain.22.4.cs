/*
 * Sends session and work-order data into the embedded Chromium page by calling JavaScript
 * functions in its "main" frame with JSON arguments. Load runs the base page load, then routes the
 * browser's remote messages to Chromium_RemoteMessageReceived. Both data methods queue their
 * browser calls with BeginInvoke. Before touching the browser they check that the form's handle
 * exists and the form is not disposed.
 */
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Media;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;
using WCClient.Dtos;

using Net.HtmlUI;
using WCClient.Dtos.Push;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Wcf;
using WCClient.Code.Data;
using WCClient.Code.Common;
using DynamicBusinessLib;
using WCClient.Code.Consts;
using WCClient.Code.Events;
using WCClient.Dtos.Wcf;  
using WCClient.Code.Entity;
using WCClient.Code.Enums;
using System.Management;
using WCClient.Code.Entity.Enums;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        
        public new void Load(string addr)
        {
            base.Load(addr);
            // The handler is set after base.Load returns.
            this.Chromium.RemoteMessageReceived = Chromium_RemoteMessageReceived;
        }
        
        void GetSessionListByFilterDataFromCache()
        {
            // The cache is read on the calling thread, before the UI work is queued.
            var _data = AppGlobal.BuildSessionListFromCache(AppGlobal.CurrentSelectedSessionTicks, -1, AppGlobal.CurrentFilterParams);
            Action _d = () =>
            {
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    var _json = new JObject();
                    // A tick value of 0 is sent as null. Other values are sent as a string, so a
                    // long beyond JavaScript's exact integer range keeps every digit.
                    _json.Add("active", AppGlobal.CurrentSelectedSessionTicks == 0 ? null : JToken.FromObject(AppGlobal.CurrentSelectedSessionTicks.ToString()));
                    _json.Add("currentFilterParams", null == AppGlobal.CurrentFilterParams ? null : JToken.FromObject(AppGlobal.CurrentFilterParams));
                    _json.Add("list", null == _data ? null : JToken.FromObject(_data));
                    this.Chromium.Browser.GetFrame("main").ExecuteJavaScript("showSessionList(" + JsonConvert.SerializeObject(_json, Newtonsoft.Json.Formatting.None) + ")");
                }
            };
            this.BeginInvoke(_d);
        }
        void GetWorkOrderList(string visitorid)
        {
            Action _d = () =>
            {
                var _wodata = new WCClient.Code.Data.WorkOrderData();
                var list = _wodata.GetWorkOrderListByVisitorID(visitorid, 0, 50);
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    Action _show = () =>
                    {
                        // The page receives 0, an empty JavaScript string literal, and the
                        // work-order list as a JSON array.
                        this.Chromium.Browser.GetFrame("main").ExecuteJavaScript(string.Format("setMessageCenterAndWorkOrderData({0},{1},{2})", 0, "''", JsonConvert.SerializeObject(list)));
                    };
                    this.BeginInvoke(_show);
                }
            };
            // The whole delegate, including the work-order query, runs on the UI thread.
            this.BeginInvoke(_d);
        }
    }
}
