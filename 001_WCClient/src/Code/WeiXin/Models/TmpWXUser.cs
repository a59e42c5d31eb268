/*
 * Holds every member of SyncWXUser plus seven more (CName, Status, SessionID, UserName, Uin,
 * ShowName and Remark), all public and settable, with no behaviour. As in SyncWXUser, the
 * constructor's assignment to Owner is the only logic.
 */
namespace WCClient.Code.WeiXin.Models
{
	public class TmpWXUser
	{
		public string CName
		{
			get;
			set;
		}

		public int Status
		{
			get;
			set;
		}

		public string SessionID
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}

		public string Uin
		{
			get;
			set;
		}

		public string NickName
		{
			get;
			set;
		}

		public string ShowName
		{
			get;
			set;
		}

		public string DisplayName
		{
			get;
			set;
		}

		public string Alias
		{
			get;
			set;
		}

		public string RemarkName
		{
			get;
			set;
		}

		public string Remark
		{
			get;
			set;
		}

		public string Sex
		{
			get;
			set;
		}

		public string Signature
		{
			get;
			set;
		}

		public string City
		{
			get;
			set;
		}

		public string Province
		{
			get;
			set;
		}

		public string PYQuanPin
		{
			get;
			set;
		}

		public string RemarkPYQuanPin
		{
			get;
			set;
		}

		public string Icon
		{
			get;
			set;
		}

		public int UserTag
		{
			get;
			set;
		}

		/// <summary>
		/// Owner is a public field, not a property, matching SyncWXUser, so code that reflects over
		/// properties alone will not see it.
		/// </summary>
		public string Owner;

		public long Seq
		{
			get;
			set;
		}

		public int delflag
		{
			get;
			set;
		}

		public string Category
		{
			get;
			set;
		}

		/// <summary>
		/// Owner starts empty rather than null; the other strings stay null, and Status, UserTag,
		/// Seq and delflag start at zero.
		/// </summary>
		public TmpWXUser()
		{
			Owner = string.Empty;
		}
	}
}
