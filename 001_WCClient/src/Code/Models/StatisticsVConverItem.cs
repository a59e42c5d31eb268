/*
 * Holds one row of visitor and dialogue statistics for a time label as a mutable object. It has
 * four integer counts and two strings, each exposed through a property that stores or returns its
 * field unchanged. No property derives its value from another, so each figure must be assigned
 * separately. The constructor only passes the new instance to InitializeBase.
 */
namespace WCClient.Code.Models
{
	public partial class StatisticsVConverItem
	{
		/// <summary>
		/// The time label is a string that is not parsed or validated here.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private string _time;

		/// <summary>
		/// visitorcount, validcustom, newdialogue and olddialogue are plain ints. Nothing in this
		/// class ensures, for example, that validcustom stays at or below visitorcount.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _visitorcount;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _validcustom;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _newdialogue;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _olddialogue;

		/// <summary>
		/// olddialoguechat is a string even though olddialogue is an int. It is stored on its own
		/// and never computed from olddialogue or any other field.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private string _olddialoguechat;

		public string time
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _time;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_time = value;
			}
		}

		public int visitorcount
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _visitorcount;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_visitorcount = value;
			}
		}

		public int validcustom
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _validcustom;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_validcustom = value;
			}
		}

		public int newdialogue
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _newdialogue;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_newdialogue = value;
			}
		}

		public int olddialogue
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _olddialogue;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_olddialogue = value;
			}
		}

		public string olddialoguechat
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _olddialoguechat;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_olddialoguechat = value;
			}
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public StatisticsVConverItem()
		{
			// No field is set in the constructor beyond what InitializeBase may do with the
			// instance.
			InitializeBase(this);
		}
	}
}
