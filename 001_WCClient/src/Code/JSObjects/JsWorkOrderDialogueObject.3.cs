/*
 * Both methods send an HTTP GET to the server's work-order endpoint, parse the JSON reply and,
 * when its state field is false, read its msg field as a WorkOrderUpdateMsg whose update is saved
 * through workOrderData and passed to YlT0NqptDM4.UpdateToList. Results reach the browser only
 * after BeginInvoke moves onto YlT0NqptDM4's thread, and that step is skipped when the control has
 * no handle or is disposed. Script callbacks on jaltaZo report success or failure. Any exception
 * is logged and swallowed, so callers get no result or error back.
 */
using System;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Chromium.Remote.Event;
using Chromium.WebBrowser.Event;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Data;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 工单数据对象
    /// </summary>
    public partial class JsWorkOrderDialogueObject : JSObject
    {
        /// <summary>
        /// 获取工单详情
        /// </summary>
        /// <param name="groupid">工单分组ID</param>
        /// <param name="orderid">工单id</param>
        /// <param name="allotoperatorid">分配给的客服ID</param>
        public void GetWorkOrderDetail(long orderid, int groupid, int allotoperatorid)
        {
            try
            {
                bool state = true;
                // The rnd value from DateTime.Now.Ticks makes each request URL different, and the
                // order fields travel in the dictionary rather than in this query string.
                string url = Config.ServerURL + "/ajax/worker_order_group.php?v=" + "&accountid=" + Config.AccountID + "&Action=GetWorkOrderDetail&rnd=" + DateTime.Now.Ticks;
                string json = "";

                // 获取工单详情
                json = RequestCommon.HttpGetData(url, "GetWorkOrderDetail",
                    new Dictionary<string, string>()
                    {
                        { "orderid", orderid.ToString() },
                        { "groupid", groupid.ToString() },
                        { "allotoperatorid", allotoperatorid.ToString() }
                    });

                bool issuccess = false;
                Newtonsoft.Json.Linq.JObject temp = null;
                string msg = string.Empty;
                WorkOrderCount workordercount = null;
                WorkOrderUpdateMsg updatemsg = null;
                JObject update = null;

                // An empty reply skips parsing, so issuccess stays false and the failure script
                // below still runs.
                if (json.CompareTo("") != 0)
                {
                    // A reply that is not a JSON object leaves temp null, so the next line throws,
                    // the catch logs it, and no script runs.
                    temp = JsonConvert.DeserializeObject(json) as Newtonsoft.Json.Linq.JObject;
                    state = CheckData.Check_Bool(temp["state"]);
                    // When state is true, msg is read but used nowhere later, and issuccess stays
                    // false. The update payload is handled only when state is false.
                    if (state)
                    {
                        msg = CheckData.Check_String(temp["msg"]);
                    }
                    else
                    {
                        // 处理工单改变信息
                        updatemsg = JsonConvert.DeserializeObject<WorkOrderUpdateMsg>(temp["msg"].ToString());

                        // A msg that deserializes to null, such as a JSON null, counts as a
                        // failure.
                        issuccess = (updatemsg != null);
                        if (issuccess)
                        {
                            // 新工单，则插入数据到数据库
                            workOrderData.AddWorkOrderItem(updatemsg.update);
                            // The count is taken after the insert, so it includes the new item. It
                            // is filtered by the configured operator and group, not by this
                            // method's groupid or allotoperatorid.
                            workordercount = workOrderData.GetWorkOrderCount(Config.OperatorID, Config.GroupID, false);
                            // 工单信息变更
                            YlT0NqptDM4.UpdateToList(updatemsg.update);
                            update = new JObject();
                            // A null count or update list is stored as a JSON null, so the script
                            // always receives both keys.
                            update.Add("workordercount", workordercount == null ? null : JToken.FromObject(workordercount));
                            update.Add("workorderlist", updatemsg.update == null ? null : JToken.FromObject(updatemsg.update));
                            // 工单信息初始化显示
                            YlT0NqptDM4.UpdateBadge();
                        }
                    }
                }

                // BeginInvoke needs a created window handle, and a disposed control must not be
                // used.
                if (YlT0NqptDM4.IsHandleCreated && !YlT0NqptDM4.IsDisposed)
                {
                    // The call is queued, so this method returns before the script runs, and the
                    // lambda reads the captured locals at that later point.
                    YlT0NqptDM4.BeginInvoke(new System.Action(() =>
                    {
                        if (issuccess)
                        {
                            // Two frames get the same callback name with different payloads. This
                            // first frame gets the combined count and list object.
                            YlT0NqptDM4.Chromium.Browser.GetFrame((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(18300)).ExecuteJavaScript(string.Format("jaltaZo.onWorkOrderUpdateSuccess && jaltaZo.onWorkOrderUpdateSuccess({0});", JsonConvert.SerializeObject(update, Formatting.None, Consts.DateTimeConverter)));
                            // The second frame gets the raw update message instead.
                            YlT0NqptDM4.Chromium.Browser.GetFrame((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(18344)).ExecuteJavaScript(string.Format("jaltaZo.onWorkOrderUpdateSuccess && jaltaZo.onWorkOrderUpdateSuccess({0});", JsonConvert.SerializeObject(updatemsg, Formatting.None, Consts.DateTimeConverter)));
                            YlT0NqptDM4.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(459524) + Session2.OperatorInfoProvider.o4bvCPPKs5() + global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
                        }
                        else
                        {
                            // This branch runs for every failure: an empty reply, state true, or a
                            // null update message.
                            YlT0NqptDM4.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(193554) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
                        }
                    }));
                }
            }
            catch(Exception ex)
            {
                // Network, parse and UI-queue errors all end here, with only a log entry.
                LogHelper.Log("获取工单信息发生错误。" + ex.ToString());
            }
        }


        /// <summary>
        /// 新建工单
        /// </summary>
        /// <param name="typeid">工单类型</param>
        /// <param name="orderid">工单id</param>
        public void AddWorkOrderDetail(long orderid, int typeid)
        {
            try
            {
                bool state = true;
                // This uses the same endpoint as GetWorkOrderDetail, with only the Action value
                // changed.
                string url = Config.ServerURL + "/ajax/worker_order_group.php?v=" + "&accountid=" + Config.AccountID + "&Action=AddWorkOrderDetail&rnd=" + DateTime.Now.Ticks;
                string json = "";

                // 新建工单
                json = RequestCommon.HttpGetData(url, "AddWorkOrderDetail",
                    new Dictionary<string, string>()
                    {
                        { "orderid", orderid.ToString() },
                        { "typeid", typeid.ToString() }
                    });

                bool issuccess = false;
                Newtonsoft.Json.Linq.JObject temp = null;
                string msg = string.Empty;
                WorkOrderUpdateMsg updatemsg = null;

                if (json.CompareTo("") != 0)
                {
                    temp = JsonConvert.DeserializeObject(json) as Newtonsoft.Json.Linq.JObject;
                    state = CheckData.Check_Bool(temp["state"]);
                    if (state)
                    {
                        msg = CheckData.Check_String(temp["msg"]);
                    }
                    else
                    {
                        // 处理工单改变信息
                        updatemsg = JsonConvert.DeserializeObject<WorkOrderUpdateMsg>(temp["msg"].ToString());

                        // Unlike GetWorkOrderDetail, this path does not recompute the count or
                        // refresh the badge after storing the update.
                        issuccess = (updatemsg != null);
                        if (issuccess)
                        {
                            // 新工单，则插入数据到数据库
                            workOrderData.AddWorkOrderItem(updatemsg.update);
                            // 工单信息变更
                            YlT0NqptDM4.UpdateToList(updatemsg.update);
                        }
                    }
                }

                if (YlT0NqptDM4.IsHandleCreated && !YlT0NqptDM4.IsDisposed)
                {
                    YlT0NqptDM4.BeginInvoke(new System.Action(() =>
                    {
                        if (issuccess)
                        {
                            // This script goes through this.mkmElUpvJdmA, not straight to named
                            // frames. The payload is the whole update message, and dates are
                            // formatted by Consts.DateTimeConverter.
                            this.mkmElUpvJdmA(string.Format("jaltaZo.onWorkOrderDetailSuccess && jaltaZo.onWorkOrderDetailSuccess({0});", JsonConvert.SerializeObject(updatemsg, Formatting.None, Consts.DateTimeConverter)));
                        }
                        else
                        {
                            // The same fixed timeout message is sent whatever the cause, whether
                            // the reply was empty, state was true or the message was null.
                            this.mkmElUpvJdmA(string.Format("jaltaZo.onWorkOrderDetailFail && jaltaZo.onWorkOrderDetailFail({0});", JsonConvert.SerializeObject(new { msg = "获取工单信息超时" }, Formatting.None, Consts.DateTimeConverter)));
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取工单信息发生错误。" + ex.ToString());
            }
        }
    }
}
