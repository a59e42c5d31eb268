using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private void getCallModel(string sessionids)
        {
            Task.Factory.StartNew(() =>
            {
                bool success;
                Dictionary<string, string> hcset = new Dictionary<string, string>();
                hcset.Add(RequestCommon.Cookie, sessionids);
                string url = Config.ServerURL + "&appid=" + Config.AccountID + "&" + DateTime.Now.Ticks;
                string result = RequestCommon.HttpGetData(url, setting_getcallmsg, hcset);
                success = false;
                JObject resultObj = null;
                if (result != string.Empty)
                {
                    resultObj = JsonConvert.DeserializeObject(result) as JObject;
                    if (!Common.CheckData.Check_Bool(resultObj["ok"]))
                        success = true;
                }
                if (IsHandleCreated && IsDisposed == false)
                    BeginInvoke(new Action(() =>
                    {
                        if (!success)
                        {
                        }
                    }));
            });
        }

        private void setSession(string visitorid)
        {
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CachePath.REQUEST_SETTING_SYNCH + visitorid + ".wc", "");
            Task.Factory.StartNew(() =>
            {
                bool success;
                Dictionary<string, string> hcset = new Dictionary<string, string>();
                hcset.Add("sessionid", session.sessionid.ToString());
                hcset.Add("visitorid", session.visitorid.ToString());
                string url = Config.ServerURL + "&appid=" + Config.AccountID + "&" + DateTime.Now.Ticks;
                string result = RequestCommon.HttpGetData(url, setting_getrevokemessage, hcset);
                success = false;
                JObject jsonresult = null;
                string key = string.Empty;
                if (result != string.Empty)
                {
                    jsonresult = JsonConvert.DeserializeObject(result) as JObject;
                    if (!Common.CheckData.Check_Bool(jsonresult["ok"]))
                    {
                        success = true;
                        if (jsonresult["count"] != null)
                        {
                            int count = Common.CheckData.Check_Int(jsonresult["count"]);
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "unreadcount", count } }, CachePath.REQUEST_SETTING_SYNCH + visitorid + ".wc");
                        }
                    }
                    else
                    {
                        key = Common.CheckData.Check_String(jsonresult["key"]);
                        if (key != string.Empty)
                            showSessionMessage(session.sessionid, key);
                    }
                }
                if (IsHandleCreated && IsDisposed == false)
                    BeginInvoke(new Action(() =>
                    {
                        session = SessionCacheManager.GetCacheModel<SessionItem>(CachePath.REQUEST_SETTING_SYNCH + visitorid + ".wc", "");
                        Chromium.Browser.GetFrame("content").ExecuteJavaScript("setSession(" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ");");
                        if (string.Compare(session.visitorid, Common.CheckData.Check_String(AppGlobal.CurrentSelected)) == 0)
                            Chromium.Browser.GetFrame("chat").ExecuteJavaScript("setCurrentSession(" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ");");
                        if (!success)
                            ExecuteJavascript("refresh('" + ScriptHelper.GetArgument() + "');");
                    }));
            });
        }
    }
}
