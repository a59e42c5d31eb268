/*
 * Runs group-protection rules on one incoming group message, but only for groups listed in
 * DefenderGroups, and may remove members through ChatService.DelRoomMember. It works out the
 * sender and the message body, then checks in order: admin or own account (only the
 * remove-by-nickname command is handled), whitelist (exempt), blacklist (removed), keyword hits.
 * Keyword hits per member are counted in User.defenderKeywords, which persists across calls, so
 * the limits apply over many messages. All Config lists are '|'-separated and matched against
 * whole entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Code.WeiXin.Models
{
    /// <summary>
    /// 微信好友类型
    /// </summary>
    public partial class WXUser
    {
        private sealed partial class MessageClosure
        {
            /// <summary>
            /// 群防护：处理群聊中收到的消息
            /// </summary>
            internal void ProcessDefender()
            {
                if (User.GroupMembers.Count == 0) return;//没有群成员，不处理
                var groups = Config.DefenderGroups.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // The group's key is the own Uin, then string resource 444, then the group's
                // ShowName, and it must equal a whole list entry.
                if (groups.Length == 0 || Array.IndexOf(groups, context.me.Uin + GetStringResource(444) + User.ShowName) == -1)
                {
                    return;//非防护群，不处理
                }
                var from = string.Empty;
                var sender = string.Empty;
                if (msg.Kind == 1)//文本内容
                {
                    // Group 1 of the pattern is taken as the sender's user name. The matched part
                    // is then stripped from the content, leaving the body, in which resource 20892
                    // is replaced by 20898.
                    var match = Regex.Match(msg.Content, GetStringResource(20814), RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        sender = match.Groups[1].Value;
                        from = Regex.Replace(msg.Content, GetStringResource(20814), "", RegexOptions.IgnoreCase);
                        from = from.Replace(GetStringResource(20892), GetStringResource(20898));
                    }
                }
                else
                {
                    // Non-text messages are attributed to the own account, so isSelf becomes true
                    // and they can only reach the admin-command branch.
                    from = msg.Content;
                    sender = context.me.UserName;
                }
                // Text messages that don't match the pattern have no sender and stop here.
                if (String.IsNullOrEmpty(sender)) return;
                var isSelf = string.Compare(context.me.UserName, sender) == 0;
                var member = User.GetGroupMember(sender);
                if (member == null) return;//不是群成员，不处理
                var contact = context.GetContactInAll(sender) as WXUser;
                #region 管理员
                var isAdmin = false;
                var admins = Config.DefenderAdmins.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (admins.Length != 0)
                {
                    // Either the in-group nickname or the contact's own nickname may appear in the
                    // admin list; contact may be null.
                    isAdmin = Array.IndexOf(admins, member.NickName) > -1
                        || (contact != null && Array.IndexOf(admins, contact.NickName) > -1);
                }
                #endregion
                var contactService = (ChatService)WCClient.Code.WeiXin.Services.GlobalService.GetService(User.Owner);
                // Admins and the own account return here after the command check, so the
                // whitelist, blacklist and keyword rules never apply to them.
                if (isAdmin | isSelf)
                {
                    //管理指令：移出指定昵称的群成员
                    if (from.StartsWith(GetStringResource(414550)))
                    {
                        var nickName = from.Replace(GetStringResource(414550), "").Trim();
                        var target = User.GetGroupMemberByNickName(nickName);
                        if (target != null)
                        {
                            contactService.DelRoomMember(target.UserName, room);
                        }
                    }
                    return;
                }
                #region 白名单
                // Checked before the blacklist, so a name on both lists is exempt.
                var whiteList = Config.DefenderWhiteList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (whiteList.Length > 0
                    && (Array.IndexOf(whiteList, member.NickName) > -1
                        || (contact != null && Array.IndexOf(whiteList, contact.NickName) > -1)))
                {
                    return;
                }
                #endregion
                #region 黑名单
                var blackList = Config.DefenderBlackList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (blackList.Length > 0
                    && (Array.IndexOf(blackList, member.NickName) > -1
                        || (contact != null && Array.IndexOf(blackList, contact.NickName) > -1)))
                {
                    var target = User.GetGroupMemberByNickName(member.NickName);
                    // Falls back to the contact nickname only when it differs from the group
                    // nickname, avoiding a duplicate lookup.
                    if (target == null && contact != null && string.Compare(member.NickName, contact.NickName) != 0)
                    {
                        target = User.GetGroupMemberByNickName(contact.NickName);
                    }
                    if (target != null)
                    {
                        contactService.DelRoomMember(target.UserName, room);
                    }
                    return;
                }
                #endregion
                // A body that is empty after stripping the prefix is not scanned for keywords.
                if (String.IsNullOrEmpty(from)) return;
                #region 检查关键词
                var keywords = Config.DefenderKeywords.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (keywords.Length == 0) return;
                foreach (string k in keywords)
                {
                    // The key joins member and keyword, so each keyword has its own counter per
                    // member.
                    var key = member.UserName + k;
                    // The substring match is case-sensitive.
                    if (from.IndexOf(k) == -1) continue;
                    DefenderKeyword defender;
                    if (User.defenderKeywords.ContainsKey(key))
                    {
                        defender = User.defenderKeywords[key];
                    }
                    else
                    {
                        defender = new DefenderKeyword();
                        defender.lasttime = DateTime.Now;
                        defender.count = 0;
                        User.defenderKeywords.Add(key, defender);
                    }
                    defender.count++;
                    // Example: Span=10 and Times=3, with hits at 0, 2 and 5 minutes; the count
                    // reaches 3 while still within 10 minutes of lasttime, so the member is
                    // removed. lasttime is only set when the window opens, so the window runs from
                    // its first hit.
                    if (Config.DefenderKeywordsSpan > 0)//次数间隔
                    {
                        if (defender.lasttime.AddMinutes(Config.DefenderKeywordsSpan) > DateTime.Now)
                        {
                            if (defender.count >= Config.DefenderKeywordsTimes)//限制次数
                            {
                                contactService.DelRoomMember(member.UserName, room);
                                User.defenderKeywords.Remove(key);
                                return;
                            }
                        }
                        else
                        {
                            // Once the window has expired, counting restarts from zero. The
                            // current hit is not carried into the new count.
                            defender.count = 0;
                            defender.lasttime = DateTime.Now;
                        }
                    }
                    else if (defender.count >= Config.DefenderKeywordsTimes)//限制次数
                    {
                        contactService.DelRoomMember(member.UserName, room);
                        User.defenderKeywords.Remove(key);
                        return;
                    }
                }
                #endregion
            }

            /// <summary>
            /// Looks up, by numeric id, the patterns and markers used above.
            /// </summary>
            private static string GetStringResource(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class MessageHandler
        {
            public WXMsg msg;
            public ChatContext context;
            public WXUser User;
        }
    }
}
