/*
 * Routes each incoming chat message to a handler chosen by its kind, and each handler shows the
 * message by calling the page script ShowMsg in the embedded browser's "detail" frame. System tips
 * go instead to ShowUserTip in the "header" frame. Image, voice and video messages are downloaded
 * on a background task, and ShowMsg runs after the download only if the user was chatting when the
 * message arrived. Other kinds go through AddChatMsg first, and some also pass their text or image
 * to CEFRemoteCall.ScanMediaMsgTrig. A separate helper sends a local file as an attachment by
 * uploading it and then sending the returned id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Models;
using System.Threading.Tasks;
using ThoughtWorks.QRCode.ExceptionHandle;
using ThoughtWorks.QRCode.Codec.Util;
using ThoughtWorks.QRCode.Codec.Data;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Ecc;
using Image = WCClient.Code.Image;
using Net.HtmlUI;
using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Xml.XPath;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.WeiXin;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Management;
using Sharp.Cef.Handler;
using Sharp.Cef;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using DocumentEx;
using DocumentEx.IO;
using DocumentEx.Remoting;
using Chromium.WebBrowser;
using System.Web;
using WCClient.Logic;
using WCClient.Models;
using InputLanguages;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 消息处理
        /// <summary>
        /// Kind is an int, so each MMType value is cast for the comparison. MicroVideo and Video
        /// share one handler, as do SysNotice and Sys. Any other kind is dropped without a message.
        /// </summary>
        void msgHandler_OnRecvMsg(WXMsg w)
        {
            switch (w.Kind)
            {
                case (int)MMType.MicroVideo:
                    OnRecvWXVedio(w);
                    break;
                case (int)MMType.Video:
                    OnRecvWXVedio(w);
                    break;
                case (int)MMType.Voice:
                    OnRecvWXVoice(w);
                    break;
                case (int)MMType.Image:
                    OnRecvWXImage2(w);
                    break;
                case (int)MMType.Emoticon:
                    OnRecvWXEmotion(w);
                    break;
                case (int)MMType.App:
                    OnRecvWXApp(w);
                    break;
                case (int)MMType.Normal:
                    OnRecvWXText(w);
                    break;
                case (int)MMType.SysNotice:
                case (int)MMType.Sys:
                    OnRecvWXTip(w);
                    break;
                case (int)MMType.Contact:
                    OnRecvWXContact(w);
                    break;
                case (int)MMType.Location:
                    OnRecvWXLoc(w);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 发送文件消息
        /// <summary>
        /// The whole file is read into memory only to get its byte length for the upload call. The
        /// id that UploadMediaFile returns is then sent with the bare file name to touser.
        /// </summary>
        void SendAppMsgAttach(string path, string touser)
        {
            var b = File.ReadAllBytes(path);
            var fid = pageBase.UploadMediaFile(path, b.Length);
            pageBase.SendAppMsgAttach(fid, path.GetFileName(), touser);
        }
        #endregion

        #region 显示聊天框
        /// <summary>
        /// Does nothing beyond calling the base handler, so resource requests are served as Formium
        /// does by default.
        /// </summary>
        public override void OnRequestHandlerGetResourceHandler(object sender, global::Chromium.Event.CfxRequestHandlerGetResourceHandlerEventArgs e)
        {
            base.OnRequestHandlerGetResourceHandler(sender, e);
        }
        #endregion

        #region 微信消息处理
        /// <summary>
        /// The argument w is not used; the JSON sent to ShowUserTip is built from TmpUser.
        /// </summary>
        private void OnRecvWXTip(WXMsg w)
        {
            Browser.GetFrame("header").ExecuteJavaScript("ShowUserTip(" + TmpUser.SerializeObject(Formatting.None) + ");");
        }

        /// <summary>
        /// The chat user from AddChatMsg supplies the name used as both sender and receiver when
        /// the text is passed to ScanMediaMsgTrig.
        /// </summary>
        private void OnRecvWXText(WXMsg w)
        {
            var user = AddChatMsg(w);
            var from = user.ChatUserName;
            //显示消息到界面
            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");");
            // The text is wrapped in a one-item list, which appears to be the form
            // ScanMediaMsgTrig expects.
            CEFRemoteCall.ScanMediaMsgTrig(pageBase, new List<string>() { w.Content }, from, from);
        }
        private void OnRecvWXLoc(WXMsg w)
        {
            var user = AddChatMsg(w);
            var from = user.ChatUserName;
            //显示消息到界面
            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");");
        }
        void OnRecvWXImage2(WXMsg w)
        {
            try
            {
                // Chatting is read once, before the task starts, so the continuation acts on the
                // state at arrival rather than at the end of the download.
                bool Chatting = this.user.Chatting;
                Task.Factory.StartNew(() =>
                    pageBase.DownloadMsgFilePlus(w, Chatting)
                     ).ContinueWith((tsk) =>
                    {
                        // ContinueWith also runs when the download throws, so ShowMsg may still
                        // run without the file.
                        if (Chatting)
                            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");");
                    });
            }
            catch (Exception ex)
            {
                // Only catches errors raised while starting the task; errors inside the download
                // or the continuation are not caught here.
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Being static, this one lock object is shared by every frmMain instance.
        /// </summary>
        private static object imgLock = new object();
        private void OnRecvWXImage(WXMsg w)
        {
            var user = AddChatMsg(w);
            // ToList()[0] takes the first result as the stored image path and throws if
            // ScanMediaMsgTrig returns nothing.
            var tmpname = CEFRemoteCall.ScanMediaMsgTrig(pageBase, new List<string>() { w.Image }, w.FromUser, w.ToUser).ToList()[0];
            // Backslashes become forward slashes for the page script, for example "img\a.jpg"
            // becomes "img/a.jpg".
            w.Media = tmpname.Replace(@"\", "/");
            // Unlike the other ShowMsg calls, this one serializes without
            // Consts.DateTimeConverter.
            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None) + ");");
        }
        private string CacheImg(WXMsg w, WXUser user)
        {
            var s = pageBase.SaveImage(w.Image);
            var f = s.TryGetString("filePath");
            // For filePath "C:\c\img\a.jpg" and fileName "a.jpg" this gives "c/a.jpg", but the
            // next line replaces it, so the full filePath is returned.
            var tmpname = new DirectoryInfo(System.IO.Path.GetDirectoryName(f)).Parent.Name + "/" + s.GetString("fileName");
            tmpname = f;

            // Logs the user's display name with the cached file path.
            pageBase.Log("{0}缓存图片：{1}", user.DisplayName, f);
            return tmpname;
        }
        void OnRecvWXVoice(WXMsg w)
        {
            try
            {
                bool Chatting = this.user.Chatting;
                Task.Factory.StartNew(() =>
                    pageBase.DownloadMsgFilePlus(w, Chatting)
                     ).ContinueWith((tsk) =>
                     {
                         // As with images, whether to show the message depends on the Chatting
                         // value captured before the download.
                         if (Chatting)
                             Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");");
                     });

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        void OnRecvWXVedio(WXMsg w)
        {
            try
            {
                // Video and MicroVideo both come here and use the same download-then-show path as
                // voice and images.
                bool Chatting = this.user.Chatting;
                Task.Factory.StartNew(() =>
                    pageBase.DownloadMsgFilePlus(w, Chatting)
                     ).ContinueWith((tsk) =>
                    {
                        if (Chatting)
                            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");");
                    });
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// App messages are recorded and shown as they are, with no media download or scan.
        /// </summary>
        void OnRecvWXApp(WXMsg w)
        {
            var user = AddChatMsg(w);
            var from = user.ChatUserName;
            //显示消息到界面
            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");");
        }

        /// <summary>
        /// Works like OnRecvWXImage: the emoticon's Image is scanned, the first result becomes
        /// Media with forward slashes, and it is serialized without the date converter.
        /// </summary>
        void OnRecvWXEmotion(WXMsg w)
        {
            var user = AddChatMsg(w);
            var tmpname = CEFRemoteCall.ScanMediaMsgTrig(pageBase, new List<string>() { w.Image }, w.FromUser, w.ToUser).ToList()[0];
            w.Media = tmpname.Replace(@"\", "/");
            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None) + ");");
        }
        /// <summary>
        /// Contact cards are recorded through AddChatMsg and shown with the date converter.
        /// </summary>
        void OnRecvWXContact(WXMsg w)
        {
            var user = AddChatMsg(w);
            Browser.GetFrame("detail").ExecuteJavaScript("ShowMsg(" + w.SerializeObject(Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");");
        }
        #endregion
    }
}
