using UnityEngine;

namespace Plan
{
    /// <summary>
    /// Top-down preset: fixed values that ignore altitude, with no look-ahead and a unit trail.
    /// </summary>
    public class NavCurves_BirdsEye : INavCurves
    {
        public void UpdateCameraParamsForAltitude (ref NavCameraParams camParams)
        {
            camParams.xLookAt        = 0;
            camParams.xTrail         = 1;
            camParams.magicInterp    = false;
        }
    }
    public class NavCurves_Horizontal : INavCurves
    {
        public void UpdateCameraParamsForAltitude (ref NavCameraParams camParams)
        {
            // Fixed look-ahead distance, used at every altitude.
            const float LeadDist	= 1500;
            
            camParams.xLookAt        = LeadDist;
            camParams.xTrail         = 0.1f;
            camParams.magicInterp    = false;
        }
    }
    public class NavCurves_Behind : INavCurves
    {
        public float            PeakXTrailAltitude      = 1700;     // Alt past which 'wrap over mountain top' effect takes place
        public float            PeakXTrail              = 700;      // Max 'Wrap over mountain top' magnitude
        public float            TrailAscentFactor       = 0.55f;     // Essentially ascent rate of x-trail as we gain altitude (for big important mountains)
        public float            HighAltitudeTrailFalloff= 2;        // decay rate of x-trail as we gain altitude
        
        public void UpdateCameraParamsForAltitude (ref NavCameraParams camParams)
        {
            float altScalar;
            float curAlt = camParams.altitude;

            // Assumes altitude is at least altitudeMin, so the ratio runs from 0 at altitudeMin to
            // 1 at the peak.
            if (curAlt < PeakXTrailAltitude)
            {
                float ascentScalar = Mathf.Pow( (curAlt - camParams.altitudeMin) / (PeakXTrailAltitude - camParams.altitudeMin),
                                                TrailAscentFactor);
                // Pow with 0.55 front-loads the rise, and sin maps 0..1 onto 0..1, so xTrail
                // reaches PeakXTrail (700) at 1700.
                altScalar = Mathf.Sin(ascentScalar * Mathf.PI/2);   // Sin is proportional to NDC attenuation
            }
            else {
                // At altitudeMax, descentExp is 2 and exp(-4) is about 0.018, so xTrail is about
                // 13.
                float descentScalar = (curAlt - PeakXTrailAltitude) / (camParams.altitudeMax - PeakXTrailAltitude);
                float descentExp = HighAltitudeTrailFalloff * descentScalar;
                altScalar = Mathf.Exp(-descentExp * descentExp);    // ^^ smoothstep to peak, gaussian decay from peak
            }
            
            // Max keeps the divisor at least 1: xLookAt stays 10 up to altitude 100, then falls to
            // 1 at 1000.
            camParams.xLookAt       = 10 / Mathf.Max(1, 0.1f * curAlt);
            camParams.xTrail        = PeakXTrail * altScalar;
        }
    }
    public class NavCurves_Rev0 : INavCurves
    {
        public float	CAM_TRAIL_INPUT_SCALE		=   0.02f;		// magic lets graphy be in meter
        public float	CAM_TRAIL_SCALE				= 100;
        public float	CAM_LOOKAHEAD_SCALE			= 200;
        
        public void UpdateCameraParamsForAltitude (ref NavCameraParams camParams)
        {
            // Scaled by 0.02: altitude 100 gives alt 2, so xTrail is 100*4*e^-2, about 54, its
            // peak.
            float alt = camParams.altitude * CAM_TRAIL_INPUT_SCALE;
            if (alt < 1000) {
                float ea = Mathf.Exp(-alt);
                camParams.xTrail      = CAM_TRAIL_SCALE * alt * alt * ea;
                // alt*e^-alt peaks at alt 1, which is altitude 50.
                camParams.xLookAt     = CAM_LOOKAHEAD_SCALE * alt * ea;         // makes us look forward in our turns
            }
            else {
                // At scaled 1000 (altitude 50000) exp has already decayed to about zero, so
                // zeroing changes nothing visible.
                camParams.xTrail      = 0;
                camParams.xLookAt     = 0;
            }
        }
    }
}
