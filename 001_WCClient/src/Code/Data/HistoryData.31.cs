/*
 * Turns one stored chat message into a single line of display text, picking the rendering from the
 * numeric message type. Several types read JSON held in the item's Locate, Xml or Content strings,
 * which Newtonsoft parses. Any exception is swallowed, so callers always get a string back,
 * possibly empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// The result starts empty and is only ever appended to. A failure before the chosen branch
        /// writes anything returns "". A failure partway through the type 50 loop keeps the rows
        /// already added.
        /// </summary>
        public string buildMsg(Models.TmpMessageItem v)
        {
            string msg = "";
            try
            {
                // Each flag tests one exact value, so at most one branch runs. Any type not
                // listed, such as 0 or 43, falls through to the generic "[类型…]" (type and code)
                // line at the end.
                int msgType = v.MsgType;

                bool is1B = msgType == 1;
                bool is3 = msgType == 3;
                bool is34 = msgType == 34;
                bool is42 = msgType == 42;
                bool is47 = msgType == 47;
                bool is48 = msgType == 48;
                bool is49 = msgType == 49;
                bool is50 = msgType == 50;
                bool is62 = msgType == 62;
                bool is64 = msgType == 64;
                bool is9999 = msgType == 9999;
                bool is10000 = msgType == 10000;

                if (is1B)
                {
                    // Type 1 appends the display text as is. Concatenating a null string in C#
                    // adds nothing, so a missing text gives "" rather than an error.
                    string displayText = v.DisplayText;
                    msg = msg + displayText;
                }
                else
                {
                    if (is34)
                    {
                        // Types 34, 3 and 47 show only a bracketed label (voice, image, sticker)
                        // plus the insert time. For example, type 3 gives "[图片:" followed by the
                        // time and "]".
                        msg += string.Format("[语音:{0}]", v.InsertTime);
                    }
                    else
                    {
                        if (is3)
                        {
                            msg += string.Format("[图片:{0}]", v.InsertTime);
                        }
                        else
                        {
                            if (is47)
                            {
                                msg += string.Format("[贴图:{0}]", v.InsertTime);
                            }
                            else
                            {
                                if (is42)
                                {
                                    // Type 42 expects Locate to hold a JSON object. Three of its
                                    // fields fill an img-style tag, and the trailing text is
                                    // empty. Invalid or null JSON throws, and the catch leaves the
                                    // result empty.
                                    string xml = v.Locate;
                                    JObject jp = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(xml);
                                    msg = msg + string.Format("<img:{0} w={1} h={2}/>{3}", new object[]
                                    {
                            jp["smallheadimgurl"],
                            jp["imagestatus"],
                            jp["sex"],
                            ""
                                   });
                                }
                                else
                                {

                                    if (is48)
                                    {
                                        // Type 48 wraps the raw Locate string in a location label
                                        // without parsing it.
                                        msg = msg + string.Concat(new object[]
                                        {
                                "[位置坐标:",
                                v.Locate,
                                "]"
                                        });
                                    }
                                    else
                                    {
                                        if (is49)
                                        {
                                            // Type 49 reads the "title" field from JSON stored in
                                            // Xml. The format adds a trailing space, so title
                                            // "abc" yields "abc ". A missing field gives a null
                                            // token, which formats as empty, leaving just " ".
                                            string content = v.Xml;
                                            JObject jsonobject = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(content);
                                            msg = msg + string.Format("{0} {1}", jsonobject["title"], "");
                                        }
                                        else
                                        {
                                            if (is50)
                                            {
                                                // Type 50 expects Content to be a JSON array. An
                                                // empty array adds nothing.
                                                var ka1 = Newtonsoft.Json.JsonConvert.DeserializeObject<JArray>(v.Content);
                                                bool flag5 = ka1.Count > 0;
                                                if (flag5)
                                                {
                                                    foreach(var ka in ka1)
                                                    {
                                                        var nickname = ka["nickname"];
                                                        var wxman_id = ka["wxman_id"];
                                                        var xiaozu_num = ka["xiaozu_num"];
                                                        var jointime_str = ka["jointime_str"];
                                                        // Each element becomes one CRLF-terminated line of
                                                        // four fields separated by two spaces. Missing
                                                        // fields print as empty.
                                                        msg = msg + string.Format("{0}  {1}  {2}  {3}\r\n",
                                                            nickname,
                                                            wxman_id,
                                                            xiaozu_num,
                                                            jointime_str);
                                                    }

                                                }
                                                   
                                            }
                                            else
                                            {
                                                if (is9999)
                                                {
                                                    // Type 9999 shows the item's Title inside square
                                                    // brackets.
                                                    string value = v.Title;
                                                    msg = msg + string.Format("[{0}]", value);
                                                }
                                                else
                                                {
                                                    if (is62 || is64 || is10000)
                                                    {
                                                        // The recall notice for types 62, 64 and 10000 is
                                                        // only appended after Locate parses as JSON. If
                                                        // parsing throws, the notice is dropped and "" is
                                                        // returned.
                                                        string xml = v.Locate;
                                                        JObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(xml);
                                                        msg = msg + string.Format("撤销了一条消息", "");
                                                    }
                                                    else
                                                    {
                                                        // The fallback also needs Locate to parse as JSON
                                                        // before it writes the type number and the raw
                                                        // Locate text. The content slot is always empty.
                                                        string xml = v.Locate;
                                                        JObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(xml);
                                                        msg = msg + string.Format("[类型:{0},编码:{1},内容:{2}]", msgType, v.Locate, "");
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // If an exception was caught, this returns whatever was appended before it was thrown.
            return msg;
        }
    }
}
