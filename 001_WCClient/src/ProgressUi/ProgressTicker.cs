using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ProgressUi
{
	internal partial class ProgressTicker
	{
		private static object instance;

		private System.Windows.Forms.Timer timer;

		public double Progress;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public static ProgressTicker get_Instance()
		{
			// Created lazily without locking, so two threads reading it first could each build a
			// ticker. Setting Instance to null makes the next read create a new one.
			if (instance == null)
			{
				instance = new ProgressTicker();
			}
			return (ProgressTicker)instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public static void set_Instance(object value)
		{
			instance = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProgressTicker()
		{
			PrepareUpdate();
			Progress = 0.0;
			Y2brtWkSLV5T41xPVyj7(this);
			timer = new System.Windows.Forms.Timer();
			SetTimerInterval(timer, 200);
			AddTimerTick(timer, new EventHandler(OnTimerTick));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Start()
		{
			SetTimerEnabled(timer, enabled: true);
			Progress = 0.0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Finish()
		{
			SetTimerEnabled(timer, enabled: false);
			Progress = 100.0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnTimerTick(object sender, EventArgs e)
		{
			Advance();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Advance()
		{
			// From 0 at one tick per 200 ms the value runs 16.2, 32.4, 42.6 … 73.2, 81.8, 90.4,
			// reaching 90.4 after 8 ticks (1.6 s). The 0.2 and 0.04 steps then creep toward 100
			// and can pass it by under 0.04. After that, ticks change nothing until Finish.
			if (Progress < 30.0)
			{
				Progress += 16.2;
			}
			else if (Progress < 65.0)
			{
				Progress += 10.2;
			}
			else if (Progress < 85.0)
			{
				Progress += 8.6;
			}
			else if (Progress < 95.0)
			{
				Progress += 0.2;
			}
			else if (Progress < 100.0)
			{
				Progress += 0.04;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void PrepareUpdate()
		{
			Diagnostics2.BootstrapInitializer.PbXckI7z7JbAj();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTimerInterval(object timer, int interval)
		{
			((System.Windows.Forms.Timer)timer).Interval = interval;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddTimerTick(object timer, object handler)
		{
			((System.Windows.Forms.Timer)timer).Tick += (EventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTimerEnabled(object timer, bool enabled)
		{
			((System.Windows.Forms.Timer)timer).Enabled = enabled;
		}
	}
}
