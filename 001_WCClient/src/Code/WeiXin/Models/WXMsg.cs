/*
 * Holds one chat message as a plain record: identifiers, sender and receiver names, timestamp,
 * text content, numeric type and status codes, group-sender details, an attached recommendation
 * object and media fields. Every public property is a bare get/set over a private field, with no
 * validation or change notification, so any member may be left null or zero by callers. The
 * constructor stamps the creation time, and DeepClone makes an independent copy by sending the
 * object through a Json.NET serialize and deserialize round trip.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WCClient.Code.WeiXin.Models
{
	/// <summary>
	/// The Serializable attribute also matters for DeepClone, which turns off Json.NET's
	/// IgnoreSerializableAttribute, so for this type Json.NET writes and reads the private fields
	/// below rather than the properties. A new field is therefore copied by clones automatically,
	/// but a value held only in a computed property would not be.
	/// </summary>
	[Serializable]
	public class WXMsg
	{
		/// <summary>
		/// Each backing field is hidden from the debugger's variable view so a message shows only
		/// its properties while debugging; the attribute changes nothing at run time.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string svrMsgId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string msgId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string fromUserName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string toUserName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime createTime;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool readed;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string content;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int type;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int subMsgType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int appMsgType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int status;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int imgStatus;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int statusNotifyCode;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string statusNotifyUserName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int kind;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string groupUser;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string groupUserName;

		/// <summary>
		/// The only member that holds a reference to another model object; DeepClone rebuilds it
		/// through the same JSON round trip, so when it is not null the clone gets its own instance
		/// instead of sharing this one.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RecommendMsg recommendInfo;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long voiceLength;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long playLength;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int played;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string fileName;

		/// <summary>
		/// Kept as text rather than a number, so nothing here parses it or checks its range.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string fileSize;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string mediaId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string url;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string other;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int isRobotReply;

		public string SvrMsgId
		{
			get
			{
				return this.svrMsgId;
			}
			set
			{
				this.svrMsgId = value;
			}
		}

		public string MsgId
		{
			get
			{
				return this.msgId;
			}
			set
			{
				this.msgId = value;
			}
		}

		public string FromUserName
		{
			get
			{
				return this.fromUserName;
			}
			set
			{
				this.fromUserName = value;
			}
		}

		public string ToUserName
		{
			get
			{
				return this.toUserName;
			}
			set
			{
				this.toUserName = value;
			}
		}

		public DateTime CreateTime
		{
			get
			{
				return this.createTime;
			}
			set
			{
				this.createTime = value;
			}
		}

		public bool Readed
		{
			get
			{
				return this.readed;
			}
			set
			{
				this.readed = value;
			}
		}

		public string Content
		{
			get
			{
				return this.content;
			}
			set
			{
				this.content = value;
			}
		}

		public int Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}

		public int SubMsgType
		{
			get
			{
				return this.subMsgType;
			}
			set
			{
				this.subMsgType = value;
			}
		}

		public int AppMsgType
		{
			get
			{
				return this.appMsgType;
			}
			set
			{
				this.appMsgType = value;
			}
		}

		public int Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public int ImgStatus
		{
			get
			{
				return this.imgStatus;
			}
			set
			{
				this.imgStatus = value;
			}
		}

		public int StatusNotifyCode
		{
			get
			{
				return this.statusNotifyCode;
			}
			set
			{
				this.statusNotifyCode = value;
			}
		}

		public string StatusNotifyUserName
		{
			get
			{
				return this.statusNotifyUserName;
			}
			set
			{
				this.statusNotifyUserName = value;
			}
		}

		/// <summary>
		/// Stamps the local current time so a message built in code always starts with a timestamp.
		/// A deserialized or cloned message runs this constructor first and then has createTime
		/// overwritten by the stored value, so a clone keeps the original time, not the moment it
		/// was cloned.
		/// </summary>
		public WXMsg()
		{
			CreateTime = DateTime.Now;
		}

		public int Kind
		{
			get
			{
				return this.kind;
			}
			set
			{
				this.kind = value;
			}
		}

		public string GroupUser
		{
			get
			{
				return this.groupUser;
			}
			set
			{
				this.groupUser = value;
			}
		}

		public string GroupUserName
		{
			get
			{
				return this.groupUserName;
			}
			set
			{
				this.groupUserName = value;
			}
		}

		public RecommendMsg RecommendInfo
		{
			get
			{
				return this.recommendInfo;
			}
			set
			{
				this.recommendInfo = value;
			}
		}

		public long VoiceLength
		{
			get
			{
				return this.voiceLength;
			}
			set
			{
				this.voiceLength = value;
			}
		}

		public long PlayLength
		{
			get
			{
				return this.playLength;
			}
			set
			{
				this.playLength = value;
			}
		}

		public int Played
		{
			get
			{
				return this.played;
			}
			set
			{
				this.played = value;
			}
		}

		public string FileName
		{
			get
			{
				return this.fileName;
			}
			set
			{
				this.fileName = value;
			}
		}

		public string FileSize
		{
			get
			{
				return this.fileSize;
			}
			set
			{
				this.fileSize = value;
			}
		}

		public string MediaId
		{
			get
			{
				return this.mediaId;
			}
			set
			{
				this.mediaId = value;
			}
		}

		public string Url
		{
			get
			{
				return this.url;
			}
			set
			{
				this.url = value;
			}
		}

		public string Other
		{
			get
			{
				return this.other;
			}
			set
			{
				this.other = value;
			}
		}

		public int IsRobotReply
		{
			get
			{
				return this.isRobotReply;
			}
			set
			{
				this.isRobotReply = value;
			}
		}

		public WXMsg DeepClone()
		{
			// The same settings object must be passed to both calls so that the field-based member
			// set written out is the same set read back in.
			JsonSerializerSettings settings = new JsonSerializerSettings
			{
				ContractResolver = new DefaultContractResolver
				{
					IgnoreSerializableAttribute = false
				}
			};
			// The JSON uses field names such as svrMsgId and createTime as keys, which is why
			// renaming a field changes the clone's intermediate form but not its result.
			string json = JsonConvert.SerializeObject(this, settings);
			// Returns a new object with no member shared with this one; a null recommendInfo stays
			// null in the copy.
			return JsonConvert.DeserializeObject<WXMsg>(json, settings);
		}
	}
}
