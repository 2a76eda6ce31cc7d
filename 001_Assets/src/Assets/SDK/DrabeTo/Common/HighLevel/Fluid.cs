/*
 * Smoothed followers for a float, a Vector2 and a Vector3. Callers set Target and call TimeStep
 * each frame, which moves Current toward it with Unity's SmoothDamp. A _changing flag lets
 * TimeStep skip work once the motion settles. Moving Target beyond a small epsilon, or calling
 * Reset or Touch, or setting Current or Velocity, wakes it again. The three structs share the same
 * settling test and the constants declared in SmoothFloat.
 */
using System.Runtime.CompilerServices;
using Shapes;
using UnityEngine;

namespace DrabeTo
{
	public struct SmoothFloat
	{
		private float _target;
		private float _current;
		private float _velocity;
		private float _prevErr;
		private bool _changing;
		
		/// <summary>
		/// Passed straight to SmoothDamp as its smoothTime, the approximate seconds taken to reach
		/// the target.
		/// </summary>
		public float TimeSmooth;
		
		/// <summary>
		/// kTargetChangeEpsilon is the smallest target move that wakes a settled value. kEpsilon,
		/// scaled by deltaSecs, is the settling threshold. kStartErr seeds _prevErr when the value
		/// wakes.
		/// </summary>
		public const float kTargetChangeEpsilon	= 0.00001f;
		public const float kEpsilon				= 0.0001f;
		public const float kStartErr			= 0.0002f;
		
		/// <summary>
		/// Snaps both target and current to value with zero velocity and stays awake, so the next
		/// TimeStep can settle it.
		/// </summary>
		public void Reset(float value)
		{
			_target = value;
			_current = value;
			_velocity = 0;
			_changing = true;
		}
		
		public void Touch()
		{
			_changing = true;
		}
		
		public float Target { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _target;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				// Only a settled value checks the epsilon; while moving, a new target is simply
				// stored. Re-seeding _prevErr makes the first settling comparison after waking
				// start from kStartErr.
				if ( (!_changing) && (Mathf.Abs(_target - value) > kTargetChangeEpsilon) )
				{
					_changing = true;
					_prevErr = kStartErr;
				}
				
				_target = value;
			}
		}
		
		public float Current { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _current;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				// Jumping Current discards velocity, so SmoothDamp restarts from rest at the new
				// position.
				_current = value;
				_velocity = 0f;
				_changing = true;
			}
		}
		
		public float Velocity { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _velocity;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				_velocity = value;
				_changing = true;
			}
		}
		
		/// <summary>
		/// Returns whether the value was moving on entry, so the step that settles it still returns
		/// true. With deltaSecs of zero or less it returns that flag without moving anything.
		/// </summary>
		public bool TimeStep(float deltaSecs)
		{
			var doWork = _changing;
			if ( doWork && (deltaSecs > 0f) )
			{
				// potentially-changing variable smoothing
				var newCur = Mathf.SmoothDamp(_current, _target, ref _velocity, TimeSmooth, float.PositiveInfinity, deltaSecs);
				
				var curErrY = _target - newCur;
				var trueSpeed = Mathf.Abs(_velocity);
				
				// The error mixes squared distance with absolute speed. The value settles when
				// this error changes by less than kEpsilon times deltaSecs between steps, e.g.
				// 0.0001 × 0.02 = 0.000002 at 50 steps per second.
				var curErr = curErrY*curErrY + trueSpeed;
				if ( Mathf.Abs(_prevErr - curErr) < (kEpsilon * deltaSecs) )
					_changing = false;

				_prevErr = curErr;
				_current = newCur;
			}

			return doWork;
		}
	}
	
	public struct SmoothVector2
	{
		private Vector2 _target;
		private Vector2 _current;
		private Vector2 _velocity;
		private float _prevErr;
		private bool _changing;
		
		public float TimeSmooth;
		
		public void Reset(Vector2 value)
		{
			_target = value;
			_current = value;
			_velocity = Vector2.zero;
			_changing = true;
		}
		
		public void Touch()
		{
			_changing = true;
		}
		
		public Vector2 Target { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _target;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				if ( !_changing )
				{
					// Compares the squared distance with the squared epsilon to avoid a square
					// root, so any move longer than 0.00001 wakes the value.
					const float slopSqrMag = SmoothFloat.kTargetChangeEpsilon * SmoothFloat.kTargetChangeEpsilon;
					if ( (_target - value).sqrMagnitude > slopSqrMag )
					{
						_changing = true;
						_prevErr = SmoothFloat.kStartErr;
					}
				}
				
				_target = value;
			}
		}
		
		public Vector2 Current { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _current;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				_current = value;
				_velocity = Vector2.zero;
				_changing = true;
			}
		}
		
		public Vector2 Velocity { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _velocity;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				_velocity = value;
				_changing = true;
			}
		}
		
		public bool TimeStep(float deltaSecs)
		{
			var doWork = _changing;
			if ( doWork && (deltaSecs > 0f) )
			{
				// potentially-changing variable smoothing
				var newCur = Vector2.SmoothDamp(_current, _target, ref _velocity, TimeSmooth, float.PositiveInfinity, deltaSecs);
				
				var curErrX = _target.x - newCur.x;
				var curErrY = _target.y - newCur.y;
				// Speed here is the sum of the absolute velocity components, not the vector's
				// length.
				var trueSpeed = Mathf.Abs(_velocity.x) + Mathf.Abs(_velocity.y);
				
				var curErr = curErrX*curErrX + curErrY*curErrY + trueSpeed;
				if ( Mathf.Abs(_prevErr - curErr) < SmoothFloat.kEpsilon * deltaSecs )
					_changing = false;

				_prevErr = curErr;
				_current = newCur;
			}

			return doWork;
		}
	}
	
	public struct SmoothVector3
	{
		private Vector3 _target;
		private Vector3 _current;
		private Vector3 _velocity;
		private float _prevErr;
		private bool _changing;
		
		public float TimeSmooth;
		
		public void Reset(Vector3 value)
		{
			_target = value;
			_current = value;
			_velocity = Vector3.zero;
			// Unlike the float and Vector2 versions, Reset and the Current setter here also
			// re-seed _prevErr.
			_prevErr = SmoothFloat.kStartErr;
			_changing = true;
		}
		
		public void Touch()
		{
			_changing = true;
		}
		
		public Vector3 Target { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _target;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				if ( !_changing )
				{
					const float slopSqrMag = SmoothFloat.kTargetChangeEpsilon * SmoothFloat.kTargetChangeEpsilon;
					if ( (_target - value).sqrMagnitude > slopSqrMag )
					{
						_changing = true;
						_prevErr = SmoothFloat.kStartErr;
					}
				}
				
				_target = value;
			}
		}
		
		public Vector3 Current { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _current;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				_current = value;
				_velocity = Vector3.zero;
				_prevErr = SmoothFloat.kStartErr;
				_changing = true;
			}
		}
		
		public Vector3 Velocity { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _velocity;
			[MethodImpl(MethodImplOptions.AggressiveInlining)] set
			{
				_velocity = value;
				_changing = true;
			}
		}
		
		public bool TimeStep(float deltaSecs)
		{
			var doWork = _changing;
			if ( doWork && (deltaSecs > 0f) )
			{
				// potentially-changing variable smoothing
				var newCur = Vector3.SmoothDamp(_current, _target, ref _velocity, TimeSmooth, float.PositiveInfinity, deltaSecs);
				
				var curErrX = _target.x - newCur.x;
				var curErrY = _target.y - newCur.y;
				var curErrZ = _target.z - newCur.z;
				var trueSpeed = Mathf.Abs(_velocity.x) + Mathf.Abs(_velocity.y) + Mathf.Abs(_velocity.z);
				
				var curErr = curErrX*curErrX + curErrY*curErrY + curErrZ*curErrZ + trueSpeed;
				if ( Mathf.Abs(_prevErr - curErr) < SmoothFloat.kEpsilon * deltaSecs )
					_changing = false;

				_prevErr = curErr;
				_current = newCur;
			}

			return doWork;
		}
	}
}
