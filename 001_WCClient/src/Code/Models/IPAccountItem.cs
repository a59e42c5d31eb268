/*
 * Carries one account record as a mutable object whose public properties each wrap a single
 * private field with no validation, so it enforces no rule among its values. Several public names
 * are spelled differently from their fields, such as total_money over _totalMoney and rcv_num over
 * _rcvNum, so code that matches members by name sees the public snake_case form.
 */
using System;

namespace WCClient.Code.Models
{
	public class IPAccountItem
	{
		private long _accountid;

		private string _host;

		private int _maxonlines;

		private DateTime _createtime;

		/// <summary>
		/// createtime and lasttime stay DateTime.MinValue until set, and nothing here keeps
		/// lasttime at or after createtime.
		/// </summary>
		private DateTime _lasttime;

		private int _state;

		private long _module;

		/// <summary>
		/// The three amounts are independent decimals starting at 0. Setting add_money or
		/// subtract_money never changes total_money, so keeping them consistent is left to the
		/// caller.
		/// </summary>
		private decimal _totalMoney;

		private decimal _addMoney;

		private decimal _subtractMoney;

		/// <summary>
		/// The six expireddate values are ints, not DateTime, and are stored unchanged, with 0 as
		/// the default.
		/// </summary>
		private int _expireddate1;

		private int _expireddate2;

		private int _expireddate3;

		private int _expireddate4;

		private int _expireddate5;

		private int _expireddate6;

		/// <summary>
		/// rcv_num is a plain int with no bounds, so negative values are kept.
		/// </summary>
		private int _rcvNum;

		public long accountid
		{
			get
			{
				return this._accountid;
			}
			set
			{
				this._accountid = value;
			}
		}

		public string host
		{
			get
			{
				return this._host;
			}
			set
			{
				this._host = value;
			}
		}

		public int maxonlines
		{
			get
			{
				return this._maxonlines;
			}
			set
			{
				this._maxonlines = value;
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

		public DateTime lasttime
		{
			get
			{
				return this._lasttime;
			}
			set
			{
				this._lasttime = value;
			}
		}

		public int state
		{
			get
			{
				return this._state;
			}
			set
			{
				this._state = value;
			}
		}

		public long module
		{
			get
			{
				return this._module;
			}
			set
			{
				this._module = value;
			}
		}

		public decimal total_money
		{
			get
			{
				return this._totalMoney;
			}
			set
			{
				this._totalMoney = value;
			}
		}

		public decimal add_money
		{
			get
			{
				return this._addMoney;
			}
			set
			{
				this._addMoney = value;
			}
		}

		public decimal subtract_money
		{
			get
			{
				return this._subtractMoney;
			}
			set
			{
				this._subtractMoney = value;
			}
		}

		public int expireddate1
		{
			get
			{
				return this._expireddate1;
			}
			set
			{
				this._expireddate1 = value;
			}
		}

		public int expireddate2
		{
			get
			{
				return this._expireddate2;
			}
			set
			{
				this._expireddate2 = value;
			}
		}

		public int expireddate3
		{
			get
			{
				return this._expireddate3;
			}
			set
			{
				this._expireddate3 = value;
			}
		}

		public int expireddate4
		{
			get
			{
				return this._expireddate4;
			}
			set
			{
				this._expireddate4 = value;
			}
		}

		public int expireddate5
		{
			get
			{
				return this._expireddate5;
			}
			set
			{
				this._expireddate5 = value;
			}
		}

		public int expireddate6
		{
			get
			{
				return this._expireddate6;
			}
			set
			{
				this._expireddate6 = value;
			}
		}

		public int rcv_num
		{
			get
			{
				return this._rcvNum;
			}
			set
			{
				this._rcvNum = value;
			}
		}
	}
}
