/*
 * Stores a UI theme as an asset: named sprites, a font, and text sizes and colours for menu
 * titles, item titles and subtitles. ImportAssets must run before any sprite lookup, because it
 * builds the name-to-sprite table and pre-tints sprites marked Colorize with ModColor1.
 * ApplySprite first resolves a name through RemapAssetURI. Names starting with '/' are loaded
 * through CrateDepot, and all others come from the local table. ApplyFont sets size and colour on
 * TextMeshPro fields according to a style ID.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Plan.Common
{
  [CreateAssetMenu(menuName = "PLAN/UIThemeLayer")]
  public class UIThemeLayer : ScriptableObject
  {
    [Serializable]
    public struct NamedElementDef
    {
      /// <summary>
      /// Lookup key; entries with an empty key or no sprite are skipped during import.
      /// </summary>
      public string     UIElementNameID;
      public Sprite     Sprite;
      /// <summary>
      /// Any value above zero makes the import tint this sprite.
      /// </summary>
      public int        Colorize;
    }
    [SerializeField] NamedElementDef[]  _namedDefs;
    [SerializeField] TMP_FontAsset      _primaryFont;

    /// <summary>
    /// Fixed replacements for bare names, used by RemapAssetURI.
    /// </summary>
    public static readonly Dictionary<string, string> ThemeHack = new Dictionary<string, string>
    {
      {"www/url", "/vendor.example/core.app.ui/www-link"},
      {"url", "/vendor.example/core.app.ui/www-link"}
    };



    public string ThemeTitle = "Untitled";

    /// <summary>
    /// Multiplies every text size; both ItemTitleSz and ApplyFont include it.
    /// </summary>
    float _masterScale = 1.0f;

    [SerializeField] float _menuTitleScale = 18;
    [SerializeField] Color _menuTitleColor = Color.white;

    [SerializeField] float _itemTitleScale = 15;
    [SerializeField] Color _titleColor = Color.white;

    [SerializeField] float _subtitleScale = 13;
    [SerializeField] Color _subtitleColor = Color.cyan;
    

    [SerializeField] Color _imgModColor1   = Color.white;

    Dictionary<string, Sprite> _sprites;


    bool _importComplete = false;

    public Color ModColor1
    {
      get { return _imgModColor1; }
    }

    public float ItemTitleSz
    {
      get { return _itemTitleScale * _masterScale; }
    }


    public Sprite FetchSprite( string spriteNameID )
    {
      // Returns null when the name is absent.
      _sprites.TryGetValue( spriteNameID, out var sprite );
      return sprite;
    }

    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] 
    public static string RemapAssetURI( string assetURI )
    {
      // Names already starting with '/' pass through unchanged. Names starting with "plan/ch/" are
      // rebuilt by AppSession.FormChGlyphURI, and the rest are swapped through ThemeHack when
      // listed there. An empty string throws here, because the first character is read.
      if ( assetURI[0] != '/' )
      {
        if ( assetURI.StartsWith("plan/ch/") )
          assetURI = AppSession.FormChGlyphURI( assetURI );
        else
        {
          if ( ThemeHack.TryGetValue(assetURI, out var uriHack) )
            assetURI = uriHack;
        }
      }

      return assetURI;
    }

    /// <summary>
    /// Attempts to look up a Sprite by uiElementNameID, and if it can be found, sets dstImg.sprite to the sprite found.
    /// If the sprite cannot be found and autoActivate is true, the dstImg game object will be disabled.
    /// </summary>
    /// <param name="height"> If > 0 the size of dstImg's rect transform will be scaled to match this height (with the original aspect ratio) </param>
    /// <param name="autoActivate">Whether or not to immediately enable/activate dstImg if the sprite is found and deactivate dstImg if the sprite is null or not found </param>
    /// <returns>Displayed size of dstImg</returns>
    public Vector2 ApplySprite( string spriteNameID, Image dstImg, float height = 0, bool autoActivate = true )
    {
      Vector2 ret = new Vector2();

      // A null or empty name skips the lookup and keeps the zero-size result, which hides the
      // image when autoActivate is set.
      if ( spriteNameID != null && spriteNameID.Length > 0 ) 
      {
        spriteNameID = UIThemeLayer.RemapAssetURI( spriteNameID ); 

        if ( spriteNameID[0] == '/' )
        {
          // The size returned by ApplyIconSync decides success: a positive width activates the
          // image.
          ret = DrabeTo.Crates.CrateDepot.Instance.ApplyIconSync( spriteNameID, dstImg, height );
          if ( ret.x > 0 && autoActivate )
            dstImg.gameObject.SetActive(true);
        }
        else

        {

          _sprites.TryGetValue( spriteNameID, out var sprite );
          if ( sprite != null )
          {
            ret = sprite.rect.size;
            // Width is scaled by the same factor as height; for example, a 64×32 sprite with
            // height 16 becomes 32×16, which becomes the image's sizeDelta. With height 0 the
            // native pixel size is returned and the rect is left alone.
            if ( height > 0f )
            {
              ret.x *= height / ret.y;
              ret.y = height;
              dstImg.rectTransform.sizeDelta = ret;
            }

            dstImg.sprite = sprite;
            if ( autoActivate )
              dstImg.gameObject.SetActive(true);        
          }
          else
          {
            Debug.Log("Theme sprite not found: '" + spriteNameID + "'");
          }
        }

      }

      // Covers every failure path: an empty name, a missing sprite or a remote icon of zero width.
      if ( ret.x <= 0 && autoActivate )
        dstImg.gameObject.SetActive(false);

      return ret;
    }


    public void ApplyFont( UIPropID propID, TextMeshProUGUI textField, TMP_InputField editField = null )
    {
      // Size starts from the master scale and colour from the item title colour. A propID not
      // listed keeps _titleColor and a size of just _masterScale.
      float fontSz = _masterScale;
      Color color = _titleColor;

      switch ( propID )
      {
        case UIPropID.NavTitleStyle:
        fontSz *= _menuTitleScale;
        color = _menuTitleColor;
        break;

        case UIPropID.CellTitleStyle:
        fontSz *= _itemTitleScale;
        break;

        case UIPropID.CellSubtitleStyle:
        fontSz *= _subtitleScale;
        color = _subtitleColor;
        break;
      }

      if ( textField != null )
      {
        textField.fontSize = fontSz;
        textField.color = color;
      }

      if ( editField != null )
      {
        editField.placeholder.color = color;
        editField.pointSize         = fontSz;
        editField.textComponent.color = color;
      }
    }


    public void ImportAssets()
    {
      // Runs only once per instance; later calls do nothing while the table exists. A duplicate
      // key logs a warning and the later entry wins.
      if ( _sprites == null )
      {

        _sprites = new Dictionary<string, Sprite>();

        foreach ( var asset in _namedDefs )
        {
          Sprite sprite = asset.Sprite;

          if ( asset.UIElementNameID.Length > 0 && asset.Sprite != null )
          {
            if ( asset.Colorize > 0 )
            {
              // The tinted copy keeps the original rect, border and pixels-per-unit. The pivot is
              // converted from pixels to a fraction of the rect, so a pivot of (16, 8) on a 32×16
              // rect becomes (0.5, 0.5).
              sprite = Sprite.Create( MultiplyTexWithColor(asset.Sprite.texture, _imgModColor1), sprite.rect, new Vector2( sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height ), sprite.pixelsPerUnit, 1, SpriteMeshType.FullRect, sprite.border, false );
            }

            if ( _sprites.ContainsKey(asset.UIElementNameID) )
              Debug.LogWarning( "UIThemeLayers already contains asset '$" + asset.UIElementNameID + "'" );

            _sprites[ asset.UIElementNameID ] = sprite;
          }
        }
      }

    }

    static Texture2D MultiplyTexWithColor( Texture2D tex, Color multColor )
    {
      // Fixed-point factors out of 256. A channel of 1.0 gives 256.4, truncated to 256, so 255 ×
      // 256 >> 8 stays 255; a channel of 0.5 gives 128 and halves each pixel. Alpha is left
      // untouched.
      int ir = (int)(multColor.r * 256.4f);
      int ig = (int)(multColor.g * 256.4f);
      int ib = (int)(multColor.b * 256.4f);

      // GetPixels32 requires a texture that is readable from script.
      Color32[] pixels = tex.GetPixels32();
      for ( int i = 0, iEnd = pixels.Length; i < iEnd; i++ )
      {
        Color32 pix = pixels[i];
        pix.r = (byte) ( (pix.r * ir) >> 8 );
        pix.g = (byte) ( (pix.g * ig) >> 8 );
        pix.b = (byte) ( (pix.b * ib) >> 8 );
        pixels[i] = pix;
      }

      Texture2D newTex = new Texture2D( tex.width, tex.height, TextureFormat.ARGB32, tex.mipmapCount, false );
      newTex.SetPixels32( pixels );
      newTex.Apply();

      return newTex;
    }

  }
}
