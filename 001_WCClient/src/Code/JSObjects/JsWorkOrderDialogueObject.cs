/*
 * Handlers here are called from JavaScript on the work-order chat page through Chromium's V8
 * bridge. Each handler reads its first argument, validates it, and hands the real work to
 * workOrderForm on a thread-pool thread via Action.BeginInvoke, so the V8 callback returns at
 * once. DialogueContext prepares a voice message: it turns a .silk source into an MP3 in the voice
 * cache directory and rewrites the message content. It then schedules the result's script on the
 * form's UI thread.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderDialogueObject : JSObject
    {
        //工单界面接受本地服务端发送的信息
        private void HandleSaveReply(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Any exception is caught and logged, including the one a missing "content" or
            // "orderid" key would cause when ToString is called on null.
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                JObject data = null;
                // The first argument must be a JSON object string; other JSON shapes make the
                // deserialize throw, which is logged below.
                data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (data == null || data.Count == 0)
                {
                    return;
                }

                string content = data["content"].ToString();
                string orderid = data["orderid"].ToString();
                int type = CheckData.Check_Int(data["replytype"]);

                // The form call runs on a thread-pool thread, and the orderid parse happens inside
                // the delegate on that thread.
                new Action(() =>
                {
                    workOrderForm.ShowWorkOrderDetail(-1, content, string.Empty, false, long.Parse(orderid));
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单聊天界面获取后台消息异常:" + ex.ToString());
            }
        }

        //客户端接收工单页面数据信息
        private void HandleActionRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                JObject data = null;
                data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (data == null || data.Count == 0)
                {
                    return;
                }

                // The action name goes to JSCallBack unchanged, together with the parsed order id.
                string act = data["act"].ToString();
                string orderid = data["orderid"].ToString();

                new Action(() =>
                {
                    workOrderForm.JSCallBack(long.Parse(orderid), act, string.Empty, null);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单聊天界面获取客户端数据信息异常:" + ex.ToString());
            }
        }

        //工单聊天界面调用
        private void HandleItemRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The context is created before the argument checks; it carries this dialogue and
                // the order to the asynchronous LoadDetail call.
                ItemContext context = new ItemContext();
                context.Dialogue = this;

                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                context.id = CheckData.Check_Long(e.Arguments[0].ToString());

                // Ids of zero or below are rejected before any cache lookup.
                if (context.id <= 0)
                {
                    return;
                }

                // Only orders already in the form's cache can be opened; a miss ends silently.
                context.item = workOrderForm.GetWorkOrderFromCache(context.id);
                if (context.item == null)
                {
                    return;
                }

                new Action(context.LoadDetail).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("调用工单聊天界面异常:" + ex.ToString());
            }
        }

        /// <summary>
        /// Before BuildVoiceFile runs, data must hold "name" and "content". Its "content" entry is
        /// rewritten in place, and the result keeps a reference back to this context.
        /// </summary>
        private sealed class DialogueContext
        {
            public JObject data;
            public JsWorkOrderDialogueObject Dialogue;

            //工单界面发送音频
            internal void BuildVoiceFile()
            {
                try
                {
                    VoiceJobResult result = new VoiceJobResult();
                    result.Context = this;
                    result.success = false;

                    string name = string.Empty;
                    string path = string.Empty;
                    name = CheckData.Check_String(data["name"]);
                    string content = CheckData.Check_String(data["content"]);
                    // For example, name "a1" gives CacheVoiceDir\a1.mp3.
                    path = Path.Combine(Config.CacheVoiceDir, name + ".mp3");

                    // Only .silk content is converted; any other content passes through unchanged.
                    if (Path.GetExtension(content) == ".silk")
                    {
                        // The name comes from the page and could contain ".." segments, so the
                        // combined path is checked to stay inside the cache directory before any
                        // file is written.
                        if (!IsInsideDir(Config.CacheVoiceDir, path))
                        {
                            LogHelper.Log("工单界面音频文件名无效:" + name);
                            return;
                        }

                        // An MP3 that already exists is reused with no download or transcode.
                        if (!File.Exists(path))
                        {
                            string tmp = Path.Combine(Config.CacheVoiceDir, name + ".silk");
                            // The .silk file is downloaded only when it is not already cached; a
                            // failed download ends the job without running the script.
                            if (!File.Exists(tmp) && !DownLoadFile.DownloadFile(tmp, content))
                            {
                                LogHelper.Log("工单界面下载音频文件失败");
                                return;
                            }

                            VAEncoder Encoder = new VAEncoder();
                            Encoder.FFmpegPath = "\\WeChat.AudioCoder.exe";
                            VAFile vaFile = new VAFile(tmp);
                            EncodedVA Output = Encoder.EncodeVA(vaFile, QuickAudioEncodingCommands.MP3128Kbps, path);
                            if (!Output.Success)
                            {
                                LogHelper.Log("silk音频文件转码成功,文件路径:");
                                return;
                            }
                        }

                        // The content now points the page at the converted file through a relative
                        // path.
                        data["content"] = "voice/" + name + ".mp3";
                    }
                    else
                    {
                        data["content"] = content;
                    }

                    // Success is set only after every step has passed, so an early return
                    // schedules no script.
                    result.success = true;
                    // Control.BeginInvoke marshals RunScript onto the form's UI thread.
                    Dialogue.workOrderForm.BeginInvoke(new Action(result.RunScript));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("工单界面发送音频异常:" + ex.ToString());
                }
            }

            /// <summary>
            /// Both paths are made absolute, and a separator is appended so that a sibling such as
            /// "Voice2" does not match "Voice". An empty dir means the current directory, and the
            /// comparison ignores case.
            /// </summary>
            private static bool IsInsideDir(string dir, string file)
            {
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }
                return Path.GetFullPath(file).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed partial class VoiceJobResult
        {
            public bool success;
            public DialogueContext Context;
        }
    }
}
