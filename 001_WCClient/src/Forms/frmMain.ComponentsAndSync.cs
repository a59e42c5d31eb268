/*
 * Builds the main form's tray icon, its status context menu and two timers, then gathers data and
 * pushes it to the HTML interface. RunStateSync loads the employee and activity list. It caches
 * the activities on success and falls back to that cache on failure. RefreshOnlineSessions
 * collects recent contacts from every online chat context, while LoadDictionaryItems and
 * LoadReplyData send cached or queried lists through MessageCopyDataStruct. Work reaches the form
 * through Invoke, and every method logs its exceptions instead of rethrowing them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        #region 窗体设计

        /// <summary>
        /// 初始化窗体控件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutItem = new System.Windows.Forms.ToolStripMenuItem();
            this.busyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugItem = new System.Windows.Forms.ToolStripMenuItem();
            this.topSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.reloadItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.openMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.heartbeatTimer = new System.Windows.Forms.Timer(this.components);
            this.hotkeyTimer = new System.Windows.Forms.Timer(this.components);
            this.trayMenu.SuspendLayout();
            this.SuspendLayout();
            // 托盘图标
            this.trayIcon.ContextMenuStrip = this.trayMenu;
            this.trayIcon.Text = LookupStringById(25880);
            this.trayIcon.Visible = true;
            this.trayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseClick);
            // 托盘菜单
            this.trayMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.aboutMenuItem,
                this.aboutItem,
                this.busyMenuItem,
                this.debugItem,
                this.topSeparator,
                this.reloadItem,
                this.bottomSeparator,
                this.openMenuItem});
            this.trayMenu.Name = LookupStringById(25906);
            this.trayMenu.Size = new System.Drawing.Size(137, 148);
            this.trayMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnStatusMenuOpening);
            // 在线
            this.aboutMenuItem.Image = global::WCClient.Properties.Resources.StatusOnline;
            this.aboutMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.aboutMenuItem.Name = LookupStringById(25928);
            this.aboutMenuItem.Size = new System.Drawing.Size(136, 22);
            this.aboutMenuItem.Text = LookupStringById(25952);
            this.aboutMenuItem.Click += new System.EventHandler(this.SetStatusOnline);
            // 离开
            this.aboutItem.Image = global::WCClient.Properties.Resources.StatusLeave;
            this.aboutItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.aboutItem.Name = LookupStringById(25960);
            this.aboutItem.Size = new System.Drawing.Size(136, 22);
            this.aboutItem.Text = LookupStringById(25982);
            this.aboutItem.Click += new System.EventHandler(this.SetStatusLeave);
            // 忙碌
            this.busyMenuItem.Image = global::WCClient.Properties.Resources.StatusBusy;
            this.busyMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.busyMenuItem.Name = LookupStringById(25990);
            this.busyMenuItem.Size = new System.Drawing.Size(136, 22);
            this.busyMenuItem.Text = LookupStringById(26010);
            this.busyMenuItem.Click += new System.EventHandler(this.SetStatusBusy);
            // 隐身
            this.debugItem.Image = global::WCClient.Properties.Resources.StatusHide;
            this.debugItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.debugItem.Name = LookupStringById(26018);
            this.debugItem.Size = new System.Drawing.Size(136, 22);
            this.debugItem.Text = LookupStringById(26038);
            this.debugItem.Click += new System.EventHandler(this.SetStatusHide);
            // 上分隔线
            this.topSeparator.Name = LookupStringById(26046);
            this.topSeparator.Size = new System.Drawing.Size(133, 6);
            // 菜单项
            this.reloadItem.Name = LookupStringById(26086);
            this.reloadItem.Size = new System.Drawing.Size(136, 22);
            this.reloadItem.Text = LookupStringById(26114);
            this.reloadItem.Click += new System.EventHandler(this.OnStatusMenuOpened);
            // 下分隔线
            this.bottomSeparator.Name = LookupStringById(26128);
            this.bottomSeparator.Size = new System.Drawing.Size(133, 6);
            // 菜单项
            this.openMenuItem.Name = LookupStringById(26168);
            this.openMenuItem.Size = new System.Drawing.Size(136, 22);
            this.openMenuItem.Text = LookupStringById(26192);
            this.openMenuItem.Click += new System.EventHandler(this.OnFormLoad);
            // 心跳计时器
            this.heartbeatTimer.Interval = 1000;
            this.heartbeatTimer.Tick += new System.EventHandler(this.heartbeatTimer_Tick);
            // 热键计时器
            this.hotkeyTimer.Tick += new System.EventHandler(this.hotkeyTimer_Tick);
            // 主窗体
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1022, 786);
            this.MinimumSize = new System.Drawing.Size(1024, 600);
            this.Name = LookupStringById(26200);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = LookupStringById(26200);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.Deactivate += new System.EventHandler(this.frmMain_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Shown += new System.EventHandler(this.OnMainFormShown);
            this.trayMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region 界面消息通知

        /// <summary>
        /// 同步数据
        /// </summary>
        private void RunStateSync()
        {
            try
            {
                WCClient.Code.Models.StateSynchItem stateitem = new StateSynchItem();
                // The whole lambda, including the GetSynchData call, runs on the UI thread through
                // Invoke below, so the form's thread is held until the sync returns.
                Action action = () =>
                {
                    var result = stateitem.GetSynchData(WCClient.Code.Config.OperatorID);
                    // On success Config.OperatorID is overwritten with the server's value, which
                    // LoadReplyData later uses for its queries.
                    if (result.success)
                    {
                        // 员工名称
                        this.Data.Add("realname", result.employee.Realname);
                        // 操作员ID
                        Config.OperatorID = result.employee.OperatorId;
                        // 同步活动列表
                        List<ActivityItem> activities = result.activities;
                        // Each activity gets LocalPosterUrl set in place; the result list holds
                        // the same objects in the same order.
                        var activities_result = new List<ActivityItem>();
                        foreach (ActivityItem item in activities)
                        {
                            // 检查图片缓存
                            if (System.IO.File.Exists(WCClient.Code.Config.MaterialDirectory + item.PosterUrl))
                            {
                                item.LocalPosterUrl = $"file:////{WCClient.Code.Config.MaterialDirectory + item.PosterUrl}";
                            }
                            else
                            {
                                // With no cached file, the relative PosterUrl is appended to the
                                // CDN base URL.
                                item.LocalPosterUrl = WCClient.Code.Config.CDNUrl + item.PosterUrl;
                            }
                            activities_result.Add(item);
                        }
                        this.Data.Add("activities", activities_result != null ? JArray.FromObject(activities_result) : null);
                        // 缓存到本地
                        SettingCacheManager.SetCacheList(Code.Common.EntityType.Activity.ToString(), "", activities_result);
                    }
                    else
                    {
                        // On failure the name is blanked, the activity list comes from the last
                        // cache written on a successful sync, and the user is told to retry.
                        this.Data.Add("realname", "");
                        this.Data.Add("activities", JArray.FromObject(SettingCacheManager.GetCacheList<ActivityItem>(Code.Common.EntityType.Activity.ToString(), "")));
                        Info("提示 - 示例智能管家", "同步数据失败，请重试。");
                    }
                };
                // Invoke throws if the window handle does not exist yet, so the sync is skipped
                // entirely until the form is created and while it is disposed.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.Invoke(action);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the action come back through Invoke and are logged
                // here.
                LogHelper.WriteLog(LookupStringById(26218) + ex.ToString());
            }
        }

        /// <summary>
        /// 查找会话列表
        /// </summary>
        private void RefreshOnlineSessions()
        {
            try
            {
                List<ChatContext> chatcontexts = GlobalContext.GetAllOnlineChatContexts();
                List<object> sessions = new List<object>();
                foreach (ChatContext chatcontext in chatcontexts)
                {
                    sessions.AddRange(chatcontext.GetLatestContacts());
                }
                // Search results and HongBao entries are dropped, and the remaining entries are
                // sorted by UpdateTime in ascending order.
                var items = sessions.Where(m => !(m is WechatBasedSearchLbsResult) && !(m is HongBao)).OrderBy(m => ((WXUser)m).UpdateTime);
                List<ChatWXUser> wsessions = new List<ChatWXUser>();
                foreach (object item in items)
                {
                    WXUser user = item as WXUser;
                    // The name is inverted: it is true when the item is not a WXUser, and such
                    // items are skipped.
                    bool exist = user == null;
                    bool ismp = false;
                    if (!exist)
                    {
                        ismp = user.IsMp;
                    }
                    if (exist)
                    {
                        continue;
                    }
                    // MP accounts are inserted at the front and others appended, so MP accounts
                    // A(1), C(3) and user B(2) come out as [C, A, B].
                    if (ismp)
                    {
                        wsessions.Insert(0, (ChatWXUser)user.Clone());
                    }
                    else
                    {
                        wsessions.Add((ChatWXUser)user.Clone());
                    }
                }
                // 界面提交数据
                this.Invoke(new Action(() =>
                {
                    // 会话列表
                    this.Data.Add("searchchat_sessions", wsessions != null ? JArray.FromObject(wsessions) : null);
                }));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LookupStringById(26270) + ex.ToString());
            }
        }

        /// <summary>
        /// 打开配置目录
        /// </summary>
        private void OpenConfigFolder()
        {
            // Runs a script in a browser frame, both chosen by LookupStringById.
            this.Chromium.Browser.GetFrame(LookupStringById(18300)).ExecuteJavascript(LookupStringById(26336));
        }

        /// <summary>
        /// 打开日志目录
        /// </summary>
        private void OpenLogFolder()
        {
            this.Chromium.Browser.GetFrame(LookupStringById(18300)).ExecuteJavascript(LookupStringById(26384));
        }

        /// <summary>
        /// 载入字典列表
        /// </summary>
        private void LoadDictionaryItems()
        {
            try
            {
                // 界面提交数据
                JObject data = new JObject();
                // The cache key comes from a looked-up format string with the argument 4, and the
                // list is sent under the reply_type key.
                List<DictionaryItem> dictionaries = SettingCacheManager.GetCacheList<DictionaryItem>(string.Format(LookupStringById(7942), 4), "");
                // 字典列表
                data.Add("reply_type", dictionaries != null ? JArray.FromObject(dictionaries) : null);
                // Nothing is sent unless the form's handle exists and the form is not disposed.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.Invoke(new Action(() =>
                    {
                        // 调用界面方法
                        MessageCopyDataStruct.SendMessage(MessageCopyDataStruct.UIMessageRenderAPI.APIRenderWeChatMoments, data);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LookupStringById(26446) + ex.ToString());
            }
        }

        /// <summary>
        /// 載入前置的語音、圖片快捷信息和觸發關鍵詞
        /// </summary>
        private void LoadReplyData()
        {
            try
            {
                // 界面提交数据
                JObject data = new JObject();
                Code.Data.ReplyData replydata = new Code.Data.ReplyData();
                // Both lists are queried by Config.OperatorID, so results depend on whether
                // RunStateSync already replaced it.
                List<ReplyTypeItem> replytypeItem = replydata.GetReplyTypeItemList(Config.OperatorID);
                List<ReplyItem> keywordreply = replydata.GetReplyItemList(Config.OperatorID);
                // 同步图片和语音快捷消息列表
                data.Add("reply_type", replytypeItem != null ? JArray.FromObject(replytypeItem) : null);
                // A null list is sent as a JSON null rather than an empty array.
                data.Add("keyword_reply", keywordreply != null ? JArray.FromObject(keywordreply) : null);
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.Invoke(new Action(() =>
                    {
                        // 调用界面方法
                        MessageCopyDataStruct.SendMessage(MessageCopyDataStruct.UIMessageRenderAPI.APIRenderReplyData, data);
                    }));
                }
            }
            catch (Exception ex)
            {
                // Uses the same log prefix as LoadDictionaryItems, so the two failures look alike
                // in the log.
                LogHelper.WriteLog(LookupStringById(26446) + ex.ToString());
            }
        }

        #endregion
    }
}
