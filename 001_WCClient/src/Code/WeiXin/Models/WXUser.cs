/*
 * Holds one chat contact (a person, group room or brand account) for the client. Most fields are
 * simple backing stores, but some accessors do more: the nickname is HTML-decoded on set, Seq
 * accepts only its first positive value, and changing the remark name notifies a self-update
 * handler. FriendID and MemberID are derived on first read, either from Seq or from hashes of the
 * name fields, and are then cached. The icon is fetched lazily through the owner's ChatService.
 * GetHeadIcon checks a disk cache keyed by FriendID and starts a background download when that
 * file is missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Drawing;
using WCClient.Code.Database.Models;
using System.Threading;
using WCClient.Code.WeiXin.Services;
using JSMini;
using System.IO;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        public int id { get; set; }


        public string CName { get; set; }


        private DateTime msgTime;
        public DateTime LastMsgTime
        {
            get { return msgTime; }
            set { msgTime = value; }
        }

        public string Owner;

        private string remarkName;
        public string Uin
        {
            get { return remarkName; }
            set { remarkName = value; }
        }

        private string userAccount;
        public string UserName
        {
            get { return userAccount; }
            set { userAccount = value; }
        }


        private string nickNameText;
        public string NickName
        {
            get { return nickNameText; }
            // Decoding happens on every assignment, so the getter returns the decoded text rather
            // than what the server sent.
            set { nickNameText = value.HTMLDecode(); }
        }

        private string avatarUrl;
        public string HeadImgUrl
        {
            get { return avatarUrl; }
            set { avatarUrl = value; }
        }

        private long sendTicks;
        public long Seq
        {
            get { return sendTicks; }
            // The guard lets a value through only while the stored value is zero or negative. For
            // example, setting 5 and then 9 keeps 5, while setting -3 and then 7 keeps 7. FriendID
            // reads this value, so once it sticks the ID source is fixed.
            set { if (sendTicks <= 0) sendTicks = value; }
        }

        public int AttrStatus { get; set; }

        public int delflag { get; set; }


        private string displayLabel;
        public string DisplayName
        {
            get { return displayLabel; }
            set { displayLabel = value; }
        }

        private string aliasText;
        public string Alias
        {
            get { return aliasText; }
            set { aliasText = value; }
        }

        private string remarkText;
        public string RemarkName
        {
            get { return remarkText; }
            set
            {
                remarkText = value;
                // The handler runs after the field is stored, so subscribers see the new
                // RemarkName and therefore the new ShowName.
                if (selfUpdateHandler != null)
                    selfUpdateHandler(this);
            }
        }

        private string genderText;
        public string Sex
        {
            get { return genderText; }
            set { genderText = value; }
        }

        private string signatureText;
        public string Signature
        {
            get { return signatureText; }
            set { signatureText = value; }
        }

        private string cityName;
        public string City
        {
            get { return cityName; }
            set { cityName = value; }
        }

        private string provinceName;
        public string Province
        {
            get { return provinceName; }
            set { provinceName = value; }
        }

        private string pinyinFull;
        public string PYQuanPin
        {
            get { return pinyinFull; }
            set { pinyinFull = value; }
        }

        private string remarkPinyinFull;
        public string RemarkPYQuanPin
        {
            get { return remarkPinyinFull; }
            set { remarkPinyinFull = value; }
        }

        public bool IconReady;

        public int ContactFlag { get; set; }

        public int Statues { get; set; }

        public int VerifyFlag { get; set; }

        public int Status { get; set; }

        public bool Chatting { get; set; } //当前正在聊天标志

        private string categoryValue;
        private string remarkValue;
        private string spareText;

        public bool RobotMode;
        public bool RobotReceived;
        public int NoAnswerCount;
        public int SoundAnswerCount;
        public bool AcceptReply;
        public int IsOwner;
        private bool checkedState;
        public int AutoreplyTimeoutCount;
        public bool GroupUserInfoLoaded;
        public bool IsCall;

        private ReaderWriterLockSlim cacheLock;
        private List<WXMsg> messageHistory;
        private List<string> ignoreList;

        private MsgSentEventHandler msgSentHandler;
        private MsgRecvedEventHandler msgReceivedHandler;
        private SelfUpdateEventHandler selfUpdateHandler;
        private MsgSentResultEventHandler msgSentResultHandler;

        public Dictionary<string, WXUser> GroupMembers;

        private Queue<WXMsg> messageQueue;
        private static object lockObject;
        private Dictionary<string, DefenderKeyword> defenderKeywords;

        public bool isRoomContact(string name)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(name))
                result = name.EndsWith("@chatroom") ? true : false;

            return result;
        }

        public bool isTop()
        {
            // Bit 2048 of ContactFlag is the bit that SetContactTop sets and clears.
            return ((ContactFlag & 2048) > 0) ? true : false;
        }

        public void SetContactTop(bool top)
        {
            if (top)
            {
                ContactFlag |= 2048;
            }
            else
            {
                // Only that bit is cleared. For example, a ContactFlag of 2560 (2048 + 512)
                // becomes 512, so the 512 bit read by isMuted survives.
                ContactFlag &= ~2048;
            }

        }

        // 是否是群聊
        public bool isRoomContact()
        {
            return isRoomContact(UserName);
        }

        //消息免打扰
        public bool isMuted
        {
            get
            {
                // Rooms and individual contacts store mute differently: a room is muted when
                // Statues is 0, and anyone else when bit 512 of ContactFlag is set.
                if (isRoomContact())
                    return ((Statues == 0) ? true : false);
                return ((ContactFlag & 512) > 0) ? true : false;
            }
        }

        //公众号
        public bool isBrandContact
        {
            get { return ((VerifyFlag & 8) > 0) ? true : false; }
        }

        private System.Drawing.Image iconImage;
        public System.Drawing.Image Icon
        {
            get
            {
                // The image is cached after the first successful lookup. If no ChatService is
                // registered for Owner, the field stays null and the lookup is tried again on the
                // next read.
                if (iconImage == null)
                {
                    var chatService = (ChatService)GlobalService.GetService(Owner);
                    if (chatService != null)
                    {
                        // "@openim" names use a separate lookup, and every other name goes through
                        // GetUserIcon.
                        if (UserName.EndsWith("@openim"))
                        {
                            iconImage = (Image)chatService.GetOpenIMUserIcon(UserName);
                        }
                        else if (UserName.StartsWith("gh_"))
                        {
                            iconImage = (Image)chatService.GetUserIcon(UserName);
                        }
                        else
                        {
                            iconImage = (Image)chatService.GetUserIcon(UserName);
                        }
                    }
                }
                return iconImage;
            }
            set { iconImage = value; }
        }

        private string headImage;
        public string IconStr
        {
            get
            {
                return headImage;
            }
        }

        private string friendIdText;
        public string FriendID
        {
            get
            {
                // Once any value is cached, later changes to Seq, NickName or Sex no longer alter
                // the returned ID.
                if (!String.IsNullOrEmpty(friendIdText))
                    return friendIdText;

                // A positive Seq takes priority, so the ID is its decimal text, for example
                // "123456".
                if (Seq > 0)
                    friendIdText = Seq.ToString();
                if (!String.IsNullOrEmpty(friendIdText))
                {
                    return friendIdText;
                }
                else
                {
                    try
                    {
                        try
                        {
                            // With no Seq, the ID is 16 characters taken from position 8 of the
                            // ToMd5_0 hash of NickName + Sex. If that throws, the first 8
                            // characters of ToMd5_1 are used instead.
                            friendIdText = (this.NickName + Sex).ToMd5_0().Substring(8, 16);
                        }
                        catch
                        {
                            friendIdText = (this.NickName + Sex).ToMd5_1().Substring(0, 8);
                        }
                    }
                    catch (Exception ex)
                    {
                        // As a last resort the raw concatenation is used, so the ID is never null
                        // as long as a name field is set.
                        friendIdText = NickName + Sex;
                        Log("获取本地MemberID 异常：" + ex.ToString() + " NickName=" + NickName
                        );
                    }
                    return friendIdText;
                }

            }
        }

        private string memberIdText;
        public  string MemberID
        {
            get
            {
                if (!String.IsNullOrEmpty(memberIdText))
                    return memberIdText;
                try
                {
                    try
                    {
                        // The ID combines Owner, FriendID and NickName, so the same friend gets
                        // different IDs under different owners. The value is cached at first read,
                        // so Owner should be set before that.
                        memberIdText = (this.Owner + FriendID + NickName).ToMd5_0().Substring(8, 16);
                    }
                    catch
                    {
                        memberIdText = (this.Owner + FriendID + NickName).ToMd5_1().Substring(0, 8);
                    }
                }
                catch (Exception ex)
                {
                    memberIdText = Owner + FriendID + NickName;
                    Log("获取本地MemberID 异常：" + ex.ToString() + " NickName=" + NickName);
                }
                return memberIdText;
            }
        }

        /// <summary>
        /// 获取头像路径，如果为空，会自动去网上下载
        /// </summary>
        /// <returns></returns>
        public string GetHeadIcon()
        {
            IconFetchState state = new IconFetchState();
            state.User = this;

            string defaultStr = string.Empty;

            // headImage holds only a file name relative to the icon cache directory, not a full
            // path.
            if (!String.IsNullOrEmpty(IconStr))
                return IconStr;

            // The cache file is named after FriendID, so its value must be stable before the first
            // call.
            state.iconfile = Path.Combine(GetUserIconCacheDir(), FriendID + ".jpg");
            if (File.Exists(state.iconfile))
            {
                headImage = FriendID + ".jpg";
                return IconStr;
            }

            Action act = new Action(state.SaveIcon);
            // The download runs asynchronously, and this call returns an empty string. A later
            // call picks up the file once SaveIcon has written it.
            act.BeginInvoke(null, null);

            return defaultStr;
        }

        public string OwnerName
        {
            get
            {
                // CName takes priority. Otherwise the remark name or nickname is used, decoded
                // once more.
                return !string.IsNullOrEmpty(CName) ? CName : ShowName.HTMLDecode();
            }
        }

        public string ShowName
        {
            get
            {
                // An empty remark name falls back to the nickname.
                return string.IsNullOrEmpty(RemarkName) ? NickName : RemarkName;
            }
        }

        public string ShowPinYin
        {
            get
            {
                // A null or empty remark pinyin falls back to the nickname pinyin, which matches
                // ShowName's choice between the two names.
                return RemarkPYQuanPin == null || RemarkPYQuanPin.Equals("") ? PYQuanPin : RemarkPYQuanPin;
            }
        }

    }
}
