using WCClient.Code.Models;

// Members of frmInteractive that its JS objects use and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmInteractive
    {
        /// <summary>互动平台账号 (JsInterHomeObject keeps it after sign-in and hands it to the page)</summary>
        public IPAccountItem IPAccount { get; set; }

        /// <summary>页面浏览器 (JsInterRedObject's Push* helpers): the window's own browser</summary>
        public Chromium.WebBrowser.ChromiumWebBrowser MPBrowser => Chromium;

        /// <summary>提示条 (JsInterRedObject, poster too large): a message box</summary>
        public InteractiveTipBar TipBar { get; } = new InteractiveTipBar();

        public class InteractiveTipBar
        {
            public void ShowMessage(string text) => System.Windows.Forms.MessageBox.Show(text);
        }

        /// <summary>左侧菜单选中 (JsInterRedObject jsredpage_ApplyStringArgument): no copy holds its body</summary>
        public void LeftMenuSelected(string operatorID) => WCClient.Code.Common.LogHelper.Log("frmInteractive.LeftMenuSelected: no body in the code");

        /// <summary>(JsInterRedObject jsredpage_TextMessage): no copy holds its body</summary>
        public void ControlsAdd(string name) => WCClient.Code.Common.LogHelper.Log("frmInteractive.ControlsAdd: no body in the code");
    }
}
