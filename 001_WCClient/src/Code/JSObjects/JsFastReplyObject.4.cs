/*
 * Builds an Excel file from the reply items in m_lrii on a background task and reports success or
 * failure through a browser alert in the form's Chromium control. The close method shuts down and
 * disposes the form that hosts this object. Both methods rely on the shared m_wfk form, so the
 * form must still be alive when they run.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Net.HtmlUI;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsFastReplyObject : Chromium.WebBrowser.JSObject
    {
        public void exportToExcel()
        {
            // The export and file write run on a thread-pool task, so the calling script does not
            // wait for the file to be written.
            Task.Factory.StartNew(new Action(() =>
            {
                bool success = false;

                Func<string, bool> F = delegate (string path)
                {
                    bool b = false;

                    // One row is added per item in m_lrii, in list order. An empty list still
                    // produces the four columns with no rows.
                    DataTable dtSource = new DataTable();
                    dtSource.Columns.Add("标题", typeof(string));
                    dtSource.Columns.Add("内容", typeof(string));
                    dtSource.Columns.Add("封图", typeof(string));
                    dtSource.Columns.Add("摘要", typeof(string));

                    foreach (ReplyItem ri in m_lrii)
                    {
                        dtSource.Rows.Add(ri.contenttitle, ri.contentlink, ri.coverimage, ri.summary);
                    }

                    DataSet ds = new DataSet();
                    ds.Tables.Add(dtSource);

                    b = NPOIHelper.DataSetToExcel(ds, path);

                    return b;
                };

                int isource = 0;

                // The GUID keeps each export's file name distinct, so repeated exports by the same
                // user don't collide.
                string filename = m_wfk.activeXUserName + "的素材库" + Guid.NewGuid().ToString() + ".xls";

                int imode = 0;

                int kind = 0;

                isource = 0;

                success = F(filename);

                LogHelper.Log("success=[" + success + "]");

                if (success)
                {
                    m_wfk.Chromium.ExecuteJavascript("alert('" + ("保存成功") + "');");
                }
                else
                {
                    m_wfk.Chromium.ExecuteJavascript("alert('" + ("保存失败") + "');");
                }
            }));
        }

        public void close()
        {
            // BeginInvoke needs a created window handle, and a disposed form cannot be closed. If
            // either check fails, the call does nothing.
            if (m_wfk.IsHandleCreated && !m_wfk.IsDisposed)
            {
                // The work is marshalled onto the form's UI thread, where Close runs before
                // Dispose.
                m_wfk.BeginInvoke(new Action(() =>
                {
                    m_wfk.Close();
                    m_wfk.Dispose();
                }));
            }
        }
    }
}
