/*
 * Sends reply-rule data from the form held in X3OJsK8Xiux through WeChat_Token_WbHttpRequest (eni
 * to save, enm to add), then posts the result to the form's UI thread with BeginInvoke. Each
 * request method parses the response into a JObject and hands it to a callback object
 * (SaveRuleCallback or ajw), which keeps the parsed reply and a link back to its caller. When the
 * reply's flag is set, the callback runs one script. Otherwise it updates the shared yuDJs9y10ai
 * rule list and runs scripts on the page and on a named frame, embedding the returned rule JSON. A
 * reply that is not a JSON object makes each path post a separate method on the owner.
 */
using ChromeUI;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Data.Dao;
using WCClient.Code.Models;
using WCClient.Forms;
using WCClient.Resources;

namespace RlAkjhmoCIOfOUlQlN3
{
    partial class LA7bAumYIfvGmTXSet1 : Chromium.WebBrowser.JSObject
    {
        private sealed partial class ajt
        {
            internal void eni()
            {
                try
                {
                    // The response is compared with a fixed lookup value; on a match nothing else
                    // happens and no callback or script runs.
                    string response = ((frmSetting)this.enh.X3OJsK8Xiux).WeChat_Token_WbHttpRequest((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(148578), this.data, "");
                    if (string.Compare((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26806), response) == 0)
                    {
                        return;
                    }

                    SaveRuleCallback callback = new SaveRuleCallback();
                    callback.owner = this;
                    // A reply that is valid JSON but not an object, such as an array or a number,
                    // gives null here. Text that is not JSON at all throws and lands in the catch
                    // below.
                    callback.jobj = JsonConvert.DeserializeObject(response) as JObject;

                    // BeginInvoke needs a created handle on a live form; once the form is gone the
                    // result is dropped instead of posted.
                    if (!this.enh.X3OJsK8Xiux.IsHandleCreated || this.enh.X3OJsK8Xiux.IsDisposed)
                    {
                        return;
                    }

                    if (callback.jobj == null)
                    {
                        // Posted instead of the apply step.
                        this.enh.X3OJsK8Xiux.BeginInvoke(new Action(this.enh.RmqJs2wG9F6));
                        return;
                    }
                    // ApplySavedRule runs later on the UI thread, after eni has returned, so
                    // exceptions it throws are outside this try block.
                    this.enh.X3OJsK8Xiux.BeginInvoke(new Action(callback.ApplySavedRule));
                }
                catch (Exception ex)
                {
                    // Covers failures of the request, the parse and the posting; the method then
                    // returns normally.
                    LogHelper.Log((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(149744) + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Carries one parsed save reply to the UI thread; owner leads back through ajt.enh to the
        /// form and its rule list.
        /// </summary>
        private sealed class SaveRuleCallback
        {
            public JObject jobj;
            public LA7bAumYIfvGmTXSet1.ajt owner;

            internal void ApplySavedRule()
            {
                BrowserCore browser = (BrowserCore)((WinFormium)this.owner.enh.X3OJsK8Xiux).Chromium;

                // When the flag reads true, only the script built around Wt6CUMSOhR() runs; the
                // list and the frame are left untouched.
                if (CheckData.Check_Bool(this.jobj[(string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26832)]))
                {
                    browser.ExecuteJavascript((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(42166) + VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.Wt6CUMSOhR() + (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(8204));
                    return;
                }

                ReplyRuleItem rule = JsonConvert.DeserializeObject<ReplyRuleItem>(this.jobj[(string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26886)].ToString());
                // Only rules whose replytype is 2 are kept in yuDJs9y10ai; a saved one is taken
                // out of that list by id.
                if (rule != null && rule.replytype == 2)
                {
                    List<ReplyRuleItem> rules = this.owner.enh.yuDJs9y10ai;
                    for (int index = 0; index < rules.Count; index++)
                    {
                        // Removes only the first entry with a matching id: ids [5, 7, 5] with
                        // saved id 5 leave [7, 5]. An id not in the list leaves it unchanged.
                        if (rules[index].id == rule.id)
                        {
                            rules.RemoveAt(index);
                            break;
                        }
                    }
                }

                browser.ExecuteJavascript((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(116458) + VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.kMmoO9BJvG() + (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(8204));
                // The frame is looked up by name on each call, and its script gets the rule's raw
                // JSON text placed between a prefix and a suffix string.
                Chromium.CfxFrame frame = browser.Browser.GetFrame((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(18808));
                frame.ExecuteJavaScript((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(410432) + this.jobj[(string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26886)].ToString() + (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(702));
            }
        }

        /// <summary>
        /// Add counterpart of ajt with the same request, guard and posting steps. It uses a
        /// different request key and log prefix, and posts N3YJsPrXo7V when the reply is not an
        /// object.
        /// </summary>
        private sealed class ajv
        {
            public JObject data;
            public LA7bAumYIfvGmTXSet1 enl;

            internal void enm()
            {
                try
                {
                    string response = ((frmSetting)this.enl.X3OJsK8Xiux).WeChat_Token_WbHttpRequest((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(148558), this.data, "");
                    if (string.Compare((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26806), response) == 0)
                    {
                        return;
                    }

                    ajw callback = new ajw();
                    callback.owner = this;
                    callback.jobj = JsonConvert.DeserializeObject(response) as JObject;

                    if (!this.enl.X3OJsK8Xiux.IsHandleCreated || this.enl.X3OJsK8Xiux.IsDisposed)
                    {
                        return;
                    }

                    if (callback.jobj == null)
                    {
                        this.enl.X3OJsK8Xiux.BeginInvoke(new Action(this.enl.N3YJsPrXo7V));
                        return;
                    }
                    // As on the save path, ApplyAddedRule runs after enm has returned, outside
                    // this try block.
                    this.enl.X3OJsK8Xiux.BeginInvoke(new Action(callback.ApplyAddedRule));
                }
                catch (Exception ex)
                {
                    LogHelper.Log((string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(149812) + ex.ToString());
                }
            }
        }

        private sealed partial class ajw
        {
            public JObject jobj;
            public LA7bAumYIfvGmTXSet1.ajv owner;

            /// <summary>
            /// Follows the same two branches as ApplySavedRule through helper calls on the same
            /// lookup keys. In the flag branch it also picks between two script bodies.
            /// </summary>
            internal void ApplyAddedRule()
            {
                if (CheckData.Check_Bool(this.jobj[(string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26832)]))
                {
                    // Compares one field of the reply with a fixed lookup value; the result
                    // decides whether IcfXk6GdfuBWTJReqHLe() or T6g6tRGdCWkyNstwCEY8() forms the
                    // middle of the script.
                    bool matches = M4YmtdGdDi9YdV4A40kK(this.jobj[(string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26850)].ToString(), pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(200750));
                    if (matches)
                    {
                        VIIQDmGd1uiZwgiCZeFM(yYQdZvGdGZigDTLhOAB1(this.owner.enl.X3OJsK8Xiux), HGM6tAGdkMgE8DjQn61D(pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(42166), IcfXk6GdfuBWTJReqHLe(), pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(8204)));
                    }
                    else
                    {
                        VIIQDmGd1uiZwgiCZeFM(yYQdZvGdGZigDTLhOAB1(this.owner.enl.X3OJsK8Xiux), HGM6tAGdkMgE8DjQn61D(pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(42166), T6g6tRGdCWkyNstwCEY8(), pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(8204)));
                    }
                    return;
                }

                ReplyRuleItem rule = JsonConvert.DeserializeObject<ReplyRuleItem>(this.jobj[(string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26886)].ToString());
                // The helper's value for the rule is checked against 2, matching the replytype
                // filter on the save path.
                if (rule != null && dc4TQZGdTiCb1OPgfN4P(rule) == 2)
                {
                    List<ReplyRuleItem> added = new List<ReplyRuleItem>();
                    added.Add(rule);
                    // Prepends the new rule by building a new list, so [A, B] becomes [R, A, B].
                    // The field is replaced, and any code still holding the old list keeps the old
                    // contents.
                    this.owner.enl.yuDJs9y10ai = added.Concat(this.owner.enl.yuDJs9y10ai).ToList();
                }

                VIIQDmGd1uiZwgiCZeFM(yYQdZvGdGZigDTLhOAB1(this.owner.enl.X3OJsK8Xiux), HGM6tAGdkMgE8DjQn61D(pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(116458), A3X0oZGdLP8CD2Ak2unS(), pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(8204)));
                // Passes the rule JSON to the same frame-name lookup as the save path, but with a
                // different script prefix.
                doCBHXGdqXRo1ijlyoCZ(tbVSGKGda4E8MuEsJPX9(KOHwOtGdWbijN4d6bPGV(yYQdZvGdGZigDTLhOAB1(this.owner.enl.X3OJsK8Xiux)), pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(18808)), HGM6tAGdkMgE8DjQn61D(pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(410500), this.jobj[(string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(26886)].ToString(), pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(702)));
            }
        }
    }
}
