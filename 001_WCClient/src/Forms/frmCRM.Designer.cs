using System;
using System.Collections.Generic;
using System.Linq;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    partial class frmCRM
    {
        #region === 浏览器事件 ===
        #region --> 网页加载结束事件
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject jObject = new JObject();
                jObject.Add(LookupText(3814), AppContext.AppSettings.AppTitle);
                jObject.Add("OperatorID", Config.OperatorID);
                jObject.Add("OperatorName", Config.OperatorName);
                jObject.Add("ServerURL", Config.ServerURL);
                jObject.Add("MPHost", Config.MPHost);
                jObject.Add("WeChatHost", Config.WeChatHost);
                jObject.Add("AccountID", Config.AccountID);
                jObject.Add("GroupID", Config.GroupID);
                jObject.Add("UploadURL", Config.UploadURL);
                jObject.Add("Avatar", Config.Avatar);
                jObject.Add("FaceURL", Config.FaceURL);
                jObject.Add("AvatarURL", Config.AvatarURL);
                jObject.Add("CustomerFieldsName", Config.CustomerFieldsName);
                RoleItem roleItem = OperatorCacheManager.GetCacheModel<RoleItem>("RoleID" + Config.RoleID, "");

                jObject.Add("RoleName", (roleItem == null) ? "" : PermissionHelper.GetOperatorPermissionString(roleItem.permission));
                jObject.Add("CustomerVisibleFields", Config.CustomerVisibleFields);
                List<DictionaryItem> cacheList = SettingCacheManager.GetCacheList<DictionaryItem>("DateType" + 4, "");
                jObject.Add("CustomerTypeList", JToken.FromObject(cacheList));
                this.ExecuteJavascript(string.Concat(new string[]
                {
                    "setServerData",
                    "(",
                    jObject.ToString(Formatting.None),
                    ",'",
                    "api",
                    "')"
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM/frm_Load异常" + ex.ToString());
            }
        }
        #endregion
        #endregion
    }
}
