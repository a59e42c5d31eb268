/*
 * Declares a two-value chat status, with offline as the default 0, and callback signatures for
 * sync updates and stops, contact list and top-chat changes, message sync, local data sync and
 * chat list sync. Most take a uin string; the top-chat handler also passes an int op.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Web;
using WCClient.Code.WeiXin.Models;
using WCClient.Controls.CaptureImage;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.WeiXin.Services
{ 
    public enum ChatStatus
    {
        offline = 0,
        online = 1
    }

    public delegate void WXSyncUpdateEventHandler(string uin,WXUser user);
    public delegate void WXSyncStopEventHandler(string uin);
    public delegate void WXContactUpdateHandler(List<WXUser> contacts);
    public delegate void WXTopChatEventHandler(string uin,WXUser user,int op);
    public delegate void WXSyncEventHandler(string uin,WXMsg msg);
    public delegate void WXSyncLocalDataEventHandler(string uin);
    public delegate void WXChatListSyncEventHandler(string uin);
}
