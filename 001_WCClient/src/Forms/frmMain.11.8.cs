/*
 * Builds the main window's tray icon, its context menu and two timers, and wires them and the
 * form's own events to handlers on this partial class. The icon, menu and timers are created with
 * the shared components container, so disposing that container disposes them as well. Layout is
 * suspended before any property is set and resumed only after every item and handler is in place.
 */
using Net.HtmlUI;

namespace WCClient.Forms
{
	/// <summary>
	///     程序主窗体
	/// </summary>
	public partial class frmMain : Formium
	{
        void InitializeLayout()
        {
			// Create the container first, because the tray icon, context menu and both timers take
			// it in their constructors to register for disposal.
			this.components = new System.ComponentModel.Container();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuUnreadMessages = new System.Windows.Forms.ToolStripMenuItem();
			this.menuAdvertiser = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.menuOperators = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuShowMain = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.clockTimer = new System.Windows.Forms.Timer(this.components);
			this.pollTimer = new System.Windows.Forms.Timer(this.components);
			// Suspending layout keeps the menu and form from re-laying out after each property
			// below; the matching ResumeLayout calls are at the end.
			this.trayMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenuStrip = this.trayMenu;
			this.notifyIcon.Text = "软件启动中...";
			// Setting Visible here puts the icon in the notification area as soon as this method
			// runs, before the form is shown, with the startup tooltip text set just above.
			this.notifyIcon.Visible = true;
			// A double-click on the tray icon goes to HandleMouseDown.
			this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.HandleMouseDown);
			// 
			// trayMenu
			// 
			this.trayMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
			// Items appear in this order, with the two separators dividing the four feature items,
			// the show-window item and the exit item.
			this.trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuUnreadMessages,
            this.menuAdvertiser,
            this.menuSettings,
            this.menuOperators,
            this.menuSeparator1,
            this.menuShowMain,
            this.menuSeparator2,
            this.menuExit});
			this.trayMenu.Name = "contextMenuStrip1";
			this.trayMenu.Size = new System.Drawing.Size(154, 160);
			// Opening is a cancelable event, so HandleContextMenuOpening can update or suppress
			// the menu each time it is about to appear.
			this.trayMenu.Opening += new System.ComponentModel.CancelEventHandler(this.HandleContextMenuOpening);
			// 
			// menuUnreadMessages
			// 
			this.menuUnreadMessages.Image = ((System.Drawing.Image)(WCClient.Resources.widget_urgent_response));
			// With scaling off, the resource image is drawn at its own size, not resized to the
			// menu's 20 by 20 ImageScalingSize.
			this.menuUnreadMessages.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.menuUnreadMessages.Name = "Y02LXNB3xS";
			this.menuUnreadMessages.Size = new System.Drawing.Size(153, 24);
			// The ampersand makes X the keyboard access key; every item in this menu uses the same
			// X.
			this.menuUnreadMessages.Text = "未读消息(&X)";
			// Clicking this item fires SetOnline.
			this.menuUnreadMessages.Click += new System.EventHandler(this.SetOnline);
			// 
			// menuAdvertiser
			// 
			this.menuAdvertiser.Image = ((System.Drawing.Image)(WCClient.Resources.Advertisement));
			this.menuAdvertiser.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.menuAdvertiser.Name = "YZwLk4Ifb1";
			this.menuAdvertiser.Size = new System.Drawing.Size(153, 24);
			this.menuAdvertiser.Text = "广告员系统(&X)";
			// Clicking this item fires SetLeave.
			this.menuAdvertiser.Click += new System.EventHandler(this.SetLeave);
			// 
			// menuSettings
			// 
			this.menuSettings.Image = ((System.Drawing.Image)(WCClient.Resources.Settings));
			this.menuSettings.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.menuSettings.Name = "FiYLKFY9LT";
			this.menuSettings.Size = new System.Drawing.Size(153, 24);
			this.menuSettings.Text = "系统设置(&X)";
			// Clicking this item fires SetBusy.
			this.menuSettings.Click += new System.EventHandler(this.SetBusy);
			// 
			// menuOperators
			// 
			this.menuOperators.Image = ((System.Drawing.Image)(WCClient.Resources.user_businesswoman));
			this.menuOperators.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.menuOperators.Name = "a9QL2Dq5sV";
			this.menuOperators.Size = new System.Drawing.Size(153, 24);
			this.menuOperators.Text = "操作员管理(&X)";
			// Clicking this item fires SetHidden.
			this.menuOperators.Click += new System.EventHandler(this.SetHidden);
			// 
			// menuSeparator1
			// 
			this.menuSeparator1.Name = "NOULmRmgkB";
			this.menuSeparator1.Size = new System.Drawing.Size(150, 6);
			// 
			// menuShowMain
			// 
			this.menuShowMain.Name = "iIELBrV6H3";
			this.menuShowMain.Size = new System.Drawing.Size(153, 24);
			this.menuShowMain.Text = "显示主界面(&X)";
			this.menuShowMain.Click += new System.EventHandler(this.ShowMainWindow);
			// 
			// menuSeparator2
			// 
			this.menuSeparator2.Name = "kdyL3hqpFp";
			this.menuSeparator2.Size = new System.Drawing.Size(150, 6);
			// 
			// menuExit
			// 
			this.menuExit.Name = "EDCLNh6kOp";
			this.menuExit.Size = new System.Drawing.Size(153, 24);
			this.menuExit.Text = "退出程序(&X)";
			// Clicking this item fires HandleFormLoad.
			this.menuExit.Click += new System.EventHandler(this.HandleFormLoad);
			// 
			// pollTimer
			// 
			this.pollTimer.Tick += new System.EventHandler(this.HandlePollTimerTick);
			// 
			// clockTimer
			// 
			this.clockTimer.Interval = 1000;
			this.clockTimer.Tick += new System.EventHandler(this.HandleClockTimerTick);
			// 
			// frmMain
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
			// Font mode scales the layout against the 8 by 15 font size recorded above when the
			// system font differs.
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "微信营销软件";
			this.Text = "微信营销软件";
			this.ClientSize = new System.Drawing.Size(1363, 982);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HandleFormClosed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HandleFormClosing);
			this.Load += new System.EventHandler(this.OnFormLoad);
			// MBProxy is an event from the Formium base class, routed to HandleProxyMessage.
			this.MBProxy += new System.EventHandler(this.HandleProxyMessage);
			this.Resize += new System.EventHandler(this.HandleResize);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			// The window opens maximized; ClientSize and CenterScreen only take effect once it is
			// restored.
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Shown += new System.EventHandler(this.HandleShown);
			this.trayMenu.ResumeLayout(false);
			this.ResumeLayout(false);

        }
		
		protected System.Windows.Forms.NotifyIcon notifyIcon;
		protected System.Windows.Forms.ContextMenuStrip trayMenu;
		protected System.Windows.Forms.ToolStripMenuItem menuUnreadMessages;
		protected System.Windows.Forms.ToolStripMenuItem menuAdvertiser;
		protected System.Windows.Forms.ToolStripMenuItem menuSettings;
		protected System.Windows.Forms.ToolStripMenuItem menuOperators;
		protected System.Windows.Forms.ToolStripSeparator menuSeparator1;
		protected System.Windows.Forms.ToolStripMenuItem menuShowMain;
		protected System.Windows.Forms.ToolStripSeparator menuSeparator2;
		protected System.Windows.Forms.ToolStripMenuItem menuExit;
		protected System.Windows.Forms.Timer pollTimer;
		protected System.Windows.Forms.Timer clockTimer;
		/// <summary>
		/// Owns every component created with it above, so disposing it releases the tray icon, menu
		/// and timers together.
		/// </summary>
		protected System.ComponentModel.IContainer components;
	}
}
