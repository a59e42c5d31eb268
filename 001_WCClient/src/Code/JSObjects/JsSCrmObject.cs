/*
 * Connects JavaScript in the embedded Chromium page to the desktop client. The constructor
 * registers named functions, and each call runs a handler here. Each handler reads the first call
 * argument, URL-decodes it or parses it as JSON, and then does one of three things: shows a
 * message, saves viewer data, or opens a file or URL. The rest queue work through
 * ChromeControl.EnqueueAsyncAction to update a WinForms window. Filter and chat-view handlers
 * share the stored frmSCRM reference and call Init.getScrmWindow(false) first when that reference
 * is null or disposed.
 */
using System;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using WCClient.Code.Models;
using Newtonsoft.Json;
using WCClient.Controls;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.Remote;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using WCClient.Forms;
using WCClient.Code.Service;
using System.Diagnostics;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsSCrmObject : JSObject
    {
        /// <summary>
        /// Keeps the owning SCRM form and binds each exposed JavaScript name to its handler. A
        /// script name and the C# method it runs often differ, so use this table, not the method
        /// names, to find what a given script call does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal JsSCrmObject(frmSCRM frm)
        {
            // The filter and chat-view handlers below read this field inside queued delegates, so
            // it must be set before any script call arrives.
            this.frmscrm = frm;
            this.AddFunction("login").Execute += new CfrV8HandlerExecuteEventHandler(this.WLlZqKTT79c);
            this.AddFunction("\u0073et\uFE2Atemporary\uFE2Adata").Execute += new CfrV8HandlerExecuteEventHandler(this.Nb3ZqSyqW8J);
            this.AddFunction("set\u0077\uFE2Akefu\uFE2Adata").Execute += new CfrV8HandlerExecuteEventHandler(this.setRightMainFilter);
            this.AddFunction("\u006cog\uFE2Ae\uFE2Akefu\u007b\uFE4E朤\uFE3A\uFE38\uFE3C\u5608\uFE3E").Execute += new CfrV8HandlerExecuteEventHandler(this.setFooterFilter);
            this.AddFunction("openNew\uFE2Asession").Execute += new CfrV8HandlerExecuteEventHandler(this.setHeaderFilter);
            this.AddFunction("changeReception\uFE2AstatusHTML").Execute += new CfrV8HandlerExecuteEventHandler(this.OW1Zq9jVB0Z);
            this.AddFunction("initializeLoginE\u006ement").Execute += new CfrV8HandlerExecuteEventHandler(this.KoBZqtvsHgc);
            this.AddFunction("startChat\uFE2Ascrle").Execute += new CfrV8HandlerExecuteEventHandler(this.tE6ZqzHGWCW);
            this.AddFunction("\u0061\uFE3D\u006er\u0069\u0067\uFE44\u0065").Execute += new CfrV8HandlerExecuteEventHandler(this.ipFZ20XIJdo);
            this.AddFunction("m\u223E\uFE55\uFE49\u16481\u0368v").Execute += new CfrV8HandlerExecuteEventHandler(this.h0WZ2h48iF6);
            this.AddFunction("\u0072e\uFE2Ap\u006c\uFE20\uFE1B\u0074\u0065").Execute += new CfrV8HandlerExecuteEventHandler(this.sH6Z2UqblmN);
            this.AddFunction("changeService\uFE2Astatus").Execute += new CfrV8HandlerExecuteEventHandler(this.D29Z2pnGbvD);
            this.AddFunction("changeReception\uFE2Astatus").Execute += new CfrV8HandlerExecuteEventHandler(this.P9PZ2qr0Pyq);
            this.AddFunction("showKefu\uFE2Amsg").Execute += new CfrV8HandlerExecuteEventHandler(this.PnCZ22m2dkt);
            this.AddFunction("sendViewer\uFE2AEnter\uFE2Ama\u0067").Execute += new CfrV8HandlerExecuteEventHandler(this.setChatView);
            this.AddFunction("send\uFE2Akefu\uFE2Adata").Execute += new CfrV8HandlerExecuteEventHandler(this.gJ5ZqkVholh);
            this.AddFunction("send\uFE2Atemporary\uFE2Adata").Execute += new CfrV8HandlerExecuteEventHandler(this.setViewerStatus);
            this.AddFunction("\u006fpen\uFE2Aaudi\u006f").Execute += new CfrV8HandlerExecuteEventHandler(this.setRightWorkerCount);
            this.AddFunction("show\uFE2Avoic\u0065").Execute += new CfrV8HandlerExecuteEventHandler(this.openBrowserFile);
            // A script call to setFilter runs sendViewerLog, which only displays its decoded
            // argument.
            this.AddFunction("setFilter").Execute += new CfrV8HandlerExecuteEventHandler(this.sendViewerLog);
            this.AddFunction("\u0073et\uFE2Apopu\u0070\uFE2Afilter").Execute += new CfrV8HandlerExecuteEventHandler(this.setViewerData);
            this.AddFunction("\u0073et\uFE2As\u0065\u0073si\u156F\u004e").Execute += new CfrV8HandlerExecuteEventHandler(this.f2OZ2ZQAUMo);
            this.AddFunction("get\u0056\uFE2Aiewer\uFE2Alog").Execute += new CfrV8HandlerExecuteEventHandler(this.LhhZ2Oa3YkT);
            this.AddFunction("getKefus").Execute += new CfrV8HandlerExecuteEventHandler(this.eSaZ2TiCZxP);
            this.AddFunction("\u0068\u0069\uFE56Avie\u0077\uFE57U\u0052\u0049").Execute += new CfrV8HandlerExecuteEventHandler(this.egOZ2NC357F);
            this.AddFunction("keyDown").Execute += new CfrV8HandlerExecuteEventHandler(this.msqZ2mJo7md);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void sendViewerLog(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string json = null;
            try
            {
                // A call with no arguments does nothing and logs nothing.
                if (e.Arguments != null && e.Arguments.Length >= 1)
                {
                    // The raw argument is URL-decoded with the string UrlDecode extension and
                    // passed straight to showMsg.
                    json = e.Arguments[0].ToString().UrlDecode();
                    this.showMsg(json);
                    return;
                }
            }
            catch (Exception exception)
            {
                ("发送viewer日志失败:" + exception.ToString()).Debug();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setViewerData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ViewerData viewerDataFromJs = null;
            try
            {
                if (e.Arguments != null && e.Arguments.Length >= 1)
                {
                    // The first argument must be a JSON object that maps onto ViewerData.
                    viewerDataFromJs = JsonConvert.DeserializeObject<ViewerData>(e.Arguments[0].ToString());
                    // An empty items list is not saved. If items is missing and null, reading
                    // Count throws, and the catch below logs it.
                    if (viewerDataFromJs != null && viewerDataFromJs.items.Count != 0)
                    {
                        this.saveViewerData(viewerDataFromJs);
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                ("保存浏览器数据失败:" + exception.ToString()).Debug();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void openBrowserFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string fileUrl = null;
            try
            {
                if (e.Arguments != null && e.Arguments.Length >= 1)
                {
                    fileUrl = e.Arguments[0].ToString().UrlDecode();
                    // Paths that isEmpty reports as empty are skipped, so Util.openFile only gets
                    // non-empty decoded paths.
                    if (!isEmpty(fileUrl))
                    {
                        Util.openFile(fileUrl);
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                ("打开浏览器文件失败:" + exception.ToString()).Debug();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setRightWorkerCount(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            JObject data = null;
            try
            {
                if (e.Arguments != null && e.Arguments.Length >= 1)
                {
                    // The JSON must at least parse. Field checks happen later, inside the queued
                    // delegate.
                    data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data != null)
                    {
                        // The update goes onto the async queue and is then marshalled with
                        // BeginInvoke to the thread that owns the talk form, so setRightWorker
                        // runs on that form's UI thread.
                        ChromeControl.EnqueueAsyncAction(delegate()
                        {
                            ChromeControl.GetFrmTalk().BeginInvoke((MethodInvoker)delegate()
                            {
                                // The cast runs inside the delegate, after this method has
                                // returned. A missing or non-integer workerCurrentCount therefore
                                // throws there and is not caught by this try/catch.
                                int workerCurrentCount = (int)data["workerCurrentCount"];
                                ChromeControl.GetFrmTalk().setRightWorker(workerCurrentCount);
                            });
                        }, null, null);
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                ("获取右侧坐席数失败:" + exception.ToString()).Debug();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setViewerStatus(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            JObject data = null;
            string type = null;
            string action = null;
            // Unlike the other handlers, the parsing and conversions before the try block are
            // unguarded. A malformed argument throws back to the V8 call instead of being logged.
            if (e.Arguments == null || e.Arguments.Length < 1)
            {
                return;
            }
            data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            if (data == null)
            {
                return;
            }
            type = Convert.ToString(data["type"]);
            action = Convert.ToString(data["action"]);
            // Convert.ToInt32 throws on a status value that is not numeric, even though the steps
            // below never read the result.
            int status = Convert.ToInt32(data["status"]);
            try
            {
                // "web" or "h5", matched case-insensitively, is turned into a viewer.json URL on
                // the configured site. Any other type string is passed to Util.openFile unchanged.
                // For example, type "H5" with action "list" becomes site +
                // "/viewer/viewer.json?type=H5&action=list&accountid=" followed by the account,
                // session and operator IDs from Config.
                if (type.Equals("web", StringComparison.OrdinalIgnoreCase) || type.Equals("h5", StringComparison.OrdinalIgnoreCase))
                {
                    type = string.Concat(new object[]
                    {
                        ServerUtils.getSite(),
                        "/viewer/viewer.json?type=",
                        type,
                        "&action=",
                        action,
                        "&accountid=",
                        Config.AccountID,
                        "&seid=",
                        Config.SID,
                        "&userid=",
                        Config.OperatorID
                    });
                }
                // The same variable holds either the built URL or the original type text, so
                // openFile gets whichever the branch above left.
                Util.openFile(type);
            }
            catch (Exception exception)
            {
                ("设置访客状态失败:" + exception.ToString()).Debug();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setChatView(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length >= 1)
            {
                // Convert.ToString lets any argument value through, and isEmpty then filters out
                // blank visitor ids before any work is queued.
                string visitorid = Convert.ToString(e.Arguments[0]);
                if (!isEmpty(visitorid))
                {
                    // The window check and the update run later on the async queue, not during the
                    // script call.
                    ChromeControl.EnqueueAsyncAction(delegate()
                    {
                        // When the form has been closed or never created, getScrmWindow(false) is
                        // called before frmscrm is used again.
                        if (this.frmscrm == null || this.frmscrm.IsDisposed)
                        {
                            Init.getScrmWindow(false);
                        }
                        this.frmscrm.setChatView(visitorid);
                        // The visitor id is echoed through showMsg after the chat view has been
                        // set.
                        this.showMsg("【设置】访客会话区: " + visitorid);
                    }, null, null);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setHeaderFilter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length >= 1)
            {
                // Unlike setChatView, an empty filter string is not rejected and is forwarded as
                // is.
                string filter = Convert.ToString(e.Arguments[0]);
                ChromeControl.EnqueueAsyncAction(delegate()
                {
                    // The disposed-window check runs inside the queued delegate, so it reflects
                    // the form's state when the action runs, not when the script called.
                    if (this.frmscrm == null || this.frmscrm.IsDisposed)
                    {
                        Init.getScrmWindow(false);
                    }
                    // The filter text goes unchanged to the form's header filter.
                    this.frmscrm.setHeaderFilter(filter);
                    this.showMsg("【设置】过滤组件: " + filter);
                }, null, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setFooterFilter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length >= 1)
            {
                // The filter argument gets the same conversion and queuing as setHeaderFilter, but
                // the text goes to the footer filter.
                string filter = Convert.ToString(e.Arguments[0]);
                ChromeControl.EnqueueAsyncAction(delegate()
                {
                    if (this.frmscrm == null || this.frmscrm.IsDisposed)
                    {
                        Init.getScrmWindow(false);
                    }
                    this.frmscrm.setFooterFilter(filter);
                    // The status message is the same text used by the other filter handlers, so it
                    // does not say which area changed.
                    this.showMsg("【设置】过滤组件: " + filter);
                }, null, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setRightMainFilter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length >= 1)
            {
                // The same flow again, targeting the right-hand main filter of the SCRM form.
                string filter = Convert.ToString(e.Arguments[0]);
                ChromeControl.EnqueueAsyncAction(delegate()
                {
                    if (this.frmscrm == null || this.frmscrm.IsDisposed)
                    {
                        Init.getScrmWindow(false);
                    }
                    this.frmscrm.setRightMainFilter(filter);
                    this.showMsg("【设置】过滤组件: " + filter);
                }, null, null);
            }
        }
    }
}
