/*
 * Runs a background polling loop that keeps this ChatContext's contact lists and message stream in
 * step with the server for account uin. Each pass calls InvokeWxSync through the ChatService found
 * for uin. It merges added, changed and deleted contacts into the "all" and "latest" collections.
 * It then turns each incoming message into a WXMsg and raises the matching events before sleeping
 * five seconds. Contact names that cannot be resolved yet are queued in BatchGetContacts, and the
 * next pass hands them to a SyncContacts thread, so state is shared across passes through
 * BatchGetContacts, Recommends, NotifiedUsers and isRunning.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using WCClient.Code.Resources.XShareMini.Util;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.API;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Packet;
using WCClient.Code.WeiXin.Util;
using WCClient.Code.WeiXin.WxDiy.WxDataModel;
using WCClient.Properties;
using WCClient.Utility;
using System.Runtime.CompilerServices;
using WCClient.packet;

namespace WCClient.Code.WeiXin.Services
{
	public partial class ChatContext
	{
		/// <summary>
		/// Loops while isRunning is true. It ends by returning once the service lookup fails, the
		/// sync result carries a stop signal, or isRunning is cleared during the sleep. The first
		/// two cases also set status to offline and raise OnSyncStop. Any other exception is logged
		/// and the loop runs again.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunMessagePollingLoop()
		{
			// Counts service lookups after the first one. It is never reset, because a service
			// that has been found is kept for the rest of the loop.
			int retryCount = 0;
			ChatService service = (ChatService)GetGlobalService(uin);
			while (isRunning)
			{
				try
				{
					// A null service is looked up again without sleeping. For example, if the
					// first lookup and five retries all return null, retryCount reaches 6 and the
					// loop stops. That sixth lookup ends the loop even if it succeeded.
					if (service == null)
					{
						service = (ChatService)GetGlobalService(uin);
						retryCount++;
						if (retryCount > 5)
						{
							status = ChatStatus.offline;
							isRunning = false;
							if ((object)OnSyncStop != null)
							{
								RaiseSyncStop(OnSyncStop, uin);
							}
							return;
						}
						// This continue restarts the while loop and skips the five-second sleep,
						// so the retries run back to back.
						if (service == null)
						{
							continue;
						}
					}
					// A null result skips all processing for this pass and falls through to the
					// sleep.
					Newtonsoft.Json.Linq.JObject syncResult = (Newtonsoft.Json.Linq.JObject)InvokeWxSync(service);
					if ((object)syncResult != null)
					{
						// When the property named by DecryptString(94880) exists and its
						// DecryptString(94908) token matches either of two fixed strings, the
						// session is treated as ended. The pass stops here, before any contacts or
						// messages in the same result are applied.
						if (GetJsonProperty(syncResult, DecryptString(94880)) != null && (AreStringsEqual(GetJsonToken(GetJsonProperty(syncResult, DecryptString(94880)), DecryptString(94908)).ToString(), DecryptString(94918)) || AreStringsEqual(GetJsonToken(GetJsonProperty(syncResult, DecryptString(94880)), DecryptString(94908)).ToString(), DecryptString(94930))))
						{
							status = ChatStatus.offline;
							isRunning = false;
							if ((object)OnSyncStop != null)
							{
								RaiseSyncStop(OnSyncStop, uin);
							}
							return;
						}
						// Names queued by AddToBatchGetContacts in an earlier pass start a new
						// SyncContacts thread on every pass while the queue is non-empty.
						// Otherwise InitContactsWorker runs once, guarded by initContactsStarted.
						if (GetListCount(BatchGetContacts) > 0)
						{
							Thread syncThread = new Thread(SyncContacts);
							SetThreadBackground(syncThread, true);
							StartThread(syncThread);
						}
						else if (!initContactsStarted)
						{
							initContactsStarted = true;
							Thread initThread = new Thread(InitContactsWorker);
							SetThreadBackground(initThread, true);
							StartThread(initThread);
						}
						// Holds only the contacts first created in this pass, keyed by user name.
						// The message loop below checks it to decide whether a greeting message
						// signals a newly added friend.
						Dictionary<string, WCClient.Code.WeiXin.Models.WXUser> newContacts = new Dictionary<string, WCClient.Code.WeiXin.Models.WXUser>();
						// The contact section runs only when the DecryptString(94942) property
						// exists and its text differs from the DecryptString(16536) string. The
						// same gate is used for deletions and messages below.
						if (GetJsonProperty(syncResult, DecryptString(94942)) != null && AreStringsDifferent(GetJsonProperty(syncResult, DecryptString(94942)).ToString(), DecryptString(16536)))
						{
							string userName = string.Empty;
							object existing = null;
							foreach (Newtonsoft.Json.Linq.JToken contactToken in (IEnumerable<Newtonsoft.Json.Linq.JToken>)GetJsonProperty(syncResult, DecryptString(94976)))
							{
								Newtonsoft.Json.Linq.JObject contactJson = (Newtonsoft.Json.Linq.JObject)contactToken;
								userName = GetJsonProperty(contactJson, DecryptString(86836)).ToString();
								existing = GetContactInAll(userName);
								if (existing == null)
								{
									// A contact not yet in the "all" collection becomes a new
									// WXUser owned by uin. Its head image URL and pinyin fields
									// start empty.
									WCClient.Code.WeiXin.Models.WXUser user = new WCClient.Code.WeiXin.Models.WXUser();
									user.Owner = uin;
									SetUserName(user, GetJsonProperty(contactJson, DecryptString(86836)).ToString());
									SetCity(user, GetJsonProperty(contactJson, DecryptString(86950)).ToString());
									SetHeadImgUrl(user, string.Empty);
									SetNickName(user, GetJsonProperty(contactJson, DecryptString(22962)).ToString());
									SetProvince(user, GetJsonProperty(contactJson, DecryptString(86962)).ToString());
									SetPYQuanPin(user, "");
									SetRemarkName(user, GetJsonProperty(contactJson, DecryptString(86894)).ToString());
									SetRemarkPYQuanPin(user, "");
									SetSex(user, GetJsonProperty(contactJson, DecryptString(86918)).ToString());
									SetSignature(user, GetJsonProperty(contactJson, DecryptString(86928)).ToString());
									SetAlias(user, GetJsonProperty(contactJson, DecryptString(86880)).ToString());
									SetContactFlag(user, ToIntValue(GetJsonProperty(contactJson, DecryptString(94676))));
									SetStatues(user, ToIntValue(GetJsonProperty(contactJson, DecryptString(94702))));
									SetVerifyFlag(user, ToIntValue(GetJsonProperty(contactJson, DecryptString(94720))));
									// Seq is read from the DecryptString(86856) field only when
									// that field is present. Otherwise it keeps the WXUser
									// default.
									if (GetJsonProperty(contactJson, DecryptString(86856)) != null)
									{
										SetSeq(user, ReadHeadImgUrlSeq(GetJsonProperty(contactJson, DecryptString(86856)).ToString()));
									}
									// A positive member-count field marks a group. Its members are
									// built as child WXUsers keyed by user name, and for duplicate
									// names the first entry wins.
									if (ToIntValue(GetJsonProperty(contactJson, DecryptString(95008))) > 0)
									{
										user.IsOwner = ToIntValue(GetJsonProperty(contactJson, DecryptString(91712)));
										foreach (Newtonsoft.Json.Linq.JToken memberToken in (IEnumerable<Newtonsoft.Json.Linq.JToken>)GetJsonProperty(contactJson, DecryptString(91730)))
										{
											Newtonsoft.Json.Linq.JObject memberJson = (Newtonsoft.Json.Linq.JObject)memberToken;
											WCClient.Code.WeiXin.Models.WXUser member = new WCClient.Code.WeiXin.Models.WXUser();
											SetUin(member, GetJsonProperty(memberJson, DecryptString(86826)).ToString());
											SetUserName(member, GetJsonProperty(memberJson, DecryptString(86836)).ToString());
											SetNickName(member, GetJsonProperty(memberJson, DecryptString(22962)).ToString());
											SetDisplayName(member, GetJsonProperty(memberJson, DecryptString(73064)).ToString());
											SetAttrStatus(member, ToIntValue(GetJsonProperty(memberJson, DecryptString(94794))));
											if (!user.GroupMembers.ContainsKey((string)GetUserName(member)))
											{
												user.GroupMembers.Add((string)GetUserName(member), member);
											}
										}
									}
									else if (IsNormalWxUser(user) && !IsBrandContact(user) && !IsEmptyString(WeiXinApp.DefaultCategory))
									{
										// Non-group contacts that pass IsNormalWxUser and are not
										// brand contacts get WeiXinApp.DefaultCategory, but only
										// when that category is non-empty.
										SetCategory(user, WeiXinApp.DefaultCategory);
									}
									// Every new contact goes into the "all" collection, but only
									// users that pass IsNormalWxUser enter the "latest" chat list.
									if (IsNormalWxUser(user))
									{
										AddToLatest(user);
									}
									AddToAll(user);
									// A name already stored in Recommends, which is filled when a
									// type 37 message arrives, means a pending friend request has
									// become a contact, so OnFriendAdded fires.
									if (Recommends.Contains((string)GetUserName(user)) && (object)OnFriendAdded != null)
									{
										RaiseSyncUpdate(OnFriendAdded, uin, user);
									}
									if (!newContacts.ContainsKey((string)GetUserName(user)))
									{
										newContacts.Add((string)GetUserName(user), user);
									}
								}
								else
								{
									WCClient.Code.WeiXin.Models.WXUser user = existing as WCClient.Code.WeiXin.Models.WXUser;
									// The old contact flag is captured before the overwrite so a
									// change can be reported through OnTopChat.
									int oldContactFlag = GetContactFlag(user);
									SetUserName(user, GetJsonProperty(contactJson, DecryptString(86836)).ToString());
									SetCity(user, GetJsonProperty(contactJson, DecryptString(86950)).ToString());
									SetHeadImgUrl(user, string.Empty);
									// An empty nickname in the update keeps the stored nickname.
									// The other text fields are overwritten even when empty.
									SetNickName(user, IsEmptyString(GetJsonProperty(contactJson, DecryptString(22962)).ToString()) ? GetNickName(user) : GetJsonProperty(contactJson, DecryptString(22962)).ToString());
									SetProvince(user, GetJsonProperty(contactJson, DecryptString(86962)).ToString());
									SetRemarkName(user, GetJsonProperty(contactJson, DecryptString(86894)).ToString());
									SetSex(user, GetJsonProperty(contactJson, DecryptString(86918)).ToString());
									SetSignature(user, GetJsonProperty(contactJson, DecryptString(86928)).ToString());
									SetAlias(user, GetJsonProperty(contactJson, DecryptString(86880)).ToString());
									SetContactFlag(user, ToIntValue(GetJsonProperty(contactJson, DecryptString(94676))));
									SetStatues(user, ToIntValue(GetJsonProperty(contactJson, DecryptString(94702))));
									SetVerifyFlag(user, ToIntValue(GetJsonProperty(contactJson, DecryptString(94720))));
									if (GetJsonProperty(contactJson, DecryptString(86856)) != null)
									{
										SetSeq(user, ReadHeadImgUrlSeq(GetJsonProperty(contactJson, DecryptString(86856)).ToString()));
									}
									if (oldContactFlag != GetContactFlag(user) && (object)OnTopChat != null)
									{
										// The flag passed to the handler is 1 when the new contact
										// flag equals 2051 and 0 for any other value.
										RaiseTopChat(OnTopChat, uin, user, GetContactFlag(user) == 2051 ? 1 : 0);
									}
									if (ToIntValue(GetJsonProperty(contactJson, DecryptString(95008))) > 0)
									{
										// Group members of an existing contact are rebuilt from
										// scratch on each update, so members missing from the
										// update are dropped.
										ClearUserDictionary(user.GroupMembers);
										foreach (Newtonsoft.Json.Linq.JToken memberToken in (IEnumerable<Newtonsoft.Json.Linq.JToken>)GetJsonProperty(contactJson, DecryptString(91730)))
										{
											Newtonsoft.Json.Linq.JObject memberJson = (Newtonsoft.Json.Linq.JObject)memberToken;
											WCClient.Code.WeiXin.Models.WXUser member = new WCClient.Code.WeiXin.Models.WXUser();
											SetUin(member, GetJsonProperty(memberJson, DecryptString(86826)).ToString());
											SetUserName(member, GetJsonProperty(memberJson, DecryptString(86836)).ToString());
											SetNickName(member, GetJsonProperty(memberJson, DecryptString(22962)).ToString());
											SetDisplayName(member, GetJsonProperty(memberJson, DecryptString(73064)).ToString());
											SetAttrStatus(member, ToIntValue(GetJsonProperty(memberJson, DecryptString(94794))));
											if (!user.GroupMembers.ContainsKey((string)GetUserName(member)))
											{
												user.GroupMembers.Add((string)GetUserName(member), member);
											}
										}
									}
								}
							}
						}
						// Deleted contacts are handled after additions and changes from the same
						// result.
						if (GetJsonProperty(syncResult, DecryptString(95034)) != null && AreStringsDifferent(GetJsonProperty(syncResult, DecryptString(95034)).ToString(), DecryptString(16536)))
						{
							string deletedUserName = string.Empty;
							foreach (Newtonsoft.Json.Linq.JToken deletedToken in (IEnumerable<Newtonsoft.Json.Linq.JToken>)GetJsonProperty(syncResult, DecryptString(95068)))
							{
								Newtonsoft.Json.Linq.JObject deletedJson = (Newtonsoft.Json.Linq.JObject)deletedToken;
								deletedUserName = GetJsonProperty(deletedJson, DecryptString(86836)).ToString();
								// Names not present in the "all" collection are skipped silently.
								object deleted = GetContactInAll(deletedUserName);
								if (deleted == null)
								{
									continue;
								}
								WCClient.Code.WeiXin.Models.WXUser deletedUser = deleted as WCClient.Code.WeiXin.Models.WXUser;
								Remove(deletedUser);
								if ((object)OnContactDeleted != null)
								{
									RaiseSyncUpdate(OnContactDeleted, uin, deleted as WCClient.Code.WeiXin.Models.WXUser);
								}
								// DelFlag is set only after the contact is removed and
								// OnContactDeleted has run, so handlers see it still unset.
								SetDelFlag(deletedUser, 1);
								SendRemoveMessage(deletedUser);
							}
						}
						// Messages are processed last, so contacts created or updated in this same
						// pass are already findable.
						if (GetJsonProperty(syncResult, DecryptString(95194)) != null && AreStringsDifferent(GetJsonProperty(syncResult, DecryptString(95194)).ToString(), DecryptString(16536)))
						{
							// Collects whether the chat list needs a refresh. OnChatListChanged is
							// raised once after all messages, not once per message.
							bool chatListChanged = false;
							foreach (Newtonsoft.Json.Linq.JToken msgToken in (IEnumerable<Newtonsoft.Json.Linq.JToken>)GetJsonProperty(syncResult, DecryptString(95220)))
							{
								Newtonsoft.Json.Linq.JObject msgJson = (Newtonsoft.Json.Linq.JObject)msgToken;
								string fromUserName = GetJsonProperty(msgJson, DecryptString(95244)).ToString();
								string toUserName = GetJsonProperty(msgJson, DecryptString(95272)).ToString();
								string content = GetJsonProperty(msgJson, DecryptString(8026)).ToString();
								// msgType selects how content is rewritten below. appMsgType and
								// subMsgType are copied onto the WXMsg unchanged.
								int msgType = ToIntValue(GetJsonProperty(msgJson, DecryptString(95296)).ToString());
								int appMsgType = ToIntValue(GetJsonProperty(msgJson, DecryptString(72140)));
								int subMsgType = ToIntValue(GetJsonProperty(msgJson, DecryptString(95314)));
								WCClient.Code.WeiXin.Models.WXMsg msg = new WCClient.Code.WeiXin.Models.WXMsg();
								// The client-side and server-side message ids are both set from
								// the same JSON value.
								SetMsgId(msg, GetJsonProperty(msgJson, DecryptString(72970)).ToString());
								SetSvrMsgId(msg, GetMsgId(msg));
								// Empty content skips all type-specific rewriting and the
								// auto-reply check, but the message is still built and routed.
								if (!IsEmptyString(content))
								{
									if (msgType == 49)
									{
										// For app messages of sub-type 5, the text is reduced to
										// "sender + separator + link". The title replaces the link
										// when the link tag is empty. For example, a captured
										// sender "A", an empty link and the title "T" give "A",
										// the separator string and "T". Without a sender match,
										// only the link or title is kept.
										if (appMsgType == 5)
										{
											try
											{
												content = (string)DecodeHtmlText(content);
												string title = string.Empty;
												string url = string.Empty;
												Match senderMatch = (Match)RegexMatch(content, DecryptString(20814), RegexOptions.IgnoreCase);
												if (IsGroupSuccess(senderMatch))
												{
													string sender = (string)GetCaptureValue(GetGroupByIndex(GetMatchGroups(senderMatch), 1));
													content = (string)TrimText(RegexReplace(content, DecryptString(20814), "", RegexOptions.IgnoreCase));
													content = (string)ReplaceText(content, DecryptString(95338), "");
													title = (string)ReadXmlTagValue(content, DecryptString(95352));
													url = (string)ReadXmlTagValue(content, DecryptString(95366));
													content = (string)ConcatThreeStrings(sender, DecryptString(95376), IsEmptyString(url) ? title : url);
												}
												else
												{
													content = (string)ReplaceText(content, DecryptString(95338), "");
													title = (string)ReadXmlTagValue(content, DecryptString(95352));
													url = (string)ReadXmlTagValue(content, DecryptString(95366));
													content = IsEmptyString(url) ? title : url;
												}
											}
											catch (Exception ex)
											{
												// A parse failure is logged and leaves the content
												// empty rather than the raw markup.
												WriteLog(ConcatFourStrings(DecryptString(95396), content, DecryptString(634), ex.ToString()));
												content = "";
											}
										}
										else if (appMsgType == 2000)
										{
											// Sub-type 2000 keeps only the DecryptString(95366)
											// tag's text with a fixed substring removed. Every
											// other app sub-type gets empty content.
											content = (string)DecodeHtmlText(content);
											content = (string)ReplaceText(ReadXmlTagValue(content, DecryptString(95366)), DecryptString(95470), "");
										}
										else
										{
											content = "";
										}
									}
									else if (msgType == 42)
									{
										try
										{
											// For type 42 a decode failure is logged but, unlike
											// type 49, the undecoded content is kept.
											content = (string)DecodeHtmlText(ReplaceText(content, DecryptString(95338), ""));
										}
										catch (Exception ex)
										{
											WriteLog(ConcatFourStrings(DecryptString(95396), content, DecryptString(634), ex.ToString()));
										}
										// The DecryptString(95504) object is copied into a
										// RecommendMsg field by field. Any missing field goes
										// through ToStringValue or ToIntValue.
										if (GetJsonProperty(msgJson, DecryptString(95504)) != null)
										{
											WCClient.Code.WeiXin.Models.RecommendMsg recommend = new WCClient.Code.WeiXin.Models.RecommendMsg();
											SetRecommendUserName(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86836))));
											SetRecommendNickName(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(22962))));
											SetRecommendQQNum(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95534))));
											SetRecommendProvince(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86962))));
											SetRecommendCity(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86950))));
											SetRecommendContent(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(8026))));
											SetRecommendSignature(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86928))));
											SetRecommendAlias(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86880))));
											SetRecommendScene(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95548))));
											SetRecommendVerifyFlag(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(94720))));
											SetRecommendAttrStatus(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(94794))));
											SetRecommendSex(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86918))));
											SetRecommendTicket(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95562))));
											SetRecommendOpCode(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95578))));
											SetRecommendInfo(msg, recommend);
										}
									}
									else if (msgType == 10002)
									{
										// For type 10002 one XML tag is stored in Other and
										// another replaces the content. Decode errors here are not
										// caught locally and fall to the outer handler, which ends
										// the pass.
										content = (string)DecodeHtmlText(ReplaceText(content, DecryptString(95338), ""));
										SetOther(msg, ReadXmlTagValue(content, DecryptString(95594)));
										content = (string)ReadXmlTagValue(content, DecryptString(95608));
									}
									else if (msgType == 47)
									{
										// Type 47 and all remaining types take the same
										// DecodeHtmlContent path.
										content = (string)DecodeHtmlContent(content);
									}
									else
									{
										content = (string)DecodeHtmlContent(content);
									}
									// Only contacts created in this same pass can trigger this.
									// The match is an exact text comparison for type 1 or a
									// substring search for type 10000.
									if (WeiXinApp.AutoReply && newContacts.ContainsKey(fromUserName))
									{
										if ((msgType == 1 && CompareStrings(content, DecryptString(95632)) == 0) || (msgType == 10000 && IndexOfText(content, DecryptString(95684)) > -1))
										{
											if ((object)OnFriendAdded != null)
											{
												RaiseSyncUpdate(OnFriendAdded, uin, newContacts[fromUserName]);
											}
										}
									}
								}
								SetFromUserName(msg, fromUserName);
								SetMsgContent(msg, content);
								SetReaded(msg, false);
								// CreateTime is the local time at processing, not a time read from
								// the JSON.
								SetCreateTime(msg, CurrentTime());
								SetToUserName(msg, toUserName);
								SetMsgType(msg, msgType);
								SetStatusNotifyCode(msg, ToIntValue(GetJsonProperty(msgJson, DecryptString(95706))));
								SetStatusNotifyUserName(msg, GetJsonProperty(msgJson, DecryptString(95742)).ToString());
								SetVoiceLength(msg, ToLongValue(GetJsonProperty(msgJson, DecryptString(95786))));
								SetPlayLength(msg, ToLongValue(GetJsonProperty(msgJson, DecryptString(95812))));
								SetFileName(msg, ToStringValue(GetJsonProperty(msgJson, DecryptString(95836))));
								SetFileSize(msg, ToStringValue(GetJsonProperty(msgJson, DecryptString(95856))));
								SetMediaId(msg, ToStringValue(GetJsonProperty(msgJson, DecryptString(95876))));
								SetAppMsgType(msg, appMsgType);
								SetUrl(msg, ToStringValue(GetJsonProperty(msgJson, DecryptString(95894))));
								SetSubMsgType(msg, subMsgType);
								// Friend requests, type 37, get their RecommendMsg here even when
								// content was empty. Each requesting user name is recorded in
								// Recommends only once, so a repeated request is not accepted
								// again.
								if (GetMsgType(msg) == 37 && GetJsonProperty(msgJson, DecryptString(95504)) != null)
								{
									WCClient.Code.WeiXin.Models.RecommendMsg recommend = new WCClient.Code.WeiXin.Models.RecommendMsg();
									SetRecommendUserName(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86836))));
									SetRecommendNickName(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(22962))));
									SetRecommendQQNum(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95534))));
									SetRecommendProvince(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86962))));
									SetRecommendCity(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86950))));
									SetRecommendContent(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(8026))));
									SetRecommendSignature(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86928))));
									SetRecommendAlias(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86880))));
									SetRecommendScene(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95548))));
									SetRecommendVerifyFlag(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(94720))));
									SetRecommendAttrStatus(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(94794))));
									SetRecommendSex(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(86918))));
									SetRecommendTicket(recommend, ToStringValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95562))));
									SetRecommendOpCode(recommend, ToIntValue(GetJsonToken(GetJsonProperty(msgJson, DecryptString(95504)), DecryptString(95578))));
									SetRecommendInfo(msg, recommend);
									if (!Recommends.Contains((string)GetRecommendUserName(recommend)))
									{
										Recommends.Add((string)GetRecommendUserName(recommend));
										// Auto-accept runs only when the WeChatAutoAcceptFriend
										// setting equals 1. On success the message gets a fixed
										// Other text and is marked read. A thrown error is logged
										// and the message is still delivered unread.
										if (Config.UserSetting.WeChatAutoAcceptFriend == 1)
										{
											try
											{
												bool accepted = AcceptFriend(service, GetRecommendUserName(recommend), GetRecommendTicket(recommend));
												if (accepted)
												{
													SetOther(msg, DecryptString(11000));
													SetReaded(msg, true);
												}
											}
											catch (Exception ex2)
											{
												WriteLog(ConcatTwoStrings(DecryptString(95904), ex2.ToString()));
											}
										}
									}
								}
								// Type 51 status notifications only update the chat list. They
								// never reach OnMessageReceived.
								if (GetMsgType(msg) == 51)
								{
									// Code 2 refreshes LastActiveTime. A contact already in
									// "latest" always marks the list changed. A contact found only
									// in "all" is added to "latest" if it passes IsNormalWxUser,
									// and the flag takes AddToLatest's result.
									if (GetStatusNotifyCode(msg) == 2 && !IsEmptyString(GetStatusNotifyUserName(msg)))
									{
										object notified = GetContactInLatest((string)GetStatusNotifyUserName(msg));
										if (notified == null)
										{
											notified = GetContactInAll((string)GetStatusNotifyUserName(msg));
											WCClient.Code.WeiXin.Models.WXUser notifiedUser = notified as WCClient.Code.WeiXin.Models.WXUser;
											if (notifiedUser != null)
											{
												SetLastActiveTime(notifiedUser, CurrentTime());
												if (IsNormalWxUser(notifiedUser))
												{
													chatListChanged = AddToLatest(notifiedUser);
												}
											}
										}
										else
										{
											WCClient.Code.WeiXin.Models.WXUser latestUser = notified as WCClient.Code.WeiXin.Models.WXUser;
											if (latestUser != null)
											{
												SetLastActiveTime(latestUser, CurrentTime());
												chatListChanged = true;
											}
										}
									}
									// Code 4 carries a comma-separated name list and is skipped
									// while RestoreChatList is set. Empty entries are dropped by
									// the split.
									if (!RestoreChatList && GetStatusNotifyCode(msg) == 4 && !IsEmptyString(GetStatusNotifyUserName(msg)))
									{
										string[] notifiedNames = (string[])SplitText(GetStatusNotifyUserName(msg), new char[]
										{
											','
										}, StringSplitOptions.RemoveEmptyEntries);
										WCClient.Code.WeiXin.Models.WXUser notifiedUser = null;
										foreach (string notifiedName in notifiedNames)
										{
											// A name already recorded in NotifiedUsers is skipped,
											// so repeated notifications for the same name do
											// nothing further.
											if (!NotifiedUsers.Contains(notifiedName))
											{
												NotifiedUsers.Add(notifiedName);
											}
											else
											{
												continue;
											}
											object notified = GetContactInLatest(notifiedName);
											if (notified == null)
											{
												notified = GetContactInAll(notifiedName);
												notifiedUser = (notified as WCClient.Code.WeiXin.Models.WXUser);
												if (notifiedUser != null)
												{
													if (IsNormalWxUser(notifiedUser) && !IsBrandContact(notifiedUser))
													{
														chatListChanged = AddToLatest(notifiedUser);
													}
												}
												else if (IsContactUserName(notifiedName))
												{
													// An unknown name that passes IsContactUserName is
													// queued for the SyncContacts thread started at the
													// top of a later pass.
													AddToBatchGetContacts(notifiedName);
												}
											}
										}
									}
								}
								else
								{
									WCClient.Code.WeiXin.Models.WXUser chatUser = null;
									bool handled = false;
									int direction = 0;
									string chatUserName = string.Empty;
									// A message from the account to itself is stored as outgoing
									// on me, and me is added to "latest".
									if (CompareStrings(GetFromUserName(msg), GetToUserName(msg)) == 0 && CompareStrings(GetFromUserName(msg), GetUserName(me)) == 0)
									{
										AddOutgoingMessage(me, msg, true);
										AddToLatest(me);
										handled = true;
									}
									else
									{
										// Direction 1 means the message was sent to this account,
										// so the partner is the sender. Otherwise the partner is
										// the recipient. "latest" is searched before "all".
										if (CompareStrings(GetToUserName(msg), GetUserName(me)) == 0)
										{
											direction = 1;
											chatUserName = (string)GetFromUserName(msg);
										}
										else
										{
											direction = 0;
											chatUserName = (string)GetToUserName(msg);
										}
										chatUser = (GetContactInLatest(chatUserName) as WCClient.Code.WeiXin.Models.WXUser);
										if (chatUser == null)
										{
											chatUser = (GetContactInAll(chatUserName) as WCClient.Code.WeiXin.Models.WXUser);
										}
										if (chatUser != null)
										{
											handled = true;
											// For a known partner the message is stored only when
											// InsertToLatest returns true, but OnMessageReceived
											// below still fires either way.
											if (InsertToLatest(0, chatUser))
											{
												if (direction == 1)
												{
													AddIncomingMessage(chatUser, msg);
												}
												else
												{
													AddOutgoingMessage(chatUser, msg, true);
												}
											}
										}
									}
									// These continue statements move to the next message, not the
									// next poll, and skip OnMessageReceived for that message.
									if (!handled)
									{
										// The sender named by DecryptString(89970) is routed to
										// GetSpecialUser only when that user's name matches the
										// sender and the message is addressed to me. If not,
										// nothing is stored but the event below still fires.
										if (CompareStrings(GetFromUserName(msg), DecryptString(89970)) == 0)
										{
											WCClient.Code.WeiXin.Models.WXUser specialUser = GetSpecialUser();
											if (specialUser != null && AreStringsEqual(GetUserName(specialUser), GetFromUserName(msg)) && AreStringsEqual(GetToUserName(msg), GetUserName(me)))
											{
												InsertToLatest(0, specialUser);
												AddToAll(specialUser);
												AddIncomingMessage(specialUser, msg);
												chatListChanged = true;
											}
										}
										else if (IsContactUserName(chatUserName))
										{
											if (IsGroupUserName(chatUserName) && Config.UserSetting.WeChatShieldGroupMsg == 1)
											{
												continue;
											}
											// A partner unknown locally is fetched from the
											// server. Shielded groups are skipped before the
											// fetch, and brand contacts are skipped after it, when
											// the matching setting equals 1.
											WCClient.Code.WeiXin.Models.WXUser fetchedUser = FetchContact(chatUserName);
											if (fetchedUser == null)
											{
												continue;
											}
											if (IsBrandContact(fetchedUser) && Config.UserSetting.WeChatShieldBrandMsg == 1)
											{
												continue;
											}
											InsertToLatest(0, fetchedUser);
											if (direction == 1)
											{
												AddIncomingMessage(fetchedUser, msg);
											}
											else
											{
												AddOutgoingMessage(fetchedUser, msg, true);
											}
											WCClient.Code.WeiXin.Models.UserItem userItem = null;
											// Local metadata is matched by uin first when the uin
											// is positive. It falls back to nickname and remark
											// name, and a match copies local id, memo and category
											// onto the fetched user.
											if (GetUinValue(fetchedUser) > 0L)
											{
												userItem = (WCClient.Code.WeiXin.Models.UserItem)FindUserItemByUin(GetNickName(fetchedUser), GetRemarkName(fetchedUser), GetUinValue(fetchedUser), uin);
											}
											if (userItem == null)
											{
												userItem = (WCClient.Code.WeiXin.Models.UserItem)FindUserItem(GetNickName(fetchedUser), GetRemarkName(fetchedUser), uin);
											}
											if (userItem != null)
											{
												SetLocalId(fetchedUser, GetLocalId(userItem));
												SetLocalMemo(fetchedUser, GetLocalMemo(userItem));
												SetCategory(fetchedUser, GetItemCategory(userItem));
											}
											if ((object)OnNewChatUser != null)
											{
												RaiseSyncUpdate(OnNewChatUser, uin, fetchedUser);
											}
										}
										else
										{
											continue;
										}
									}
									else
									{
										// For partners already known locally, the message was
										// stored above before these shield checks, so shielding
										// here only suppresses the event.
										if (IsGroupUserName(chatUserName) && Config.UserSetting.WeChatShieldGroupMsg == 1)
										{
											continue;
										}
										if (chatUser != null)
										{
											if (IsBrandContact(chatUser) && Config.UserSetting.WeChatShieldBrandMsg == 1)
											{
												continue;
											}
										}
									}
									if ((object)OnMessageReceived != null)
									{
										RaiseMessageReceived(OnMessageReceived, uin, msg);
									}
								}
							}
							// The chat-list event fires at most once per pass, after all messages
							// are handled.
							if (chatListChanged && (object)OnChatListChanged != null)
							{
								RaiseChatListSync(OnChatListChanged, uin);
							}
						}
					}
					// Waits five seconds between passes. A pass that throws skips this wait and
					// the next pass starts immediately. isRunning is checked right after so a stop
					// requested during the wait returns without another sync.
					SleepThread(5000);
					if (!isRunning)
					{
						return;
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex3)
				{
					// Other exceptions are logged with a fixed prefix and the loop continues with
					// the same service.
					WriteLog(ConcatTwoStrings(DecryptString(95996), ex3.ToString()));
				}
			}
		}
	}
}
