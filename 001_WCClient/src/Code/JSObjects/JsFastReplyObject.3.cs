/*
 * Exports the reply items and reply types held in currentReply to an XML file on a thread-pool
 * thread, then reports whether the write succeeded to the page's JavaScript. Both lists go through
 * the same owner filter chosen by kind, become rows of two untyped DataTables, and are written
 * together through one DataSet. The result is sent back through hostForm on the UI thread, so the
 * caller learns the outcome only from the callback and never from a return value.
 */
using System;
using System.Web;
using System.Data;
using System.Windows.Forms;
using System.Security.Cryptography;

using System.Collections.Generic;

using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Threading;



namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 对象名称：fastreply
    /// 功能：快捷回复
    /// </summary>
    public partial class JsFastReplyObject : JSObject
    {
        /// <summary>
        /// 将当前回复定义保存到文件
        /// 这个方法可以返回一个保存是否成功的通知
        /// </summary>
        /// <param name="kind"></param>
        public void ImportFileHelper(int kind,string filename)
        {
            // This outer handler only covers queuing the work item; anything failing inside the
            // work item is logged by the inner handlers.
            try
            {
                // The call returns at once; building and writing the file happen later on a pool
                // thread.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        // This flag is set only after WriteXml returns, so any exception before
                        // then leaves it false for the callback.
                        bool success = false;

                        try
                        {
                            // The table name becomes the XML element name for each exported reply
                            // row.
                            DataTable dataTable_replyitem = new DataTable("replyitem");
                            // Columns made without a type hold strings, so every field is stored
                            // in its text form.
                            dataTable_replyitem.Columns.AddRange(new DataColumn[] { new DataColumn("id"), new DataColumn("typeid"), new DataColumn("title"), new DataColumn("content"), new DataColumn("contenttype"), new DataColumn("seq"), new DataColumn("alertwordid"), new DataColumn("fileserverurl"), new DataColumn("filesavepath"), new DataColumn("filename") });

                            //遍历回复内容
                            int n = 0;
                            if (this.currentReply.ReplyItemList != null)
                            {
                                foreach (ReplyItem ritem in this.currentReply.ReplyItemList)
                                {
                                    // For GROUPHELPER only items with ownerid 0 are kept, for
                                    // PUBLICPLATFORM only items with a nonzero ownerid, and any
                                    // other kind keeps all items; e.g. kind GROUPHELPER skips an
                                    // item with ownerid 5.
                                    if (kind == (int)ReplyOwnerEnum.GROUPHELPER && ritem.ownerid != 0)
                                    {
                                        continue;
                                    }
                                    if (kind == (int)ReplyOwnerEnum.PUBLICPLATFORM && ritem.ownerid == 0)
                                    {
                                        continue;
                                    }

                                    // NewRow takes the table's columns but the row joins the table
                                    // only when Rows.Add runs.
                                    DataRow newItemRow = dataTable_replyitem.NewRow();
                                    newItemRow["id"] = ritem.id;
                                    newItemRow["seq"] = ritem.seq;
                                    newItemRow["title"] = ritem.title;
                                    newItemRow["content"] = ritem.content;
                                    newItemRow["contenttype"] = ritem.contenttype;
                                    newItemRow["alertwordid"] = ritem.alertwordid;
                                    newItemRow["typeid"] = ritem.typeid;
                                    newItemRow["fileserverurl"] = ritem.fileserverurl;
                                    newItemRow["filesavepath"] = ritem.filesavepath;
                                    newItemRow["filename"] = ritem.filename;

                                    dataTable_replyitem.Rows.Add(newItemRow);

                                    n++;

                                }
                            }
                            n = 0;//统计实际添加回复的数量

                            //处理回复类型定义
                            DataTable dataTable_replytype = new DataTable("replytype");
                            dataTable_replytype.Columns.AddRange(new DataColumn[] { new DataColumn("id"), new DataColumn("title"), new DataColumn("typeid"), new DataColumn("seq") });

                            // Types are filtered by the same ownerid rule as the items, so the
                            // file keeps types of the same owner group.
                            if (this.currentReply.ReplyTypeList != null)
                            {
                                foreach (ReplyTypeItem type in this.currentReply.ReplyTypeList)
                                {
                                    if (kind == (int)ReplyOwnerEnum.GROUPHELPER && type.ownerid != 0)
                                    {
                                        continue;
                                    }
                                    if (kind == (int)ReplyOwnerEnum.PUBLICPLATFORM && type.ownerid == 0)
                                    {
                                        continue;
                                    }

                                    DataRow newItemRow1 = dataTable_replytype.NewRow();
                                    newItemRow1["id"] = type.id;
                                    newItemRow1["title"] = type.title;
                                    newItemRow1["typeid"] = type.typeid;
                                    newItemRow1["seq"] = type.seq;
                                    dataTable_replytype.Rows.Add(newItemRow1);
                                    n++;
                                }
                            }

                            // One DataSet lets both tables go into a single XML document under one
                            // root element.
                            DataSet xmlFileDataSet = new DataSet();

                            xmlFileDataSet.Tables.Add(dataTable_replyitem);

                            xmlFileDataSet.Tables.Add(dataTable_replytype);

                            // The file at filename is overwritten with the data only, without an
                            // inline schema.
                            xmlFileDataSet.WriteXml(filename);
                            success = true;//指示处理完毕

                        }
                        catch (Exception ex)
                        {
                            // After a failure the callback still runs, reporting false.
                            LogHelper.Log("###" + "groupchat.txt：" + ex.ToString());
                        }

                        // Calling BeginInvoke on a form without a handle or already disposed would
                        // throw, so the callback is dropped and the page gets no reply.
                        if (!this.hostForm.IsHandleCreated || this.hostForm.IsDisposed)
                        {
                            return;
                        }

                        // CallJSMethod is run on the form's UI thread, queued without waiting for
                        // it.
                        this.hostForm.BeginInvoke(new Action(() =>
                        {
                            // The page receives the event name import_replyfile_cb with the
                            // success flag.
                            this.CallJSMethod("event4method", "import_replyfile_cb", success);
                        }));
                    }
                    catch (Exception ex)
                    {
                        // This also catches the case where the form is disposed between the check
                        // above and BeginInvoke.
                        LogHelper.Log("###" + "groupchat.txt：" + ex.ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Log("@@" + ex.ToString());
            }
        }
    }
}
