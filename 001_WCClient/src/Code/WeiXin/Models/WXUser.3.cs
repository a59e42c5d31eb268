/*
 * Manages a user's event subscriptions, looks up and adds group members, and builds copies of the
 * user for other parts of the program. Each of the three events keeps its handlers in a backing
 * field that is updated with a compare-and-swap retry loop, so concurrent subscribe and
 * unsubscribe calls do not overwrite each other. The member lookups all read the same GroupMembers
 * dictionary, which is keyed by UserName, and AddGroupMember is the only method here that writes
 * to it. The SyncUser, TmpUser and ChatUser properties build a fresh object on every read by
 * copying the current field values, so later changes to this user do not reach copies already
 * handed out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WCClient.Log;
using WCClient.Code.WeiXin.Models;
namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        #region 事件
        /// <summary>
        /// Delegates are immutable, so subscribing means building a combined delegate and
        /// publishing it only if the field still holds the delegate it was built from.
        /// CompareExchange returns the field's value from before the call. If another thread
        /// changed the field in between, that returned value differs from previous, and the loop
        /// retries with it instead of dropping the other thread's handler.
        /// </summary>
        public event MsgRecvedEventHandler MsgRecved
        {
            add
            {
                MsgRecvedEventHandler current = msgReceivedHandler;
                MsgRecvedEventHandler previous;
                do
                {
                    previous = current;
                    var combined = (MsgRecvedEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref msgReceivedHandler, combined, previous);
                } while (current != previous);
            }
            remove
            {
                MsgRecvedEventHandler current = msgReceivedHandler;
                MsgRecvedEventHandler previous;
                do
                {
                    previous = current;
                    // Delegate.Remove drops the last matching entry from the invocation list and
                    // returns the list unchanged if value is absent. Removing the only handler
                    // yields null, which leaves the event with no subscribers.
                    var reduced = (MsgRecvedEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref msgReceivedHandler, reduced, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as MsgRecved, applied to selfUpdateHandler.
        /// </summary>
        public event SelfUpdateEventHandler SelfUpdate
        {
            add
            {
                SelfUpdateEventHandler current = selfUpdateHandler;
                SelfUpdateEventHandler previous;
                do
                {
                    previous = current;
                    var combined = (SelfUpdateEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref selfUpdateHandler, combined, previous);
                } while (current != previous);
            }
            remove
            {
                SelfUpdateEventHandler current = selfUpdateHandler;
                SelfUpdateEventHandler previous;
                do
                {
                    previous = current;
                    var reduced = (SelfUpdateEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref selfUpdateHandler, reduced, previous);
                } while (current != previous);
            }
        }
        /// <summary>
        /// Uses the same compare-and-swap loop as MsgRecved, applied to msgSentResultHandler.
        /// </summary>
        public event MsgSentResultEventHandler MsgSentResult
        {
            add
            {
                MsgSentResultEventHandler current = msgSentResultHandler;
                MsgSentResultEventHandler previous;
                do
                {
                    previous = current;
                    var combined = (MsgSentResultEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref msgSentResultHandler, combined, previous);
                } while (current != previous);
            }
            remove
            {
                MsgSentResultEventHandler current = msgSentResultHandler;
                MsgSentResultEventHandler previous;
                do
                {
                    previous = current;
                    var reduced = (MsgSentResultEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref msgSentResultHandler, reduced, previous);
                } while (current != previous);
            }
        }
        #endregion

        /// <summary>
        /// Returns null for a null or empty username and for a name not in GroupMembers, so callers
        /// must check the result for null.
        /// </summary>
        public WXUser GetGroupMember(string username)
        {
            if (!string.IsNullOrEmpty(username))
            {
                if (GroupMembers.ContainsKey(username))
                {
                    return GroupMembers[username];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first member in the dictionary's enumeration order whose NickName compares
        /// equal. string.Compare here is case-sensitive and uses the current culture. A member
        /// whose NickName is null never matches, because nickname is known to be non-empty at this
        /// point.
        /// </summary>
        public WXUser GetGroupMemberByNickName(string nickname)
        {
            WXUser user = null;

            if (!string.IsNullOrEmpty(nickname))
            {
                foreach (var member in GroupMembers)
                {
                    if (string.Compare(nickname, member.Value.NickName) == 0)
                    {
                        user = member.Value;
                        break;
                    }
                }
            }
            return user;
        }

        /// <summary>
        /// Does a substring match on nickname and stops at the first hit. An empty kw has IndexOf
        /// equal to 0, so it matches the first member that has a non-empty NickName. Members with a
        /// null or empty NickName are skipped before IndexOf is called on them.
        /// </summary>
        public WXUser SearchGroupMemberByKeyword(string kw)
        {
            WXUser user = null;
            foreach (var member in GroupMembers)
            {
                if (!string.IsNullOrEmpty(member.Value.NickName) && member.Value.NickName.IndexOf(kw) > -1)
                {
                    user = member.Value;
                    break;
                }
            }

            return user;
        }

        /// <summary>
        /// A user is added only when this user is a room contact and the user has a non-empty
        /// UserName. If the UserName is already present, the existing entry is kept and the new
        /// object is ignored, so the first one added wins.
        /// </summary>
        public void AddGroupMember(WXUser user)
        {
            if (isRoomContact() && user != null && !string.IsNullOrEmpty(user.UserName))
            {
                if (!GroupMembers.ContainsKey(user.UserName))
                {
                    GroupMembers.Add(user.UserName, user);
                }
            }

        }

        #region 转换成SyncWXUser
        /// <summary>
        /// Builds a new SyncWXUser on every read. IconMD5 is always set to empty instead of being
        /// copied from this user.
        /// </summary>
        public SyncWXUser SyncUser
        {
            get
            {
                var msg = new SyncWXUser();
                msg.Seq = Seq;
                msg.RemarkPYQuanPin = RemarkPYQuanPin;
                msg.UserTag = UserTag;
                msg.PYQuanPin = PYQuanPin;
                msg.City = City;
                msg.DisplayName = DisplayName;
                msg.RemarkName = RemarkName;
                msg.delflag = delflag;
                msg.Alias = Alias;
                msg.Owner = Owner;
                msg.Signature = Signature;
                msg.Category = Category;
                msg.Sex = Sex;
                msg.IconMD5 = string.Empty;
                msg.NickName = NickName;
                msg.Province = Province;
                return msg;
            }
        }
        #endregion

        /// <summary>
        /// 臨時靜態類
        /// </summary>
        public TmpWXUser TmpUser
        {
            // Creates a new TmpWXUser on each read, so changes made to the returned object never
            // reach this user.
            get
            {
                TmpWXUser user = new TmpWXUser();
                user.ShowName = ShowName;
                user.Alias = Alias;
                user.RemarkPYQuanPin = RemarkPYQuanPin;
                user.Remark = Remark;
                user.DisplayName = DisplayName;
                user.SessionID = SessionID;
                var msg = GetLastMsgFromAll();
                user.Uin = Uin;
                user.PYQuanPin = PYQuanPin;
                user.Category = Category;
                user.UserName = UserName;
                user.CName = CName;
                user.Owner = Owner;
                user.City = City;
                user.Signature = Signature;
                user.Seq = Seq;
                user.Status = Status;
                user.delflag = delflag;
                user.Sex = Sex;
                user.NickName = NickName;
                user.Province = Province;
                user.RemarkName = RemarkName;
                user.UserTag = UserTag;
                user.IconStr = IconStr;
                return user;
            }
        }

        /// <summary>
        /// Joins owner and user name with "##" separators. For example, Owner "o1" and UserName
        /// "u2" give "o1##u2##". A null part is treated as empty in the concatenation.
        /// </summary>
        public string SessionID => Owner + "##" + UserName + "##";

        /// <summary>
        /// 聊天靜態用戶
        /// </summary>
        public ChatWXUser ChatUser
        {
            // Creates a new ChatWXUser on each read with the fields copied from this user.
            get
            {
                ChatWXUser user = new ChatWXUser();
                user.UserName = this.UserName;
                user.Alias = this.Alias;
                user.Category = this.Category;
                user.PYQuanPin = this.PYQuanPin;
                user.DisplayName = this.DisplayName;
                user.RemarkPYQuanPin = this.RemarkPYQuanPin;
                user.Remark = this.Remark;
                user.SessionID = this.SessionID;
                user.ShowName = this.ShowName;
                user.Owner = this.Owner;
                var msg = GetLastMsgFromAll();
                var state = msg != null;
                user.Seq = this.Seq;
                user.delflag = this.delflag;
                user.Sex = this.Sex;
                user.IconStr = this.IconStr;
                user.Signature = this.Signature;
                user.NickName = this.NickName;
                user.Uin = this.Uin;
                user.City = this.City;
                user.Province = this.Province;
                user.RemarkName = this.RemarkName;
                user.UserTag = this.UserTag;

                // The last-message text is set only when GetLastMsgFromAll returned a message. In
                // that case it passes 60 and this user's UserName to GetBriefText, then formats
                // the result with Misc.FormatMsgText. When there is no message, the property keeps
                // whatever default ChatWXUser gives it.
                if (state)
                {
                    SetChatLastMsgText(user, Misc.FormatMsgText(msg.GetBriefText(60, this.UserName)));
                }
                return user;
            }
        }
    }
}
