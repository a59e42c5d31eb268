/*
 * Bridge methods called from the embedded Chromium page. Each one does HTTP work and then reports
 * back to the "-search" frame by dispatching a DOM MessageEvent through BeginInvoke on the form's
 * UI thread. DoCollectUser and GetVideo block the calling thread, while PlayVideo moves its lookup
 * onto a background task. Every method skips the UI step when the form has no handle or is
 * disposed, and the result is then lost.
 */
using System.Collections.Generic;
using Chromium.WebBrowser;
using Domain;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsDouyinObject : JSObject
    {
        #region Douyin
        /// <summary>
        /// 关注用户
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public void DoCollectUser(string json)
        {
            // The cast needs the payload to be a JSON object; a JSON array or other value fails
            // here.
            var jobj = (JObject)JsonConvert.DeserializeObject(json);
            var success = false;
            // With no secUid no request is sent, success stays false, and the page gets the
            // failure alert instead of an event.
            if (!string.IsNullOrEmpty((string) jobj["secUid"]))
            {
                // The whole incoming object is forwarded as the request body, with no extra
                // headers.
                var result = mainForm.DoYinHttpRequest(Constants.ApiDoyinUrl + "API/DouYin/CollectUser", new Dictionary<string, string>(), jobj.ToString());
                success = JsonConvert.DeserializeObject<JsonResult>(result).success;
            }
            var ret = new JObject();
            ret.Add("success", success);
            // BeginInvoke needs a live window handle, so without one the outcome is dropped
            // silently.
            if (mainForm.IsHandleCreated && !mainForm.IsDisposed)
            {
                mainForm.BeginInvoke(new System.Action(() =>
                {
                    if (success)
                    {
                        // The JSON text of ret is inlined as the second MessageEvent constructor
                        // argument, for example {"success": true}.
                        mainForm.Chromium.Browser.GetFrame("-search").ExecuteJavaScript(string.Format("document.dispatchEvent(new MessageEvent('{0}',{1}))", Constants.EVENT_DISPATCH_USER_OPT_SUCCESS, ret));
                    }
                    else
                    {
                        mainForm.Chromium.ExecuteJavascript(string.Format("alert('{0}')", Constants.Msg_CollectUserFailed));
                    }
                }));
            }
        }

        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="url"></param>
        public void PlayVideo(dynamic url)
        {
            // The conversion from dynamic runs on the calling thread before the task starts, so a
            // bad argument throws to the caller and is not logged.
            string mp4url = url;
            var obj = new JObject();
            System.Threading.Tasks.Task.Factory.StartNew(new System.Action(() =>
            {
                try
                {
                    var redurl = RequestCommon.VideoGetUrl(mp4url);
                    // This is checked after the network lookup because the form may have closed
                    // while it ran.
                    if (!mainForm.IsHandleCreated || mainForm.IsDisposed)
                    {
                        return;
                    }
                    mainForm.BeginInvoke(new System.Action(() =>
                    {
                        if (string.IsNullOrEmpty(redurl))
                        {
                            // A null or empty resolved URL means the lookup failed, so the page
                            // gets an alert and no play event.
                            mainForm.Chromium.ExecuteJavascript(string.Format("alert('{0}')", Constants.Msg_Message_056));   //视频URL获取出错
                            return;
                        }
                        obj["url"] = redurl;
                        mainForm.Chromium.Browser.GetFrame("-search").ExecuteJavaScript(string.Format("document.dispatchEvent(new MessageEvent('{0}',{1}))", Constants.EVENT_DISPATCH_PLAY_VIDEO, obj));
                    }));
                }
                catch (System.Exception ex)
                {
                    // Failures are only logged, and the page receives nothing.
                    LogHelper.Log(Constants.Msg_Message_060 + ":" + ex.ToString());
                }
            }));
        }

        /// <summary>
        /// 获取视频详情
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public void GetVideo(string json)
        {
            var jobj = (JObject)JsonConvert.DeserializeObject(json);
            var success = false;
            #region 根据URL发送请求到客户端的页面
            try
            {
                List<VideoComment> comments = null;
                #region 获取请求地址
                string uri = "https://api.example/douyin/video";
                #endregion

                #region 发送HTTP请求，获取视频信息及评论
                var head = new Dictionary<string, string>();

                // A missing key makes the indexer return null and ToString throw; the catch below
                // logs it and no event is dispatched.
                head.Add("token", jobj["token"].ToString());
                head.Add("platformId", jobj["platformId"].ToString());
                head.Add("platformUserId", jobj["platformUserId"].ToString());

                head.Add("url", jobj["url"].ToString());

                // The body is empty, so every parameter travels as a header.
                var response = mainForm.DoYinHttpRequest(uri, head, "");
                #endregion

                var ret = new JObject();
                // An empty response leaves ret empty, so the page still gets an event holding only
                // success false.
                if (!string.IsNullOrEmpty(response))
                {
                    var result = JsonConvert.DeserializeObject<JObject>(response);
                    if (CheckData.Check_Bool(result["success"]))
                    {
                        var data = JsonConvert.DeserializeObject<JObject>(result["data"].ToString());

                        comments = ConvertToComment(data["comments"].ToString());

                        ret.Add("platformUserId", data["platformUserId"]);
                        ret.Add("video", data["video"]);
                        // No comments is sent as null rather than an empty array.
                        ret.Add("comments", comments!=null && comments.Count>0?JToken.FromObject(comments):null);
                        success = true;
                    }
                    else
                    {
                        LogHelper.Log(Constants.Msg_Message_063 + ":" + response);
                    }
                }

                if (!mainForm.IsHandleCreated || mainForm.IsDisposed)
                {
                    return;
                }
                mainForm.BeginInvoke(new System.Action(() =>
                {
                    // success is added last on the UI thread, giving either the full object plus
                    // success true or just {"success": false}.
                    ret.Add("success", success);
                    mainForm.Chromium.Browser.GetFrame("-search").ExecuteJavaScript(string.Format("document.dispatchEvent(new MessageEvent('{0}',{1}))", Constants.EVENT_DISPATCH_GET_VIDEO, ret));
                }));
            }
            catch (System.Exception ex)
            {
                // Any exception in this method means no event reaches the page.
                LogHelper.Log(Constants.Msg_Message_062 + ";" + ex.ToString());
            }
            #endregion
        }
    }
    #endregion
}
