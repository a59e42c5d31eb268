using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Models;


namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AcceptChat(string visitorid)
        {
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
            if (session == null)
            {
                RegUpdateProc("updateSession", CacheKeys.SessionUpdateMarker(visitorid));
                return;
            }
            new Action(delegate
            {
                RequestAcceptChat(visitorid, session);
            }).BeginInvoke(null, null);
        }

	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void TransferChat(string visitorid, long targetoperatorid, string remark)
        {
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
            if (session == null)
            {
                RegUpdateProc("updateSession", CacheKeys.SessionUpdateMarker(visitorid));
                return;
            }
            if (targetoperatorid == 0L)
            {
                return;
            }
            new Action(delegate
            {
                RequestTransferChat(visitorid, targetoperatorid, remark, session);
            }).BeginInvoke(null, null);
        }

	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void TransferOut(string visitorid, long targetoperatorid, string remark, string targeturl, long targetaccountid)
        {
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
            if (session == null)
            {
                RegUpdateProc("updateSession", CacheKeys.SessionUpdateMarker(visitorid));
                return;
            }
            new Action(delegate
            {
                RequestTransferOut(visitorid, targetoperatorid, remark, targeturl, targetaccountid);
            }).BeginInvoke(null, null);
        }

	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AcceptTransferChat(string sessionids)
        {
            try
            {
                if (string.IsNullOrEmpty(sessionids))
                {
                    return;
                }
                new Action(delegate
                {
                    RequestAcceptTransferChat(sessionids);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppHelper.WriteDebugLog("TransferChat: " + ex.ToString());
            }
        }

	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void RejectTransferChat(string sessionids)
        {
            try
            {
                if (string.IsNullOrEmpty(sessionids))
                {
                    return;
                }
                new Action(delegate
                {
                    RequestRejectTransferChat(sessionids);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppHelper.WriteDebugLog("TransferChat: " + ex.ToString());
            }
        }

	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void CloseChat(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
                if (session == null)
                {
                    RegUpdateProc("updateSession", CacheKeys.SessionUpdateMarker(visitorid));
                    return;
                }
                if (session.IsWaiting == 1)
                {
                    SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { CacheKeys.IsWaitingField, 0 } }, CacheKeys.Session(visitorid));
                }
                if (session.Status == 3)
                {
                    RegUpdateProc("updateSession", CacheKeys.SessionCloseMarker(session.VisitorId));
                    new Action(delegate
                    {
                        RequestCloseChat(visitorid, session);
                    }).BeginInvoke(null, null);
                    return;
                }
                if (session.Status == 4)
                {
                    PushSession(session);
                    return;
                }
                if (session.IsWaiting == 1)
                {
                    new Action(delegate
                    {
                        RequestEndWaiting(visitorid, session);
                    }).BeginInvoke(null, null);
                }
                RegUpdateProc("updateSession", CacheKeys.SessionStatusMarker(session.VisitorId, session.Status));
                if (string.Compare(visitorid, Convert.ToString(AppGlobal.CurrentSelected)) == 0)
                {
                    session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
                    RegUpdateProc("updateClosedSessionItem", CacheKeys.ClosedSessionItem(Newtonsoft.Json.JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None)));
                }
            }
            catch (Exception ex)
            {
                AppHelper.WriteDebugLog("CloseChat: " + ex.ToString());
            }
        }
	
	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void RefuseChat(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
                if (session == null)
                {
                    RegUpdateProc("updateSession", CacheKeys.SessionUpdateMarker(visitorid));
                    return;
                }
                if (session.Status == 2)
                {
                    new Action(delegate
                    {
                        RequestRefuseChat(visitorid, session);
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                AppHelper.WriteDebugLog("RefuseChat: " + ex.ToString());
            }
        }

	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void InviteChat(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
                if (session == null)
                {
                    RegUpdateProc("updateSession", CacheKeys.SessionUpdateMarker(visitorid));
                    return;
                }
                new Action(delegate
                {
                    RequestInviteChat(visitorid, session);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppHelper.WriteDebugLog("InviteChat: " + ex.ToString());
            }
        }
		
	    [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void DirectChat(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(CacheKeys.Session(visitorid), "");
                if (session == null)
                {
                    RegUpdateProc("updateSession", CacheKeys.SessionUpdateMarker(visitorid));
                    return;
                }
                new Action(delegate
                {
                    RequestDirectChat(visitorid, session);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                AppHelper.WriteDebugLog("DirectChat: " + ex.ToString());
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void PushSession(WCClient.Code.Models.SessionItem session)
        {
            new Action(delegate
            {
                RequestOpenSession(session);
            }).BeginInvoke(null, null);
        }
    }
}
