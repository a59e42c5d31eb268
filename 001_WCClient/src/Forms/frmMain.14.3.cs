using System; 
using System.Collections.Generic; 
using System.Windows.Forms; 
 
using Newtonsoft.Json; 
using Newtonsoft.Json.Linq; 
using System.Threading; 
using Chromium; 
using Chromium.Event; 
using System.Web; 
using WCClient.Properties; 
using WCClient.Forms; 
using ThoughtWorks.QRCode.Codec; 
using System.Runtime.InteropServices; 
using WCClient.Code; 
using WCClient.Code.ComModels; 
using WCClient.Code.Models; 
using WCClient.Code.MainView; 
 
using WCClient.Code.websocket; 
using WCClient.Code.FreeImageAPI; 
using System.Xml; 
using WCClient.Code.PingTest; 
using WCClient.Code.Common; 
using WCClient.Code.MainView.CtrData; 
using Net.HtmlUI; 
 
namespace WCClient.Forms 
{ 
    public partial class frmMain : Formium 
    { 
        #region 获取最后的联动数据
        /// <summary>
        /// 获取联动数据
        /// </summary>
        private void GetBGetLinkagesDataBaseData(string visitorid)
        {
            if (WCClient.Code.MainViewCommon.isUserLogin())
            {
                var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("visitor_id_" + visitorid + "_", "");
                if (session != null)
                {
                    Thread th = new Thread(delegate ()
                    {
                        bool success = false;
                        Dictionary<string, string> postData = new Dictionary<string, string>();
                        postData.Add("sessionid", session.sessionid.ToString());
                        postData.Add("visitorid", session.visitorid);
                        string url = WCClient.Code.Config.ServerURL + "Logon/Login_GetLinkagesDataBaseData/?accountid=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;

                        var sb = WCClient.Code.RequestCommon.HttpGetData(url, "Login_GetLinkagesDataBaseData", postData);
                        JObject jOb = null;
                        string result = string.Empty;
                        if (string.Compare("ok", sb) != 0)
                        {
                            jOb = JsonConvert.DeserializeObject(sb) as JObject;
                            if (CheckData.Check_Bool(jOb["success"]))
                            {
                                result = CheckData.Check_String(jOb["msg"]);
                                if (string.Compare(string.Empty, result) != 0)
                                {
                                    OnLinkagesDataBaseData(session.sessionid, result);
                                }
                            }
                            else
                            {
                                success = true;
                            }
                        }

                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new Action(() =>
                            {
                                if (!success)
                                {
                                    session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("visitor_id_" + visitorid + "_", "");
                                    this.Chromium.Browser.GetFrame("mainPage").ExecuteJavaScript("onDataBaseInfo(" + Newtonsoft.Json.JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ");");
                                }
                            }));
                        }
                    });
                    th.Start();
                }
            }
        }

        /// <summary>
        /// 重新获取联动数据
        /// </summary>
        private void ReloadLinkagesDataBaseData(string visitorid)
        {
            if (WCClient.Code.MainViewCommon.isUserLogin())
            {
                var session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("visitor_id_" + visitorid + "_", "");
                if (session != null)
                {
                    Thread th = new Thread(delegate ()
                    {
                        bool success = false;
                        Dictionary<string, string> postData = new Dictionary<string, string>();
                        postData.Add("sessionid", session.sessionid.ToString());
                        postData.Add("visitorid", session.visitorid);
                        string url = WCClient.Code.Config.ServerURL + "Logon/Login_GetLinkagesDataBaseData/?accountid=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;

                        var sb = WCClient.Code.RequestCommon.HttpGetData(url, "Login_ReloadLinkagesDataBaseData", postData);
                        JObject jOb = null;
                        string result = string.Empty;
                        if (string.Compare("ok", sb) != 0)
                        {
                            jOb = JsonConvert.DeserializeObject(sb) as JObject;
                            if (CheckData.Check_Bool(jOb["success"]))
                            {
                                result = CheckData.Check_String(jOb["msg"]);
                                if (string.Compare(string.Empty, result) != 0)
                                {
                                    OnLinkagesDataBaseData(session.sessionid, result);
                                }
                            }
                            else
                            {
                                success = true;
                            }
                        }

                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new Action(() =>
                            {
                                if (!success)
                                {
                                    session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>("visitor_id_" + visitorid + "_", "");
                                    this.Chromium.Browser.GetFrame("mainPage").ExecuteJavaScript("onDataBaseInfo(" + Newtonsoft.Json.JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ");");
                                }
                            }));
                        }
                    });
                    th.Start();
                }
            }
        }
        #endregion

    }
} 
