/*
 * Exposes three handlers to page script in the embedded Chromium browser. Each reads fields from a
 * JSON object sent by the page and forwards them as a named request through
 * settingForm.WeChatProgramClientHttpRequest. The list and statistics handlers copy a few fields
 * into a new object and queue the request on the form's UI thread. The export handler first asks
 * for a target .xls path on the UI thread, then sends the request from a worker thread. It hands
 * the response back to the UI thread, which builds a table, writes it with NPOIHelper and tells
 * the page it succeeded. Each stage catches and logs its own exceptions, prefixed with the handler
 * name.
 */
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using NPOI;
using NPOI.HSSF;
using NPOI.SS;
using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Collections;
using System.Threading;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    ///小程序
    /// </summary>
    public partial class JsWeChatProgramObject : JSObject
    {



        /// <summary>
        /// The JSProperty name is what page script calls. The int casts for online and sex throw if
        /// those fields are missing or not convertible; the catch below then logs the error and no
        /// request is sent.
        /// </summary>
        [JSProperty(Name = "wxapplet_userList")]
        public void wxapplet_userList(JObject data)
        {
            try
            {
                string idx = (string)data["idx"];
                string time = (string)data["time"];
                string keyword = (string)data["keyword"];
                int online = (int)data["online"];
                int sex = (int)data["sex"];

                // Only these five fields are copied into a fresh object, so any other keys the
                // page sent are not forwarded.
                JObject jobject = new JObject();
                jobject.Add("idx", idx);
                jobject.Add("time", time);
                jobject.Add("keyword", keyword);
                jobject.Add("online", (JToken)online);
                jobject.Add("sex", (JToken)sex);



                // Skipped silently once the form is disposed, because BeginInvoke on a disposed
                // control throws.
                if (!this.settingForm.IsDisposed)
                {
                    // BeginInvoke queues the request on the form's UI thread without waiting, so
                    // this handler returns to script before the request runs.
                    this.settingForm.BeginInvoke(new Action(delegate
                    {

                        string ret = this.settingForm.WeChatProgramClientHttpRequest("wxapplet_userList", jobject, "");
                    }));
                }




            }
            catch (Exception ex)
            {
                LogHelper.Log("wxapplet_userList" + ex.ToString());
            }



        }
        /// <summary>
        /// Follows the same steps as wxapplet_userList with only idx, time and keyword. The string
        /// casts give null for missing keys instead of throwing, and those nulls are added as they
        /// are.
        /// </summary>
        [JSProperty(Name = "wxapplet_Statistics")]
        public void wxapplet_Statistics(JObject data)
        {
            try
            {
                string idx =(string)data["idx"];              
                string time = (string)data["time"];
                string keyword = (string)data["keyword"];

                JObject jobject = new JObject();
                jobject.Add("idx", idx);
                jobject.Add("time",time);
                jobject.Add("keyword", keyword);

                if (!this.settingForm.IsDisposed)
                {
                    this.settingForm.BeginInvoke(new Action(delegate
                    {

                        string ret = this.settingForm.WeChatProgramClientHttpRequest("wxapplet_Statistics", jobject, "");
                    }));
                }



            }
            catch (Exception ex)
            {
                LogHelper.Log("wxapplet_Statistics" + ex.ToString());
            }



        }










        [JSProperty(Name = "wxapplet_export")]
        public void wxapplet_export(JObject data)
        {
            try
            {
                string times = (string)data["time"];
                string filename = "";

                // Invoke blocks until the dialog closes, so filename is already set when the check
                // below runs.
                settingForm.Invoke(new Action(delegate
                {
                    using (SaveFileDialog dialog = new SaveFileDialog())
                    {
                        dialog.Filter = "Excel|*.xls";
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            filename = dialog.FileName;
                        }
                    }
                }));

                // Cancelling the dialog leaves filename empty, which ends the export before any
                // request is made.
                if (string.IsNullOrEmpty(filename))
                {
                    return;
                }

                // The request and response handling run on a separate thread so the UI stays
                // responsive. The thread reads data and times through the closure.
                Thread thread = new Thread(new ThreadStart(delegate
                {
                    try
                    {
                        JObject obj = new JObject();

                        string idx = CheckData.Check_String(data["idx"]);
                        string appInstanceId = CheckData.Check_String(data["appInstanceId"]);
                        string filter = CheckData.Check_String(data[global::StringTable.ResourceLookup.GDW0hjWIw4Y(443504)]);
                        int pageSize = CheckData.Check_Int(data[global::StringTable.ResourceLookup.GDW0hjWIw4Y(415738)]);
                        string keyword = CheckData.Check_String(data[global::StringTable.ResourceLookup.GDW0hjWIw4Y(15278)]);
                        // A zero pageSize is replaced by 15 before it is sent.
                        if (pageSize == 0)
                        {
                            pageSize = 15;
                        }
                        int pageIndex = CheckData.Check_Int(data[global::StringTable.ResourceLookup.GDW0hjWIw4Y(415760)]);

                        obj.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(415760), (JToken)pageIndex);
                        obj.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(122944), (JToken)pageSize);
                        obj.Add("idx", idx);
                        obj.Add("appInstanceId", appInstanceId);
                        obj.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(443504), filter);
                        obj.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(15278), keyword);
                        obj.Add("time", times);

                        string result = settingForm.WeChatProgramClientHttpRequest("wxapplet_export", obj, "");

                        // The response is handled only while the form still has a window handle
                        // and is not disposed; otherwise it is dropped without logging.
                        if (settingForm.IsHandleCreated && !settingForm.IsDisposed)
                        {
                            settingForm.BeginInvoke(new Action(delegate
                            {
                                try
                                {
                                // If the parsed response does not report success, nothing is
                                // written and the page gets no message.
                                JObject res = ParseWeAppMessage(result);
                                bool success = CheckData.Check_Bool(res["success"]);
                                if (!success)
                                {
                                    return;
                                }

                                // The msg field holds a JSON string that is parsed again, and one
                                // field of that object holds another JSON string, which is parsed
                                // into the array of user entries.
                                JObject msg = JsonConvert.DeserializeObject<JObject>(CheckData.Check_String(res["msg"]));
                                JArray list = JsonConvert.DeserializeObject<JArray>(CheckData.Check_String(msg[global::StringTable.ResourceLookup.GDW0hjWIw4Y(413994)]));
                                IEnumerator denum = list.GetEnumerator();

                                int age = 0;
                                int age2 = 0;
                                int age3 = 0;

                                // These five column names become the header row of the sheet.
                                System.Data.DataTable dt = new System.Data.DataTable("Sheet1");
                                dt.Columns.AddRange(new DataColumn[] {
                                new DataColumn("用户id"),
                                     new DataColumn("性别"),
                                    new DataColumn("注册时间"),
                                      new DataColumn("最近时间"),
                                      new DataColumn("昵称") });

                                DataRow workrow = null;
                                // Each array entry becomes one row, with the user id passed
                                // through FormatUserId.
                                while (denum.MoveNext())
                                {
                                    JToken x = (JToken)denum.Current;
                                    workrow = dt.NewRow();

                                    workrow["用户id"] = FormatUserId(CheckData.Check_String(x["appInstanceId"]));
                                    workrow["性别"] = CheckData.Check_String(x["sex"]);
                                    workrow["注册时间"] = CheckData.Check_String(x["createTime"]);
                                    workrow["最近时间"] = CheckData.Check_String(x["lastActiveAt"]);
                                    workrow["昵称"] = CheckData.Check_String(x["nickName"]);

                                    // The same three fields are also converted to integers and
                                    // summed for the closing row. For example, two entries with
                                    // sex values 1 and 2 put 3 in that column.
                                    age += CheckData.Check_Int(x["lastActiveAt"]);
                                    age2 += CheckData.Check_Int(x["createTime"]);
                                    age3 += CheckData.Check_Int(x["sex"]);
                                    dt.Rows.Add(workrow);
                                }

                                // One extra row follows the entries, with a label from
                                // ResourceLookup in the first column, the three sums, and a blank
                                // nickname. An empty array still produces this row, with zeros.
                                workrow = dt.NewRow();
                                workrow["用户id"] = global::StringTable.ResourceLookup.GDW0hjWIw4Y(455678);
                                workrow["性别"] = age3;
                                workrow["注册时间"] = age2;
                                workrow["最近时间"] = age;
                                workrow["昵称"] = "";
                                dt.Rows.Add(workrow);

                                DataSet ds = new DataSet();
                                ds.Tables.Add(dt);

                                // NPOIHelper takes a DataSet, so the single table is wrapped in
                                // one. The file is written on the UI thread to the path chosen in
                                // the dialog.
                                NPOIHelper.DataSetToExcel(ds, filename);


                                string addstr = "我的小程序-客户管理-下载列表excel文件成功，请打开文件在查看";
                                // The message is placed inside single quotes in the script text
                                // passed to the browser.
                                settingForm.Chromium.ExecuteJavascript( "clouddata_msgok('"+addstr+"')");
                                }
                                catch (Exception uiEx)
                                {
                                    // This catch is needed because the worker thread's catch
                                    // cannot see exceptions raised later inside the queued
                                    // delegate.
                                    LogHelper.Log("wxapplet_export" + uiEx.ToString());
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("wxapplet_export" + ex.ToString());
                    }
                }));
                // The handler returns to script right after starting the thread; the file is
                // written later.
                thread.Start();


            }
            catch (Exception ex)
            {
                // Covers reading the time field and showing the dialog, both of which run before
                // the worker starts.
                LogHelper.Log("wxapplet_export" + ex.ToString());
            }



        }
    }
}
