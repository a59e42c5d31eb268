/*
 * Holds one contact's profile as plain data with no behaviour: every member is public and
 * settable, and the constructor's single assignment is the only logic.
 */
namespace WCClient.Code.WeiXin.Models
{
	public class SyncWXUser
	{
		public string NickName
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
		/// Owner is a public field rather than a property, unlike every other member here, so code
		/// that reflects over properties alone will not see it.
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
		/// Owner starts as an empty string, while every other string member starts null and the
		/// numeric members start at zero.
		/// </summary>
		public SyncWXUser()
		{
			Owner = string.Empty;
		}
	}
}
