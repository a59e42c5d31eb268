/*
 * Hosts a Chromium page and, once its main frame has loaded, pushes account, operator and server
 * settings into the page's JavaScript as one JSON string. The request helpers each build a query
 * URL carrying the account ID and a tick timestamp, URL-encode an optional JSON body under the
 * "body" key, and hand both to RequestCommon. The two token-based helpers return an empty string
 * when no token can be obtained. Plain Get and Post helpers talk to arbitrary URLs.
 * InitializeComponent wires the load-end, form Load and drag-enter handlers, and the dev tools
 * hotkey is registered in Load and answered in WndProc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms;

public partial class frmMarketing : WinFormium
{
    private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
    {
        try
        {
            // Only the main frame triggers initialisation, so sub-frame loads do not call
            // g_app._init_data again.
            if (e.Frame.IsMain)
            {
                var jsobj = new JObject();
                jsobj.Add("AppTitle", SystemSetting.AppTitle);
                jsobj.Add("aID", Config.AccountID);
                jsobj.Add("oID", Config.OperatorID);
                jsobj.Add("oName", Config.OperatorName);
                jsobj.Add("groupID", Config.GroupID);
                jsobj.Add("webSocketServer", Config.ServerURL);
                jsobj.Add("webURL", Config.WebURL);
                jsobj.Add("webHost", Config.StaticHost);
                jsobj.Add("dataserver", Config.ServerDomain);
                jsobj.Add("uploadServer", Config.UploadURL);
                jsobj.Add("publicStyleURL", Config.StyleURL);
                jsobj.Add("publicFaceURL", Config.FaceURL);
                jsobj.Add("publicAvatarURL", Config.AvatarURL);
                jsobj.Add("avatar", Config.Avatar);
                jsobj.Add("accountSetting", JToken.FromObject(Config.UserSetting));
                jsobj.Add("permissions", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                jsobj.Add("webMPHost", Config.MPHost);
                jsobj.Add("weWorkHost", Config.WeChatHost);
                jsobj.Add("publicWeiboHost", Config.WeiboHost);
                // The cache key is built by concatenation, giving "setting4".
                var mainitems =
                    SettingCacheManager.GetCacheList<DictionaryItem>(
                        "setting" + 4, "");
                jsobj.Add("publicDirURL", JToken.FromObject(mainitems));

                // The JSON is embedded in a single-quoted JavaScript literal, so backslashes are
                // doubled first and quotes escaped second. For it's this gives it\'s. In the
                // reverse order the added backslash would itself be doubled to it\\'s, which ends
                // the literal early.
                var json = JsonConvert.SerializeObject(jsobj).Replace("\\", "\\\\").Replace("'", "\\'");
                ExecuteJavascript($"g_app._init_data('{json}')");
            }
        }
        catch (Exception ex)
        {
            // Any failure is only logged, and the page is left without its init data.
            LogHelper.Log("初始化页面失败：" + ex);
        }
    }

    private void frmMain_Load(object sender, EventArgs e)
    {
        var debugging = AppGlobal.DevToolsEnabled();
        // The hotkey is registered only when dev tools are enabled, so WndProc never sees it
        // otherwise.
        if (debugging) WINDOW_MSGE.RegisterDevToolsHotKey(this);
    }

    protected override void WndProc(ref Message m)
    {
        // The base call runs first so normal message handling is kept. Dev tools open only for
        // WM_HOTKEY with the matching hotkey ID.
        base.WndProc(ref m);
        if (m.Msg == WINDOW_MSGE.WM_HOTKEY && ((int)m.WParam == WINDOW_MSGE.DevToolsHotKeyId)) Chromium.ShowDevTools();
    }


    /// <summary>
    ///     调用企业微信令牌请求
    /// </summary>
    /// <param name="act"></param>
    /// <param name="obj"></param>
    /// <param name="file"></param>
    /// <returns></returns>
    public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
    {
        var path = new Dictionary<string, string>();
        // A null obj still adds the "body" key, with a null value.
        path.Add("body", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
        // The Ticks value changes on every call, so repeated requests use distinct URLs.
        var url = $"{Config.MPHost}?act=wetoken&accountID={Config.AccountID}&t={DateTime.Now.Ticks}";
        return RequestCommon.HttpGetData(url, act, path, file);
    }


    /// <summary>
    ///     调用服务器请求
    /// </summary>
    /// <param name="act"></param>
    /// <param name="obj"></param>
    /// <param name="file"></param>
    /// <returns></returns>
    public string WeChatHttpRequest(string act, JObject obj, string file = "")
    {
        var path = new Dictionary<string, string>();
        path.Add("body", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
        var url = $"{Config.ServerURL}?act=weapi&accountID={Config.AccountID}&t={DateTime.Now.Ticks}";
        return RequestCommon.HttpGetData(url, act, path, file);
    }

    /// <summary>
    ///     调用企业微信客服请求
    /// </summary>
    /// <param name="method"></param>
    /// <param name="act"></param>
    /// <param name="obj"></param>
    /// <param name="file"></param>
    /// <returns></returns>
    public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
    {
        // No token yields an empty string rather than a request or an exception.
        var token = SettingCacheManager.GetWAccessToken(true);
        string json;
        if (token != null)
        {
            var path = new Dictionary<string, string>();
            path.Add("body", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            var url =
                $"{Config.WeChatHost}?act={method}&accountID={Config.AccountID}&t={DateTime.Now.Ticks}&token={token.token}";
            // Unlike the other helpers, this one goes through RequestCommon.HttpGet instead of
            // HttpGetData.
            json = RequestCommon.HttpGet(url, act, path, file);
        }
        else
        {
            json = "";
        }

        return json;
    }

    /// <summary>
    ///     调用程序AIP客户端请求
    /// </summary>
    /// <param name="act"></param>
    /// <param name="obj"></param>
    /// <param name="file"></param>
    /// <returns></returns>
    public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
    {
        var token = SettingCacheManager.GetMPAccessToken(false);
        // The first call passes false. Only if it returns null is a second call made with true.
        // Both null gives an empty result.
        if (token == null) token = SettingCacheManager.GetMPAccessToken(true);
        string json;
        if (token != null)
        {
            var path = new Dictionary<string, string>();
            path.Add("body", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            var url =
                $"{Config.MPHost}?act=withAPI&accountID={Config.AccountID}&t={DateTime.Now.Ticks}&token={token.token}";
            json = RequestCommon.HttpGetData(url, act, path, file);
        }
        else
        {
            json = "";
        }

        return json;
    }

    public string Get(string url)
    {
        string result;
        // The response is read with StreamReader's default encoding handling. Exceptions from the
        // request reach the caller.
        using (var stream = WebRequest.Create(url).GetResponse().GetResponseStream())
        {
            var str = "";
            using (var r = new StreamReader(stream))
            {
                str = r.ReadToEnd();
            }

            result = str;
        }

        return result;
    }

    public string Post(string posturl, string strParam)
    {
        Stream outstream = null;
        WebRequest request;
        try
        {
            var encoding = Encoding.GetEncoding("utf-8");
            request = WebRequest.Create(posturl);
            request.Method = "POST";
            var data = encoding.GetBytes(strParam);
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count, not the character count. For example, "a=é"
            // has 3 characters but 4 bytes.
            request.ContentLength = data.Length;
            outstream = request.GetRequestStream();
            outstream.Write(data, 0, data.Length);
            using var response = (HttpWebResponse)request.GetResponse();
            using var sr = new StreamReader(response.GetResponseStream(), encoding);
            var result = sr.ReadToEnd();
            return result;
        }
        catch (Exception)
        {
            // Exceptions are rethrown unchanged. The finally block still disposes the request
            // stream.
            throw;
        }
        finally
        {
            outstream?.Dispose();
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Designer components are released only on explicit disposal, before the base form cleans
        // up.
        if (disposing)
            if (components != null)
                components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows 窗体设计器生成的代码

    /// <summary>
    /// Besides layout, this sets up the Load handler, the Chromium load-end handler, and a
    /// drag-enter handler that sets a return value of true for every drag.
    /// </summary>
    private void InitializeComponent()
    {
        SuspendLayout();
        AutoScaleDimensions = new SizeF(6F, 12F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1008, 561);
        MinimumSize = new Size(1024, 600);
        Name = "frmMarketing";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "frmMarketing";
        Load += frmMain_Load;
        Icon = Resource.AppIcon;
        LoadHandler.OnLoadEnd += Chromium_OnLoadEnd;
        DragHandler.OnDragEnter += (o, args) =>
        {
            args.SetReturnValue(true);
        };

        ResumeLayout(false);
    }

    #endregion
}
