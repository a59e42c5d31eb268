/*
 * Backs a settings page hosted in an HTML form: the constructor loads the page, and the public
 * methods read and write settings rows, list operator ids, and manage account bindings through
 * DbHelper, TelsaRenUserBinding and WeChatCodeManage. Most methods return a string of "queryRlt:"
 * followed by JSON, or an empty string when there is nothing to report. Settings are read and
 * written under Config.Instance.ParamGroupId, and UpdateSettings reloads Config after writing so
 * later reads see the new values. ParamsToJObject turns parallel lists of setting names and values
 * into one nested JObject.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ChromeUI;
using Newtonsoft.Json.Linq;
using Chromium.Event;
using System.Data;
using WCClient.Utils;

using System.Collections.Generic;

using WCClient.Code.Db;
using Newtonsoft.Json;
using WCClient.Code.Models;
using WCClient.Code.Utils;
using WCClient.Code.Web;
using WCClient.Code.Models.Params;

namespace WCClient.Forms
{
    public class frmSetting : Net.HtmlUI.HtmlUIForm

    {
        private System.ComponentModel.IContainer components;

        public frmSetting()
        {
            InitializeComponent();

            // The page address is the runtime type name, so a subclass would load a page under its
            // own name.
            UrlAddr = this.GetType().Name;

            // Init gets the address before loadHtml runs, and the LoadEnd and Closing handlers are
            // attached only after the page load starts.
            Init(UrlAddr);
            this.loadHtml(new string[] { });

            CfrBrowser.LoadEnd += CfrBrowser_LoadEnd;
            Closing += frmSetting_Closing;
            // With KeyPreview set, the form sees key events before its child controls do.
            KeyPreview = true;
        }

        private void CfrBrowser_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {

        }
        private void frmSetting_Closing(object sender, EventArgs e)
        {
        }

        
        /// <summary>
        /// Fills in each param's value from the settings store and returns the whole list as
        /// "queryRlt:" plus a JSON array. A null list returns the error text with no prefix. An
        /// exception is only written to the console, so the caller gets an empty string.
        /// </summary>
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            string rlt = "";
            if (parms == null)
            {
                rlt = "参数错误";
                return rlt;
            }
            else
            {
                try
                {
                    int cnt = parms.Count;
                    string groupNames = "";
                    var query = parms.Where(param => param.groupName != null && param.groupName != "");
                    var list = query.ToList();

                    if (list != null)
                    {
                        foreach (SettingParam param in list)
                        {
                            groupNames = String.Format("{0}&&{1}", groupNames, param.groupName);
                        }
                    }
                    List<SettingParam> results = new List<SettingParam>();
                    foreach (SettingParam param in parms)
                    {
                        string value = DbHelper.GetSetting(param.key,param.chineseKey,Config.Instance.ParamGroupId);
                        // A null result from the store means no stored row, so the value the
                        // caller sent is kept as the default.
                        param.value = value == null ? param.value : value;
                        results.Add(param);
                    }
                    rlt = "queryRlt:" + JsonConvert.SerializeObject(results);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return rlt;
        }

        /// <summary>
        /// Each element's ToString must be JSON for one SettingParam. For an empty list, rlt stays
        /// "" and the method returns queryRlt:"" (the serialized empty string). A null list still
        /// gets the prefix, with the error text serialized as a JSON string.
        /// </summary>
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            
            string rlt = "";
            if (parms == null)
            {
                rlt = "参数错误";
            }
            else
            {
                try
                {
                    int cnt = parms.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        SettingParam param = JsonConvert.DeserializeObject<SettingParam>(parms[i].ToString());

                        // A null value is stored as an empty string. If a later element throws,
                        // rows already written stay written and the Config reload below is
                        // skipped.
                        DbHelper.SetSetting(param.key, param.value ?? "", param.chineseKey,Config.Instance.ParamGroupId);

                            rlt = "更新参数成功";
                    }
                    // Runs once, after all rows are written, so Config picks up the whole batch at
                    // once.
                    Config.Instance.Reload();
                }
                catch (Exception ex)
                {
                    rlt = "发生异常";
                    Console.WriteLine("错误信息：" + ex.ToString());
                }
            }
            rlt = "queryRlt:" + JsonConvert.SerializeObject(rlt);
            return rlt;
        }

        public string GetAllotOperatorList()
        {
            // Selects only the alloc_operator ids that also appear as operatorId in zl_filter, as
            // a column named value.
            DataSet set = DbHelper.ExecuteQuery(String.Format("select id as value from `alloc_operator` where id in (select operatorId from zl_filter) "));
            if (set != null && set.Tables.Count > 0 && set.Tables[0].Rows.Count > 0)
            {
                string rlt = JsonConvert.SerializeObject(set.Tables[0]);
                return "queryRlt:" + rlt;
            }
            else
            {
                // An empty string, rather than an empty JSON array, signals that there are no rows
                // or no result set.
                return "";
            }
        }

        /// <summary>
        /// Does the same lookup as one step of GetSettings. The passed object is changed in place
        /// and also returned.
        /// </summary>
        public SettingParam GetParam(SettingParam param)
        {


                string value = DbHelper.GetSetting(param.key, param.chineseKey,Config.Instance.ParamGroupId);
                param.value = value == null ? param.value : value;
                return param;
        }

        /// <summary>
        /// pnames and pvalues are matched by index, so pvalues must be at least as long as pnames.
        /// JObject.Add throws if two params produce the same property name. Example: for pnames [a,
        /// quotas with subFields, b], the result is a = pvalues[0].value, "400" = pvalues[1].value,
        /// quotasList = the recursion over the subFields as a JSON string, and b =
        /// pvalues[2].value.
        /// </summary>
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            JObject obj = new JObject();
            int i = 0;
            foreach (SettingParam param in pnames)
            {

                if (param.key == "maskTypes")
                {


                    // maskTypes takes its value from pnames rather than pvalues, runs it through
                    // switchMaskTypes, and stores the result as a JSON string, not as a nested
                    // token.
                    obj.Add(new JProperty(param.key, JsonConvert.SerializeObject(switchMaskTypes(param.value))));
                }
                else
                {
                    if (param.subFields == null || param.subFields.Count <= 0)
                    {
                        if (param.key == "softwareVersions")
                        {
                            i++;
                            // softwareVersions adds no property, but its value slot is still
                            // consumed.
                            continue;
                        }
                        else
                        {
                            obj.Add(new JProperty(param.key, pvalues[i].value));
                        }

                    }
                    else
                    {
                        if (param.key == "quotas")
                        {
                            // quotas is written under the fixed name "400", while its nested list
                            // below still uses "quotasList".
                            obj.Add(new JProperty("400", pvalues[i].value));
                        }
                        else
                        {
                            obj.Add(new JProperty(param.key, pvalues[i].value));
                        }
                        // The recursion reads pvalues[i].subFields, so a value entry whose
                        // subFields is null makes that call fail on its first indexed read.
                        var sub = ParamsToJObject(param.subFields, pvalues[i].subFields);
                        // Copies this entry's subFields onto later value entries that have none,
                        // so those params recurse over the same values as this one.
                        for (int j = i + 1; j < pnames.Count; j++)
                        {
                            if (pvalues[j].subFields == null)
                                pvalues[j].subFields = pvalues[i].subFields;
                        }
                        // The nested object is stored as a serialized string under key plus
                        // "List".
                        obj.Add(new JProperty(param.key + "List", JsonConvert.SerializeObject(sub)));

                    }
                }
                // i advances at the end of the loop body, and also before the "softwareVersions"
                // continue, so later params read the value at their own index.
                i++;
            }
            return obj;
        }
        /// <summary>
        /// 绑定云平台账号
        /// </summary>
        /// <param name="obj">登录页返回的信息</param>
        public string BindTelsaRen(JObject obj)
        {
            string rlt = string.Empty;
            try
            {
                Config cfg = Config.Instance;
                TelsaRenUserBinding.DeleteUnSuccessBind(cfg.UserId);
                TelsaRenUserBinding.BindAccount(DbHelper.connectionStr, new TelsaRenUserBinding() { TelsaRenAccount = obj.GetStrValue("Body.AuthData.UserID") }, cfg.UserId);
                rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 1, msg = "绑定成功" });
            }
            catch(Exception ex)
            {
                LogHelper.Instance.Error("绑定云平台", ex);
                rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 0, msg = "绑定异常" });
            }
            return rlt;
        }
        /// <summary>
        /// 解绑云平台账号
        /// </summary>
        public string CancelBindTelsaRen(JObject obj)
        {
            string rlt = string.Empty;
            try
            {
                TelsaRenUserBinding.UnbindAccount(DbHelper.connectionStr, new TelsaRenUserBinding() { WeChatAccount = obj.GetStrValue("WeChatAccount"), TelsaRenAccount = obj.GetStrValue("TelsaRenAccount") });
                rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 1, msg = "解绑成功" });
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error("解绑云平台", ex);
                rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 0, msg = "解绑异常" });
            }
            return rlt;
        }
        /// <summary>
        /// 载入云平台绑定
        /// </summary>
        public string LoadTelsaRenBind()
        {
            string rlt = string.Empty;
            try
            {
                Config cfg = Config.Instance;
                if (cfg.DebugToken == cfg.AuthorizedCode)
                {
                    var wccodelist = new WeChatCodeManage().GetWechatCodeForMYList(DbHelper.connectionStr);
                    rlt = "queryRlt:" + JsonConvert.SerializeObject(wccodelist);
                }
                else
                {
                    var bindlist = TelsaRenUserBinding.QueryList(DbHelper.connectionStr, cfg.UserId);
                    rlt = "queryRlt:" + JsonConvert.SerializeObject(new
                    {
                        list = bindlist.Select(s => new
                        {
                            TelsaRenUserId = s.TelsaRenAccount,
                            WeChatAccount = s.WeChatAccount,
                            BindTime = s.DateTime
                        }).ToList()
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error("载入解绑云平台", ex);
                // On failure the page receives a code 0 object instead of either list shape.
                rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 0, msg = "云平台绑定列表载入异常" });
            }

            return rlt;
        }

        /// <summary>
        /// 云平台手机注册替代应用绑定
        /// </summary>
        public string TelsaRenBindAdd(JObject obj)
        {
            string rlt = string.Empty;
            try
            {
                Config cfg = Config.Instance;
                var wxCodeBindings = new WeChatCodeManage.WeChatCodeBindings();
                wxCodeBindings.bindtime = DateTime.Now;
                wxCodeBindings.wx_code = obj.GetStrValue("WeChatAccount");
                wxCodeBindings.wy_code = obj.GetStrValue("TelsaRenAccount");
                WeChatCodeManage wechatCode = new WeChatCodeManage();
                string ret = wechatCode.AddWechatCodeBindings(wxCodeBindings, DbHelper.connectionStr);
                if (ret == "success")
                {
                    rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 1, msg = "绑定成功" });
                }
                else
                {
                    rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 0, msg = "存储绑定关系异常" });
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error("云平台手机注册替代应用绑定", ex);
                rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 0, msg = "绑定异常" });
            }
            return rlt;
        }

        /// <summary>
        /// 云平台手机注册替代应用解绑
        /// </summary>
        public string TelsaRenBindCancel(JObject obj)
        {
            string rlt = string.Empty;
            try
            {
                Config cfg = Config.Instance;
                var wxCodeBindings = new WeChatCodeManage.WeChatCodeBindings();
                wxCodeBindings.bindtime = DateTime.Now;
                wxCodeBindings.wx_code = obj.GetStrValue("WeChatAccount");
                wxCodeBindings.wy_code = obj.GetStrValue("TelsaRenAccount");
                WeChatCodeManage wechatCode = new WeChatCodeManage();
                string ret = wechatCode.DeleteWechatCodeBindings(wxCodeBindings, DbHelper.connectionStr);
                if (ret == "success")
                {
                    rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 1, msg = "绑定解绑" });
                }
                else
                {
                    rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 0, msg = "存储绑定关系异常" });
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error("云平台手机注册替代应用解绑", ex);
                rlt = "queryRlt:" + JsonConvert.SerializeObject(new { code = 0, msg = "解绑异常" });
            }
            return rlt;
        }

        /// <summary>
        /// Follows the standard designer pattern: the component container is disposed only on an
        /// explicit dispose, then the base form cleans up.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates only the component container that Dispose releases. The page content comes from
        /// loadHtml in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
