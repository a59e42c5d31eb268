using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Web;
using System.Net.Sockets;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Consts;
using Net.HtmlUI;
using WCClient.Forms.UserControls;
using System.Management;
using WCClient.Code.WXApi;
using WCClient.Code.WXApi.Models;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Resources;
using WCClient.Code.WXApi.Models.WCConversation;
using WCClient.Code.WXApi.Models.WCContact;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 初始化受信控件
        /// </summary>
        public void InitDialogue()
        {
            Invoke(new Action(() =>
            {
                #region 对话
                LoadLeftTagContent();
                julq();

                #endregion
            }));
        }
        /// <summary>
        /// 初始化右侧标签面板内容
        /// </summary>
        public void InitRightTabContent()
        {
            Invoke(new Action(() =>
            {
                try
                {
                    JObject joVisitor = new JObject();
                    joVisitor["visitorId"] = AppGlobal.ProcGlobal.visitorid;
                    #region 客户资料
                    InitCompContent();
                    //访客信息/wcagent_getVisitorInfo
                    string responseContent_info = SynchConsts.iMatrix_HttpRequest("wcagent_getVisitorInfo", joVisitor);
                    JObject jo_info = WeChat_JsonOrJP(responseContent_info) as JObject;
                    if (jo_info != null && (jo_info[SynchConsts.Dat] is JObject || jo_info[SynchConsts.Dat] is JArray))
                    {
                        UserControls.VisitorInfoUI visitorinfo = html.GetNativeUI("visitor") as UserControls.VisitorInfoUI;
                        if (visitorinfo != null)
                        {

                            string vsinfo_str = jo_info[SynchConsts.Dat].ToString().Replace("\"", "'");
                            visitorinfo.AddVisitorInfo(vsinfo_str);
                            SettingCacheManager.WeChat_VisitorInfo = vsinfo_str;

                        }
                        else
                        {
                            html.BuildNativeUI("visitor");
                            visitorinfo = new UserControls.VisitorInfoUI();
                            visitorinfo.wUI = this;
                            visitorinfo.BindVisitorInfoControl(this);
                            html.BuildNativeUI("visitor", visitorinfo);

                            string vsinfo_str = jo_info[SynchConsts.Dat].ToString().Replace("\"", "'");
                            visitorinfo.AddVisitorInfo(vsinfo_str);
                            SettingCacheManager.WeChat_VisitorInfo = vsinfo_str;
                        }
                    }
                    //访客历史记录/wcagent_getVisitorHistory
                    string responseContent_his = SynchConsts.iMatrix_HttpRequest("wcagent_getVisitorHistory", joVisitor);
                    JObject jo_his = WeChat_JsonOrJP(responseContent_his) as JObject;
                    if (jo_his != null && (jo_his[SynchConsts.Dat] is JObject || jo_his[SynchConsts.Dat] is JArray))
                    {
                        UserControls.VisitorInfoUI visitorinfo = html.GetNativeUI("visitor") as UserControls.VisitorInfoUI;
                        if (visitorinfo != null)
                        {

                            visitorinfo.BindVisitorHistoryControl(jo_his[SynchConsts.Dat], this);

                        }
                    }
                    if (!iMatrix_or_Wechat)
                    {
                        //分组
                        JObject joTag = new JObject();
                        joTag["fromWxId"] = UserControls.UCSessionListCtrl_VerticalScroll.CurrentSelected;
                        string responseContent_tag = SynchConsts.iMatrix_HttpRequest("wcagent_getTagByUser", joTag);
                        JObject jo_tag = WeChat_JsonOrJP(responseContent_tag) as JObject;
                        if (jo_tag != null && jo_tag[SynchConsts.Dat] is JArray)
                        {
                            string tagstr = jo_tag[SynchConsts.Dat].ToString().Replace("\"", "'");
                            LoadSectionTabGroupCount(tagstr);
                        }
                    }
                    #endregion
                    //个人便签
                    UpdateNoteList();
                    //工单
                    UpdateWorkOrders(AppGlobal.ProcGlobal.visitorid);
                    //知识库回复列表
                    GetKnowledgeHistory(AppGlobal.CurrentSelected);
                }
                catch (Exception ex)
                {
                    ShowMessageToLog((string)ChromeUI.Languages.Resx.GetResValue(@"error", null, @"TitleLog512") + ex.ToString());
                }

            }));
        }


        /// <summary>
        /// 更新工单信息
        /// </summary>
        /// <param name="visitorid"></param>
        public void UpdateWorkOrders(string visitorid)
        {
            try
            {
                if (!string.IsNullOrEmpty(visitorid) && string.Compare(visitorid, AppGlobal.CurrentSelected) == 0)
                {
                    Invoke(new Action(() =>
                    {
                        CharmNetServerTickets item = null;
                        if (PrivateLocalCacheManager.TicketEntities.ContainsKey(visitorid))
                        {
                            item = PrivateLocalCacheManager.TicketEntities[visitorid];
                        }

                        if (item == null)
                        {
                            rightPanelBrowser.ExecuteJavascript(@"UpdateWorkOrderCount('0');");
                        }
                        else
                        {
                            if (item.FromWxId == UserControls.UCSessionListCtrl_VerticalScroll.CurrentSelected)
                            {
                                item.HasUpdate = false;
                            }
                            rightPanelBrowser.ExecuteJavascript(string.Format(@"UpdateWorkOrderCount('{0}');", item.TotalCount));
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                ShowMessageToLog((string)ChromeUI.Languages.Resx.GetResValue(@"error", null, @"TitleLog633") + ex.ToString());
            }
        }
        private void btnSetScreenshot_Click(object sender, EventArgs e)
        {
            try
            {
                ShowScreenshotSetting();
                RefreshScreenshotSetting();
            }
            catch (Exception ex)
            {
                ShowMessageToLog((string)ChromeUI.Languages.Resx.GetResValue(@"error", null, @"TitleLog655") + ex.ToString());
            }
        }

        /// <summary>
        /// 打开截图设置窗体
        /// </summary>
        private void ShowScreenshotSetting()
        {
            Invoke(new Action(() =>
            {
                SettingForm_Wechat_NoOCR setscfrm = new SettingForm_Wechat_NoOCR();
                setscfrm.ShowInTaskbar = true;
                setscfrm.ShowDialog(this);
            }));
        }

        /// <summary>
        /// 应用截图设置
        /// </summary>
        private void RefreshScreenshotSetting()
        {
            Invoke(new Action(ApplyScreenshotSetting));
        }

        /// <summary>
        /// 切换按钮状态
        /// </summary>
        private void picToggle_Click(object sender, EventArgs e)
        {
            try
            {
                if (!IsToggleLocked())
                {
                    int state = Convert.ToInt32(picToggle.Tag);
                    if (state > 0)
                    {
                        if (state == 1)
                        {
                            picToggle.Image = Resources.toggle_on;
                            picToggle.Tag = 2;
                        }
                        else
                        {
                            picToggle.Tag = 1;
                            picToggle.Image = Resources.toggle_off;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageToLog((string)ChromeUI.Languages.Resx.GetResValue(@"error", null, @"TitleLog733") + ex.ToString());
            }
        }

        private void frmMain_Deactivate(object sender, EventArgs e)
        {
            SetActiveState(false);
        }

        private void frmMain_Activated(object sender, EventArgs e)
        {
            try
            {
                if (this.Visible)
                {
                    SetActiveState(true);
                }
            }
            catch (Exception ex)
            {
                ShowMessageToLog((string)ChromeUI.Languages.Resx.GetResValue(@"error", null, @"TitleLog758") + ex.ToString());
            }
        }

        /// <summary>
        /// 窗体大小改变触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void frmMain_SizeChanged(object sender, EventArgs e)
        {
            if (this.WindowState != FormWindowState.Minimized)
            {
                lastWindowState = this.WindowState;
            }
        }


        /// <summary>
        /// 报文完善
        /// </summary>
        /// <param name="sessionItem"></param>
        /// <param name="requestPerfects"></param>
        private void RequestPerfect(WCClient.Code.Models.SessionItem sessionItem, ref JObject requestPerfects)
        {
            string token_response = string.Empty;
            WCClient.Code.Models.TokenItem token_response_items = null;
            JObject jo_requestPerfect = null;
            WCClient.Code.Models.UserTag usertag = null;

            requestPerfects["bottomTags"] = null;
            usertag = SettingCacheManager.GetCacheModel<WCClient.Code.Models.UserTag>("WeChat_getTagUsers_" + sessionItem.ChatType + "_", "");
            if (usertag != null)
            {
                requestPerfects["bottomTags"] = usertag.wx_user_list == null ? null : JToken.FromObject(JsonConvert.DeserializeObject(usertag.wx_user_list));
                return;
            }

            if (sessionItem.ItemType != SessionItemType.OfficialAccount && sessionItem.ItemType != SessionItemType.MiniProgram)
            {
                return;
            }

            token_response = string.Empty;
            token_response_items = SettingCacheManager.GetMPAccessToken(true);
            if (token_response_items == null)
            {
                return;
            }

            jo_requestPerfect = new JObject();
            jo_requestPerfect["access_token"] = token_response_items.access_token.ToString();
            jo_requestPerfect["tagname"] = sessionItem.ChatType;
            if (sessionItem.ItemType == SessionItemType.OfficialAccount)
            {
                token_response = SynchCommonData.WeChat_Token_HttpRequest("storefile1", jo_requestPerfect, "");
            }
            else if (sessionItem.ItemType == SessionItemType.MiniProgram)
            {
                token_response = SynchCommonData.WeChatProgramClientHttpRequest("ext/get_tag", jo_requestPerfect, "");
            }

            if (!string.IsNullOrEmpty(token_response))
            {
                JObject jo_tag = JsonConvert.DeserializeObject(token_response) as JObject;
                if (jo_tag == null)
                {
                    return;
                }

                if ((bool)jo_tag["error"])
                {
                    //token失效时清除缓存
                    if (jo_tag["errcode"].ToString() == "invalid_token")
                    {
                        SettingCacheManager.RemoveMPAccessToken();
                    }
                    return;
                }

                usertag = new WCClient.Code.Models.UserTag();
                usertag.ChatType = sessionItem.ChatType;
                usertag.wx_user_list = JsonConvert.SerializeObject(jo_tag["data"], Newtonsoft.Json.Formatting.None, new JsonConverter[] { WCClient.Code.Consts.DateTimeConverter });
                SettingCacheManager.AddCacheModel<WCClient.Code.Models.UserTag>(usertag);
                requestPerfects["bottomTags"] = jo_tag["data"] == null ? null : JToken.FromObject(jo_tag["data"]);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
