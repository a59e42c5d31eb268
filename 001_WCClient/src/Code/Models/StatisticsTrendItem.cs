/*
 * Holds one point of a score trend: a time label and three integer counts for good, general and
 * bad scores. Each property reads or writes its own field directly with no validation. The
 * constructor only hands the new instance to InitializeBase, so every value comes from later
 * assignment.
 */
namespace WCClient.Code.Models
{
	public partial class StatisticsTrendItem
	{
		/// <summary>
		/// The time is kept as a string and never parsed here, so points sort or compare only as
		/// text unless the caller converts them.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private string _time;

		/// <summary>
		/// The three score counts are independent of one another. For example, setting scoregood to
		/// 5 leaves scoregeneral and scorebad unchanged, and no total is kept or enforced.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _scoregood;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _scoregeneral;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _scorebad;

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

		public int scoregood
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _scoregood;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_scoregood = value;
			}
		}

		public int scoregeneral
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _scoregeneral;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_scoregeneral = value;
			}
		}

		public int scorebad
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _scorebad;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_scorebad = value;
			}
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public StatisticsTrendItem()
		{
			// Besides calling InitializeBase, the constructor sets no fields.
			InitializeBase(this);
		}
	}
}
