/*
 * Sets up a tray icon with a six-entry context menu, two timers and the form's lifecycle handlers,
 * then loads chat sessions, operator state and reply settings. Each loader gathers its data first
 * and then uses Invoke to apply the result on the UI thread. The two config loaders build a
 * JObject and pass it to the embedded page's setConfigParam function. LoadSessionList rebuilds the
 * session tree from the latest contacts of every online chat context. The remaining helpers call
 * named page functions through WebIM.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using Net.HtmlUI.Impl;
namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		private System.ComponentModel.IContainer components = null;
		private NotifyIcon notifyIcon1;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem toolStripMenuItem1;
		private ToolStripMenuItem toolStripMenuItem2;
		private ToolStripMenuItem toolStripMenuItem3;
		private ToolStripMenuItem toolStripMenuItem4;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem toolStripMenuItem5;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem toolStripMenuItem6;
		/// <summary>
		/// timer1 ticks every 1000 ms; timer2 keeps the WinForms default interval of 100 ms.
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Timer timer2;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.notifyIcon1 = new NotifyIcon(this.components);
			this.contextMenuStrip1 = new ContextMenuStrip(this.components);
			this.toolStripMenuItem1 = new ToolStripMenuItem();
			this.toolStripMenuItem2 = new ToolStripMenuItem();
			this.toolStripMenuItem3 = new ToolStripMenuItem();
			this.toolStripMenuItem4 = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.toolStripMenuItem5 = new ToolStripMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.toolStripMenuItem6 = new ToolStripMenuItem();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
			this.notifyIcon1.Text = "notifyIcon1";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.MouseClick += new MouseEventHandler(this.notifyIcon1_MouseClick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.ImageScalingSize = new Size(20, 20);
			this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
				this.toolStripMenuItem1,
				this.toolStripMenuItem2,
				this.toolStripMenuItem3,
				this.toolStripMenuItem4,
				this.toolStripSeparator1,
				this.toolStripMenuItem5,
				this.toolStripSeparator2,
				this.toolStripMenuItem6});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new Size(154, 160);
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Image = global::WCClient.Properties.Resources.MenuIcon1;
			this.toolStripMenuItem1.ImageScaling = ToolStripItemImageScaling.None;
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new Size(153, 24);
			this.toolStripMenuItem1.Text = "toolStripMenuItem1";
			this.toolStripMenuItem1.Click += new EventHandler(this.toolStripMenuItem1_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Image = global::WCClient.Properties.Resources.MenuIcon2;
			this.toolStripMenuItem2.ImageScaling = ToolStripItemImageScaling.None;
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new Size(153, 24);
			this.toolStripMenuItem2.Text = "toolStripMenuItem2";
			this.toolStripMenuItem2.Click += new EventHandler(this.toolStripMenuItem2_Click);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Image = global::WCClient.Properties.Resources.MenuIcon3;
			this.toolStripMenuItem3.ImageScaling = ToolStripItemImageScaling.None;
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new Size(153, 24);
			this.toolStripMenuItem3.Text = "toolStripMenuItem3";
			this.toolStripMenuItem3.Click += new EventHandler(this.toolStripMenuItem3_Click);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.Image = global::WCClient.Properties.Resources.MenuIcon4;
			this.toolStripMenuItem4.ImageScaling = ToolStripItemImageScaling.None;
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new Size(153, 24);
			this.toolStripMenuItem4.Text = "toolStripMenuItem4";
			this.toolStripMenuItem4.Click += new EventHandler(this.toolStripMenuItem4_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(150, 6);
			// 
			// toolStripMenuItem5
			// 
			this.toolStripMenuItem5.Name = "toolStripMenuItem5";
			this.toolStripMenuItem5.Size = new Size(153, 24);
			this.toolStripMenuItem5.Text = "toolStripMenuItem5";
			this.toolStripMenuItem5.Click += new EventHandler(this.toolStripMenuItem5_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new Size(150, 6);
			// 
			// toolStripMenuItem6
			// 
			this.toolStripMenuItem6.Name = "toolStripMenuItem6";
			this.toolStripMenuItem6.Size = new Size(153, 24);
			this.toolStripMenuItem6.Text = "toolStripMenuItem6";
			this.toolStripMenuItem6.Click += new EventHandler(this.toolStripMenuItem6_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			// 
			// timer2
			// 
			this.timer2.Tick += new EventHandler(this.timer2_Tick);
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new SizeF(8F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1363, 982);
			this.Margin = new Padding(4, 4, 4, 4);
			this.Name = "frmMain";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "frmMain";
			this.WindowState = FormWindowState.Maximized;
			this.Activated += new EventHandler(this.frmMain_Activated);
			this.Deactivate += new EventHandler(this.frmMain_Deactivate);
			this.FormClosing += new FormClosingEventHandler(this.frmMain_FormClosing);
			this.FormClosed += new FormClosedEventHandler(this.frmMain_FormClosed);
			this.Load += new EventHandler(this.frmMain_Load);
			this.Shown += new EventHandler(this.frmMain_Shown);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void ConfigParamInit()
		{
			try
			{
				//加载基础数据
				StateSynchItem stateitem = StateSynch.GetOperators();
				// Invoke throws if the form has no window handle, so the loader stops here; it
				// also does nothing once the app is closing.
				if (!IsHandleCreated || IsAppClosed)
				{
					return;
				}
				this.Invoke(new Action(() =>
				{
					// The field is written inside Invoke, so the write happens on the UI thread.
					this.stateitem = stateitem;
				}));
			}
			catch (Exception e)
			{
				Log521.LogUtil.Error("ConfigParamInit,err:" + e.ToString());
			}
		}
		/// <summary>
		/// 加载会话列表
		/// </summary>
		private void LoadSessionList()
		{
			try
			{
				var sessions = GlobalContext.GetAllOnlineChatContexts();
				List<object> contacts = new List<object>();
				foreach (var item in sessions)
				{
					contacts.AddRange(item.GetLatestContacts());
				}
				// Only WXUser entries are kept, sorted from oldest to newest LatestOperatorTime.
				var wxchats = contacts.Where(m => m is WXUser).OrderBy(m => ((WXUser)m).ChatContext.LatestOperatorTime);
				var wsessions = new List<ChatWXUser>();
				foreach (var item in wxchats)
               {
                   WXUser wuser = item as WXUser;
                   if (wuser == null)
                   {
                       continue;
                   }
                   // Each top entry is inserted at index 0. With A(1), B(2, top), C(3) and D(4,
                   // top), the list becomes D, B, A, C.
                   if (wuser.IsTop)
                   {
                       wsessions.Insert(0, new ChatWXUser(wuser));
                       continue;
                   }
                   wsessions.Add(new ChatWXUser(wuser));
               }

				this.Invoke(new Action(() =>
				{
					TreeNode root = null;
					TreeNode treetop = null;
					// BeginUpdate stops repainting while the tree is cleared and rebuilt.
					treeSession.BeginUpdate();
					treeSession.Nodes.Clear();
					// The list is walked backwards, so the example adds C, A, B, D. The first node
					// added, C, is the one selected.
					for (int i = wsessions.Count - 1; i >= 0; i--)
					{
						var item = wsessions[i];
						// Passing a null root gives each node no parent.
						var node = this.AddChildNodeIfNotContains(true, item.ToKeyValue().Key, root);
						if (treetop == null)
						{
							treetop = node;
						}
						node.Tag = item;
					}
					treeSession.EndUpdate();
					if (treetop != null)
					{
						treeSession.SelectedNode = treetop;
					}
				}));
			}
			catch (Exception e)
			{
				Log521.LogUtil.Error("LoadSessionList,err:" + e.ToString());
			}
		}

		private void LoadDictionaryConfig()
		{
			try
			{
				JObject data = new JObject();
				List<DictionaryItem> dictionaryItemList = SettingCacheManager.GetCacheList<DictionaryItem>(string.Format(SettingCacheManager.DictionaryCacheKey, 4), "");
				data[ConfigParam.QuickReplyTypeItems] = dictionaryItemList == null ? null : JToken.FromObject(dictionaryItemList);
				if (!IsHandleCreated || IsAppClosed)
				{
					return;
				}
				this.Invoke(new Action(() =>
				{
					this.WebIM.InvokeJs("setConfigParam", data);
				}));
			}
			catch (Exception e)
			{
				Log521.LogUtil.Error("LoadQuickReplyConfig,err:" + e.ToString());
			}
		}

		private void LoadQuickReplyConfig()
		{
			try
			{
				//加载快捷回复配置
				JObject data = new JObject();
				ReplyData daL = new ReplyData();
				List<ReplyTypeItem> replyTypeItemList = daL.GetReplyTypeItemList(Config.OperatorID);
				var replyItemList = daL.GetReplyItemList(Config.OperatorID);
				// An empty result is sent as a JSON null rather than being left out, so the page
				// always receives both keys.
				data[ConfigParam.QuickReplyTypeItems] = replyTypeItemList == null ? null : JToken.FromObject(replyTypeItemList);
				data[ConfigParam.QuickReplyItems] = replyItemList == null ? null : JToken.FromObject(replyItemList);
				if (!IsHandleCreated || IsAppClosed)
				{
					return;
				}
				this.Invoke(new Action(() =>
				{
					this.WebIM.InvokeJs("setConfigParam", data);
				}));
			}
			catch (Exception e)
			{
				Log521.LogUtil.Error("LoadQuickReplyConfig,err:" + e.ToString());
			}
		}
		
		private void Execjs1()
		{
			// Calls the page's showUser function with a string, the WebIM control itself and a
			// one-item list.
			WebIM.InvokeJs("showUser", "aaa", WebIM, new List<string> { "ssss" });
		}
		private void Fullscreen()
		{
			WebIM.InvokeJs("atfullscreen");
		}
		private void Letgosend()
		{
			WebIM.InvokeJs("letgosend");
		}
	}
}
