/*
 * Exports customers that match a filter to a spreadsheet file, for the embedded browser page to
 * call. ExportCust starts a worker thread that requests up to 20 pages of customers from the
 * server. Each record is turned into a display row, with codes looked up in cached dictionary and
 * operator lists. The rows are then written out with column headers, some of which can be replaced
 * by client settings. The outcome goes back to the page through the callback on the form's UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.Common;
using Chromium.WebBrowser;
using System.Windows.Forms;
using System.IO.Ports;
using WCClient.Forms;
using WCClient.Code.Models;
using System.Threading;
using Chromium.Remote.Event;
using WCClient.Code.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 客户关系管理的对象，供chromebrowser调用
    /// </summary>
    public partial class JsSCrmObject:JSObject
    {
        /// <summary>
        /// 按筛选条件导出客户
        /// </summary>
        /// <param name="filter">筛选条件json字符串</param>
        /// <param name="filename">导出文件名</param>
        public void ExportCust(string filter,string filename)
        {
            // The work runs on a new thread, so ExportCust returns before the export finishes; the
            // caller learns the result only from the callback at the end.
            new Thread(delegate()
            {
                // Stays false unless the spreadsheet write runs and returns true, so an empty
                // result, any exception or a failed write all report false.
                bool success = false;
                var list = new List<DisplayCustomItem>();
                try
                {
                    // A filter that cannot be parsed throws here, and the catch below turns that
                    // into a logged failure.
                    var paramlist = JsonConvert.DeserializeObject<Dictionary<string, string>>(filter);
                    // The lookup lists are loaded once, before paging, and reused for every
                    // record; two different cache keys are built from the same base.
                    List<DictionaryItem> dataCustomType =
                        SettingCacheManager.GetCacheList<DictionaryItem>(GlobalStringDictionary.Global_8670 + 1, "");
                    List<DictionaryItem> custtypedatasource =
                        SettingCacheManager.GetCacheList<DictionaryItem>(GlobalStringDictionary.Global_8670 + 2, "");
                    List<SimpleOperatorItem> sourceChannel =
                        OperatorCacheManager.GetCacheList<SimpleOperatorItem>(null, "");
                    // This entry is forced to a fixed value on every request, whatever the filter
                    // held under that key.
                    paramlist[GlobalStringDictionary.Global_37628] = GlobalStringDictionary.Global_392702;
                    List<CustomItem> custlist = null;
                    DisplayCustomItem item;
                    string url;
                    string rtdata;
                    JObject jo;
                    // Eleven entries indexed by operator_level; levels from 11 upward fall back to
                    // a single constant further down.
                    string[] languages = new string[]{GlobalStringDictionary.Global_392712,GlobalStringDictionary.Global_9736,GlobalStringDictionary.Global_9746,GlobalStringDictionary.Global_392724,
                    GlobalStringDictionary.Global_392736,GlobalStringDictionary.Global_123236,GlobalStringDictionary.Global_392748,GlobalStringDictionary.Global_184820,GlobalStringDictionary.Global_392756,
                    GlobalStringDictionary.Global_392766,GlobalStringDictionary.Global_184780};
                    // Three entries indexed directly by the record's gender value.
                    string[] chartLanguages = new string[]{GlobalStringDictionary.Global_393062,GlobalStringDictionary.Global_209556,GlobalStringDictionary.Global_209562};

                    // At most 20 pages are requested, and the total check further down usually
                    // ends the loop sooner.
                    for (int i = 0; i < 20; i++)
                    {
                        // Page numbers sent to the server start at 1, so loop index 0 requests
                        // page 1.
                        paramlist[GlobalStringDictionary.Global_128692] = (i + 1).ToString();
                        // The current tick count is appended, so each request in the loop uses a
                        // different URL.
                        url = Config.ServerURL + GlobalStringDictionary.Global_66134 + Config.AccountID + GlobalStringDictionary.Global_11372 + DateTime.Now.Ticks;
                        // Without permission k8, the current operator's ID is added as an extra
                        // parameter; it stays in paramlist for all later pages.
                        if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
                        {
                            paramlist[GlobalStringDictionary.Global_68672] = Config.OperatorID.ToString();
                        }
                        rtdata = RequestCommon.HttpGetData(url, GlobalStringDictionary.Global_391792, paramlist);
                        // When the request returns this marker, the page is skipped without the
                        // total check, and the loop goes on to the next page.
                        if (rtdata != GlobalStringDictionary.Global_27736)
                        {
                            jo = JsonConvert.DeserializeObject<JObject>(rtdata);
                            // Records are read only when this flag in the response is false; the
                            // total check below still runs either way.
                            if (!CheckData.Check_Bool(jo[GlobalStringDictionary.Global_27762]))
                            {
                                custlist =
                                    JsonConvert.DeserializeObject<List<CustomItem>>(
                                        jo[GlobalStringDictionary.Global_27816].ToString());
                                if (custlist != null && custlist.Count > 0)
                                {
                                    foreach (CustomItem c in custlist)
                                    {
                                        // Each text field passes through Check_String, and age
                                        // through Check_Int, before it is copied into the display
                                        // row.
                                        item = new DisplayCustomItem();
                                        item.name = CheckData.Check_String(c.name);
                                        item.tel = CheckData.Check_String(c.tel);
                                        item.email = CheckData.Check_String(c.email);
                                        item.age = CheckData.Check_Int(c.age);
                                        item.qq = CheckData.Check_String(c.qq);
                                        item.weixin = CheckData.Check_String(c.weixin);
                                        item.weibo = CheckData.Check_String(c.weibo);
                                        item.contact = CheckData.Check_String(c.contact);
                                        item.address = CheckData.Check_String(c.address);
                                        item.remark = CheckData.Check_String(c.remark);
                                        item.province = CheckData.Check_String(c.province);
                                        item.city = CheckData.Check_String(c.city);
                                        item.field1 = CheckData.Check_String(c.field1);
                                        item.field2 = CheckData.Check_String(c.field2);
                                        item.field3 = CheckData.Check_String(c.field3);
                                        item.field4 = CheckData.Check_String(c.field4);
                                        item.field5 = CheckData.Check_String(c.field5);
                                        item.field6 = CheckData.Check_String(c.field6);
                                        item.gender = chartLanguages[c.gender];
                                        // Both numeric fields are written as strings using the
                                        // same shared format.
                                        item.cust_type = c.cust_type.ToString(GlobalStringDictionary.Global_3116);
                                        item.allocation_status = c.allocation_status.ToString(GlobalStringDictionary.Global_3116);
                                        // This guards only the upper bound of the languages array.
                                        if (c.operator_level < languages.Length)
                                        {
                                            item.operator_level = languages[c.operator_level];
                                        }
                                        else
                                        {
                                            item.operator_level = GlobalStringDictionary.Global_206558;
                                        }
                                        // These fields are set to an empty string first, so a
                                        // record with no matching code exports a blank cell.
                                        item.dataDic1_id = "";
                                        //客户类型
                                        if (custtypedatasource != null && custtypedatasource.Count > 0)
                                        {
                                            // The record's code is compared as a string with each
                                            // entry's code, and only the first match is used.
                                            DictionaryItem custtype =
                                                custtypedatasource.FirstOrDefault(a => a.code == CheckData.Check_String(c.dataDic1_id));
                                            if (custtype != null)
                                            {
                                                item.dataDic1_id = custtype.name;
                                            }
                                        }
                                        item.source_channel = "";
                                        //来源渠道
                                        if (sourceChannel != null && sourceChannel.Count > 0)
                                        {
                                            // The source channel ID is matched against operator
                                            // IDs, and the operator's name is shown in its place.
                                            SimpleOperatorItem channel =
                                                sourceChannel.FirstOrDefault(a => a.operatorid == CheckData.Check_String(c.sourceChannel_id));
                                            if (channel != null)
                                            {
                                                item.source_channel = channel.operatorname;
                                            }
                                        }
                                        if (!string.IsNullOrWhiteSpace(c.extra))
                                        {
                                            // extra holds codes separated by '|'. Each cached
                                            // dictionary entry whose code is among them adds its
                                            // name and a separator to extend1. Names follow the
                                            // order of the cache, not of extra: with extra "3|7"
                                            // and cache codes 7 then 3, the name for 7 comes
                                            // first.
                                            string[] extra = c.extra.Split('|');
                                            if (dataCustomType != null && dataCustomType.Count > 0)
                                            {
                                                foreach (DictionaryItem d in dataCustomType)
                                                {
                                                    if (extra.Contains(d.code.ToString()))
                                                    {
                                                        item.extend1 += d.name + GlobalStringDictionary.Global_646;
                                                    }
                                                }
                                            }
                                        }

                                        list.Add(item);
                                    }
                                }
                            }

                            // The check assumes 500 records per page. With a total of 1200, the
                            // loop runs i=0 (500), i=1 (1000) and i=2 (1500 ≥ 1200), then breaks
                            // after 3 pages. Above 10,000 records the 20-page limit ends the loop
                            // first.
                            if ((i + 1) * 500 >= CheckData.Check_Int(jo[GlobalStringDictionary.Global_158586]))
                            {
                                break;
                            }
                        }
                    }
                    // No file is written when no rows were collected, and success then stays
                    // false.
                    if (list.Count > 0)
                    {
                        // Maps row field keys to column header text. Add throws on a repeated key,
                        // so every key in this list must stay distinct.
                        var dt = new Dictionary<string, string>();
                        dt.Add(GlobalStringDictionary.Global_360, GlobalStringDictionary.Global_392866);
                        dt.Add(GlobalStringDictionary.Global_56860,GlobalStringDictionary.Global_392874);
                        dt.Add(GlobalStringDictionary.Global_68672,GlobalStringDictionary.Global_392894);
                        dt.Add(GlobalStringDictionary.Global_57050,GlobalStringDictionary.Global_111748);
                        dt.Add(GlobalStringDictionary.Global_393070,GlobalStringDictionary.Global_393084);
                        dt.Add(GlobalStringDictionary.Global_393096,GlobalStringDictionary.Global_393110);
                        dt.Add(GlobalStringDictionary.Global_56926,GlobalStringDictionary.Global_393122);
                        dt.Add(GlobalStringDictionary.Global_56850,GlobalStringDictionary.Global_206372);
                        dt.Add(GlobalStringDictionary.Global_56840, GlobalStringDictionary.Global_393130);
                        dt.Add(GlobalStringDictionary.Global_56870, GlobalStringDictionary.Global_393138);
                        dt.Add(GlobalStringDictionary.Global_56878, GlobalStringDictionary.Global_393146);
                        dt.Add(GlobalStringDictionary.Global_56894, GlobalStringDictionary.Global_392748);
                        dt.Add(GlobalStringDictionary.Global_57062, GlobalStringDictionary.Global_92196);
                        dt.Add(GlobalStringDictionary.Global_56908, GlobalStringDictionary.Global_393154);
                        dt.Add(GlobalStringDictionary.Global_56940, GlobalStringDictionary.Global_393162);
                        dt.Add(GlobalStringDictionary.Global_57018, GlobalStringDictionary.Global_206388);
                        dt.Add(GlobalStringDictionary.Global_57038, GlobalStringDictionary.Global_206396);
                        dt.Add(GlobalStringDictionary.Global_123912, GlobalStringDictionary.Global_393170);
                        dt.Add(GlobalStringDictionary.Global_123928, GlobalStringDictionary.Global_393182);
                        dt.Add(GlobalStringDictionary.Global_123944, GlobalStringDictionary.Global_393194);
                        dt.Add(GlobalStringDictionary.Global_123960, GlobalStringDictionary.Global_393206);
                        dt.Add(GlobalStringDictionary.Global_123976, GlobalStringDictionary.Global_393218);
                        dt.Add(GlobalStringDictionary.Global_123992, GlobalStringDictionary.Global_393230);
                        dt.Add(GlobalStringDictionary.Global_124008, GlobalStringDictionary.Global_392942);
                        dt.Add(GlobalStringDictionary.Global_124032, GlobalStringDictionary.Global_393242);

                        //获取端类型名称
                        var settinglist = new List<SettingParam>();
                        settinglist.Add(new SettingParam { key = GlobalStringDictionary.Global_117076, defaultvalue = EnumLng.none.ToString() });
                        // The settings reply is checked with the same failure marker and error
                        // flag as the page requests above.
                        string clienttypename = CRMClientForm.GetSettings(settinglist, 1L);
                        if (clienttypename != GlobalStringDictionary.Global_27736)
                        {
                            var jodata = JsonConvert.DeserializeObject(clienttypename) as JObject;
                            if (!CheckData.Check_Bool(jodata[GlobalStringDictionary.Global_27762]) &&
                                !string.IsNullOrWhiteSpace(jodata[GlobalStringDictionary.Global_27816].ToString()))
                            {
                                string[] arr = new string[2];
                                // Only the first element of the returned data is read.
                                if (!string.IsNullOrWhiteSpace(jodata[GlobalStringDictionary.Global_27816][0][GlobalStringDictionary.Global_32764].ToString()))
                                {
                                    // The setting holds pairs separated by '|', each written as
                                    // key,value. For example "a,b|c,d" sets dt["a"]="b" and
                                    // dt["c"]="d". The indexer replaces an existing header or adds
                                    // a new key.
                                    foreach (string data in CheckData.Check_String(jodata[GlobalStringDictionary.Global_27816][0][GlobalStringDictionary.Global_32764].ToString()).Split('|'))
                                    {
                                        arr = data.Split(',');
                                        dt[arr[0]] = arr[1];
                                    }
                                }
                            }
                        }

                        // The display rows and the header map are handed to the spreadsheet
                        // writer, and its return value becomes the reported result.
                        success =
                            NPOIHelper.ChartDataSaveToXls<DisplayCustomItem>(filename, list, dt);
                    }
                }
                catch (Exception er)
                {
                    // Any exception in the steps above ends up here, is logged, and leaves success
                    // false; the callback below still runs.
                    LogHelper.DebugLog(GlobalStringDictionary.Global_393254+er.ToString());
                }
                // The callback is sent only while the form's handle exists and the form is not
                // disposed; otherwise the page gets no result.
                if (this.CRMClientForm.IsHandleCreated && !this.CRMClientForm.IsDisposed)
                {
                    // Invoke runs the callback on the form's UI thread and blocks this worker
                    // thread until that delegate has run.
                    this.CRMClientForm.Invoke(new Action(delegate()
                    {
                        callback.ExecuteAsync(success);
                    }));
                }
            }).Start();
        }
    }
}
