using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Chromium.Remote.Event;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

// Members JsSCrmObject.cs (the copy with the constructor) uses and no file defines, written from its callers.
namespace WCClient.Code.JSObjects
{
    public partial class JsSCrmObject
    {
        private frmSCRM frmscrm;

        /// <summary>The last viewer data the page handed over.</summary>

        private static bool isEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        private void showMsg(string msg)
        {
            LogHelper.Log(msg);
        }

        private void saveViewerData(ViewerData data)
        {
            WCClient.Forms.frmViewer.Instance.ShowViewer(data);
        }

        // Handlers the constructor registers whose bodies no copy holds (their names, and the page names they are
        // registered under, are scrambled in the first commit): a page call to them does nothing.
        private void WLlZqKTT79c(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void Nb3ZqSyqW8J(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void OW1Zq9jVB0Z(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void KoBZqtvsHgc(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void tE6ZqzHGWCW(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void ipFZ20XIJdo(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void h0WZ2h48iF6(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void sH6Z2UqblmN(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void D29Z2pnGbvD(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void P9PZ2qr0Pyq(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void PnCZ22m2dkt(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void gJ5ZqkVholh(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void f2OZ2ZQAUMo(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void LhhZ2Oa3YkT(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void eSaZ2TiCZxP(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void egOZ2NC357F(object sender, CfrV8HandlerExecuteEventArgs e) { }
        private void msqZ2mJo7md(object sender, CfrV8HandlerExecuteEventArgs e) { }
    }

    /// <summary>Runs page requests off the browser's thread; the talk window is the main window.</summary>
    internal static class ChromeControl
    {
        public static IAsyncResult EnqueueAsyncAction(Action action, AsyncCallback callback, object state)
        {
            return action.BeginInvoke(callback, state);
        }

        public static frmMain GetFrmTalk()
        {
            return Application.OpenForms.OfType<frmMain>().FirstOrDefault();
        }

        /// <summary>Hands the right panel's worker count to the main window's page function of the same name.</summary>
        public static void setRightWorker(this frmMain frm, int count)
        {
            frm.ExecuteJavascript("setRightWorker(" + count + ")");
        }
    }

    internal static class Init
    {
        /// <summary>The SCRM window (frmSCRM.Instance), shown when show is true.</summary>
        public static frmSCRM getScrmWindow(bool show)
        {
            frmSCRM frm = frmSCRM.Instance;
            if (show) frm.Show();
            return frm;
        }
    }

    internal static class Util
    {
        public static void openFile(string file)
        {
            CheckData.OpenBrowser(file);
        }
    }

    internal static class ServerUtils
    {
        public static string getSite()
        {
            return Config.ServerURL.TrimEnd('/');
        }
    }

    internal static class JsSCrmStringExtensions
    {
        public static string UrlDecode(this string s)
        {
            return HttpUtility.UrlDecode(s);
        }

        public static void Debug(this string s)
        {
            LogHelper.Log(s);
        }
    }
}
