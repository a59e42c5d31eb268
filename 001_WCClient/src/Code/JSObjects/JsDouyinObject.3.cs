/*
 * Bridges calls from a page in the embedded Chromium browser to .NET. UploadImg posts an image
 * through the shared HTTP helper and returns the response's "data" object. SelectImg lets the user
 * pick a file and pushes its contents back into the page by running script in a named frame, and
 * IsScriptName guards the callback name it uses. Most V8 handlers here follow one pattern: they
 * read the first script argument as JSON on the calling thread, return early when there is none,
 * and then hand any further work to the thread pool so the browser callback returns at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using WCClient.Code.Models;

using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace WCClient.Code.JSObjects
{
    public partial class JsDouyinObject : JSObject
    {
        #region public

        /// <summary>
        /// 抖音平台，上传图片
        /// </summary>
        /// <param name="img">图片路径</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public JObject UploadImg(string img,Dictionary<string,string> dic)
        {
            // The image path and the form fields in dic go to the upload endpoint; a null or empty
            // response string counts as failure and produces the null at the end.
            var result = DouYinHttpClientHelper.DoYinHttpRequest(DouYinHttpClientApiUrl.upload_url, dic, img);
            if (!string.IsNullOrEmpty(result))
            {
                var ojbj = JsonConvert.DeserializeObject<JObject>(result);
                // "data" is turned into text and parsed again, so it may be a nested object or a
                // string holding object text; a response with no "data" field throws here.
                var obj_data = JsonConvert.DeserializeObject<JObject>(ojbj["data"].ToString());
                return obj_data;
            }
            return null;
        }
        #endregion

    
        #region 群发

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetMassList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            // The first argument must be a JSON object whose values are strings, e.g. {"id":"5"};
            // with no arguments nothing is queued.
            if (e.Arguments != null && e.Arguments.Length != 0)
             {
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }

            // Queuing lets the V8 callback return to the browser immediately; this try block
            // covers only what runs on the pool thread.
            ThreadPool.QueueUserWorkItem((object a) =>
            {
                try
                {
                }
                catch (Exception ex)
                {
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetMassDetails(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                // Parsing happens on the callback thread, outside the queued try block, so
                // malformed JSON throws to whoever invoked this handler instead of being caught
                // below.
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }

            ThreadPool.QueueUserWorkItem((object a) =>
            {
                try
                {
                }
                catch (Exception ex)
                {
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DelMass(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }

            // The lambda closes over dic, so the pool thread sees the dictionary parsed before
            // queuing.
            ThreadPool.QueueUserWorkItem((object a) =>
            {
                try
                {
                }
                catch (Exception ex)
                {
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelMass(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }

            // Each call queues its own independent work item; repeated calls are not merged or
            // ordered relative to each other.
            ThreadPool.QueueUserWorkItem((object a) =>
            {
                try
                {
                }
                catch (Exception ex)
                {
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddMass(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }

            ThreadPool.QueueUserWorkItem((object a) =>
            {
                try
                {
                }
                catch (Exception ex)
                {
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectImg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                /* 打开图片文件 */
                string path = @"C:\Users\Public\Pictures\Sample Pictures\Chrysanthemum.jpg";
                // A supplied first argument replaces the default and is later used as the page
                // function that receives the result, subject to IsScriptName.
                if (e.Arguments != null && e.Arguments.Length > 0)
                    path = e.Arguments[0].ToString();
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.InitialDirectory = System.Environment.CurrentDirectory;
                // Cancelling the dialog ends the call silently, with no log entry and no script
                // sent.
                if (openFile.ShowDialog() != DialogResult.OK)
                    return;
                string tuPath = openFile.FileName;      // 图片文件路径
                FileInfo fileInfo = new FileInfo(tuPath);
                // FileInfo.Length is in bytes, so the limit is too: with a limit of 1000, a
                // 1500-byte file shows the message and nothing reaches the page.
                if (fileInfo.Length > Config.Pic_Size_Max)
                {
                    MessageBox.Show(q7dZ65lCxun.Chromium, $"文件{fileInfo.Name}过大");
                    return;
                }
                // Both the file bytes and its UTF-8 path are base64-encoded, so the JSON built
                // into the script holds only base64 text and non-ASCII folder names survive.
                var img = Convert.ToBase64String(File.ReadAllBytes(tuPath));
                var paramData = Convert.ToBase64String(Encoding.UTF8.GetBytes(tuPath));
                var obj = new JObject();
                obj.Add("img", img);
                obj.Add("paramData", paramData);
                // The callback name is concatenated straight into script text, so only dotted
                // identifiers may reach ExecuteJavaScript; because this check follows the file
                // read, a rejected name still costs a full read of the image.
                if (!IsScriptName(path))
                {
                    LogHelper.WriteLog("抖音上传图片回调名称无效");
                    return;
                }
                /* 发送给JS */
                q7dZ65lCxun.Chromium.Browser.GetFrame("FRAME_NAME").ExecuteJavaScript(path + "JS_CALL_OPEN" + obj.ToString() + "JS_CALL_CLOSE", null, 0);    // 发送消息给Js
            }
            catch (Exception ex)
            {
                // Dialog, file access and script call failures all end here and are only logged;
                // the page gets no reply.
                LogHelper.WriteLog("抖音上传图片异常" + ex.ToString());
            }
        }

        private static bool IsScriptName(string name)
        {
            // Accepts dotted identifiers: "app.onImg" and "$cb" pass, while "1cb", "a..b", "a-b"
            // and "f()" fail, as do null and empty names.
            return !string.IsNullOrEmpty(name)
                && Regex.IsMatch(name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueueTaskOne(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The event arguments are ignored; the call is only moved off the browser thread.
            ThreadPool.QueueUserWorkItem((object c) =>
            {
                J3jZ6ESOMsy();
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueueTaskTwo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Same pattern as QueueTaskOne, with a different target method.
            ThreadPool.QueueUserWorkItem((object c) =>
            {
                pniZ6s7LuwD();
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleParamItems(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            List<DouYinParamItem> arr = null;
            // The argument must be a JSON array of DouYinParamItem entries; a JSON object instead
            // of an array throws here, before anything is queued.
            if (e.Arguments != null && e.Arguments.Length > 0)
                arr = JsonConvert.DeserializeObject<List<DouYinParamItem>>(e.Arguments[0].ToString());
            else
                return;
            ThreadPool.QueueUserWorkItem((object c) => {
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleArrayWithParams(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            JArray arr = null;
            List<DouYinParamItem> paramlist = null;
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                // The same argument is parsed twice, as a raw JArray and as a typed list, so it
                // must be an array that both parses accept.
                arr = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                paramlist = JsonConvert.DeserializeObject<List<DouYinParamItem>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }
            ThreadPool.QueueUserWorkItem((object c) =>
            {
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitKeyWordReply(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            List<DouYinParamItem> arr = null;
            // Same argument rules as HandleParamItems: no argument means an early return, and a
            // non-array throws on this thread.
            if (e.Arguments != null && e.Arguments.Length > 0)
                arr = JsonConvert.DeserializeObject<List<DouYinParamItem>>(e.Arguments[0].ToString());
            else
                return;
            ThreadPool.QueueUserWorkItem((object a) => {
                try
                {
                }
                catch (Exception ex)
                {

                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleArrayWithParams2(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            JArray arr = null;
            List<DouYinParamItem> paramlist = null;
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                // As in HandleArrayWithParams, both parses read e.Arguments[0], so a failure in
                // either one stops the handler before queuing.
                arr = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                paramlist = JsonConvert.DeserializeObject<List<DouYinParamItem>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }
            ThreadPool.QueueUserWorkItem((object c) =>
            {
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetKeyWordReply(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                // Reads a string-to-string map from the first argument; missing arguments end the
                // call here.
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }
            ThreadPool.QueueUserWorkItem((object a) => {
                try
                {
                }
                catch (Exception ex)
                {

                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetKeyAllWordReply(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                // Same parsing rules as GetKeyWordReply; any work runs later on a pool thread.
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }
            ThreadPool.QueueUserWorkItem((object a) => {
                try
                {
                }
                catch (Exception ex)
                {

                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddKeyWordReply(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            Dictionary<string, string> dic = null;
            if (e.Arguments != null && e.Arguments.Length > 0)
            {
                // The dictionary is built before queuing, so later changes on the page side do not
                // affect what the pool thread receives.
                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(e.Arguments[0].ToString());
            }
            else
            {
                return;
            }
            ThreadPool.QueueUserWorkItem((object a) => {
                try
                {

                }
                catch (Exception ex)
                {

                }
            });
        }

        #endregion
    }
}
