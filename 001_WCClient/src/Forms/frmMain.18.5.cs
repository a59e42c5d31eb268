using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private static string GetString(int id)
        {
            return (string)mjeLm5oh1uTCDAMHdRb.GApNEGoBLdaXiMr7N4c.znZTgQ5dIV7(id);
        }

        private void SyncSessionState(string visitorid, SessionItem session)
        {
            bool success = false;
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add(GetString(8346), session.sessionid.ToString());
            dictionary.Add(GetString(8280), session.visitorid);
            string requestURL = string.Concat(new object[]
            {
                Config.ServerURL,
                GetString(88192),
                Config.AccountID,
                GetString(10480),
                DateTime.Now.Ticks
            });
            string content = RequestCommon.HttpGetData(requestURL, GetString(379650), dictionary);
            success = false;
            JObject jobject = null;
            string message = string.Empty;
            if (string.Compare(GetString(26806), content) != 0)
            {
                jobject = JsonConvert.DeserializeObject(content) as JObject;
                if (!CheckData.Check_Bool(jobject[GetString(26832)]))
                {
                    success = true;
                }
                else
                {
                    message = (string)CheckData.Check_String(jobject[GetString(26850)]);
                    if (string.Compare(GetString(23216), message) != 0)
                    {
                        Nl14WtkP9Y(session.sessionid, message);
                    }
                }
            }
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            BeginInvoke(new Action(() =>
            {
                if (success)
                {
                    return;
                }
                session = SessionCacheManager.GetCacheModel<SessionItem>(GetString(8320) + visitorid + GetString(584), "");
                Chromium.Browser.GetFrame(GetString(18848)).ExecuteJavaScript(GetString(379032) + JsonConvert.SerializeObject(session, Formatting.None) + GetString(702));
            }));
        }

        private void CheckSessionState(SessionItem session)
        {
            bool success = false;
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add(GetString(8346), session.sessionid.ToString());
            dictionary.Add(GetString(8280), session.visitorid);
            string requestURL = string.Concat(new object[]
            {
                Config.ServerURL,
                GetString(88192),
                Config.AccountID,
                GetString(10480),
                DateTime.Now.Ticks
            });
            string content = RequestCommon.HttpGetData(requestURL, GetString(379674), dictionary);
            success = false;
            JObject jobject = null;
            if (string.Compare(GetString(26806), content) != 0)
            {
                jobject = JsonConvert.DeserializeObject(content) as JObject;
                if (!CheckData.Check_Bool(jobject[GetString(26832)]))
                {
                    success = true;
                }
            }
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            BeginInvoke(new Action(() => { }));
        }
    }
}
