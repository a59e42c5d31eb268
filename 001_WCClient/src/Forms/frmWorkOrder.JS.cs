/*
 * Collects the page's startup data on a background thread after the main frame loads and hands it
 * to the page's setupPageData function. It gathers the operator's profile and URLs from Config,
 * the role's permission string, the work order type and category dictionaries, operator groups and
 * operators from the caches, customer field settings and Selected into one JSON object. It then
 * moves to the UI thread to serialize the object and run the script.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.Remote.Event;

using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    public partial class frmWorkOrder : WinFormium
    {
        #region 头像, 数据, 栏目, 等等
        private void ___loadviewdata()
        {
            try
            {

                #region 用户信息
                // Each key added here becomes a property name in the JSON passed to setupPageData.
                JObject data = new JObject();
                data.Add("id", Config.OperatorID);
                data.Add("avatar", Config.Avatar);
                data.Add("accountid", Config.AccountID);
                data.Add("f", Config.OperatorName);
                data.Add("groupid", Config.GroupID);
                data.Add("server", Config.ServerURL);
                data.Add("host", Config.MPHost);
                data.Add("upload", Config.UploadURL);
                data.Add("face", Config.FaceURL);
                data.Add("avatar_host", Config.AvatarURL);

                //当前客服的权限
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID + "", "");
                // The role is looked up by RoleID as a string key; if none is cached, "role" is an
                // empty string rather than null.
                data.Add("role", role == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(role.permission));

                //点击客服名称打开时使用的host
                data.Add("weixinHost", Config.WeChatHost);
                

                #region 获取下拉字典填充列表选择框
                // Cache keys are the enum member names as strings; a list that is not cached
                // becomes a JSON null in the payload below.
                List<DictionaryItem> dicsources = SettingCacheManager.GetCacheList<DictionaryItem>(WeChatDataType.工单类型 + "", "");

                List<DictionaryItem> diccategories = SettingCacheManager.GetCacheList<DictionaryItem>(WeChatDataType.工单类别 + "", "");

                List<OperatorGroupItem> deplist = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");

                List<SimpleOperatorItem> simplelist = OperatorCacheManager.GetOperators();

                data.Add("sources", dicsources == null ? (JToken)null : JToken.FromObject(dicsources));
                data.Add("categories", diccategories == null ? (JToken)null : JToken.FromObject(diccategories));
                data.Add("departments", deplist == null ? (JToken)null : JToken.FromObject(deplist));
                data.Add("operators", simplelist == null ? (JToken)null : JToken.FromObject(simplelist));
                #endregion

                data.Add("customerfields", Config.CustomerVisibleFields);
                data.Add("customerfields_names", Config.CustomerFieldsName);
                data.Add("send_short_cut", (JToken)Config.UserSetting.SendShortCut);
                data.Add("selected", Selected);


                #endregion

                // The form is checked first, so nothing is invoked on a closed or handle-less
                // form.
                if (this.IsDisposed || !this.IsHandleCreated) return;
                this.BeginInvoke(new Action(() =>
                {
                    // Unlike LoadOne, no DateTimeConverter is used here, and the script runs
                    // through ExecuteJavascript instead of the frame named "main".
                    string json = JsonConvert.SerializeObject(data, Formatting.None);
                    this.ExecuteJavascript("setupPageData(" + JsonConvert.ToString(json, '\'') + ");");
                }));
            }
            catch (Exception err)
            {
                WCClient.Code.Common.LogHelper.Log("-----" + err.ToString());
            }
        }
        #endregion
    }
}
