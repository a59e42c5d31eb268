/*
 * Holds one tracking record as a plain mutable object. Each public property reads and writes its
 * own private field, with no checks, conversion or link to any other property, so callers can fill
 * and read it in any order.
 */
using System;

namespace WCClient.Code.Models
{
	public partial class HTrackItem
	{
		private long _id;

		private long _pid;

		private string _trackid;

		/// <summary>
		/// Left unset, createtime stays default(DateTime), which is DateTime.MinValue, and no Kind
		/// or time zone is applied here.
		/// </summary>
		private DateTime _createtime;

		private long _sessionid;

		private string _pagerefer;

		private string _pagetitle;

		private string _pageurl;

		/// <summary>
		/// isdel is a plain int, so any value, not only 0 or 1, is stored as given.
		/// </summary>
		private int _isdel;

		private string _visitorid;

		public long id
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}

		public long pid
		{
			get
			{
				return this._pid;
			}
			set
			{
				this._pid = value;
			}
		}

		public string trackid
		{
			get
			{
				return this._trackid;
			}
			set
			{
				this._trackid = value;
			}
		}

		public DateTime createtime
		{
			get
			{
				return this._createtime;
			}
			set
			{
				this._createtime = value;
			}
		}

		public long sessionid
		{
			get
			{
				return this._sessionid;
			}
			set
			{
				this._sessionid = value;
			}
		}

		public string pagerefer
		{
			get
			{
				return this._pagerefer;
			}
			set
			{
				this._pagerefer = value;
			}
		}

		public string pagetitle
		{
			get
			{
				return this._pagetitle;
			}
			set
			{
				this._pagetitle = value;
			}
		}

		public string pageurl
		{
			get
			{
				return this._pageurl;
			}
			set
			{
				this._pageurl = value;
			}
		}

		public int isdel
		{
			get
			{
				return this._isdel;
			}
			set
			{
				this._isdel = value;
			}
		}

		public string visitorid
		{
			get
			{
				return this._visitorid;
			}
			set
			{
				this._visitorid = value;
			}
		}
	}
}
