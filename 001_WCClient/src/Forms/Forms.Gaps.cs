using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code.Models;

// Names the built windows use that no file defines, written from their callers (only the members called).
namespace WCClient.Forms
{
    /// <summary>Window messages frmLeaveMessage's WndProc checks (double-click on the caption opens the tools).</summary>
    internal static class SystemMsgDefine
    {
        public const int WM_NCLBUTTONDBLCLK = 0xA3;
        public const int HTCAPTION = 2;

        /// <summary>The caption double-click needs no setup; WndProc handles it.</summary>
        public static void RegisterDevTools(Form form)
        {
        }
    }

    /// <summary>Mouse side-button double-click that frmWeAppMaterial's WndProc checks.</summary>
    internal static class DevToolsHelper
    {
        public const int WM_XBUTTONDBLCLK = 0x020D;
        public const int XB_BUTTONDBLBACK = 0x00010000;

        /// <summary>The side-button double-click needs no setup; WndProc handles it.</summary>
        public static void Attach(Form form)
        {
        }
    }

    /// <summary>Loading texts frmCRM shows; the search text as frmCRM.12 shows it, the loading text is hidden.</summary>
    internal static class LoadingHtml
    {
        public static string Search() { return "查询中..."; }
        public static string Loading() { return "#Loading"; }
    }

    /// <summary>Names of the page functions frmEditForm registers and calls; the names are hidden.</summary>
    internal static class JsVariables
    {
        public const string GetHtmlVariablesCancel = "#GetHtmlVariablesCancel";
        public const string GetHtmlVariablesExecute = "#GetHtmlVariablesExecute";
        public const string GetHtmlVariablesDropFiles = "#GetHtmlVariablesDropFiles";
        public const string GetSetFormDataFun = "#GetSetFormDataFun";
    }

    /// <summary>Cache key under which frmTransferChat reads the operators to transfer to (nothing else names it).</summary>
    internal static class WCFirmConfig
    {
        public const string WP_TRANSFER_SESSION_OBJECT = "WP_TRANSFER_SESSION_OBJECT";
    }

    public partial class frmSettingEditCompanyInfo
    {
        private static void LoadStartPage(Formium form, string url)
        {
            form.LoadUrl(url);
        }
    }

    public partial class frmWorkOrder
    {
        private IContainer components = null;
        private Dictionary<long, WorkOrderItem> cachelist = new Dictionary<long, WorkOrderItem>();
        private Dictionary<long, WorkOrderSourceItem> cachesourcelist = new Dictionary<long, WorkOrderSourceItem>();
    }

    public partial class frmLeaveMessage
    {
        private IContainer components = null;
    }

    /// <summary>云任务 (opened by frmMain's top bar through FormHelper.OpenForm); its page is ui/CloudTask/index.html.</summary>
    public class frmCloudTask : WinFormium
    {
        public frmCloudTask()
        {
            this.Name = "frmCloudTask";
            this.Text = "frmCloudTask";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.LoadUrl("ui/CloudTask/index.html");
        }
    }
}
