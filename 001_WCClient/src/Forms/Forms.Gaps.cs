using System.Windows.Forms;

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

    /// <summary>Right-click on the caption that frmHistory's WndProc checks.</summary>
    internal static class ChromiumCode
    {
        internal static class CEF
        {
            public const int WM_NCRBUTTONDOWN = 0xA4;
            public const int HTCAPTION = 2;

            /// <summary>The caption right-click needs no setup; WndProc handles it.</summary>
            public static void EnableDevTools(Form form)
            {
            }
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

    /// <summary>Keys frmEditForm reads from the page's request and the upload reply, and adds for the page.</summary>
    internal static class ReqParamsKey
    {
        public const string Success = "success";
        public const string Error = "error";
        public const string Data = "data";
        public const string FilePath = "filepath";
        public const string Path = "path";
        public const string URL = "url";
        public const string Width = "width";
        public const string Height = "height";
    }
}
