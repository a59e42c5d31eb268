using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Text.RegularExpressions;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        public string UinUserName
        {
            get
            {
                string s = "";

                if (!string.IsNullOrEmpty(NickName))
                {
                    s = NickName;
                }
                else
                {
                    if (!string.IsNullOrEmpty(Alias))
                    {
                        s = Alias;
                    }
                    else
                    {
                        s = "WeiXin";
                    }
                }
                return s;
            }
        }

        public string UinUserNameSeq
        {
            get
            {
                string s = "";
                if (!string.IsNullOrEmpty(NickName))
                {
                    s = NickName;
                }
                else
                {
                    if (!string.IsNullOrEmpty(Alias))
                    {
                        s = Alias;
                    }
                    else
                    {
                        s = "WeiXin";
                    }
                }
                return string.Format("{0}{1}", s, Seq);
            }
        }

        public string Category
        {
            get
            {
                return categoryValue;
            }
            set
            {
                categoryValue = value;
            }
        }


        //备注
        public string Remark
        {
            get
            {
                return remarkValue;
            }
            set
            {
                remarkValue = value;
                if (selfUpdateHandler != null) selfUpdateHandler(this);
            }
        }

        //用户标签
        public string Tags
        {
            get
            {
                return spareText;
            }
            set
            {
                spareText = value;
                if (selfUpdateHandler != null) selfUpdateHandler(this);
            }
        }

        /// <summary>
        /// 群组用户标注
        /// </summary>
        public int UserTag
        {
            get
            {
                if (UserName.StartsWith("wxid_") || GroupMembers.Count > 0)
                    return 1;
                else if (isBrandContact)
                    return 2;
                else
                    return 0;
            }
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return checkedState;
            }
            set
            {
                checkedState = value;
            }
        }

        //所有消息
        public int GetAllMsgCount()
        {
            try
            {
                cacheLock.EnterReadLock();
                return messageHistory.Count;
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

        }

        public bool RemoveMsgFromAll(string svrmsgId)
        {
            bool rsFlag;
            try
            {
                string tmpLocalID = string.Empty;
                cacheLock.EnterWriteLock();
                try
                {
                    if (messageHistory.Count == 0)
                    {
                        rsFlag = false;
                    }
                    else
                    {
                        int index = 0;
                        while (index < messageHistory.Count)
                        {
                            if (messageHistory[index].MsgSvrId.ToString().CompareTo(svrmsgId) != 0)
                            {
                                index++;
                            }
                            else
                            {
                                tmpLocalID = messageHistory[index].MsgNewLocalID.ToString();
                                messageHistory.RemoveAt(index);
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(tmpLocalID))
                        {
                            ignoreList.Remove(tmpLocalID);
                            rsFlag = true;
                        }
                        else
                        {
                            rsFlag = false;
                        }
                    }
                }
                finally
                {
                    cacheLock.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                GlobalHelper.Log(string.Format("{0},{1}", "暂时还没有添加好RemoveMsgFromAll方法", ex.ToString()));
                rsFlag = false;
            }
            return rsFlag;
        }

        public void AddMsgToALL(WXMsg msg)
        {
            try
            {
                cacheLock.EnterWriteLock();
                try
                {
                    ///首先判断消息列表中是否已经存在相同的NewLocalMsgId,防止误点导致的图片重发。
                    if (ignoreList.Contains(msg.MsgNewLocalID))
                        return;
                    else
                        ignoreList.Add(msg.MsgNewLocalID);

                    messageHistory.Add(msg);
                    //避免内存不断增大，这里做了限制，Cache最大为80条
                    var left = messageHistory.Count - 80;
                    CacheMsgItem msgitem;//由缓存中的消息转换成chacembsgItem为了不引入ADO、SQLITE引用的文件
                    if (left > 0)
                    {
                        string deletedLocalID = string.Empty;
                        int deletedMsgType = 0;
                        while (left > 0)
                        {
                            left--;
                            deletedLocalID = messageHistory[0].MsgNewLocalID.ToString();
                            deletedMsgType = messageHistory[0].MsgType;
                            messageHistory.RemoveAt(0);
                            if (deletedMsgType == 3 ||
                                deletedMsgType == 34 ||
                                deletedMsgType == 43 ||
                                deletedMsgType == 47 ||
                                deletedMsgType == 49 ||
                                deletedMsgType == 62)
                            {
                                lock (GlobalHelper.MsgImages)
                                {
                                    if (GlobalHelper.MsgImages.ContainsKey(deletedLocalID))
                                    {
                                        GlobalHelper.MsgImages.Remove(deletedLocalID);
                                    }
                                }
                            }
                        }
                    }
                    msgitem = new CacheMsgItem();
                    msgitem.LocalID = msg.MsgNewLocalID;
                    msgitem.Content = msg.MsgContent;
                    msgitem.CreateTime = msg.MsgCreateTime;
                    msgitem.MsgType = msg.MsgType;
                    msgitem.Owner = Owner;
                    msgitem.SenderImgFile = "";
                    msgitem.SenderName = NickName;
                    msgitem.SenderDisplayName = DisplayName;
                    msgitem.SenderUin = msg.MsgSvrId;
                    msgitem.ToUser = WeiXinApp.OperatorID;
                    msgitem.ToUserName = WeiXinApp.UserName;
                    msgitem.NodeData = msg.DataByteBLOB;
                    msgitem.SvrId = msg.MsgSvrId;///消息服务器ID
                    ///如果是群发消息，内容里面会有<username>，需要去掉。在微信手机上看到的也是通讯匿名的
                    if (msgitem.MsgType == 1 && string.IsNullOrEmpty(msg.MsgContent) == false)
                    {
                        Match match = Regex.Match(msgitem.Content, @"<username>.*?</username>", RegexOptions.IgnoreCase);
                        while (match.Success)
                        {
                            msgitem.Content = Regex.Replace(msg.MsgContent, @"<username>.*?</username>", "", RegexOptions.IgnoreCase);
                            msgitem.Content = msgitem.Content.Replace("&#x0D;", "\r");

                            break;
                        }
                    }
                    if (msgitem.MsgType == 1)
                    {
                    }
                    else if (msgitem.MsgType == 10000 || msgitem.MsgType == 10002)
                    {
                        msgitem.Content = Regex.Replace(msgitem.Content, @"<img.*?>", "", RegexOptions.IgnoreCase); ;
                    }
                    else if (msgitem.MsgType == 3)
                    {
                        if (string.IsNullOrEmpty(msg.MsgFileName))
                        {
                            msgitem.Content = "";
                        }
                    }
                    else if (msgitem.MsgType == 49 && msgitem.SubType == 2000)
                    {

                    }
                    else
                    {
                        msgitem.Content = "";
                    }
                    msgitem.Add();
                }
                catch (Exception ex)
                {
                    GlobalHelper.Log("添加消息到All失败：" + ex.ToString());
                }
            }
            finally
            {
                cacheLock.ExitWriteLock();
            }

        }
        public List<WXMsg> GetMsgFromAll()
        {

            try
            {
                cacheLock.EnterReadLock();
                return messageHistory;
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

        }
        public WXMsg GetLastMsgFromAll()
        {
            try
            {
                cacheLock.EnterReadLock();
                if (messageHistory.Count > 0)
                {
                    return messageHistory[messageHistory.Count - 1];
                }
                return null;
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

        }
        /// <summary>
        /// 获取最后一则发送出去的消息
        /// </summary>
        /// <returns></returns>
        public WXMsg GetLastSendMsgFromAll()
        {
            int index;

            try
            {
                cacheLock.EnterReadLock();
                index = messageHistory.Count - 1;
                while (index >= 0)
                {
                    if (messageHistory[index].MsgType != 10000 && messageHistory[index].Kind != 1)
                    {
                        return messageHistory[index];
                    }
                    index--;
                }
                return null;
            }
            finally
            {
                cacheLock.ExitReadLock();
            }
        }
        public List<WXMsg> GetUnReadMsgs()
        {
            try
            {
                cacheLock.EnterReadLock();
                List<WXMsg> list = new List<WXMsg>();
                foreach (WXMsg msg in messageHistory)
                {
                    if ((msg.Kind == 1) && !msg.Readed)
                    {
                        list.Add(msg);
                    }
                }
                return list;
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

        }


        /// <summary>
        /// 用于获取未读消息数量
        /// </summary>
        /// <returns></returns>
        public int GetUnReadMsgsCount()
        {
            try
            {
                cacheLock.EnterReadLock();
                int num = 0;
                foreach (WXMsg msg in messageHistory)
                {
                    while ((msg.Kind == 1) && !msg.Readed)
                    {
                        num++;
                        break;
                    }
                }
                return num;
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

        }
        public WXMsg GetMsg(string msgid)
        {
            WXMsg msg;

            try
            {
                cacheLock.EnterReadLock();

                if (messageHistory.Count == 0)
                {
                    msg = null;
                    return msg;
                }
                foreach (WXMsg msg2 in messageHistory)
                {
                    if (msg2.MsgNewLocalID.CompareTo(msgid) == 0)
                    {
                        msg = msg2;
                        return msg;
                    }
                }
                msg = null;
            }
            finally
            {
                cacheLock.ExitReadLock();
            }
            return msg;
        }

        //消息发送事件
        public event MsgSentEventHandler MsgSent
        {
            add
            {
                MsgSentEventHandler current = msgSentHandler;
                MsgSentEventHandler previous;
                do
                {
                    previous = current;
                    MsgSentEventHandler combined = (MsgSentEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref msgSentHandler, combined, previous);
                } while (current != previous);
            }
            remove
            {
                MsgSentEventHandler current = msgSentHandler;
                MsgSentEventHandler previous;
                do
                {
                    previous = current;
                    MsgSentEventHandler reduced = (MsgSentEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref msgSentHandler, reduced, previous);
                } while (current != previous);
            }
        }

    }
}
