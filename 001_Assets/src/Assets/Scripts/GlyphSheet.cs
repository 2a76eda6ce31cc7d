/*
 * Draws a generated glyph as Linefy dots sized to this RectTransform. E8 yields glyph points from
 * a seed and a time value; RegenGlyph exports them, scales them to the rect and writes them into a
 * Dots buffer. Update regenerates when a seed change, enable or resize has flagged it, or every
 * frame while tracking time, and draws the dots each frame.
 */
using UnityEngine;
using Plan.Glyph;
using Linefy;

namespace Plan
{
public class GlyphSheet : MonoBehaviour
{
	private E8					_E8				= new E8();
	private byte[]				_rando			= new byte[4];
	private GlyphPts			_glyphPts		= new GlyphPts();
	private Dots				_dots			= null;
	private float				_t				= 0f;
	
	private bool				_seedIsSet		= false;
	private bool				_needsRegen		= false;
	private int					_drawLayer		= 0;
	
	public	bool				_trackWithTime	= false;
	
	private Vector2				_localRectSz;


	private void Awake()
	{
		_E8.SetupRenderer(new MersenneTwister(), null, null);
		// Seeding here sets _seedIsSet before the first Update; RegenGlyph does nothing without
		// it.
		ResetSeed();
	}

	void OnEnable()
	{
		_needsRegen	= true;
	}

	private void ResetSeed(byte[] seed = null)
	{
		if (seed==null)
		{
			_rando[0]	= (byte)Random.Range(0, 255);
			_rando[1]	= (byte)Random.Range(0, 255);
			_rando[2]	= (byte)Random.Range(0, 255);
			_rando[3]	= (byte)Random.Range(0, 255);
			seed		= _rando;
		}
		_E8.ResetSeed(seed);
		// Time restarts so a new seed starts from its first frame.
		_t				= 0f;
		_seedIsSet		= true;
		_needsRegen		= true;
	}
	
	public void RandomSeed()
	{
		ResetSeed();
	}
	
	public void TrackWithTime()
	{
		_trackWithTime	= true;
		_needsRegen		= true;
	}
	
	public void OnRectTransformDimensionsChange()
	{
		RectTransform rectTransform	= transform as RectTransform;
		_localRectSz				= rectTransform.rect.size;
		_needsRegen					= true;
	}

	void RegenGlyph()
	{
		if (!_seedIsSet)
			return;
		
		_needsRegen			= false;
		// The layer is read only at regeneration, so a layer change shows on the next one.
		_drawLayer			= gameObject.layer;
		_E8.ExportGlyph(_t, _glyphPts);
		int count			= _glyphPts.Count;
		
		// The buffer is reallocated only when the point count changes; otherwise it is overwritten
		// in place.
		if (_dots==null || _dots.count!=count)
		{
			_dots				= new Dots(count, true);
		}
		
		GlyphPt[] pts		= _glyphPts.Pts;
		// Example: a 200 by 100 rect gives glyphScale 42 and radiusScale 84; z is multiplied by
		// 0.001 so depth stays almost flat.
		float glyphScale			= 0.42f * Mathf.Min(_localRectSz.x, _localRectSz.y);
		float radiusScale			= 2f * glyphScale;
		for (int i=0; i<count; i++)
		{
			ref GlyphPt glyphPt	= ref pts[i];
			_dots[i]			= new Dot(new Vector3(glyphScale*glyphPt.x, glyphScale*glyphPt.y, glyphScale*glyphPt.z*0.001f),
												radiusScale*glyphPt.radius, DotsAtlas.GetDefaultDotAtlasRectIndex(default(DefaultDotAtlasShape), 2),
												glyphPt.color);
		}
		
	}
	
	void Update()
	{
		bool needsRegen 	= _needsRegen;
		if (_trackWithTime)
		{
			// Time advances by TimeScale times 10 per second of frame time.
			_t 				+= Time.deltaTime * _E8.TimeScale * 10f;
			needsRegen		= true;
		}
		if (needsRegen)
		{
			RegenGlyph();
			_needsRegen		= false;
		}
		
		if (_dots!=null)
		{
			_dots.Draw(transform.localToWorldMatrix, _drawLayer);
		}
	}

}

}
