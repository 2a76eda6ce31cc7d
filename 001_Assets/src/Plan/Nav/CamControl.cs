/*
 * Drives the camera's altitude slider, the altitude readout and the camera-mode toggles, and
 * passes changes to an ICamControlDelegate. The slider runs on a power curve (exponent 0.3) over
 * the altitude range, so low altitudes get more travel. SetAltitude maps an altitude to the
 * slider, and OnAltSliderChanged maps the slider back and tells the delegate. SetMinMax must run
 * before altitudes mean anything, since it sets the range both mappings use. Mode changes save and
 * restore a preset altitude, so the camera returns to its earlier height after leaving first
 * person.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;


namespace Plan
{
    public class CamControl : UnityEngine.MonoBehaviour, IScrollHandler
    {
        public ICamControlDelegate  Delegate;
        public TextMeshProUGUI      _infoText;
        public Slider               _slider;
        
        float                       _altMin;
        float                       _altMax;
        string                      _unitSuffix;
        CamControlOpts              _opts;
        RectTransform               _thumbLayout;
        public Toggle[]             _camToggles;

        /// <summary>
        /// Index into _camModes and _camToggles: 0 is first person, 1 is from behind, 2 is bird's
        /// eye. It starts at from behind.
        /// </summary>
        int                         _camMode = 1;
        CameraMode[]                _camModes = new CameraMode[]{ CameraMode.FirstPerson, CameraMode.FromBehind, CameraMode.BirdsEye };

        float                       _alt;
        /// <summary>
        /// The altitude recorded when leaving any mode other than first person, used when a mode is
        /// entered without an explicit altitude.
        /// </summary>
        float                       _altPreset;

        const float                 LOG_SCALE = 0.3f;
    
        void Awake ()
        {
            _thumbLayout = _infoText.transform.parent as RectTransform;
        }
        public void SetOpts (CamControlOpts opts)
        {
            this._opts = opts;
            updateHUD();
        }
        public float AltValue {
            get{ return _alt; }
            set{ _alt = value; }
        }
        public void ImportCameraState (string stateBuf, bool animate)
        {
            // If the delegate cannot import the state, the camera falls back to the from-behind
            // mode at altitude 300.
            if (!Delegate.ImportCameraState(stateBuf, animate))
                SetCamMode(1, 300);
                
            // The toggle index follows the delegate's actual mode, and Ortho shares the bird's-eye
            // toggle. SetIsOnWithoutNotify keeps the OnCam handlers from firing and changing the
            // mode again.
            switch (Delegate.CameraMode)
            {
                case CameraMode.FirstPerson: _camMode = 0; break;
                case CameraMode.BirdsEye:    _camMode = 2; break;
                case CameraMode.Ortho:       _camMode = 2; break;
                default:                     _camMode = 1; break;
            }
            _camToggles[_camMode].SetIsOnWithoutNotify(true);
        }
        public void SetCamMode (int camMode, float altOverride = -1)
        {
            // Leaving first person does not overwrite the preset. Example: from behind at 800,
            // switch to first person, then back to behind, and 800 is restored.
            if (_camMode > 0)
                _altPreset = AltValue;
            if (altOverride < 0)
                altOverride = _altPreset;
            _camMode = camMode;
            Delegate.CameraMode = _camModes[_camMode];
            Delegate?.OnAltChanged(altOverride);
        }
        public void SetMinMax (float altitudeMin, float altitudeMax, float resetAltitude = -1f)
        {
            _altMin = altitudeMin;
            _altMax = altitudeMax;
            _unitSuffix = "m";
            
            // A negative reset keeps the current altitude; a non-negative one also becomes the
            // preset.
            if (resetAltitude < 0)
                resetAltitude = AltValue;
            else
                _altPreset = resetAltitude;
            // NaN never approximately equals anything, so SetAltitude cannot return early.
            // OnAltSliderChanged then recomputes the altitude from the slider and notifies the
            // delegate.
            AltValue = float.NaN;       // the range changed: the slider is placed anew
            SetAltitude(resetAltitude);
            OnAltSliderChanged();
        }

        public void SetAltitude (float alt, bool notifyListeners = false)
        {
            // A value within approximate equality of the current altitude, after clamping, leaves
            // the slider and the readout untouched.
            alt = Mathf.Clamp(alt, _altMin, _altMax);
            if (Mathf.Approximately(alt, AltValue))
                return;
            AltValue = alt;
            
            // Example with range 0 to 1000 and alt 100: 0.1 raised to 0.3 is about 0.501, so the
            // bottom tenth of the range takes half the slider.
            float newSliderVal = (alt - _altMin) / (_altMax - _altMin);
            newSliderVal = Mathf.Pow(newSliderVal, LOG_SCALE);
            
            // The default moves the slider silently, and notifyListeners also fires its callbacks.
            if (notifyListeners)
                _slider.value = newSliderVal;
            else
                _slider.SetValueWithoutNotify(newSliderVal);
                
            updateHUD();
        }

        void updateHUD ()
        {
            float alt = AltValue;
            string str;
            // Hidden units show a single space. Below 10, one decimal is shown (3.47 gives
            // "3.5m"); otherwise a whole number with group separators in the current culture
            // (1234.6 gives "1,235m" under a comma-grouping culture).
            if (_opts.HasFlag(CamControlOpts.HideAltitudeUnits))
                str = " ";
            else if (alt < 10.0f)
                str = alt.ToString("N1") + _unitSuffix;
            else
                str = alt.ToString("N0") + _unitSuffix;
            _infoText.text = str;
            // The thumb's parent layout is rebuilt so it resizes to the new text at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_thumbLayout);
        }
        
        public void OnAltSliderChanged ()
        {
            // This inverts SetAltitude: with range 0 to 1000, a slider value of 0.501 raised to
            // 1/0.3 is about 0.1, giving altitude 100. A slider value of 0 gives Log of negative
            // infinity and Exp of 0, so the minimum altitude.
            float v = Mathf.Exp(Mathf.Log(_slider.value) / LOG_SCALE) * (_altMax - _altMin) + _altMin;
            AltValue = v;
            Delegate?.OnAltChanged(v);
            updateHUD();
        }
        
        public void OnCamFirstPerson (bool enabled)
        {
            if (enabled)
                SetCamMode(0, Delegate.GroundAltitudeAtPos() + 3.0f);
        }
        public void OnCamBehind (bool enabled)
        {
            if (enabled)
                SetCamMode(1);
        }
        public void OnCamBirdsEye (bool enabled)
        {
            if (enabled)
                SetCamMode(2);
        }
        
        public void OnScroll (PointerEventData eventData)
        {
            // A scroll y of +1 lowers the slider by 0.03. Assigning value, rather than setting it
            // without notify, fires the slider's listeners.
            float newSliderValue = _slider.value - (eventData.scrollDelta.y * 0.03f);
            _slider.value = newSliderValue;
        }
    }
}
