/*
 * Sends a robot answer into a chat. A picture answer is downloaded first, and a shrunken JPEG
 * preview is cached as Base64 in GlobalHelper.MsgImages under its URL. After an optional delay,
 * the answer goes out as a file or as text, and then the matched knowledge item's follow-up
 * replies are passed on.
 */
using System;
using System.IO;
using System.Drawing;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Services;
using System.Threading;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        /// <summary>
        /// Looks up a string by numeric id through StringTable.ResourceLookup.GDW0hjWIw4Y and casts
        /// the result to string.
        /// </summary>
        private static string GetStringResource(int id)
        {
            return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        private void DoAnswer(ChatContext context, WXMsg answer, Knowledge kitem)
        {
            string filePath = string.Empty;
            bool flag = CheckData.IsPicContent(answer.Content);
            if (flag)
            {
                answer.Type = 3;
                // Removes a resource text from the content, leaving the picture URL that keys the
                // download and the cache.
                string picUrl = answer.Content.Replace(GetStringResource(81600), "");
                filePath = GlobalHelper.DownLoadPic(picUrl);
                // A failed download ends the method, so nothing is sent at all.
                if (string.IsNullOrEmpty(filePath))
                    return;
                FileInfo fileInfo = new FileInfo(filePath);
                answer.FileName = fileInfo.Name;
                answer.FileSize = fileInfo.Length.ToString();
                // Holding SyncRoot makes the ContainsKey check and the Add one step, so concurrent
                // answers for the same URL cache it once.
                lock (GlobalHelper.MsgImages.SyncRoot)
                {
                    if (!GlobalHelper.MsgImages.ContainsKey(picUrl))
                    {
                        try
                        {
                            using (Bitmap image = new Bitmap(filePath))
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                Image sImage = CImageLibrary.GetOutputSizeImage(image, 75);
                                sImage.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                // The cached value is a resource prefix followed by the Base64
                                // JPEG bytes.
                                GlobalHelper.MsgImages.Add(picUrl, GetStringResource(110024) + Convert.ToBase64String(memoryStream.ToArray()));
                            }
                        }
                        catch
                        {
                            // If loading or resizing the picture fails, the answer is dropped
                            // unsent.
                            LogHelper.Log(GetStringResource(110068));
                            return;
                        }
                    }
                }
            }
            if (WeiXinApp.RobotReplyDelay > 0)
            {
                // The delay is in seconds and blocks this thread; for example, a delay of 3 sleeps
                // 3000 ms.
                Thread.Sleep(WeiXinApp.RobotReplyDelay * 1000);
            }
            // Type 3 may also be preset on a non-picture answer, in which case filePath is still
            // empty.
            bool flag3 = answer.Type == 3;
            if (flag3)
            {
                SendFile(answer, filePath);
            }
            else
            {
                SendMsg(answer, false);
            }
            if (kitem != null)
            {
                // The three span/answer pairs are handed on in fixed order with the robot's own
                // user name.
                RobotReply(kitem.span1, kitem.answer1, context.me.UserName);
                RobotReply(kitem.span2, kitem.answer2, context.me.UserName);
                RobotReply(kitem.span3, kitem.answer3, context.me.UserName);
            }
        }
    }
}
