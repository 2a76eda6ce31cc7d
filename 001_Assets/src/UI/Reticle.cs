using UnityEngine;

using Linefy;
using DrabeTo;
using DrabeTo.Repo;
using Plan.Common;


namespace Plan.Cmdr
{
/// <summary>
/// Draws UI decoration to associate a <see cref="CmdrCtx"/> with an <see cref="IActor"/>. When the
/// CmdrCtx is not adjacent to the view at an <see cref="IActor"/>, "Leader Lines" are drawn that
/// act like <see cref="LineRenderer"/> instances.
/// </summary>
public class Reticle : MonoBehaviour
{
	ActiveState					_state;
	float						_animationElapsed;
	float						_animationDuration;
	CmdrCtx						_ctx;

	public float 				Alpha;
	bool						_needsUpdate;					// call recalc()

	/// <summary>
	/// Converts the pixel-like constants below into world units; e.g. padding 8 becomes 0.08 and
	/// the stub length 30 becomes 0.3.
	/// </summary>
	float						_worldScale = 0.01f;

	/// <summary>
	/// Hiding the GameObject when Inactive stops LateUpdate, and showing it again runs OnEnable.
	/// Every state change forces a recalc.
	/// </summary>
	public void OnCtxStateChanged(CmdrCtx ctx)
	{	_ctx = ctx;
		_needsUpdate = true;
	
		ActiveState	ctxState = _ctx.State;

		if(ctxState == ActiveState.AnimateIn)
			_reticleAnimate = kReticleAnimationSecs;
		
		_state = ctxState;
		gameObject.SetActive(_state != ActiveState.Inactive);
	}
	

	// Polyline of leader lines and polyline for reticle.
	//
	ReticleStyle				_reticleStyle;
	/// <summary>
	/// Five vertices: 0 at the tab edge, 1 at the stub end, 2 at the elbow, 3 at the corner or
	/// radius point, 4 at the target.
	/// </summary>
	Polyline					_leader;
	PolylineVertex[]			_reticleVerts;				// verts with reckoning points for call sign
	int							_reticleVertCount;
	int							_reticleIdxOffset;
	Polyline					_reticle;
	float						_reticleAnimate;
	
	bool						_leaderVisible;
	bool						_reticleVisible;

	// Memory used for recalc() to transform target view plt to Reticle viewport, plus worldRect of visor
	//
	VisorPt						_target;
	
	void OnDestroy()
	 { 	_leader?.Clear();
		_reticle?.Clear();
	 }

	protected void OnEnable()
	 {	ApplyUITheme();
	 }

	/// <summary>
	/// tan 30° = 1/√3 ≈ 0.577 and tan 60° = √3 ≈ 1.732; kInv60Slope is the same number as k30Slope.
	/// </summary>
	static readonly float		k30Slope = 1f / Mathf.Sqrt(3);
	static readonly float		k60Slope = Mathf.Sqrt(3);
	static readonly float		kInv60Slope = 1f / Mathf.Sqrt(3);

	const float					kRectOOB = 40f;				// if center of rect is outside world x loc bounds, the x position of target is larger than this in world units
	const float					kLeaderStubLen = 30f;		// len of initial leader line "stub"

	// Reticle appearance
	//
	static readonly PolylineVertex[]	sReticle_AngleBracket = new PolylineVertex[30];
	
	const float					kReticleAnimationSecs = 0.55f;
	const float					kReticlePulseDist = 2f;
	const float					kReticleAnimateDist = 80f;
	const float					kReticleRadiusPadding = 8f;

	static readonly PolylineVertex[]	sReticle_Hex = new PolylineVertex[12];
	
	public void QueueUpdate()				=> _needsUpdate = true;
	
	/// <summary>
	/// Call when UI scale or dpi changes.
	/// </summary>
	public void ApplyUITheme()
	 {	switch(App.Settings.GetStr("user/client/ui/reticle.selected"))
		 {	case "AngleBracket":		_reticleStyle = ReticleStyle.AngleBracket;		break;
			case "SideBrackets":		_reticleStyle = ReticleStyle.SideBrackets;		break;
			default:					_reticleStyle = ReticleStyle.None;				break;
		 }
		 
		// Example: UI scale 1 gives 3.8, but at 326 DPI the floor of 0.012 × 326 ≈ 3.91 wins.
		float scale = 3.8f * App.Settings.GetFloat("app-ui-scale/v4");
		scale = Mathf.Max(0.012f * CameraEx.ScreenDPI(), scale);
		
		if(_leader == null)
		 { _leader = new Polyline(5, true, 1.0f, false);
		 }
		_leader.widthMultiplier = scale;
		_leader.colorMultiplier = UITheme.Instance.LeaderColor;
		_leader.feather = 0.8f * scale;
		_leader.SetWidth(4, 0);

		switch(_reticleStyle)
		 { case ReticleStyle.SideBrackets:
			 _reticleIdxOffset = 0;
			 _reticleVerts = sReticle_Hex;
			 _reticleVertCount = sReticle_Hex.Length;
			 break;
		   case ReticleStyle.AngleBracket:
			 _reticleVerts = sReticle_AngleBracket;
			 _reticleVertCount = 5;
			 break;
		   default:
			 _reticleVertCount = 0;
			 break;
		 }

		if(_reticleVertCount == 0)
		 { _reticle?.Clear();
		 }
		else
		 { if(_reticle == null)
			 { _reticle = new Polyline(_reticleVertCount);
			 }
		
		   _reticle.count = _reticleVertCount;
		 }
		
		if(_reticleVertCount > 0)
		 { for(int idx = 0; idx < _reticleVertCount; idx++)
			 { _reticle.SetWidth(idx, _reticleVerts[idx].width);
			 }

		   _reticle.transparent = _leader.transparent;
		   _reticle.widthMultiplier = _leader.widthMultiplier * 1.1f;
		   _reticle.feather = _leader.feather;
		 }

		_needsUpdate = true;
	 }

	static Reticle()
	 { // side bracket vertices
	   Vector2[] hexVerts = new Vector2[6];
	   // 2/√3 ≈ 1.155 is the corner radius of a hexagon whose edges are at distance 1 from the
	   // center, so scaling by the target radius puts the edges on that circle.
	   float ptRad = 2f / Mathf.Sqrt(3);
	   for(int idx = 0; idx < 6; idx++)
		{ float t = (2 * idx + 3) * Mathf.PI / 6;
		  hexVerts[idx].Set(ptRad * Mathf.Cos(t), ptRad * Mathf.Sin(t));
		}
		
		float r = 0.055f;	// determined experimentally
		// The loop body is empty: its increment sets every width to 1, and the braced block below
		// runs once after it.
		for(int idx = 0; idx < sReticle_Hex.Length; sReticle_Hex[idx++].width = 1);
		{ sReticle_Hex[0].width = 0;
		  sReticle_Hex[0].position = 0.5f * hexVerts[0] + 0.5f * hexVerts[1];
		  sReticle_Hex[1].position = (0.5f - r) * hexVerts[0] + (0.5f + r) * hexVerts[1];
		  sReticle_Hex[2].position = hexVerts[1];
		  sReticle_Hex[3].position = hexVerts[2];
		  sReticle_Hex[4].position = (0.5f + r) * hexVerts[2] + (0.5f - r) * hexVerts[3];
		  sReticle_Hex[5].position = 0.5f * hexVerts[2] + 0.5f * hexVerts[3];
		  sReticle_Hex[5].width = 0;

		  	// write mirror image
			//
		  for(int idx = 0; idx < 6; idx++)
		   { sReticle_Hex[idx + 6] = sReticle_Hex[idx];
				// Entries 6 to 11 form the right bracket; the copied end widths make the segment
				// from 5 to 6 zero width at both ends.
				sReticle_Hex[idx + 6].position.x *= -1;
		   }
		}

	 
	   // angle bracket vertices
	   Vector2[] vert = new Vector2[6];
	   ptRad = 2f / Mathf.Sqrt(3);
	   for(int idx = 0; idx < 6; idx++)
		{ float t = 2 * idx * Mathf.PI / 6;
		  vert[idx].Set(ptRad * Mathf.Cos(t), ptRad * Mathf.Sin(t));
		}
	   
	   for(int idx = 0; idx < sReticle_AngleBracket.Length; sReticle_AngleBracket[idx++].width = 1);

	   int preidx = 0;
	   // Bracket k takes entries 5k to 5k+4 and wraps corner k at entry 5k+2; e.g. k = 3 uses
	   // entries 15 to 19 around the left corner.
	   for(int k = 0; k < 6; k++, preidx += 5)
		{ var vertA = vert[(k + 5) % 6];
		  var vertB = vert[(k    ) % 6];
		  var vertC = vert[(k + 1) % 6];
			
		  sReticle_AngleBracket[preidx].width = 0;
		  sReticle_AngleBracket[preidx].position = vertA;
			
		  sReticle_AngleBracket[preidx + 1].position = (1f - r) * vertA + r * vertB;
		  sReticle_AngleBracket[preidx + 2].position = vertB;
		  sReticle_AngleBracket[preidx + 3].position = r * vertB + (1f - r) * vertC;
		  sReticle_AngleBracket[preidx + 4].position = vertC;
		  sReticle_AngleBracket[preidx + 4].width = 0;
		}
	 }
		
	/// <summary>
	/// Recalc vertices according to <c>_reticleStyle</c>
	/// </summary>
	public void recalc()
	 {	_leaderVisible = false;
		_reticleVisible = false;
	
		CmdrStack stack = _ctx?.ParentStack;
		Visor visor = stack?.ParentVisor;
		
		if(visor == null || _state == ActiveState.Inactive)
			return;

		// Overwrites _target each call, so the radius padding added below does not build up.
		_ctx.ParentActor.GetVisorPt(visor, out _target);
		if(!_target.IsVisible)
			return;
		
		// local to world space constant
		//
		_target.radius += _worldScale * kReticleRadiusPadding;

		// position vector for target in ortho viewport
		//
		Vector3 targetPos = _target.center;
		
		// world pos of widget to start leader lines at
		//
		var rectXfrm = _ctx.CtxTab.RectTransform;
		Rect 	r = rectXfrm.rect;
		Vector3 wpos = new Vector3(r.x, r.y + 0.5f * r.height, 0);				// mid left
		Vector3 wpos2 = new Vector3(r.x + r.width, wpos.y, 0);					// mid right

		wpos = rectXfrm.TransformPoint(wpos);
		wpos2 = rectXfrm.TransformPoint(wpos2);
	
		// Find closest widget to target
		//
		float oobLeft = wpos.x - visor.WorldRect.x;
		float stubSgn = -1;
		// Use the right edge when it is closer in x to the target, or when the left edge is within
		// 0.4 world units of the visor edge.
		if(Mathf.Abs(wpos.x - targetPos.x) > Mathf.Abs(wpos2.x - targetPos.x) || oobLeft < _worldScale * kRectOOB)
		 { stubSgn = 1;

	       wpos = wpos2;
		 }

		// Convert to ortho world space
		//
		wpos = visor.WorldToScreenPoint(wpos);
		wpos.z = 0;
		wpos = visor.ScreenToWorldPoint(wpos);

		// first leader point
		//
		_leader.SetPosition(0, wpos);
		wpos.x += _worldScale * kLeaderStubLen * stubSgn;
		_leader.SetPosition(1, wpos);
		
		// cull lines that run into the back of a menu stack (a callsign might reference a control in a deeper menu stack)
		//
		Vector3 wpos2Target = targetPos - wpos;
		// The target is behind the stub. Skip it when it is below within the stack height plus
		// radius, or above within the radius.
		if(stubSgn * wpos2Target.x < 0)
		 { if(wpos2Target.y < 0)
			 { float y = stack.RectTransform.LocalToWorldRect().height + _target.radius;
			 
			   if(-wpos2Target.y < y)
				return;
			 }
			else if(wpos2Target.y < _target.radius)
			 { return;
			 }			 
		 }
		
		// if target is inside radius of control, have 'leader' touch target and quit (don't need to outline control)
		//
		if(wpos2Target.sqrMagnitude < _target.radius * _target.radius)
		 {
		   _leader.SetPosition(2, wpos);
		   _leader.SetPosition(3, wpos);
		   _leader.SetPosition(4, targetPos);
		   
		   _leaderVisible = true;
		   return;
		 }
		
		
		// reticle style
		//
		switch(_reticleStyle)
		 { case ReticleStyle.AngleBracket:
			  {	float tRadius = _target.radius;
				float slopeY = tRadius * kInv60Slope;
				
				// find correct endpoint for target angle (to 60-degree resolution)
				//
				if(Mathf.Sign(targetPos.x - wpos.x) > 0)
				 { if(wpos2Target.y > slopeY) _reticleIdxOffset = 4;
		 		   else
				   if(wpos2Target.y > -slopeY) _reticleIdxOffset = 3;
				   else _reticleIdxOffset = 2;
				 }
				else
				 { if(wpos2Target.y > slopeY) _reticleIdxOffset = 5;
		 		   else
				   if(wpos2Target.y > -slopeY) _reticleIdxOffset = 0;
				   else _reticleIdxOffset = 1;
				 }
				 
				_reticleIdxOffset *= _reticleVertCount;
				
				// recalc target pos at the point of the selected bracket
				//
				targetPos = _target.center + tRadius * _reticleVerts[_reticleIdxOffset + 2].position;
				wpos2Target = targetPos - wpos;
			  }
			 break;
		   case ReticleStyle.None:
		   case ReticleStyle.SideBrackets:
		   default:
			 break;
		 }
		
		// estimate point where lines are perpendicular
		//
		float sign = wpos2Target.y < 0 ? -1: 1;
		float deltaAbsX = Mathf.Abs(wpos2Target.x);
		float thetaTest1 = deltaAbsX * k60Slope;
		float thetaTest2 = deltaAbsX * k30Slope;				// deltaY at 30-degrees constrains shortest side
		
		if(sign * wpos2Target.y > thetaTest1)
		 { wpos.y += wpos2Target.y - sign * thetaTest1;
		 }
		else if(stubSgn * wpos2Target.x >= 0)
		 { float tmp = deltaAbsX - sign * wpos2Target.y * kInv60Slope;			// calc next X (the straight run for close targets)
		   
		   if(tmp > 0)
			  wpos.x += stubSgn * tmp;
		 }
		else if(sign * wpos2Target.y > thetaTest2)
		 { wpos.y += wpos2Target.y - sign * thetaTest2;
		 }
		else
		 { wpos.y += wpos2Target.y;
		 }

		 var vert3 = targetPos;

		// default condition; connect to center of target
		//  if reticle has radius, connect to radius crossing
		//
		if(_reticleStyle == ReticleStyle.None)
		 {	float rad = _target.radius;
			Vector3 vect = targetPos - wpos;
			float rectLen = Mathf.Sqrt(vect.x * vect.x + vect.y * vect.y);

			if(rectLen > rad)
			 { vert3.x = targetPos.x - rad * vect.x / rectLen;
			   vert3.y = targetPos.y - rad * vect.y / rectLen;
			 }
			else
			 { vert3 = wpos;
			 }
		 }

		// write points: first two ptArray same, other is virtual (shows as either corner or straight)
		//
		_leader.SetPosition(2, wpos);
		_leader.SetPosition(3, vert3);
		_leader.SetPosition(4, targetPos);
		
		_leaderVisible = true;
		
		// update reticle to pass through new endpoint
		//
		if(_reticleStyle != ReticleStyle.None)
		 {	_reticleVisible = true;
		 }
	 }
	
	void LateUpdate()
	 {	if(_needsUpdate)
		 { recalc();
		   _needsUpdate = false;
		 }
		 
		var color = UITheme.Instance.AnimatedReticleColor;
		
		if(Alpha < 1)
		 { color.a *= Alpha;
		 }

		if(_leaderVisible)
		 { _leader.colorMultiplier = color;
		   _leader.Draw(gameObject.layer);
		 }
		
		if(_reticleVisible)
		 {	float idlePulse = UITheme.Instance.IdlePulse;
		
		    // line weight animation; reticle is drawn with a larger weight and radius
		    //
			float reticleRadius = _target.radius;
			
			if(_reticleStyle == ReticleStyle.SideBrackets)							// apply animation to SideBrackets; for Angled reticle type, adding radius ruins effect
			 { reticleRadius += _worldScale * kReticlePulseDist * idlePulse;
			   // The timer advances only in frames that draw SideBrackets, so it pauses while the
			   // reticle is hidden.
			   if(_reticleAnimate > 0 )
				{ float animateValue = _reticleAnimate / kReticleAnimationSecs;
				
				  if(_state == ActiveState.AnimateOut)
				   { animateValue = 1 - animateValue;
				   }
				
				  // Squared ease: AnimateIn starts 0.8 world units wider and shrinks to 0, and
				  // AnimateOut does the reverse. With half the time left it adds 0.8 × 0.25 = 0.2.
				  reticleRadius += _worldScale * kReticleAnimateDist * (animateValue * animateValue);
				  _reticleAnimate -= Time.deltaTime;
				  if(_reticleAnimate <= 0)
				   { _state = ActiveState.Active;
				   }
				}
			 }

			// set draw points
			//
			int numPts = _reticleVertCount;								// _reticleIdxOffset interacts with leader angle
			for(int idx = 0; idx < numPts; idx++)
			 { Vector3 pos = _target.center + reticleRadius * _reticleVerts[idx + _reticleIdxOffset].position;

			   _reticle.SetPosition(idx, pos);
			 }
			
			_reticle.colorMultiplier = color;
			_reticle.Draw(gameObject.layer);
		 }
	 }


	enum ReticleStyle										// visual representation of target at end of leader line
	 { None,
	   SideBrackets,
	   AngleBracket
	 }

}



}  // ns Plan.Cmdr
