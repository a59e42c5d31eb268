using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        //向服务端请求会话数据
        private void RequestSessionData(string visitorid, SessionItem session)
        {
            Dictionary<string, string> dic;
            string requestURL;
            string html;
            JObject jObject;
            string msg;
            bool success;

            dic = new Dictionary<string, string>();
            dic.Add("sessionid", session.sessionid.ToString());
            dic.Add("visitorid", session.visitorid);

            requestURL = Config.ServerURL + "API/sessionData.do?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            html = RequestCommon.HttpGetData(requestURL, "GET", dic);

            success = false;
            jObject = null;
            msg = string.Empty;

            if (string.Compare("", html) != 0)
            {
                jObject = JsonConvert.DeserializeObject(html) as JObject;
                if (!CheckData.Check_Bool(jObject["error"]))
                {
                    success = true;
                }
                else
                {
                    msg = Convert.ToString(CheckData.Check_String(jObject["msg"]));
                    if (string.Compare("", msg) != 0)
                    {
                        ShowSessionMessage(session.sessionid, msg);
                    }
                }
            }

            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(new Action(() =>
                {
                    if (!success)
                    {
                        session = SessionCacheManager.GetCacheModel<SessionItem>("wc_session" + visitorid, "");
                        this.Chromium.Browser.GetFrame("frame_1").ExecuteJavaScript("SetAllData(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
                    }
                }));
            }
        }

        //向服务端提交会话数据
        private void SubmitSessionData(string visitorid, SessionItem session)
        {
            Dictionary<string, string> dic;
            string requestURL;
            string html;
            JObject jObject;
            string msg;
            bool success;

            dic = new Dictionary<string, string>();
            dic.Add("sessionid", session.sessionid.ToString());
            dic.Add("visitorid", session.visitorid);

            requestURL = Config.ServerURL + "API/sessionData.do?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            html = RequestCommon.HttpGetData(requestURL, "POST", dic);

            success = false;
            jObject = null;
            msg = string.Empty;

            if (string.Compare("", html) != 0)
            {
                jObject = JsonConvert.DeserializeObject(html) as JObject;
                if (!CheckData.Check_Bool(jObject["error"]))
                {
                    success = true;
                }
                else
                {
                    msg = Convert.ToString(CheckData.Check_String(jObject["msg"]));
                    if (string.Compare("", msg) != 0)
                    {
                        ShowSessionMessage(session.sessionid, msg);
                    }
                }
            }

            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(new Action(() =>
                {
                    if (!success)
                    {
                        session = SessionCacheManager.GetCacheModel<SessionItem>("wc_session" + visitorid, "");
                        this.Chromium.Browser.GetFrame("frame_1").ExecuteJavaScript("SetAllData(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
                    }
                }));
            }
        }
    }
}
