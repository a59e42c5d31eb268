/*
 * Carries two integer counts, transferchat and transferedchat, in a mutable object whose
 * properties read and write their backing fields directly. The constructor does nothing but pass
 * the new instance to InitializeBase.
 */
namespace WCClient.Code.Models
{
	public partial class StatisticsTransferItem
	{
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _transferchat;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private int _transferedchat;

		/// <summary>
		/// The two counts are unrelated in this class. The setters accept negative values, or a
		/// transferedchat larger than transferchat, without complaint.
		/// </summary>
		public int transferchat
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _transferchat;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_transferchat = value;
			}
		}

		public int transferedchat
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return _transferedchat;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				_transferedchat = value;
			}
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public StatisticsTransferItem()
		{
			InitializeBase(this);
		}
	}
}
