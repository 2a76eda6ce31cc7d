using System;
using System.Collections.Generic;
using UnityEngine;

namespace DrabeTo
{
	/// <summary>
	/// Instance reuses any loaded T found by Resources.FindObjectsOfTypeAll and only creates one
	/// when none exists; if several exist, whichever comes first in that array is used.
	/// </summary>
	public abstract class Singleton<T> : ScriptableObject where T : ScriptableObject, IAnonymousInit
	{
		static T _instance;
		
		public static T Instance
		{
			get
			{
				if ( _instance != null )
					return _instance;
				
				var allInstances = Resources.FindObjectsOfTypeAll<T>();
				if ( allInstances.Length > 0 )
					_instance = allInstances[0];
				
				if ( _instance == null )
				{
					_instance = CreateInstance<T>();
				}
				// This runs on every access that found _instance null, not just once, so
				// OnAnonymousInit must tolerate repeat calls.
				_instance.OnAnonymousInit();
				
				return _instance;
			}
		}
	}
	
	/// <summary>
	/// Timers added through AddTimer wait in _timersToAdd and join the _timers array at the next
	/// checkTimers. Additions made inside callbacks are therefore never ticked in the same pass.
	/// </summary>
	public class TimerMgr
	{
		private float				_timeUntilFire	= -1f;
		private float				_timeElapsed	= 0f;
		private int					_numTimers		= 0;
		
		internal struct TimerEntry
		{
			public Timer			Timer;
			public Action			Action;
			public float			TimeRemain;
		}
		
		readonly List<TimerEntry>	_timersToAdd	= new();
		TimerEntry[]				_timers			= new TimerEntry[8];
		
		public void Tick(float deltaTime)
		{
			// A negative value means nothing is scheduled, so no time accumulates while idle. A
			// new timer's delay counts from AddTimer, which sets this to 0.
			if ( _timeUntilFire < 0f )
				return;
			
			_timeElapsed += deltaTime;
			if ( _timeElapsed >= _timeUntilFire )
				checkTimers();
		}

		public void checkTimers()
		{
			// Pending timers are merged after this tick-down, so they are not charged for time
			// that passed before they were added.
			var dt = _timeElapsed;
			_timeElapsed = 0f;
			
			// tick down each timer:
			for ( var timIdx=0; timIdx<_numTimers; timIdx++ )
				_timers[timIdx].TimeRemain -= dt;
			
			// assimilate any pending additions:
			if ( _timersToAdd.Count > 0 )
				mergeTimersToAdd();

			// set this each time we iterate, and use it after we're done
			var minTimerReMain = 1e10f;
			
			// look for expired timers, aborted timers, and completed timers:
			for ( var timIdx=0; timIdx<_numTimers; timIdx++ )
			{
				var timer = _timers[timIdx];
				string removeReason = null;
				float timeRemain = timer.TimeRemain;
				
				if ( timer.Timer?.AbortTimer == true )
					removeReason = Runtime.kClientAborted;
				
				else if ( timeRemain <= 0f )
				{
					// timer is a copy of the entry; OnTimer may raise TimeRemain through the ref
					// to run again.
					timer.Timer?.OnTimer(ref timer.TimeRemain);

					timer.Action?.Invoke();

					// note that by reading this here, we give stubborn Timer Objects one more chance to return correctly...
					timeRemain = timer.TimeRemain;
					// Write the copy back, or a rescheduled time would be lost.
					_timers[timIdx].TimeRemain = timeRemain;
					
					// otherwise, it didn't remove itself, so we will:
					if ( timeRemain <= 0f )
						removeReason = Runtime.kOperationComplete;
				}
				
				// do it
				if ( removeReason != null )
				{
					// Swap-remove: the last entry fills this slot, so order is not kept. timIdx is
					// stepped back so the moved entry is still examined.
					_numTimers--;
					
					var removedTimer = _timers[timIdx].Timer;
					
					_timers[   timIdx   ] = _timers[ _numTimers ];
					// Clear the vacated slot so it holds no references to the removed timer or
					// action.
					_timers[ _numTimers ].Timer = null;
					_timers[ _numTimers ].Action = null;
					
					// don't wait till the end of the loop - do this inline so that paired ResetAbortTimers cancel out
					removedTimer?.OnTimerRemoved(removeReason);
					
					timIdx -= 1;
				}
				
				// done, except note the remaining time on the timer
				else if ( timeRemain < minTimerReMain )
				{
					minTimerReMain = timeRemain;
				}
			}
			
			if ( _timersToAdd.Count > 0 )
			{
				// bastard: this happens if a timer's removed another timer;
				// let the next Tick take care of it
				_timeUntilFire = 0f;
			}
			else if ( _numTimers == 0 )
			{
				// no timers left; suppress calling this until a timer's added in Tick
				_timeUntilFire = -1f;
			}
			else
			{
				// Next check when the soonest timer is due: with 0.5 and 2.0 remaining,
				// checkTimers runs once 0.5 s has accumulated.
				_timeUntilFire = Mathf.Max(0f, minTimerReMain);
			}
		}

		public void mergeTimersToAdd()
		{
			int numToAdd = _timersToAdd.Count;
			if ( numToAdd == 0 )
				return;
			
			var newCount = numToAdd + _numTimers;
			if ( newCount > _timers.Length )
			{
				// Doubling growth: with a length of 8 and 11 entries needed, the new length is 16.
				var newLen = _timers.Length * 2;
				while ( newLen < newCount )
					newLen *= 2;
				
				var savedTimers = _timers;
				_timers = new TimerEntry[ newLen ];
				Array.Copy(savedTimers, _timers, _numTimers);
			}
			
			for ( var timIdx=0; timIdx<numToAdd; timIdx++ )
			{
				_timers[ _numTimers ] = _timersToAdd[ timIdx ];
				_numTimers += 1;
			}
			
			_timersToAdd.Clear();
		}
		
		public void RemoveAll(string reason)
		{
			while ( _numTimers > 0 )
			{
				_numTimers--;
				
				var removedIdx = _numTimers;
				
				_timers[removedIdx].Timer?.OnTimerRemoved(reason);
				_timers[removedIdx].Timer = null;
				_timers[removedIdx].Action = null;
			}
		}

		public void AddTimer(Timer timer, Action action, float timeRemaining=0f)
		{
			// A negative delay is clamped to 0, so the entry fires on the next Tick.
			if ( timeRemaining < 0f )
				timeRemaining = 0f;
			
			_timersToAdd.Add( new TimerEntry { Timer = timer, Action = action, TimeRemain = timeRemaining } );
			
			// Forces the next Tick to run checkTimers, which merges the pending list.
			_timeUntilFire = 0;
		}
	}
	
	public class WaitForAction : CustomYieldInstruction
	{
		private bool _keepSleeping = true;
		
		public void WakeUp()
		{
			_keepSleeping = false;
		}
		
		/// <summary>
		/// A coroutine yielding this stays suspended until WakeUp is called.
		/// </summary>
		public override bool keepWaiting => _keepSleeping;
	}
	
	public class Runtime : Singleton<Runtime>, IAnonymousInit
	{
		private TimerMgr _timerMgr;
		
		public const string kShuttingDown		= "shutting down";
		public const string kClientAborted		= "client aborted";
		public const string kOperationComplete	= "operation complete";
		
		public void Tick(float deltaTime)
		{
			_timerMgr.Tick(deltaTime);
		}
		
		public void AddTimer(Timer timer, float timeDelay=0f)
		{
			_timerMgr.AddTimer(timer, null, timeDelay);
		}
		
		public void Shutdown()
		{
			_timerMgr.RemoveAll( kShuttingDown );
		}
		
		/// <summary>
		/// With no Timer to reschedule it, the action runs once. Going through Instance creates the
		/// Runtime on first use.
		/// </summary>
		public static void EnqueueAction(Action action, float timeDelay=0f)
		{
			Instance._timerMgr.AddTimer(null, action, timeDelay);
		}
		
		public void OnAnonymousInit()
		{
			// Instance may call this repeatedly; the null check keeps existing timers.
			if ( _timerMgr == null )
				_timerMgr = new();
		}
	}
}
