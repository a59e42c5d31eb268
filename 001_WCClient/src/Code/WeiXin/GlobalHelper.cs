/*
 * Holds the WeChat client's shared UI helpers: static caches, one-off loaders for emoji and face
 * resources, and converters that turn a message into a short preview or a body text.
 * LoadGlobalImages loads the emoji tables from js\Emoji.js on a background thread. EmojiFormatTxt,
 * and so GetMsgText, rely on those tables being filled first, otherwise emoji span markup stays in
 * the text. The QQ face map and the face HTML load lazily on first access. DownLoadPic keeps
 * contact head images in the local image cache and converts them to .jpg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code.Common;
using WCClient.Code.WeiXin.Models;


namespace WCClient.Code.WeiXin
{
    public class GlobalHelper
    {
        //聊天窗口等通用的图片
        public static string tmpimage_base64 = "";
        public static string map_base64 = "";
        public static string voice_self_base64 = "";
        public static string voice_guest_base64 = "";
        public static string wxfolder_base64 = "";
        public static string videoplay_base64 = "";
        public static string imgtxt_base64 = "";
        public static string nomsg_base64 = "";
        public static string sendfail_base64 = "";

        //头像缓存
        public static Hashtable HeadImages = Hashtable.Synchronized(new Hashtable());
        //消息缓存
        public static Hashtable MsgImages = Hashtable.Synchronized(new Hashtable());

        //QQ表情
        static Hashtable qqFaceMap = null;
        /// <summary>
        /// A relative path, so File.ReadAllText resolves it against the process's current
        /// directory, whereas FaceHtml builds its path from Application.StartupPath.
        /// </summary>
        static readonly string qqFaceFilePath = "js\\QQEmoji.js";
        
        static readonly string emoticonFilePath = "js\\Emoji.js";
        /// <summary>
        /// Both maps use the same span markup as keys; this one maps to a running index and
        /// emoticonValueFaceMap maps to the property name from Emoji.js. They are always created
        /// together.
        /// </summary>
        static Hashtable emoticonFaceMap = null;
        static Hashtable emoticonValueFaceMap = null;

        //表情Html
        static string _faceHtml = string.Empty;

        /// <summary>
        /// Uses the same synchronized wrapper as the head and message image caches above.
        /// </summary>
        public static Hashtable QQFaceImages = Hashtable.Synchronized(new Hashtable());

        //群分组
        public static List<string> GetAllGroups()
        {
            // The result order is fixed: NOGroup, then SubScribeGroup, then each category once in
            // source order, then ChatGroup only if no category already added it. For example,
            // categories ["A","A",ChatGroup] give [NOGroup, SubScribeGroup, A, ChatGroup].
            List<string> list = new List<string>();
            List<string> categroyList = WeiXinApp.GetCategoryList();
            list.Add(Config.NOGroup);
            list.Add(Config.SubScribeGroup);
            foreach (string category in categroyList)
            {
                if(!list.Contains(category))
                {
                    list.Add(category);
                }
            }
            if(!list.Contains(Config.ChatGroup)) list.Add(Config.ChatGroup);
            return list;
        }

        /// <summary>
        /// 后台加载表情资源
        /// </summary>
        public static void LoadGlobalImages()
        {
            // BeginInvoke runs the loader on a thread-pool thread and nothing waits for it, so
            // callers may run before the emoji maps exist. Errors are only logged.
            new Action(() =>
            {
                try
                {
                    LoadFaceRecource();
                }
                catch (Exception ex)
                {
                    LogHelper.Log("LoadGlobalImages 加载表情出错" + ex.ToString());
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// 读取文本消息的文本
        /// </summary>
        public static string GetMsgText(WXMsg msg,int maxlength,string self)
        {
            string res = "";
            try
            {
                string content = msg.Content;

                if (msg.Type == 1)
                {
                    if (msg.SubMsgType == 48) //位置
                    {
                        // A location body looks like "Name:<br/>rest". Splitting on ":<br/>" and
                        // keeping the first piece gives "Name". A body with no separator stays
                        // whole.
                        string[] names = content.Split(new string[] { ":<br/>" }, StringSplitOptions.RemoveEmptyEntries);
                        bool hasShow = names.Length > 1;
                        if (hasShow)
                        {
                            content = names[0];
                        }
                    }
                    else
                    {
                        // Replaces known emoji spans with their names, then strips <br/>, so the
                        // length check below counts the converted text. With maxlength 10 and a
                        // 15-character result, the preview is the first 10 characters plus "...".
                        content = EmojiFormatTxt(content);
                        //去掉<br/>
                        content = Regex.Replace(content, "<br/>", "", RegexOptions.IgnoreCase);
                    }

                    //限制字数
                    if (content.Length > maxlength)
                    {
                        res = content.Substring(0, maxlength) + "...";
                    }
                    else
                    {
                        res = content;
                    }
                }
                else if (msg.Type == 3)
                {
                    res = "[图片]";
                }
                else if (msg.Type == 34)
                {
                    res = "[语音]";
                }
                else if (msg.Type == 37)
                {
                    // If RecommendInfo is null, the NullReferenceException falls to the catch
                    // below, which logs it, and the method returns "".
                    res = string.Format("[好友请求] {0}", CheckData.HtmlToText(msg.RecommendInfo.NickName));
                }
                else if (msg.Type == 42)
                {
                    //名片
                    if (string.Compare(self, msg.ToUserName) == 0)
                    {
                        // When the current user (self) is the recipient, the card shows just the
                        // nickname; otherwise the preview reads as the sender recommending that
                        // contact.
                        res = string.Format("[名片] {0}", CheckData.HtmlToText(msg.RecommendInfo.NickName));
                    }
                    else
                    {
                        res = string.Format("[名片] 推荐了 {0}", CheckData.HtmlToText(msg.RecommendInfo.NickName));
                    }
                }
                else if(msg.Type ==47) {
                    res = "[表情]";
                }
                else if (msg.Type == 49 && (msg.AppMsgType == 6))
                {
                    res = "[文件] " + msg.FileName;
                }
                else if (msg.Type == 49 && msg.AppMsgType == 5)
                {
                    res = "[链接] " + msg.FileName;
                }
                else if (msg.Type == 49 && msg.AppMsgType == 2000)
                {
                    // Substring(0, 9) keeps "[转账信息] 收到", so the preview is always that text plus
                    // "...", whatever maxlength is.
                    res = "[转账信息] 收到一笔转账".Substring(0, 9) + "..."; //转账消息
                }
                else if (msg.Type == 62 || msg.Type == 43)
                {
                    res = "[视频]";
                }
                else if (msg.Type == 53)
                {
                    content = "[视频聊天]";
                    if (content.Length > maxlength)
                    {
                        res = content.Substring(0, maxlength) + "...";
                    }
                    else
                    {
                        res = content;
                    }
                }
                else if (msg.Type == 10000 || msg.Type == 10002)
                {
                    //系统消息
                    content = Regex.Replace(content, "<br/>", "", RegexOptions.IgnoreCase);
                    // System messages are cut at a fixed 8 characters, not at maxlength.
                    if (content.Length > 8)
                    {
                        res = content.Substring(0, 8) + "...";
                    }
                    else
                    {
                        res = content;
                    }
                }
                else {
                    res = "[暂不支持的消息类型]";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including Substring throwing when maxlength is negative, leaves res
                // as "" and only logs.
                LogHelper.Log("GetMsgText 解析文本消息" + ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// 读取文本消息正文
        /// </summary>
        public static string GetMsgContent(MsgItem msg)
        {
            try
            {
                string res = string.Empty;

                //文本
                if (msg.Type == 1)
                {
                    // Text is returned raw: <br/> tags and other markup are kept, unlike the WXMsg
                    // overload.
                    res = msg.Content;
                }
                else if (msg.Type == 3)
                {
                    res = "[图片]";
                }
                else if (msg.Type == 34) //语音
                {
                    res = "[语音]";
                }
                else if (msg.Type == 47)
                {
                    res = "[表情]";
                }
                else if (msg.Type == 49)
                {
                    // Every type-49 item gets the file label; this overload does not look at
                    // AppMsgType.
                    res = "[文件] ";
                }
                else if (msg.Type == 62 || msg.Type == 43) //小视频
                {
                    res = "[视频]";
                }
                else if (msg.Type == 53)
                {
                    res = "[视频聊天]";
                }
                else if (msg.Type == 10000 || msg.Type == 10002)
                {
                    res = Regex.Replace(msg.Content, "<br/>", "", RegexOptions.IgnoreCase);//系统消息
                }
                else
                {
                    res = "[暂不支持的消息类型]";
                }


                return res;
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetMsgContent 解析文本消息" + ex.ToString());
                return "";
            }
        }

        
        /// <summary>
        /// 联系人和聊天消息里面的内容
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static string GetMsgContent(WXMsg msg)
        {
            try
            {
                string res = string.Empty;
                if (msg.Type == 1)
                {
                    //通用文本解析
                    res = msg.Content;
                    // Only <br/> is removed here; the remaining markup is handled by the
                    // HtmlToText call at the end.
                    res = Regex.Replace(res, "<br/>", "", RegexOptions.IgnoreCase);
                }
                //图片消息
                else if (msg.Type == 3)
                {
                    res = "[图片]";
                }
                else if (msg.Type == 34)  //语音消息
                {
                    res = "[语音]";
                }
                else if (msg.Type == 47) //表情消息
                {
                    res = "[表情]";
                }
                else if (msg.Type == 49)
                {
                    if (msg.AppMsgType == 5)
                    {
                        res = "[链接] ";
                    }
                    else
                    {
                        res = "[文件] ";
                    }
                }
                else if (msg.Type == 62 || msg.Type == 43) //小视频
                {
                    res = "[视频]";
                }
                else if (msg.Type == 53)
                {
                    res = "[视频聊天]";
                }
                else if (msg.Type == 10000 || msg.Type == 10002)
                {
                    res = Regex.Replace(msg.Content, "<br/>", "", RegexOptions.IgnoreCase); //系统消息
                }
                else
                {
                    res = "[暂不支持的消息类型]";
                }

                // Every branch's result passes through HtmlToText, so the labels and system texts
                // are returned in the same converted form.
                return CheckData.HtmlToText(res);

            }
            catch (Exception ex)
            {
                LogHelper.Log("GetMsgContent 解析文本消息" + ex.ToString());
                return "";
            }
        }

        public static string FaceHtml
        {
            get
            {
                try
                {
                    //当QQ表情Html为空时
                    if (String.IsNullOrEmpty(_faceHtml))
                    {
                        //读取表情Html文件路径
                        string path = Application.StartupPath.Replace(Path.DirectorySeparatorChar.ToString(),@"/");
                        // Backslashes from the startup path are turned into forward slashes before
                        // face/face.html is appended.
                        path = path + @"/face/face.html";
                        //加载表情Html文本
                        using (StreamReader sr = new StreamReader(path))
                        {
                            _faceHtml = sr.ReadToEnd();
                            sr.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log("获取表情Html出错: " + e.ToString());
                }
                // On a read error _faceHtml stays empty and is returned as is. The next access
                // tries the read again, and so does every access while the file content is empty.
                return _faceHtml;
            }
        }

        /// <summary>
        /// QQ表情
        /// </summary>
        public static Hashtable QQFaceMap
        {
            get
            {
                //当没有加载或已经被清空时 加载QQ表情的Dictionary
                while (qqFaceMap == null)
                {
                    try
                    {
                        // The field is assigned before the file is read, so the while loop makes a
                        // single pass. If reading or parsing throws, the map stays empty and is
                        // not retried until the field is null again.
                        qqFaceMap = new Hashtable();
                        dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(qqFaceFilePath)) as Newtonsoft.Json.Linq.JObject;
                        if (obj != null)
                        {
                            IEnumerable<JProperty> properties = obj.Properties();
                            foreach (var item in properties)
                            {
                                //如果加载过了，跳过
                                bool notLoaded = !qqFaceMap.Contains("/:" + item.Name.ToString() + ".png");
                                if (!notLoaded)
                                {
                                    continue ;
                                }

                                // Each JSON property becomes a key "/:" + name + ".png" mapped to
                                // the property's value text. A repeated key is skipped, and the
                                // first value wins.
                                qqFaceMap.Add("/:" + item.Name.ToString() + ".png", item.Value.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("QQFaceMap 加载QQ表情出错" + ex.ToString());
                    }
                }
                return qqFaceMap;
            }
        }

        /// <summary>
        /// 表情
        /// </summary>
        public static Hashtable EmojiFaceMap
        {
            get
            {
                // Touching this getter before LoadFaceRecource runs creates empty maps, and
                // LoadFaceRecource then sees a non-null map and skips loading. In that case emoji
                // stay unconverted for the rest of the process.
                if (emoticonFaceMap == null)
                {
                    emoticonFaceMap = new Hashtable();
                    emoticonValueFaceMap = new Hashtable();
                }
                return emoticonFaceMap;
            }
        }

        /// <summary>
        /// 加载微信表情
        /// </summary>
        public static void LoadFaceRecource()
        {
            try
            {
                //如果加载过了，不再加载
                if (emoticonFaceMap == null)
                {
                    // The null check is the only guard against a second load. It is not locked, so
                    // two concurrent first calls can both enter.
                    emoticonFaceMap = new Hashtable();
                    emoticonValueFaceMap = new Hashtable();
                    //加载表情项
                    dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(emoticonFilePath)) as Newtonsoft.Json.Linq.JObject;
                    if (obj != null)
                    {
                        IEnumerable<JProperty> properties = obj.Properties();
                        int index = 0;
                        foreach (var item in properties)
                        {
                            // The key wraps the JSON value in span markup, as in <span
                            // class="x"></span>. For {"a":"x","b":"x","c":"y"}, "a" gets index 0,
                            // "b" is skipped, and "c" gets index 1, because index only grows on an
                            // added entry.
                            bool notLoaded = !emoticonFaceMap.Contains("<span class=\"" + item.Value + "\"></span>");
                            if (!notLoaded)
                            {
                                continue;
                            }
                            emoticonFaceMap.Add("<span class=\"" + item.Value + "\"></span>", (object)index);
                            emoticonValueFaceMap.Add("<span class=\"" + item.Value + "\"></span>", item.Name.ToString());
                            index ++;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("加载表情 出错" + ex.ToString());
            }

        }

        /// <summary>
        /// 解析emoji的方块
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static string EmoticonFormat(string txt)
        {
            string outTxt="";
            // Null or empty input returns string.Empty. Any other input passes through RemoveEmoji
            // and then EmojiFormat, and an empty result also becomes string.Empty.
            if (string.IsNullOrEmpty(txt))
            {
                outTxt = string.Empty;
            }
            else
            {
                txt = RemoveEmoji(txt);
                if (string.IsNullOrEmpty(txt))
                {
                    outTxt = string.Empty;
                }
                else
                {
                    txt = EmojiFormat(txt);
                    outTxt = txt;
                }
            }
            return outTxt;
        }

        //移除emoji表情
        private static string RemoveEmoji(object text)
        {
            try
            {
                return (string)text;
            }
            catch (Exception ex)
            {
                LogHelper.Log("移除emoji表情 1" + ex.ToString());
                return (string)text;
            }
        }
        public static string EmojiFormat(string txt)
        {
            try
            {
                string res = string.Empty;

                Regex re = new Regex(@"<span class=""emoji emoji[a-f0-9]{1,5}""></span>");
                
                return txt;
            }
            catch (Exception ex)
            {
                LogHelper.Log("在线二维码" + ex.ToString());
                return txt;
            }

        }
        /// <summary>
        /// 格式化表情
        /// </summary>
        public static string EmojiFormatTxt(string txt)
        {
            try
            {
                string res = string.Empty;

                Regex re = new Regex(@"<span class=""emoji emoji[a-f0-9]{1,5}""></span>");
                // Finds each emoji span such as <span class="emoji emoji1f"></span> (1–5 lowercase
                // hex digits) and swaps it for its name from emoticonValueFaceMap. A span missing
                // from the map is left in place.
                foreach(Match ma in re.Matches(txt))
                {
                    res = ma.Value;
                    // Before LoadFaceRecource has filled the map it is null, so this call throws;
                    // the catch logs the error and returns the text with any replacements made so
                    // far.
                    if (emoticonValueFaceMap.Contains(res))
                    {
                        txt = txt.Replace(res, emoticonValueFaceMap[res].ToString());
                    }
                }
                return txt;
            }
            catch (Exception ex)
            {
                LogHelper.Log("在线二维码" + ex.ToString());
                return txt;
            }
        }

        public static string DownLoadPic(string filename)
        {
            string outFile = string.Empty;
            //获取缓存地址
            outFile = Config.CacheImageDir;
            // The cache directory is created on demand, so the first download works even on a
            // fresh install.
            bool NotExisted = !Directory.Exists(outFile);
            if (NotExisted)
            {
                Directory.CreateDirectory(outFile);
            }
            outFile = System.IO.Path.Combine(outFile, filename);
            if (!File.Exists(outFile))
            {
                //获取远程地址
                string remoteFile = WeiXinApp.ServerURL + "webwx/getHeadimg?fileid=" + WeiXinApp.SiteID + "&name=" + filename;
                if (!DownLoadFile.DownloadFile(outFile, remoteFile))
                {
                    LogHelper.Log("解析头像失败");
                    return string.Empty;
                }
            }

            FileInfo fileInfo = new FileInfo(outFile);
            // The extension check ignores case, so ".JPG" counts as .jpg and is returned directly.
            bool isNotJpg = string.Compare(".jpg", fileInfo.Extension, true) != 0;
            if (isNotJpg)
            {
                // ToJPG is called on the cached file whatever its extension. The result is saved
                // next to it only if that .jpg does not exist yet, so "a.png" yields and returns
                // "a.jpg" in the same folder.
                Image img = CImageLibrary.ToJPG(outFile);
                outFile = Path.ChangeExtension(fileInfo.FullName, ".jpg");
                if (!File.Exists(outFile))
                {
                    img.Save(outFile, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
            return outFile;
        }
    }
}
