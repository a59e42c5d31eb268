/*
 * These helpers pull information out of search-engine link URLs. GetBaiDuXST keeps so.com,
 * baidu.com and sogou.com redirect links as they are, and otherwise returns the value of the last
 * url= parameter. GetSearchKey first picks a candidate URL for Baidu or Sogou: the whole link when
 * IsSearchResultUrl accepts it, otherwise a regex capture. It then tests a fixed, ordered list of
 * parameter names and passes the first hit to GetBaiDuParam to read the keyword. Both methods log
 * any exception and return whatever strRet held at that point, which is usually an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net.Mail;

namespace WCClient.Code.Common
{
    public partial class CheckData
    {
        /// <summary>
        /// 获取链接原始URL地址
        /// </summary>
        //仅保留百度 360和搜狗的地址
        public static string GetBaiDuXST(string url)
        {
            string strRet = string.Empty;
            Regex reg = null;
            Match m = null;
           
            try
            {
                // IndexOf must be greater than 0, so a marker at the very start of the string is
                // not recognised and falls through to the regex branch.
                if (url.IndexOf("so.com/link?m=") > 0 || url.IndexOf("baidu.com/link?url=")>0 || url.IndexOf("sogou.com/link?url=")>0)
                {
                    strRet = url;
                }
                else
                {
                    // The lookbehind anchors just after "url=", and the capture runs up to the
                    // next '&'. For example, "a.com/x?url=abc&b=1" yields "abc".
                    reg = new Regex("(?<=(url=)).[^&]*", RegexOptions.IgnoreCase);
                    m = reg.Match(url);

                    // Every match overwrites strRet, so when there are several url= parameters the
                    // last one wins. With no match, the empty string is returned.
                    while (m.Success)
                    {
                        strRet = m.Groups[0].Value;
                        m = m.NextMatch();
                    }
                }
               

            }
            catch (Exception ex)
            {
                // A null url throws on IndexOf and ends up here. The method then returns the empty
                // string.
                LogHelper.Error(Utils.sprintf("GetBaiDuXST({0})异常:", url), ex);
            }
           
            return strRet;
        }


        /// <summary>
        /// 获取链接搜索关键词
        /// </summary>
        public static string GetSearchKey(string _url)
        {
            string strRet = string.Empty;
            Regex reg = null;
            Match m = null;

            string realUrl = null;
            string tempSearchKey = null;
            try
            {
                #region baidu搜索
                // The Baidu and Sogou blocks are independent ifs. When a URL contains both host
                // names, a value found by the Sogou block replaces the Baidu result.
                if (_url.IndexOf("baidu.com") > 0)
                {
                    //搜索链接
                    //https://www.baidu.com/link?url=DoaZIp7prDOMeE3DchV6z8bFU6k_3Nsq_0fATPKiLXQoWR-nUaoC5HIKKAc6whL-&wd=&eqid=b97ac02b0009f1cf000000025f34dd22
                    //传解密参数
                    //https://www.baidu.com/link?url=DoaZIp7prDOMeE3DchV6z8bFU6k_3Nsq_0fATPKiLXQoWR-nUaoC5HIKKAc6whL-

                    if (IsSearchResultUrl(_url))
                    {
                        realUrl = _url;
                    }
                    else
                    {
                        reg = new Regex("(?<=(url=)).[^&]*", RegexOptions.IgnoreCase);

                        m = reg.Match(_url);
                        while (m.Success)
                        {
                            realUrl = m.Groups[0].Value;
                            m = m.NextMatch();
                        }
                    }

                  
                }
                #endregion

                #region sougou搜索
                if (_url.IndexOf("sogou.com") > 0)
                {
                    //sogou ie编码为utf8
                    //https://m.sogou.com/?from=123&w=01029901&sugsuv=AAEsGIqSogbT+gv7XyCSfwEAAA&sugtime=1586668452315&pvid=&pre_cursor=&client_type=&cortext_transform=&cortext_cursor=&cortext_raw_source=&rawquery=%E6%BF%80%E5%85%89%E6%B6%88%E6%AF%92%E5%99%A8 

                    //编码为gbk
                    //https://www.sogou.com/sogou?from=123&w=01029901&tsn=1&sut=1534&sst0=1586665003831&lkt=1%2C1586665003733%2C1586665003733&query=%BC%A4%B9%E2%CF%FB%B6%BE%C6%F7
                    
                    reg = new Regex("(((?<=(rawquery\" value=\")).[^\"]*)|((?<=(&query=))|(?<=(?<=&query=).))*(?=(&|\")))", RegexOptions.IgnoreCase);
                    
                    if (IsSearchResultUrl(_url))
                    {
                        realUrl = _url;
                    }
                    else
                    {
                        // As in the Baidu branch, each match overwrites realUrl, so only the last
                        // match is used.
                        m = reg.Match(_url);
                        while (m.Success)
                        {
                            realUrl = m.Groups[0].Value;
                            m = m.NextMatch();
                        }
                    }

                }
                #endregion

                // URLs from other hosts, or links where neither block set a candidate, end here
                // with an empty result.
                if (realUrl == null)
                {
                    return strRet;
                }

                // The original-case copy is what GetBaiDuParam reads. The lower-cased copy is used
                // only for detection, so names like "WD=" are still found but the extracted value
                // keeps its case.
                tempSearchKey = realUrl;
                realUrl = realUrl.ToLower();
                // Order matters because each test is a plain substring check. "keyword=" is tried
                // before "word=", and "searchquery=" before "query=", so the longer names are not
                // read by the shorter ones' branch. For the sample URL, "wd=" is found first and
                // GetBaiDuParam("wd", ...) is called.
                if (realUrl.IndexOf("wd=") > -1)//"https://www.baidu.com/s?wd=qyk&param=c_page&c_uid=uZDu7xdecUulMHuez11eEA&c_ch=b_bdwxzs_1_1&c_channel=&f=3&rsv_bp=1&rsv_idx=2&ie=utf-8&tn=98010089_dg&rsv_page=1&rsv_stat=1&rsv_sid=33082_1447_33344_31254_31711&sid=33082_1447_33344_31254_31711&p=1
                {
                    strRet = CheckData.GetBaiDuParam("wd", tempSearchKey);

                }
                else if (realUrl.IndexOf("keyword=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("keyword", tempSearchKey);
                    // Only text before the first '%' is kept. For example, "abc%20def" becomes
                    // "abc". A value that starts with '%' is left whole, because the index must be
                    // greater than 0.
                    if (strRet.IndexOf("%") > 0)
                    {
                        strRet = strRet.Split('%')[0];
                    }
                    

                }
                else if (realUrl.IndexOf("q=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("q", tempSearchKey);
                }
                else if (realUrl.IndexOf("searchquery=") != -1)//"https://www.so.com/link?m=ajD2ZrFelRLBWDfRmqKr5OZhg6j539r7rgpJTOYr/UdSDzcxwQBWdc0/19enDqxLp+F9JwpamkHL2Kd+eG/r5zU3sKLBdyEswhWWGIroqCM6Yc6miPhziH4dj86EFqUrAYEMWijW87KBNMn/E1a7r5ce8RXZlyV4acYqdAzYxck4UOqUHZtdXKtqdbvgb19WCptM4NqoTU4QXwAxlnAlVIup/Ceg6rG5u/19m5BwNu02u5cBv3zOAt/bN1HnSaDQ9l5m58vJA/rJTpd7bPURrAW/6v3lGoX4yxKxTAHL1lBq13bFJmg88Ri7zEpsp5LL4opzRvt3qOb8o0A4W"
                {
                    strRet = CheckData.GetBaiDuParam("searchquery", tempSearchKey);
                }
                else if (realUrl.IndexOf("keywords=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("keywords", tempSearchKey);
                }
                else if (realUrl.IndexOf("word=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("word", tempSearchKey);
                }
                else if (realUrl.IndexOf("query=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("query", tempSearchKey);
                }
                else if (realUrl.IndexOf("text=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("text", tempSearchKey);
                }
                else if (realUrl.IndexOf("search=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("search", tempSearchKey);
                }
                else if (realUrl.IndexOf("p=0~") != -1)
                {
                    // The "p=0~" and "bd_page_type=" markers are only used for detection; in both
                    // cases the keyword is read from the "query" parameter.
                    strRet = CheckData.GetBaiDuParam("query", tempSearchKey);
                }
                else if (realUrl.IndexOf("qt=bs&wd=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("wd", tempSearchKey);
                }
                else if (realUrl.IndexOf("bd_page_type=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("query", tempSearchKey);
                }
                else if (realUrl.IndexOf("w=") != -1)
                {
                    strRet = CheckData.GetBaiDuParam("w", tempSearchKey);
                }
                //百度清理
                strRet = strRet.Replace("%2b", "+");
                // The preceding Replace is case-sensitive and converts only lowercase "%2b" to
                // "+". One trailing "+" is then removed when the string is longer than one
                // character. For example, "abc%2b" becomes "abc+" and then "abc", while a lone "+"
                // stays.
                if (strRet.Length > 1 && strRet.Substring(strRet.Length - 1) == "+")
                {
                    strRet = strRet.Substring(0, strRet.Length - 1);
                }

            }
            catch(Exception ex)
            {
                // Exceptions such as those from a null _url are logged here. The method then
                // returns strRet as it was before the failure.
                LogHelper.Error(Utils.sprintf("GetSearchKey({0})异常:", _url), ex);
            }
          

            return strRet;
        }
    }
}
