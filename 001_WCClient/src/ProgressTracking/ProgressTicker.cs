/*
 * Simulates a progress percentage: a shared instance's WinForms timer raises Progress every 200 ms
 * by shrinking steps, until Stop sets it to 100.
 */
using System;
using System.Windows.Forms;

namespace ProgressTracking;

internal class ProgressTicker
{
	private static ProgressTicker instance;

	private Timer timer;

	public double Progress;

	public static ProgressTicker GetInstance()
	{
		if (instance == null)
		{
			instance = new ProgressTicker();
		}
		return instance;
	}

	/// <summary>
	/// Replaces the shared instance; throws if value is another type.
	/// </summary>
	public static void SetInstance(object value)
	{
		instance = (ProgressTicker)value;
	}

	public ProgressTicker()
	{
		Progress = 0.0;
		timer = new Timer();
		timer.Interval = 200;
		timer.Tick += OnTick;
	}

	public void Start()
	{
		timer.Enabled = true;
		Progress = 0.0;
	}

	public void Stop()
	{
		timer.Enabled = false;
		Progress = 100.0;
	}

	public void OnTick(object sender, EventArgs e)
	{
		Step();
	}

	private void Step()
	{
		// Steps shrink by band, so from 0 Progress goes 16.2, 32.4, then 42.6 with 10.2 steps; at
		// 100 or above it stays unchanged.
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
}
