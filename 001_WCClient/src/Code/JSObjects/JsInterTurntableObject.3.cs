/*
 * Answers calls from the embedded Chromium page for the turntable screen. Each handler reads the
 * argument the page passed, which is JSON or a plain string. It then does its work: picking a
 * file, starting a query, gathering settings or storing a callback name. It replies by running a
 * script that calls a page function named in the request or fixed in code. Slow work runs on a
 * thread-pool thread through Action.BeginInvoke. OperateLocationTurntable builds its script from
 * FrmMain.LocationCallback, so HandleGetLocationParam must have stored that name first.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterTurntableObject : JSObject
    {
        /// <summary>
        /// The first argument must be JSON whose "success" field names a page function. It returns
        /// silently when that field is missing or empty, or when the dialog is cancelled. An
        /// oversized file triggers callback(message,1), and any other file triggers
        /// callback(path,'suc').
        /// </summary>
        void HandleinitTurntableStart(object sender, CfrV8HandlerExecuteEventArgs e)
        {

            try
            {
                string filename = string.Empty;
                string successCallBack;

                // e.Arguments[0] is read without a length check, so a call with no argument throws
                // here and ends in the catch log.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (data == null || data["success"] == null)
                {
                    return;
                }

                successCallBack = CheckData.Check_String(data["success"]);
                if (string.IsNullOrEmpty(successCallBack))
                {
                    return;
                }

                System.Windows.Forms.OpenFileDialog choofdlog = new System.Windows.Forms.OpenFileDialog();
                choofdlog.Filter = @"excel文件(*.xls)|*.xls";

                if (choofdlog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                filename = choofdlog.FileName;

                var fileInfo = new System.IO.FileInfo(filename);
                // The limit is Config.Pic_Size_Max in bytes, as FileInfo.Length reports it.
                bool isChoose = fileInfo.Length > Config.Pic_Size_Max;

                if (isChoose)
                {
                    this.FrmMain.Chromium.ExecuteScriptAsync(string.Format(@"{0}('{1}',1)", successCallBack, "文件大小已经超过1MB"));

                    return;
                }

                Action action = () =>
                {
                    // The path goes through JsonConvert, so backslashes and quotes in it become a
                    // valid JavaScript string literal. The callback name is inserted as given.
                    this.FrmMain.Chromium.ExecuteScriptAsync(string.Format(@"{0}({1},'suc')", successCallBack, JsonConvert.SerializeObject(filename)));

                };
                // BeginInvoke runs the script call on a thread-pool thread, and EndInvoke is never
                // called.
                action.BeginInvoke(null, null);

            }
            catch (Exception err)
            {
                LogHelper.Log("等待中" + Environment.NewLine + err.ToString());
            }


        }


        /// <summary>
        /// The page, num, name, sort and status fields are copied into PageData together with
        /// FrmMain. QueryTurntableData then runs in the background and can reach the form with its
        /// results. Nothing happens when there is no argument or the JSON parses to null.
        /// </summary>
        void HandleQueryTurntableData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    PageData param = new PageData();
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    param.page = CheckData.Check_Int(data["page"]);
                    param.num = CheckData.Check_Int(data["num"]);
                    param.name = CheckData.Check_String(data["name"]);
                    param.sort = CheckData.Check_String(data["sort"]);


                    param.status = CheckData.Check_String((data["status"]));

                    param.FrmMain = this.FrmMain;
                    Action action = () => { this.QueryTurntableData(param); };
                    action.BeginInvoke(null, null);
                }
            }
            catch (Exception err)
            {
                LogHelper.Log("获取已挂桌" + Environment.NewLine + err.ToString());
            }

        }

        /// <summary>
        /// Builds one JSON object from Config values and cached session data, then passes it to
        /// commentInfoCallBack with 'suc'. Numeric or enum settings are sent as strings through
        /// ToString().
        /// </summary>
        void HandleCommentInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject item = new JObject();
                item["WeChatHost"] = Config.WeChatHost;
                item["IPlatformHost"] = Config.IPlatformHost;
                item["MPHost"] = Config.MPHost;
                item["email"] = Config.Email;
                item["GroupID"] = Config.GroupID;
                item["IPlatformModule"] = Config.IPlatformModule.ToString();
                item["ServerURL"] = Config.ServerURL;
                item["AccountPermission"] = Config.AccountPermission.ToString();

                item["AccountID"] = Config.AccountID;

                item["Avatar"] = Config.Avatar;
                item["RoleName"] = Config.RoleName;

                item["OperatorID"] = Config.OperatorID;
                item["OperatorName"] = Config.OperatorName;

                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("Iplatform_OperatorRole_" + Config.RoleID, "");
                // The role is cached under "Iplatform_OperatorRole_" plus RoleID. With no cached
                // role, RoleType becomes an empty string instead of being left out.
                item["RoleType"] = role == null ? "" : role.RoleType.ToString();

                List<SimpleOperatorItem> cacheOperators = OperatorCacheManager.GetOperators();
                item["Operators"] = cacheOperators == null ? null : JArray.FromObject(cacheOperators);

                // IPAccount is added only when set, so the page must treat that key as optional.
                if (this.FrmMain.IPAccount != null)
                {
                    item["IPAccount"] = JObject.FromObject(this.FrmMain.IPAccount);
                }

                this.FrmMain.Chromium.ExecuteScriptAsync(string.Format(@"commentInfoCallBack({0},'{1}')", JsonConvert.SerializeObject(item, Formatting.None), "suc"));
            }
            catch (Exception err)
            {
                LogHelper.Log("信息" + Environment.NewLine + err.ToString());
            }
        }


        /// <summary>
        /// Stores the name of the page function that OperateLocationTurntable later calls. With no
        /// argument, the earlier stored name stays in place.
        /// </summary>
        void HandleGetLocationParam(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                string callback = null;
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                callback = CheckData.Check_String(e.Arguments[0]);

                this.FrmMain.LocationCallback = callback;

            }
            catch (Exception err)
            {
                LogHelper.Log("号位模式设置更新" + Environment.NewLine + err.ToString());
            }
        }


        /// <summary>
        /// Returns "Token获取失败" without sending a request when no token is available. Callers
        /// compare the result with that literal. DateTime.Now.Ticks gives each request URL a
        /// different query string.
        /// </summary>
        private string GetIp(string action, Dictionary<string, string> dict, string type = "")
        {
            TokenItem item = SettingCacheManager.GetIPlatformAccessToken(true);

            if (item == null) return "Token获取失败";


            string url = "http://" + Config.IPlatformHost + "?account=" + Config.AccountID + "&" + DateTime.Now.Ticks + "&platformCode=iPlatform4.0_WebApi&token=" + item.token; ;

            return RequestCommon.HttpGet(url, action, dict, type);
        }

        /// <summary>
        /// Fetches GetShareIPList and sends the result to the stored LocationCallback on the UI
        /// thread.
        /// </summary>
        void OperateLocationTurntable()
        {
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();

                string data = this.GetIp("GetShareIPList", dict, "");

                bool success = false;
                JObject jData = null;

                // It counts as a success only when the reply is neither failure literal and its
                // IsError field is false.
                if (string.Compare("请求失败", data) != 0 && string.Compare("Token获取失败", data) != 0)
                {
                    jData = JsonConvert.DeserializeObject(data) as JObject;
                    success = !CheckData.Check_Bool(jData["IsError"]);
                }

                // Control.Invoke throws on a form that has no handle or is disposed, so the reply
                // is dropped in that case.
                if (!this.FrmMain.IsHandleCreated || this.FrmMain.IsDisposed)
                {
                    return;
                }

                this.FrmMain.Invoke(new Action(() =>
                {
                    // The callback receives either compact JSON or the empty string literal '', so
                    // the page can tell a failure by the empty value.
                    WinForm.ExecuteScript(this.FrmMain, string.Format(@"{0}({1})", this.FrmMain.LocationCallback, success ? jData.ToString(Formatting.None) : "''"));
                }));
            }
            catch (Exception err)
            {
                LogHelper.Log("获取已挂桌" + Environment.NewLine + err.ToString());
            }
        }

        /// <summary>
        /// Shows the fixed size-limit message through mainObject.showTip, using the same
        /// (message,1) form as the oversized-file reply.
        /// </summary>
        void ShowTurntableTip()
        {
            this.FrmMain.Chromium.ExecuteScriptAsync(string.Format(@"{0}('{1}',1)", "mainObject.showTip", "文件大小已经超过1MB"));
        }


    }
}
