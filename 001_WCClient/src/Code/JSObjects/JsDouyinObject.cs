/*
 * Carries JavaScript callbacks from the embedded Chromium browser into the desktop UI for the
 * partial class JsDouyinObject. Most handlers first check that the script passed at least one
 * argument and parse the first one as a JSON object. They then move the real work onto the UI
 * thread with InvokeOnUiThreadIfRequired, where it calls helpers elsewhere in the class or on
 * webWeChat. The publish-list, favorite-list and comment-list handlers feed aweme or comment
 * arrays into loaders and use has_more to decide about further paging. The favorite-list handler
 * also drives automatic commenting according to Config.autoCommentType, and FormatVideoComments
 * turns a JSON comment array into a list with pinned comments first.
 */
using Chromium.Remote.Event;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Views;
using WCClient.UI;
using WCClient.Properties;
using WCClient.Code.Views.WindowForms;
using WCClient.Code.Helper;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Drawing;

namespace WCClient.Code.JSObjects
{
    public partial class JsDouyinObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 获取视频作品原始链接
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CfrV8HandlerExecuteEventArgs"/> instance containing the event data.</param>
        /// <returns>System.Void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetVideoDetail(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // A call with no arguments is dropped silently, and no error reaches the script.
            if (e.Arguments == null || e.Arguments.Length == 0)
                return;
            {
                JsDouyinObject jsDouyin = this;
                // Parsing runs on the callback's thread before the hop to the UI thread, so
                // malformed JSON throws here. When the object has no "url" key, url is null and is
                // passed on as null.
                JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                string url = (string)obj["url"];
                // The work is handed to the string overload of GetVideoDetail, which is a separate
                // method from this event handler.
                base.InvokeOnUiThreadIfRequired(() => { jsDouyin.GetVideoDetail(url); });
            }
        }

        /// <summary>
        /// 发送图片
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>System.Void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnSendImage(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JObject obj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());

                // A payload without a "method" key falls back to Config.SendFileByUploadType.
                bool m_bValid = obj["method"] != null;
                string method = null;
                if (m_bValid)
                {
                    method = (string)obj["method"];
                }
                else
                {
                    method = Config.SendFileByUploadType;
                }

                base.InvokeOnUiThreadIfRequired(() =>
                {
                // The dialog is created inside the UI-thread lambda because WinForms dialogs must
                // be shown from the UI thread.
                OpenFileDialog openPic = new OpenFileDialog();
                openPic.Filter = Config.Image_Format_File_Filter;

                #region 图片选择有效性验证
                // Cancelling the dialog ends the handler with no further action.
                if (openPic.ShowDialog() == DialogResult.OK)
                {
                    string filename = openPic.FileName;
                    FileInfo fi = new FileInfo(filename);
                    // The file is decoded as a bitmap only to read its dimensions. For example, a
                    // 1600x900 image is rejected because its width exceeds 1500, and the user gets
                    // no message.
                    Image selectPic = new Bitmap(filename);
                    if (selectPic.Width > 1500 || selectPic.Height > 1500)
                    {
                        return;
                    }
                    // The byte length from FileInfo is checked after the pixel-size test, so a
                    // file must pass both limits to reach the preview.
                    if (fi.Length > Config.Send_Pic_Size_Max) //图片大小超过标准
                    {
                        return;
                    }
                    base.InvokeOnUiThreadIfRequired(() =>
                    {
                        // ResetLastGetMsgTime is called before the preview window opens.
                        webqq.ResetLastGetMsgTime();
                        // The preview image is rebuilt from the file's bytes and does not reuse
                        // selectPic.
                        Image image = GraphicHelper.BytesToImage(FileHelper.ReadFileAsBytes(filename));
                        // The preview window receives the file path and the image and is shown in
                        // the SendFilePath mode.
                        new WindowUploadImagePreview(this.webWeChat, filename, image).Show(WindowUploadImagePreview.SenderType.SendFilePath);//预览
                    });
                }
                #endregion
                });
            }
        }

        /// <summary>
        /// 获取请求设置推送SecretKey
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnGetPushKey(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JsDouyinObject jsDouyin = this;
                // The payload is still parsed, so malformed JSON throws before GetDouyinPushKey
                // runs. The parsed values are never used, and only the argument check decides
                // whether the call happens.
                JObject jobj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                base.InvokeOnUiThreadIfRequired(() =>
                {
                    jsDouyin.GetDouyinPushKey();
                });
            }
        }

        /// <summary>
        /// 获取评论列表
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnGetVideoComments(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JsDouyinObject jsDouyin = this;
                JObject obj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                // A missing "url" key gives null, which is forwarded unchanged.
                string url = (string)obj["url"];
                base.InvokeOnUiThreadIfRequired(() =>
                {
                    jsDouyin.GetVideoComments(url);//网页版地址
                });
            }
        }

        /// <summary>
        /// 获取评论列表
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnGetMobileVideoComments(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JsDouyinObject jsDouyin = this;
                JObject obj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                string url = (string)obj["url"];
                base.InvokeOnUiThreadIfRequired(() =>
                {
                    // This follows the same path as OnGetVideoComments, except that the extra
                    // false argument selects the other kind of address inside GetVideoComments.
                    jsDouyin.GetVideoComments(url, false);//手机版地址
                });
            }
        }

        /// <summary>
        /// 批量转发视频
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnSendVideoBatch(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JsDouyinObject jsDouyin = this;
                JObject obj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                string url = (string)obj["url"];
                base.InvokeOnUiThreadIfRequired(() =>
                {
                    // The url is forwarded without validation, so a payload without "url" passes
                    // null to SendVideoBatch.
                    jsDouyin.SendVideoBatch(url);
                });
            }
        }

        /// <summary>
        /// Converts a JSON comment array into a list ordered with pinned ("top") comments first,
        /// newest first, followed by all other comments, newest first. Each comment and reply gets
        /// its commenttime derived from create_time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<VideoComment> FormatVideoComments(string jsonComments)
        {
            // Null or empty input returns null, while a parse or processing exception returns
            // whatever has gathered in m_relative_comments by then. That may be an empty list or
            // only the pinned comments collected before the failure, so callers must handle both
            // null and short results.
            List<VideoComment> m_comments = null;
            List<VideoComment> m_relative_comments = new List<VideoComment>();
            try
            {
                if (string.IsNullOrEmpty(jsonComments))
                {
                    return m_comments;
                }
                m_comments = JsonConvert.DeserializeObject<List<VideoComment>>(jsonComments);
                // One snapshot of the current time is shared by every comment and reply, so all
                // derived times are measured against the same instant.
                DateTime date = DateTime.Now;
                VideoComment comment = null;
                List<int> m_indexArr = new List<int>();
                for (int i = 0; i < m_comments.Count; i++)
                {
                    comment = m_comments[i];
                    comment.commenttime = OOHZMxPDhd6(comment.create_time, date);
                    if (comment.replys != null)
                    {
                        foreach (var m in comment.replys)
                        {
                            m.commenttime = OOHZMxPDhd6(m.create_time, date);
                        }
                        // Replies are re-sorted newest first by create_time, independently of
                        // their parent's position.
                        comment.replys = comment.replys.OrderByDescending(q => q.create_time).ToList();
                    }
                    // Pinned comments are copied into the result list and their indices are
                    // recorded, so they can be removed from the main list after the loop.
                    if (comment.top)
                    {
                        m_indexArr.Add(i);
                        m_relative_comments.Add(comment);
                    }
                }
                // Indices are removed from highest to lowest so each removal leaves the remaining
                // indices valid. With pinned items at 1 and 3, removing 3 and then 1 is correct.
                // Ascending order would remove 1 first and then hit the item that was originally
                // at index 4.
                foreach (int index in m_indexArr.OrderByDescending(x => x))
                {
                    m_comments.RemoveAt(index);
                }
                if (m_comments.Count > 0)
                {
                    m_comments = m_comments.OrderByDescending(q => q.create_time).ToList();
                }
                if (m_relative_comments != null && m_relative_comments.Count > 0)
                {
                    m_relative_comments = m_relative_comments.OrderByDescending(q => q.create_time).ToList();
                }
                // Worked example: pinned create_time 50 plus unpinned 70 and 100 gives the order
                // [50, 100, 70].
                m_relative_comments.AddRange(m_comments);
            }
            catch (Exception ex)
            {
                LogHelper.Log("评论处理异常:" + ex.ToString());
            }
            return m_relative_comments;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnClearFlag(object a, CfrV8HandlerExecuteEventArgs b)
        {

            // Clears h9fZ6odEVVI whenever the script calls this handler, without looking at any
            // arguments.
            h9fZ6odEVVI = false;
        }

        /// <summary>
        /// 获取发布作品列表
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnGetPublishList(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JObject jobj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    // The aweme_list array is read before the null and has_more checks and is only
                    // used inside them.
                    JArray array = (JArray)jobj["aweme_list"];
                    // A payload without has_more is ignored completely, even when aweme_list has
                    // items. SetHasMore runs before the list is loaded, and its (bool) cast throws
                    // if has_more is not a boolean.
                    if (jobj != null && jobj["has_more"] != null)
                    {
                        SetHasMore((bool)jobj["has_more"]);
                        LoadDouyinAwemeList(array);
                    }
                });
            }
        }

        /// <summary>
        /// 获取收藏作品列表
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnGetFavoriteList(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JObject jobj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    if (jobj != null)
                    {
                        // Unlike the publish-list handler, has_more is cast here without a
                        // presence check, so a payload lacking it throws before the list is
                        // loaded.
                        JArray array = (JArray)jobj["aweme_list"];

                        //继续加载
                        SetHasMore((bool)jobj["has_more"]);

                        // The list is loaded on every path, before the auto-comment mode is
                        // examined. A mode of 0 stops here.
                        LoadDouyinAwemeList(array);

                        //原创视频评论处理
                        if (Config.autoCommentType == 7)
                        {
                            // In mode 7, every item gets AutoSCRxZiIetLRx(false, ...) with its
                            // desc passed through CRxZiIetLRx. The try sits inside the loop, so
                            // one bad item is skipped and the rest are still processed.
                            foreach (JToken token in array)
                            {
                                try
                                {
                                    string group_id = (string)token["aweme_id"];
                                    string title = this.webWeChat.CRxZiIetLRx((string)token["desc"]);
                                    this.webWeChat.AutoSCRxZiIetLRx(false, group_id, title);
                                }
                                catch (Exception)
                                {
                                    //ignore execption
                                }
                            }
                            // Each mode branch returns on its own, which ends the UI-thread lambda
                            // and not the outer handler.
                            return;
                        }
                        //原创视频评论处理
                        else if (Config.autoCommentType == 6)
                        {
                            // Mode 6 handles only items whose video_tag is null or empty; any
                            // tagged item is skipped by the continue below.
                            foreach (JToken token in array)
                            {
                                try
                                {
                                    string group_id = (string)token["aweme_id"];
                                    JArray video_tag = (JArray)token["video_tag"];
                                    //选择原创视频
                                    if (video_tag != null && video_tag.Count > 0)
                                    {
                                        continue;
                                    }
                                    string title = this.webWeChat.CRxZiIetLRx((string)token["desc"]);
                                    this.webWeChat.AutoSCRxZiIetLRx(false, group_id, title);
                                }
                                catch (Exception)
                                {
                                    //ignore execption
                                }
                            }
                            return;
                        }
                        //原创给带货视频添加【 带货评论 】评论
                        else if (Config.autoCommentType == 5 || Config.autoCommentType == 3 || Config.autoCommentType == 2)
                        {
                            // Modes 5, 3 and 2 act only on items with a non-empty promotions
                            // array. Mode 2 makes an extra AutoSCRxZiIetLRx(true, ...) call before
                            // the false one. For example, a promoted item in mode 3 triggers one
                            // call and in mode 2 triggers two.
                            foreach (JToken token in array)
                            {
                                try
                                {
                                    //原创带货评论
                                    JArray cpath = (JArray)token["promotions"];
                                    //判断是否有cpath元素 0无 其他有
                                    if (cpath == null || cpath.Count <= 0)
                                    {
                                        //选择原创带货视频
                                        continue;
                                    }
                                    string group_id = (string)token["aweme_id"];
                                    string title = this.webWeChat.CRxZiIetLRx((string)token["desc"]);
                                    //给发布带货视频指定评论
                                    if (Config.autoCommentType == 2)
                                    {
                                        this.webWeChat.AutoSCRxZiIetLRx(true, group_id, title);
                                    }
                                    this.webWeChat.AutoSCRxZiIetLRx(false, group_id, title);
                                }
                                catch (Exception)
                                {
                                    //ignore execption
                                }
                            }
                            return;
                        }
                        else if (Config.autoCommentType == 4)
                        {
                            // Mode 4 calls AutoSCRxZiIetLRx with true and then false for every
                            // item, without filtering.
                            foreach (JToken token in array)
                            {
                                try
                                {
                                    string group_id = (string)token["aweme_id"];
                                    string title = this.webWeChat.CRxZiIetLRx((string)token["desc"]);
                                    this.webWeChat.AutoSCRxZiIetLRx(true, group_id, title);
                                    this.webWeChat.AutoSCRxZiIetLRx(false, group_id, title);
                                }
                                catch (Exception)
                                {
                                    //ignore execption
                                }
                            }
                            return;
                        }
                        else if (Config.autoCommentType != 0)
                        {
                            // This branch catches every remaining non-zero mode, but only mode 1
                            // does anything. Values such as 8 fall through with the list loaded
                            // and no commenting.
                            bool flagType = false;
                            var flag = Config.autoCommentType == 1;
                            if (flag)
                            {
                                flagType = true;
                            }
                            var flag2 = flagType;
                            if (flag2)
                            {
                                try
                                {
                                    // The try wraps the whole loop, and the break means only the
                                    // first aweme is handled, through the two-argument overload.
                                    // An empty array does nothing.
                                    foreach (JToken token in array)
                                    {
                                        string group_id = (string)token["aweme_id"];
                                        string title = this.webWeChat.CRxZiIetLRx((string)token["desc"]);
                                        this.webWeChat.AutoSCRxZiIetLRx(group_id, title);
                                        break;
                                    }
                                }
                                catch (Exception)
                                {
                                    //ignore execption
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 获取评论列表
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnGetCommentList(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JObject jobj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    if (jobj == null)
                        return;

                    // The has_more property is looked up by name so its presence can be tested
                    // before it is cast.
                    JProperty pro1 = jobj.Properties().FirstOrDefault((JProperty x) => x.Name == "has_more");

                    //获取列表数据
                    JArray array = (JArray)jobj["comments"];
                    // A page is processed only when both has_more and comments are present;
                    // otherwise paging stops without triggering either follow-up call.
                    if (pro1 != null && array != null )
                    {
                        // The current page is loaded before the next step is chosen. Each page
                        // arriving from script therefore triggers either the next request or the
                        // reply stage, forming a loop that ends when has_more is false.
                        LoadVideoCommentList(array);

                        bool hasMore = (bool)jobj["has_more"];
                        if (hasMore)
                        {
                            //继续加载评论
                            //发送评论 获取数据
                            this.webWeChat.SendScriptCommentPublish();
                        }
                        else
                        {
                            //继续操作 -- 自动评论等操作
                            this.webWeChat.SendScriptCommentReply();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 发布作品结果
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">The CfrV8HandlerExecuteEventArgs instance containing the event data.</param>
        /// <returns>void.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnPublishResult(object a, CfrV8HandlerExecuteEventArgs b)
        {
            if (b.Arguments == null || b.Arguments.Length == 0)
                return;
            {
                JObject jobj = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    // Only a status_code equal to 0 counts as success. A missing or non-zero code
                    // leaves the label and the list unchanged and shows no failure text.
                    JProperty pro1 = jobj.Properties().FirstOrDefault((JProperty x) => x.Name == "status_code");
                    if (pro1 != null && (int)jobj["status_code"] == 0)
                    {
                        //发布成功
                        this.lblSCList.Text += WordHelper.PublishSuccess;
                        // After a successful publish, a reload of the publish list is requested so
                        // the new work can appear.
                        this.webWeChat.SendReLoadPublishList();
                    }
                });
            }
        }

    }

}
