using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Controls;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 编辑访客黑名单
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EditVisitorBlack(string visitorid, int expirekind = 1)
        {
            try
            {
                bool isempty = false;
                var session = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat(CacheConfig.SessionItemCacheKey, visitorid, CacheConfig.CacheFileExt), "");
                isempty = session == null;
                if (!isempty) ((Action)(() => { SessionHelper.SetVisitorBlack(this, visitorid, expirekind); })).BeginInvoke(null, null);
                else return;
            }
            catch (Exception ex)
            {
                LogHelper.SaveErrorLog("方法ShowWorkOrder出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// 格式化数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FormatWeChatData(SessionItem session, ref JObject cipherdata)
        {
            UserTag user = null;
            cipherdata[FormControlName.chatwechatmobile] = null;
            user = SettingCacheManager.GetCacheModel<UserTag>(CacheConfig.UserTagCacheKey + session.visitorid + CacheConfig.CacheFileExt, "");
            if (user != null)
            {
                cipherdata[FormControlName.chatwechatmobile] = user.data == null ? null : JToken.FromObject(JsonConvert.DeserializeObject(user.data));
                return;
            }
            if (session.clienttype != (int)EnumClientType.WeChat && session.clienttype != (int)EnumClientType.WeChatProgram)
                return;

            string result = string.Empty;
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
                return;

            JObject obj = new JObject();
            obj.Add("token", token.access_token.ToString());
            obj.Add("visitorid", session.visitorid);
            if (session.clienttype == (int)EnumClientType.WeChat)
            {
                result = SynchCommonData.WeChat_Token_HttpRequest("/token/visitor_info", obj, "");
            }
            else if (session.clienttype == (int)EnumClientType.WeChatProgram)
            {
                result = SynchCommonData.WeChatProgramClientHttpRequest("/token/visitor_info", obj, "");
            }
            if (string.IsNullOrEmpty(result))
                return;
            JObject jobj = JsonConvert.DeserializeObject(result) as JObject;
            if (jobj == null)
                return;
            if (Convert.ToBoolean(jobj["error"]))
            {
                if (jobj[CacheConfig.StatusCode].ToString() == "200")
                    SettingCacheManager.ClearMPAccessToken();
                return;
            }

            user = new UserTag();
            user.visitorid = session.visitorid;
            user.data = JsonConvert.SerializeObject(jobj[CacheConfig.Data], Formatting.None, new JsonConverter[] { Consts.DateTimeConverter });
            SettingCacheManager.AddCacheModel<UserTag>(user);
            cipherdata[FormControlName.chatwechatmobile] = jobj[CacheConfig.Data] == null ? null : JToken.FromObject(jobj[CacheConfig.Data]);
        }

        #region 设置方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowSetting()
        {
            FormHelper.OpenForm<frmSetting>();
        }
        #endregion
        #region 留言
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowLeaveMessage()
        {
            FormHelper.OpenForm<frmLeaveMessage>();
        }
        #endregion
        #region 帮助文档

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowHelp()
        {
            FormHelper.OpenForm<frmHelp>();
        }
        #endregion
        #region 个人中心
        /// <summary>
        /// 个人信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowPersonalSetting()
        {
            FormHelper.OpenOwnedForm<frmPersonalSetting>(this);
        }
        #endregion
        #region 关于
        /// <summary>
        /// 关于
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowAbout()
        {
            FormHelper.OpenOwnedForm<frmAbout>(this);
        }
        #endregion
        #region 营销系统
        /// <summary>
        /// 营销系统
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCRM()
        {
            FormHelper.OpenForm<frmSCRM>();
        }
        #endregion
        #region 统计
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowReport()
        {
            FormHelper.OpenForm<frmReport>();
        }
        #endregion
        #region 历史记录
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowHistory()
        {
            FormHelper.OpenForm<frmHistory>();
        }
        #endregion
        /// <summary>
        /// 工单
        /// </summary>
        /// <param name="id"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowWorkOrder(long id = 0)
        {//工单id
            try
            {
                frmWorkOrder wo = null;
                for (int i = 0; i < Application.OpenForms.Count; i++)
                {
                    if (!(Application.OpenForms[i] is frmWorkOrder))
                        continue;
                    wo = Application.OpenForms[i] as frmWorkOrder;
                    wo.WindowState = FormWindowState.Normal;
                    wo.Activate();
                    wo.BringToFront();
                    wo.Selected = id;
                    return;
                }

                wo = new frmWorkOrder();
                wo.Selected = id;
                wo.Show();
            }
            catch (Exception ex)
            {
                LogHelper.SaveErrorLog("方法ShowWorkOrder出错：" + ex.ToString());
            }
        }
        #region 快捷回复
        /// <summary>
        /// 快捷回复
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowInteractive()
        {
            FormHelper.OpenForm<frmInteractive>();
        }
        #endregion
        #region 云端协同
        /// <summary>
        /// 云端协同
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCloudTask()
        {
            FormHelper.OpenForm<frmCloudTask>();
        }
        #endregion

        #region NewGuest
        /// <summary>
        /// 新手向导
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowGuide()
        {
            ShowFrmInPanel(new frmGuidePage());//新手向导
        }
        #endregion

        #region 对话消息
        /// <summary>
        /// 对话消息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowRecentChat()
        {
            FormHelper.OpenForm<frmRecentChat>();
        }
        #endregion
        #region 联系人
        /// <summary>
        /// 联系人
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowContacts()
        {
            FormHelper.OpenForm<frmContacts>();
        }
        #endregion

        #region 热闻资讯
        /// <summary>
        /// 热闻资讯
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowNews()
        {
            FormHelper.OpenForm<frmNews>();
        }
        #endregion

        #region 重要营销事件
        /// <summary>
        /// 重要营销事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowMarketTasks()
        {
            FormHelper.OpenForm<frmMarketing>();
        }
        #endregion
        #region 初始化对话列表
        /// <summary>
        /// 初始化对话列表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitDialogue()
        {
            new Action(LoadDialogueList).BeginInvoke(null, null);
        }
        #endregion
        #region 初始化右侧Tab栏内容
        /// <summary>
        /// 初始化右侧Tab栏内容
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitRightTabContent()
        {
            new Action(LoadRightTabContent).BeginInvoke(null, null);
        }
        #endregion

        /// <summary>
        /// 加载工单信息
        /// </summary>
        /// <param name="visitorid"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateWorkOrders(string visitorid)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(visitorid) || visitorid != AppGlobal.CurrentSelected)
                    return;
                new Action(() => LoadWorkOrders(visitorid)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.SaveErrorLog("方法UpdateWorkOrders出错：" + ex.ToString());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApepDataSpeaking_Click(object sender, EventArgs e)
        {
            try
            {
                BeginReloadApepNews();
                BeginResetPageStatus();
            }
            catch (Exception ex)
            {
                LogHelper.SaveErrorLog("方法frmApepNewsDataSpeaking_Click出错：" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginReloadApepNews()
        {
            new Action(ReloadApepNews).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginResetPageStatus()
        {
            new Action(() => AppGlobalEvent.SetPageStatusOff()).BeginInvoke(null, null);
        }

        #region 窗体控制方法
        /// <summary>
        /// 切换按钮状态
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void m_btn_Click(object sender, EventArgs e)
        {
            try
            {
                if (IsMaxSize())
                    return;
                int state = Convert.ToInt32(m_btn.Tag);
                if (state <= 0)
                    return;
                if (state == 1)
                {
                    m_btn.Image = Properties.Resources.btn_restore;
                    m_btn.Tag = 2;
                }
                else
                {
                    m_btn.Tag = 1;
                    m_btn.Image = Properties.Resources.btn_max;
                }
            }
            catch (Exception ex)
            {
                LogHelper.SaveErrorLog("方法m_btn_Click出错：" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MainFormClientSizeLabel_Click(object sender, EventArgs e)
        {
            SetShortCutState(false);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateShortCutLabel_Click(object sender, EventArgs e)
        {
            try
            {
                if (CreateShortCut())
                {
                    SetShortCutState(true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.SaveErrorLog("方法CreateShortCutLabel_Click出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// 记录窗体状态
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void m_sysinfo_SizeChanged(object sender, EventArgs e)
        {
            if (WindowState != FormWindowState.Minimized)
            {
                lastWindowState = WindowState;
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null) this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
