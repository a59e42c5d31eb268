/*
 * Loads one page of work orders, packs them with paging values into the data field, mirrors the
 * list into the host form, then queues PushResultToPage on the UI thread to pass that field to the
 * page's loaddata function. LoadWorkOrders must fill data before PushResultToPage reads it.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 主页左侧面板JS方法
    /// </summary>
    public partial class JsWorkOrderLeftObject : JSObject
    {
        private sealed partial class PageIndexContext
        {
            internal void LoadWorkOrders()
            {
                try
                {
                    data = new JObject();
                    // itemIndex is passed by ref, so its value after this call is what gets sent
                    // as "pagecount".
                    List<WorkOrderItem> list = Owner.workOrder.GetWorkOrderList(pageindex, Owner.maxItems, ref Owner.itemIndex, Owner.BeginTime, Owner.filterText);
                    // A null list becomes a JSON null entry rather than a JToken.
                    data.Add((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(413994), list == null ? null : JToken.FromObject(list));
                    data.Add((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(122944), Owner.maxItems);
                    data.Add("pagecount", Owner.itemIndex);
                    data.Add("pageindex", pageindex);
                    Owner.winFormium.UpdateToList(list);
                    // Without a live window handle the page push is skipped, though the form list
                    // above was already updated.
                    if (Owner.winFormium.IsHandleCreated && !Owner.winFormium.IsDisposed)
                    {
                        Owner.winFormium.BeginInvoke(new Action(PushResultToPage));
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the page gets no data.
                    LogHelper.Log("workorder/getalllist_new" + ex.ToString());
                }
            }

            internal void PushResultToPage()
            {
                // Clears scroll_load before calling loaddata, serializing dates with the shared
                // converter.
                Owner.winFormium.Chromium.Browser.GetFrame("app").ExecuteJavaScript("scroll_load='';loaddata(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ");");
            }
        }
    }
}
