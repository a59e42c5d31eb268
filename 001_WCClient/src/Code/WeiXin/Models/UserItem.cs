/*
 * A plain record of a contact's profile, tagging, ownership and chat-history fields, with settable
 * properties. Two read-only properties build a display name from NickName, then Alias, then a
 * fallback text taken from the resource table.
 */
namespace WCClient.Code.WeiXin.Models
{
	public class UserItem
	{
		public string Uin { get; set; }

		public string UserName { get; set; }

		public string NickName { get; set; }

		public string HeadImgUrl { get; set; }

		public string DisplayName { get; set; }

		public string Alias { get; set; }

		public string RemarkName { get; set; }

		public string Sex { get; set; }

		public string Signature { get; set; }

		public string City { get; set; }

		public string Province { get; set; }

		public string PYQuanPin { get; set; }

		public string RemarkPYQuanPin { get; set; }

		public string Icon { get; set; }

		public string Owner { get; set; }

		public int id { get; set; }

		public string Category { get; set; }

		public long LastChatTime { get; set; }

		public string LastChatUser { get; set; }

		public string CName { get; set; }

		public long LastEditTick { get; set; }

		public long JoinTime { get; set; }

		public string Remark { get; set; }

		public int ContactCount { get; set; }

		/// <summary>
		/// Returns the first non-empty of NickName and Alias, so an empty NickName falls through to
		/// Alias; if both are null or empty, the resource text is used.
		/// </summary>
		public string UinUserName
		{
			get
			{
				if (!string.IsNullOrEmpty(NickName))
				{
					return NickName;
				}
				if (!string.IsNullOrEmpty(Alias))
				{
					return Alias;
				}
				return GetResourceText(109734);
			}
		}

		public string UinUserNameSeq
		{
			get
			{
				string name;
				if (!string.IsNullOrEmpty(NickName))
				{
					name = NickName;
				}
				else if (!string.IsNullOrEmpty(Alias))
				{
					name = Alias;
				}
				else
				{
					name = GetResourceText(109734);
				}
				// Same choice as UinUserName, followed by a resource separator and Seq; for
				// example NickName "Tom" and Seq 5 give "Tom", the separator, then "5".
				return name + GetResourceText(7546) + Seq;
			}
		}

		public string Tags { get; set; }

		public int UserTag { get; set; }

		public int PhoneTag { get; set; }

		public string LastOperatorID { get; set; }

		public string LastDepartmentID { get; set; }

		public int WeiXinTag { get; set; }

		public long Seq { get; set; }

		public int delflag { get; set; }

		/// <summary>
		/// Both display-name properties use this for their fallback and separator text.
		/// </summary>
		private static string GetResourceText(int key)
		{
			return global::StringTable.ResourceLookup.GDW0hjWIw4Y(key);
		}
	}
}
