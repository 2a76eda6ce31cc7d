/*
 * Phase accumulator for periodic effects: Tick advances Phase by deltaSecs times Hz, wraps it into
 * [0,1), and stores its sine as Pulse.
 */
using UnityEngine;

namespace DrabeTo
{
	public struct Cyclic
	{
		private static readonly float _2π = 2f * Mathf.PI;
		
		private float _hz;
		
		private float _phase;
		private float _pulse;
		
		public Cyclic(float cyclesPerSecond)
		{
			_hz = cyclesPerSecond;
			_phase = 0;
			_pulse = 0;
		}
		
		public void Tick(float deltaSecs)
		{
			var newPhase = _phase + deltaSecs * _hz;
			// At 2 Hz, a 0.3 s step from phase 0 gives phase 0.6 and a Pulse of sin(1.2π) ≈ -0.59.
			_phase = newPhase -= Mathf.Floor(newPhase);
			
			_pulse = Mathf.Sin(newPhase * _2π);
		}
		
		public float Phase => _phase;
		
		public float Pulse => _pulse;
		
		// from [-1,1] to [0,1]:
		public float Pulse01 => _pulse * 0.5f + 0.5f;
		
		public float Hz { get => _hz; set => _hz = value; }
	}
}
