/*
 * Callback base that TimerMgr drives: OnTimer may raise the remaining time to fire again, and
 * OnTimerRemoved reports why the timer was dropped.
 */
using System;
using System.Runtime.CompilerServices;

namespace DrabeTo
{
	public abstract class Timer
	{
		public bool AbortTimer { get; }
		
		public abstract void OnTimer(ref float ioTimeRemain);
		
		public virtual void OnTimerRemoved(string reason) { }
	}
	
	public class TODOTimer
	{
		private float _secsUntilFire;

		public Action Action;

		public void FireAfter(float secsDelay, bool preserveExisting)
		{
		}

		public void FireNow()
		{
		}

		public void Cancel()
		{
		}
	}
}
