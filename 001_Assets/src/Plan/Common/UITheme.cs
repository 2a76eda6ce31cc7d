using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Plan.Common
{
	/// <summary>
	/// The app's UI theme: the layers of sprites, fonts and colours that the UI's agents apply. The scene holds one;
	/// a sprite is looked up in each layer in turn.
	/// </summary>
	public class UITheme : MonoBehaviour
	{
		[SerializeField] UIThemeLayer[]		_layers;

		public Color	LeaderColor				= Color.white;
		public Color	AnimatedReticleColor	= Color.cyan;
		public float	IdlePulse				= 0.5f;

		readonly List<IAssetAgent>	_agents = new List<IAssetAgent>();

		public static UITheme Instance { get; private set; }

		/// <summary>Changes each time the theme's assets change, so that agents know to apply them again.</summary>
		public int Rev { get; private set; }

		public float ItemTitleSz
		{
			get { return _layers[0].ItemTitleSz; }
		}

		void Awake()
		{
			Instance = this;
			ImportAssets();
		}

		public void ImportAssets()
		{
			foreach (var layer in _layers)
				layer.ImportAssets();
			Rev++;
			foreach (var agent in _agents.ToArray())
				agent.OnAssetsChanged(this);
		}

		public void RegisterAgent(IAssetAgent agent)
		{
			if (!_agents.Contains(agent))
				_agents.Add(agent);
		}

		public void UnregisterAgent(IAssetAgent agent)
		{
			_agents.Remove(agent);
		}

		public Sprite FetchSprite(string spriteNameID)
		{
			return layerOf(spriteNameID)?.FetchSprite(spriteNameID);
		}

		/// <summary>
		/// Sets dstImg's sprite from the theme (or, for an asset URI, from its crate); see UIThemeLayer.ApplySprite.
		/// With makeNativeSize, dstImg takes the sprite's own size when no height is given.
		/// </summary>
		public Vector2 ApplySprite(string spriteNameID, Image dstImg, float height = 0, bool autoActivate = true, bool makeNativeSize = false)
		{
			Vector2 sz = (layerOf(spriteNameID) ?? _layers[0]).ApplySprite(spriteNameID, dstImg, height, autoActivate);
			if (makeNativeSize && height <= 0 && sz.x > 0)
				dstImg.SetNativeSize();
			return sz;
		}

		public void ApplyFont(UIPropID propID, TextMeshProUGUI textField, TMP_InputField editField = null)
		{
			_layers[0].ApplyFont(propID, textField, editField);
		}

		UIThemeLayer layerOf(string spriteNameID)
		{
			foreach (var layer in _layers)
				if (spriteNameID != null && layer.FetchSprite(spriteNameID) != null)
					return layer;
			return null;
		}
	}
}
