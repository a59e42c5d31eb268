/*
 * Entry points on the main window that take a visitor id, a URL or a JSON object, check session or
 * chat state, and then open the matching WinForms dialog on the UI thread. The custom-info methods
 * read their field names through Lang.Get keys and pass the values into frmSCustSave or frmWCust.
 * The send methods use a file picker and check file count and size before handing the files to
 * frmSInputS, reporting problems through ExecuteJavascript alerts. Every method wraps its body in
 * try/catch and reports failures with Log.Fatal instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using WeiXinUI;
using NPinyin;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.Web;
using WCClient.Code;
using WCClient.Code.Core;
using WCClient.Code.UI;
using WCClient.Code.IO.WS;
using WCClient.Code.IO.WebSocket;
using WCClient.Code.IO.WebSocket.Json;
using WCClient.Code.IO.WebSocket.Json.Event;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Helpers;
using WCClient.Code.Servers;
using WCClient.Code.Servers.Login;
using WCClient.Code.Db;
using WCClient.Code.vmall;
using WCClient.Code.IO;
using WCClient.Code.Servers.WebChat;
using WCClient.Code.Servers.Visitor;
using WCClient.Code.Servers.Sys;
using WCClient.Code.Servers.WebChat.S2C;
using WCClient.Code.Servers.WebChat.C2S;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Client;
using WCClient.Code.WeiXin.Util;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Models.CDN;
using WCClient.Code.wxwork;
using WCClient.Code.MultilingualWeb.content;
using WCClient.Code.MultilingualWeb;
using WCClient.Code.Http;
using System.Net.Sockets;
using NPOI.SS.Formula.Eval;
using System.Web.UI.WebControls;
using WCClient.Code.Dertu;
using ThoughtWorks.QRCode.Codec;
using System.Drawing.Imaging;
using System.Management;
using WCClient.Code.jkApi.ApiParam;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Opens the save-custom-field dialog for a web visitor, taking the visitor id, column
        /// name, value and optional tag settings from the JSON object.
        /// </summary>
        public void SaveCustomInfo(JObject data)
        {
            try
            {
                // A null payload is ignored silently, so no dialog opens.
                if (data == null)
                {
                    return;
                }
                // 客户访客唯一ID
                string visitorid = (string)data[Lang.Get(1391)];
                string value = (string)data[Lang.Get(1249)];
                string column = (string)data[Lang.Get(1248)];
                long tagid = 0;
                string tagact = string.Empty;
                // The tag fields are read only when the Lang.Get(1254) key is present; otherwise
                // tagid stays 0 and tagact stays empty, and those defaults go to the dialog.
                if (data[Lang.Get(1254)] != null)
                {
                    tagid = data[Lang.Get(1253)].ToInt64();
                    tagact = (string)data[Lang.Get(1254)];
                }
                this.RunOnUI(new Action(() =>
                {
                    // The dialog is created and shown inside Invoke so it runs on this form's
                    // thread; ShowDialog blocks there until the user closes it.
                    this.Invoke((MethodInvoker)delegate(){
                        frmSCustSave frmSCust = new frmSCustSave()
                        {
                            VisitorID = visitorid,
                            Column = column,
                            Value = value,
                            HtmlUI = this,
                            TagID = tagid,
                            TagID_ACT = tagact,
                        };
                        DialogResult result = frmSCust.ShowDialog();
                        // The form is closed explicitly only on OK; any other result returns
                        // without calling Close.
                        if (result == DialogResult.OK)
                        {
                            frmSCust.Close();
                        }
                    });                    
                }));
            }
            catch (Exception ex)
            {
                Log.Fatal("*frmMain.SaveCustomInfo()" + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the customer-info dialog for a WeChat user. The id field carries both the app id
        /// and the user name, split on '|'.
        /// </summary>
        public void SaveWeChatCustomInfo(JObject data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }
                string strUserName = data[Lang.Get(1391)] + "";
                // For an id like "app1|userA", strAppID becomes "app1" and strToUserName becomes
                // "userA". A value with no '|' makes strArray[1] throw, and the catch below logs
                // it.
                string[] strArray = strUserName.Split('|');
                string strToUserName = strArray[1];
                string strAppID = strArray[0];
                // Both the chat context and the user must exist; if either lookup returns null,
                // the method returns without showing anything.
                ChatContext ctx = WeiChatContextHelper.GetWeChatContext(strAppID);
                if (ctx == null)
                {
                    return;
                }
                WXUser wx = ctx.FindUser(strToUserName) as WXUser;
                if (wx == null)
                {
                    return;
                }
                string value = (string)data[Lang.Get(1249)];
                string column = (string)data[Lang.Get(1248)];
                long tagid = 0;
                string tagact = string.Empty;
                // Same tag handling as SaveCustomInfo: without the Lang.Get(1254) key, tagid is 0
                // and tagact is empty.
                if (data[Lang.Get(1254)] != null)
                {
                    tagid = data[Lang.Get(1253)].ToInt64();
                    tagact = (string)data[Lang.Get(1254)];
                }
                this.RunOnUI(new Action(() =>
                {
                    Net.HtmlUI.Form form = new Net.HtmlUI.Form();
                    // ctx has already been checked for null above, so at this point the form is
                    // sized 340 wide by 570 high.
                    form.Width = ctx == null ? 410 : 340;
                    form.Height = ctx == null ? 220 : 570;
                    List<Net.HtmlUI.Form> list = Net.HtmlUI.Form.GetChildForms();
                    if (list.Count > 0)
                    {
                        // Any open frmSCust, frmWCust or frmSMySetting child forms are closed
                        // first, each through its own Invoke, so only this new dialog is left
                        // showing.
                        foreach (Net.HtmlUI.Form item in list)
                        {
                            if (item is frmSCust || item is frmWCust || item is frmSMySetting)
                            {
                                item.Invoke((Action)delegate { item.Close(); });
                            }
                        }
                    }
                    frmWCust frm1 = new frmWCust(form)
                    {
                        wx = wx,
                        Column = column,
                        Value = value,
                        HtmlUI = this,
                        TagID = tagid,
                        TagID_ACT = tagact,
                    };
                    DialogResult result = frm1.ShowDialog();
                    // On OK, the user is looked up again and ReNameUser is given that user's
                    // current NickName, so the chat context gets the name as it stands after the
                    // dialog.
                    if (result == DialogResult.OK)
                    {
                        ctx.ReNameUser(strToUserName, ctx.FindUser(strToUserName).NickName);
                        frm1.Close();
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.Fatal("*frmMain.SaveWeChatCustomInfo()" + ex.ToString());
            }
        }

        /// <summary>
        /// When the URL lacks either prefix, it is turned into a file-server request. The result is
        /// Config.FileServer, the given url, the base64url-encoded name, the account id, the SID
        /// and the operator id, joined with fixed separators. Either way, FileIO.Download gets the
        /// final string.
        /// </summary>
        public void Download(string url, string name, int accessway)
        {
            try
            {
                if (!url.StartsWith("<ws>", StringComparison.OrdinalIgnoreCase)
                    && !url.StartsWith("<https:>", StringComparison.OrdinalIgnoreCase))
                {
                    url = Config.FileServer + "<MP>" + url + "<MP>" + base64urlencode(name) + "<MP>" + Config.AccountID
                        + "<MP>" + Config.SID + "<3><" + Config.OperatorID;
                }
                FileIO.Download(url);
            }
            catch (Exception ex)
            {
                Log.Fatal("*frmMain.Download()" + ex.ToString());
            }
        }

        /// <summary>
        /// Lets the agent choose up to five image files for a web visitor and opens frmSInputS with
        /// them.
        /// </summary>
        public void SendImage(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Code.WebChat.Constant.NSTOREKEY.CST_SESSIONITEM + visitorid);
                // Nothing happens when no session is cached for this visitor, or when its
                // DisabledSend flag is 1.
                if (session == null || session.DisabledSend == 1)
                {
                    return;
                }
                // Only sessions whose AgentID is 0 continue; any other value returns without
                // opening the picker.
                if (session.AgentID != 0)
                {
                    return;
                }
                this.Invoke((MethodInvoker)delegate ()
                {
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.Multiselect = true;
                    // The size in the filter text uses integer division: a limit of 10485760 bytes
                    // shows as 10, and 5000000 bytes shows as 4, because 4882 / 1024 is truncated.
                    ofd.Filter = Lang.Get(13689) + Config.Send_Pic_Size_Max / 1024 / 1024 + Lang.Get(13690) + Lang.Get(23882) + Lang.Get(13691);
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        if (ofd.FileNames.Length == 0)
                        {
                            return;
                        }else if (ofd.FileNames.Length > 5)
                        {
                            ExecuteJavascript("<alert(i18n>" + Lang.Get(13692) + Lang.Get(13693) + Lang.Get(13694) + Lang.Get(13695) + "<$><;aler>");
                            return;
                        }
                        String[] uploads = ofd.FileNames;
                        for (int i = 0; i < uploads.Length; i++) {
                            String strFile = uploads[i];
                            FileInfo fi = new FileInfo(strFile);
                            // A single oversized file aborts the whole batch, so frmSInputS is
                            // never opened with only part of the selection.
                            if (fi.Length > Config.Send_Pic_Size_Max)
                            {
                                ExecuteJavascript("<alert(i18n>" + Lang.Get(13696) + @"<\><;aler>" + Lang.Get(13697) + Lang.Get(13690) + Lang.Get(23882) + Lang.Get(13691) + "<$><;aler>");
                                return;
                            }
                        }
                        // The input form is shown modeless with every selected path, so the main
                        // window stays usable while it is open.
                        frmSInputS ct = new frmSInputS()
                        {
                            uploads = ofd.FileNames,
                            visitorid = visitorid,
                            HtmlUI = this
                        };
                        ct.Show();
                    }
                });                
            }
            catch (Exception ex)
            {
                Log.Fatal("*frmMain.SendImage()" + ex.ToString());
            }
        }

        /// <summary>
        /// Same flow as SendImage, but for any file type. The size limit for each file depends on
        /// whether its extension is in the image list.
        /// </summary>
        public void SendFile(string visitorid)
        {
            try
            {

                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Code.WebChat.Constant.NSTOREKEY.CST_SESSIONITEM + visitorid);
                if (session == null || session.DisabledSend == 1)
                {
                    return;
                }
                if (session.AgentID != 0)
                {
                    return;
                }
                this.Invoke((MethodInvoker)delegate ()
                {
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.Multiselect = true;
                    // The filter text shows MP4_Size_Max in whole megabytes, truncated the same
                    // way as in SendImage.
                    ofd.Filter = Lang.Get(13690) + Config.MP4_Size_Max / 1024 / 1024 + Lang.Get(13699);
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        if (ofd.FileNames.Length == 0)
                        {
                            return;
                        }
                        else if (ofd.FileNames.Length > 5)
                        {
                            ExecuteJavascript("<alert(i18n>" + Lang.Get(13700) + Lang.Get(13693) + Lang.Get(13694) + Lang.Get(13695) + "<$><;aler>");
                            return;
                        }
                        String[] uploads = ofd.FileNames;
                        for (int i = 0; i < uploads.Length; i++)
                        {
                            String strFile = uploads[i];
                            FileInfo fi = new FileInfo(strFile);
                            // The extension is lower-cased and its leading dot removed before the
                            // lookup, so "photo.JPG" is checked as "jpg". A file with no extension
                            // gives an empty string, is treated as a document, and is held to
                            // Doc_Size_Max.
                            string ext = Path.GetExtension(strFile).ToLower();
                            bool isimage = ext.Length > 0 && Code.Config.ChatConstConfig.FILE_EXTENSIONS_IMG_LIST.Contains(ext.Substring(1));
                            if (isimage)
                            {
                                // Images must stay within Send_Pic_Size_Max, and all other files
                                // within Doc_Size_Max. The first file over its limit shows an
                                // alert and stops the whole send.
                                if(fi.Length > Config.Send_Pic_Size_Max)
                                {
                                    ExecuteJavascript("<alert(i18n>" + Lang.Get(13696) + @"<\><;aler>" + Lang.Get(13697) + Lang.Get(13690) + Lang.Get(23882) + Lang.Get(13701) + "<$><;aler>");
                                    return;
                                }
                            }
                            else
                            {
                                if (fi.Length > Config.Doc_Size_Max)
                                {
                                    ExecuteJavascript("<alert(i18n>" + Lang.Get(13702) + @"<\><;aler>" + Lang.Get(13692) + Lang.Get(13703) + Lang.Get(13701) + "<$><;aler>");
                                    return;
                                }
                            }
                            
                        }
                        // The input form gets the full selection, images and documents mixed, once
                        // every file has passed its check.
                        frmSInputS ct = new frmSInputS()
                        {
                            uploads = ofd.FileNames,
                            visitorid = visitorid,
                            HtmlUI = this
                        };
                        ct.Show();
                    }
                });
                    
    
            }
            catch (Exception ex)
            {
                Log.Fatal("*frmMain.SendFile()" + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the rating-invitation form for a visitor. This needs only a cached session; unlike
        /// the send methods, it does not check DisabledSend or AgentID.
        /// </summary>
        public void InviteScore(string visitorid)
        {
            try
            {
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(Code.WebChat.Constant.NSTOREKEY.CST_SESSIONITEM + visitorid);
                if (session == null)
                {
                    return;
                }
                this.RunOnUI(new Action(() =>
                {
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        // frmInviteScore is shown modeless, so several invitations can be open at
                        // once.
                        frmInviteScore frm = new frmInviteScore()
                        {
                            visitorid = visitorid,
                            HtmlUI = this
                        };
                        frm.Show();
                    });
                        
                }));
            }
            catch (Exception ex)
            {
                Log.Fatal("*frmMain.InviteScore()" + ex.ToString());
            }
        }

        public void StartInnerChat(long receiver)
        {
            try
            {
                // Any exception thrown while queuing the action through RunOnUI is logged by the
                // catch below.
                this.RunOnUI(new Action(() =>
                {

                }));
            }
            catch (Exception ex)
            {
                Log.Fatal("*frmMain.StartInnerChat()" + ex.ToString());
            }
        }

    }
}
