/*
 * Turns raw touch, mouse and keyboard input into per-frame updates. While no IInputTarget holds a
 * capture, only hover movement is reported; while one does, fingers are tracked, each is
 * classified as tap, swipe, long press or drag, and a combined TouchState is handed to the target.
 * Each frame runs _BeginFingers, _PollFingers and _AnalyzeFingers in that order, so last frame's
 * state is shifted before new input is merged and classified. A revision counter bumped on every
 * press or release tells the dispatch step to restart start positions. Update also tracks
 * TextMeshPro input-field focus and publishes keyboard stick state through StickFocus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Debug = UnityEngine.Debug;
using System.Runtime.CompilerServices;
using System.Text;
using TMPro;

namespace DrabeTo {

public class InputPad : MonoBehaviour
{
    public static InputPad          Instance;

    /// <summary>
    /// Fingers currently pressed or released this frame, in order of first contact; only the first
    /// five are copied into TouchState.
    /// </summary>
    public readonly List<Finger>   _fingers = new List<Finger>(10);
    /// <summary>
    /// Released fingers kept by system id for up to 60 seconds, so a new press with the same id
    /// reuses the object and can keep its TapCount.
    /// </summary>
    public readonly List<Finger>   _inactiveFingers = new List<Finger>(10);

    [Tooltip("Number of seconds required between a pointer down/up for a tap to be registered.")]
    public float    TapThreshold = 0.22f;

    [Tooltip("Number of seconds required for a pointer to be pressed before a long press is registered.")]
    public float    LongPressThreshold = 0.8f;

    private Canvas                  _canvas;
    /// <summary>
    /// Zero until OnRectTransformDimensionsChange runs; while zero, _PackageTouchUpdate refuses to
    /// dispatch.
    /// </summary>
    private float                   _mmPerPixel;
    private float                   _swipeThreshold;
    private float                   _stationaryThreshold;

    /// <summary>
    /// One instance is reused every frame, so StickFocus listeners must copy any values they keep.
    /// </summary>
    private readonly StickState     _Stick = new StickState();

    // --------------------------------------------------------------------------------------
    public class PointerInfo
    {
        public bool         IsMoving;
        public SmoothVector2    ScreenPos;

        public PointerInfo()
        {
            ScreenPos.TimeSmooth = 0.055f;
        }
    }

    private IInputTarget            _capturedTarget;
    private readonly PointerInfo    _PointerInfo = new PointerInfo();
    private TouchState              _touchState = new TouchState();
    /// <summary>
    /// Bumped on each new contact and each release; a TouchState whose Rev differs is treated as a
    /// new set of fingers.
    /// </summary>
    private int                     _touchRev = 1;
    private StringBuilder           _sb = new StringBuilder();
    public Action<StickState>       StickFocus;

    public float mmPerPixel {
        get { return _mmPerPixel; }
    }

    private void Awake()
    {
        Instance = this;
    }

    public void CancelCapture(bool dispatchUpdate)
    {
        if(_capturedTarget != null)
        {
            // Begin and analyze run without polling, so each finger still down becomes a release
            // (IsDown false, WasDown true) and the target gets one last update that can classify
            // taps and end drags.
            if(dispatchUpdate) {
                _BeginFingers(0.0f);
                _AnalyzeFingers(0.0f);
                _DispatchUpdate(_touchState);
            }
            if(_capturedTarget.InputIsCaptured) {
                _capturedTarget.InputIsCaptured = false;
            }
            // Clear sets Rev to 0, which makes the next capture's first dispatch reset start
            // positions.
            _touchState.Clear();
            _capturedTarget = null;
        }
    }

    public void BeginCapture(IInputTarget captureTarget)
    {
        CancelCapture(true); // current capture (if any) must give up now

        // Older fingers are retired to the inactive pool and that pool is aged by 10 seconds,
        // which puts each one past TapThreshold so a reuse starts TapCount from zero.
        if(_fingers.Count > 0)
            _ClearFingers();
        if(_capturedTarget == null) {
            _capturedTarget = captureTarget;
            captureTarget.InputIsCaptured = true;
            _touchState.Status = TouchStatus.Starting;
            // With the default TapThreshold of 0.22 this gives 0.27 seconds for a finger to appear
            // before _ProcessAndDispatch cancels the capture.
            _touchState.CaptureTimeRemaining = TapThreshold + 0.05f;

            // Polls at once so the press that began the capture is merged in the same frame.
            _ProcessAndDispatch(0.01f);
        }
    }

    public event Action<Vector2>    OnPointerUpdate;
    private GameObject              _selected;
    private TMP_InputField          _selectedInputField;
    private bool                    _inputFieldFocused;
    
    public event Action<bool>       OnInputFieldFocused;
    public bool                     IsInputFieldFocused {
        get { return _inputFieldFocused; }
    }
    
    private void updateSelected()
    {
        // The input-field lookup is redone only when the selection changes; focus is read every
        // frame and OnInputFieldFocused fires only on a change.
        var newCurrent = EventSystem.current.currentSelectedGameObject;
        if(newCurrent != _selected) {
            _selected = newCurrent;
            _selectedInputField = _selected != null ? 
                                  _selected.GetComponent<TMP_InputField>() : 
                                  null;
        }

        bool isFocused = _selectedInputField != null ? 
                         _selectedInputField.isFocused : 
                         false;
        if(isFocused != _inputFieldFocused) {
            _inputFieldFocused = isFocused;
            OnInputFieldFocused?.Invoke(isFocused);
        }
    }

    private void updateStick(float dt)
    {
        // Lets listeners ignore keys while text is typed or while a touch capture is active.
        _Stick.IsKeyboardBusy = _inputFieldFocused;
        _Stick.IsTouchCaptured = _capturedTarget != null;

        float x = Input.GetAxisRaw("Horizontal"); // -1.. +1
        var isShifted = Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
        // Shift moves the horizontal axis from Thrust.x to Yoke.y and scales heave and the
        // vertical axis by 2.5; e.g. Shift with Vertical at 1 gives Thrust.z 2.5 and Thrust.x 0.
        float scale = isShifted ? 2.5f : 1.0f;

        _Stick.Yoke.Set(0.0f, isShifted ? x : 0.0f);

        _Stick.Thrust.x     = isShifted ? 0.0f : x ;
        _Stick.Thrust.y     = scale * (Input.GetKey( KeyCode.E ) ? 1 : 
                                      Input.GetKey( KeyCode.Q ) ? -1 : 0); // heave
        _Stick.Thrust.z     = scale * Input.GetAxisRaw("Vertical"); // -1.. +1

        _Stick.Dt                   = dt;
        _Stick.ButtonDown           = Input.GetMouseButton(0);

        StickFocus?.Invoke(_Stick);
        
    }

    private void Update()
    {
        float dt = Time.unscaledDeltaTime;

        // Touch runs first, so updateStick sees this frame's capture state and focus.
        _ProcessAndDispatch(dt);
        updateSelected();
        updateStick(dt);
    }

    private bool _PointerChanged(float dt)
    {
        // True each frame TimeStep reports movement and once more on the frame it stops, so
        // listeners get a final update.
        bool bwasMoving = _PointerInfo.IsMoving;
        bool isMoving = false;
        bool posChanged = false;

        if(Input.mousePresent) {
            _PointerInfo.ScreenPos.Target    = Input.mousePosition;
            isMoving                        = _PointerInfo.ScreenPos.TimeStep(dt);
        }

        if(isMoving || bwasMoving) {
            _PointerInfo.IsMoving = isMoving;
            posChanged            = true;
        }

        return posChanged;
    }

    private void _ProcessAndDispatch(float dt)
    {
        if(_capturedTarget == null) {
            // Hover smoothing advances only while something is subscribed; listeners receive the
            // smoothing target (the raw mouse position), not the smoothed value.
            if(OnPointerUpdate != null)
                if(_PointerChanged(dt))
                    OnPointerUpdate(_PointerInfo.ScreenPos.Target);
            return;
        }

        _BeginFingers(dt);
        _PollFingers();
        _AnalyzeFingers(dt);

        if(_fingers.Count > 0)
            _DispatchUpdate(_touchState);
        else {
            // The countdown runs only while no finger is tracked, so a capture without contact
            // lapses.
            _touchState.CaptureTimeRemaining -= dt;
            if(_touchState.CaptureTimeRemaining <= 0.0f) {
                CancelCapture(true);
            }
        }
    }

    private void _DispatchUpdate(TouchState s)
    {
        if(_capturedTarget == null || !s.IsLive)
            return;

        int         rev = s.Rev;

        // Rev 0 means the state was just cleared, so a capture's first dispatch always counts as
        // changed.
        bool        changed = (_touchRev != s.Rev) || rev == 0;

        if(changed)
        {
            // A new finger set restarts classification: status goes back to Starting and each
            // finger still down gets a fresh start position, so displacements are measured from
            // now.
            s.Status = TouchStatus.Starting;

            for(int i = 0; i < s.FingerCount; i++) {
                var f = s.Finger[i];
                if(f.IsDown) {
                    f.Verb = FingerVerb.None;
                    f.PosStart = f.Pos;
                    f.Stationary = true;
                }
            }
        }

        if(_PackageTouchUpdate(s))
        {
            if(changed) {
                s.CenterStartUV = s.CenterUV;
                s.CenterStart = s.Center;
            }
            _UpdateGesture(s);

            // A false return cancels the status; Ending or any status ordered after it then
            // releases the target's InputIsCaptured flag.
            if(!_capturedTarget.OnCaptureUpdate(s))
                s.Status = TouchStatus.Canceled;

            if(_capturedTarget.InputIsCaptured && s.Status >= TouchStatus.Ending)
                _capturedTarget.InputIsCaptured = false;
        }
    }

    private bool _PackageTouchUpdate(TouchState s)
    {
        s.FingerCount = Mathf.Min(_fingers.Count, s.Finger.Length);
        s.mmPerPixel = mmPerPixel;
        if(s.mmPerPixel <= 0.0f) // sanity check - though weird, happens on rapid parent close
            return false;
        s.Center.Set(0.0f, 0.0f);

        int numDown = 0;
        for(int i = 0; i < s.FingerCount; i++)
        {
            Finger f = _fingers[i];

            s.Finger[i] = f; // copy finger into state
            s.Center += f.Pos;

            // Fingers are visited in order and each can move the status: from Starting the first
            // verb seen wins, and Tap, Swipe or LongPress can still rise to LongPress or Dragging;
            // e.g. finger 0 Tap then finger 1 Dragging ends at Dragging.
            switch(s.Status)
            {
            case TouchStatus.Starting:
                switch(f.Verb)
                {
                case FingerVerb.Tap:        s.Status = TouchStatus.Tap; break;
                case FingerVerb.Swipe:      s.Status = TouchStatus.Swipe; break;
                case FingerVerb.LongPress:  s.Status = TouchStatus.LongPress; break;
                case FingerVerb.Dragging:   s.Status = TouchStatus.Dragging; break;
                }
                break;
            case TouchStatus.Tap:
            case TouchStatus.Swipe:
            case TouchStatus.LongPress:
                switch(f.Verb)
                {
                case FingerVerb.LongPress:  s.Status = TouchStatus.LongPress; break;
                case FingerVerb.Dragging:   s.Status = TouchStatus.Dragging; break;
                }
                break;
            }

            if(f.IsDown)
                numDown++;
        }

        // When every finger has lifted, Tap and Swipe are kept, while the listed statuses become
        // Ending.
        if(numDown == 0 && 
                (s.Status == TouchStatus.Starting || 
                 s.Status == TouchStatus.LongPress || 
                 s.Status == TouchStatus.Dragging))
        {
            s.Status = TouchStatus.Ending;
        }

        s.Rev = _touchRev;

        if(s.FingerCount > 1)
        {
            float rFingerCount = 1.0f / s.FingerCount;
            s.Center.x *= rFingerCount;
            s.Center.y *= rFingerCount;
        }

        // Holds pixel coordinates until NormalizeToRect maps it into 0..1 of a rect.
        s.CenterUV = s.Center;

        return true;
    }

    void _UpdateGesture(TouchState s)
    {
        // Only need to figure out gesture one time 
        if(s.Gesture != TouchGesture.Indeterminate || s.Status != TouchStatus.Dragging)
            return;

        // One finger is Pan. With two, once either has moved past 1 (pixels times mmPerPixel),
        // opposing directions (dot ≤ 0) give Pinch and directions whose angle cosine exceeds 0.85
        // give Dolly; anything between stays Indeterminate and is retried. Three or more fingers
        // get no gesture.
        if(s.FingerCount == 1) {
            s.Gesture = TouchGesture.Pan;
        } else if(s.FingerCount == 2) {
            float mmPerPix          = s.mmPerPixel;
            Vector2 disp0           = s.Finger[0].PosDisplacement;
            Vector2 disp1           = s.Finger[1].PosDisplacement;
            float magDisp0          = disp0.magnitude;
            float magDisp1          = disp1.magnitude;
            float magProduct        = magDisp0 * magDisp1;

            if (magDisp0 * mmPerPix > 1.0f || magDisp1 * mmPerPix > 1.0f)
            {
                float dotProduct    = Vector2.Dot(disp0, disp1);

                if(dotProduct <= 0.0f) {

                    s.Gesture = TouchGesture.Pinch;

                } else if (dotProduct > 0.85f * magProduct) {

                    s.Gesture = TouchGesture.Dolly;
                }
            }
        }
    }

    protected void OnRectTransformDimensionsChange()
    {
        if(_canvas == null)
            _canvas = GetComponentInParent<Canvas>();
        CanvasScaler scaler = _canvas.GetComponent<CanvasScaler>();
        // With a canvas scaleFactor of 2, mmPerPixel is 0.5, the swipe threshold 20 pixels and the
        // stationary threshold 3 pixels.
        _mmPerPixel =  1.0f / _canvas.scaleFactor;

        _swipeThreshold = 10.0f / _mmPerPixel;
        _stationaryThreshold = 1.5f / _mmPerPixel;

        Input.simulateMouseWithTouches = false;
    }

    void _ClearFingers()
    {
        for(int i = _fingers.Count - 1; i >= 0; i--) {
            var f = _fingers[i];
            _fingers[i].IsDown = false;
            _inactiveFingers.Add(f);
        }
        _fingers.Clear();
        _BeginFingers(10.0f);
    }

    void _BeginFingers(float dt)
    {
        for(int i = _inactiveFingers.Count - 1; i >= 0; i--) {
            Finger currentOldFinger = _inactiveFingers[i];
            currentOldFinger.InactiveAge += dt;
            if(currentOldFinger.InactiveAge > 60.0f)
                _inactiveFingers.RemoveAt(i);
        }
        for(int i = _fingers.Count - 1; i >= 0; i--) {
            Finger finger = _fingers[i];
            // Each down finger is provisionally marked up with position and pressure saved;
            // polling sets IsDown again for contacts still reported, so an unreported finger
            // becomes IsUp.
            if(finger.IsDown) {
                finger.IsDown = false;
                finger.WasDown = true;
                finger.PressurePrev = finger.Pressure;
                finger.PosPrev = finger.Pos;
            }else if(finger.IsUp) {
                _fingers.RemoveAt(i);
                _inactiveFingers.Add(finger);
            }
        }
    }

    void _PollFingers()
    {
        if(Input.touchCount > 0) {
            for(int i = 0; i < Input.touchCount; i++) {
                var touch = Input.GetTouch(i);
                bool isDown = touch.phase == TouchPhase.Began || 
                              touch.phase == TouchPhase.Moved || 
                              touch.phase == TouchPhase.Stationary;
                _MergeFinger(touch.fingerId, touch.position, touch.pressure, isDown);
            }
        } else {

            bool isDown = Input.GetMouseButton(0);
            // GetMouseButtonUp gives the mouse one up frame, so its finger is released through the
            // normal IsUp path.
            bool wasDown = Input.GetMouseButtonUp(0);
            if(isDown || wasDown) {
                Vector3 pos = Input.mousePosition;
                _MergeFinger(-550, pos, 1.0f, isDown); // fake "main" finger id

                // Both fake fingers share one position, so their displacements are equal and the
                // dot product |d|² exceeds 0.85·|d|², making _UpdateGesture pick Dolly.
                if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    _MergeFinger(-551, pos, 1.0f, isDown); // another fake finger id for dolly gesture
            }
        }
    }

    void _AnalyzeFingers(float dt)
    {
        for(int i = _fingers.Count - 1; i >= 0; i--) {
            Finger finger = _fingers[i];
            if(finger.IsUp) {
                _touchRev++;
                // A release within TapThreshold with no verb yet is a Swipe if it moved past the
                // swipe threshold, else a Tap if it stayed stationary; e.g. at 0.5 mmPerPixel a
                // 25-pixel quick flick is a Swipe and a 2-pixel one a Tap.
                if(finger.ActiveAge < TapThreshold) {
                    Vector2 disp = finger.PosDisplacement;
                    if(finger.Verb == FingerVerb.None) {
                        if(disp.sqrMagnitude > _swipeThreshold * _swipeThreshold)
                            finger.Verb = FingerVerb.Swipe;
                        else if(finger.Stationary) {
                            finger.Verb = FingerVerb.Tap;
                            finger.TapCount++;
                        }
                    }
                } else {
                    if(finger.Verb == FingerVerb.Dragging)
                        finger.Verb = FingerVerb.DragEnded;
                }
            } else {
                if(finger.WasDown)
                    finger.ActiveAge += dt;
                else
                    finger.ActiveAge += dt * 0.5f;

                // Once outside the stationary radius a finger stays non-stationary until a new
                // start is set; a stationary finger held past LongPressThreshold becomes
                // LongPress, a moving one Dragging.
                if(finger.Stationary) {
                    if(finger.PosDisplacement.sqrMagnitude > _stationaryThreshold * _stationaryThreshold)
                        finger.Stationary = false;
                }

                if(finger.Stationary) {
                    if(finger.ActiveAge > LongPressThreshold)
                        finger.Verb = FingerVerb.LongPress;
                } else
                    finger.Verb = FingerVerb.Dragging;
            }
        }
    }

    void _MergeFinger(int sysID, Vector2 pos, float pressure, bool isDown)
    {
        Finger finger = _FindFinger(sysID);

        if(finger == null) {
            if(!isDown)
                return; // throw it away - might have had down/up on first frame

            // A new contact bumps the revision; a reused finger keeps its TapCount only if under
            // TapThreshold has passed in total, which is how quick repeated taps build a count.
            ++_touchRev;
            finger = _ReuseInactiveFinger(sysID);

            if(finger != null) {
                if(finger.TotalAge > TapThreshold)
                    finger.TapCount = 0; // fall out of sequence
                      
                finger.WasDown = false;
                finger.ActiveAge = 0.0f;
                finger.InactiveAge = 0.0f;
                finger.PressurePrev = 0.0f;
            }else if(finger == null) {
                finger = new Finger();
                finger.sysID = sysID;
            }

            // Start and previous positions equal the first position, so displacement begins at
            // zero.
            finger.Verb = FingerVerb.None;
            finger.PosPrev = pos;
            finger.PosStart = pos;
            finger.Stationary = true;
            _fingers.Add(finger);
        }

        finger.Pos = pos;
        finger.IsDown = isDown;
        finger.Pressure = pressure;
    }

    Finger _FindFinger(int sysID)
    {
        for(int i = _fingers.Count - 1; i >= 0; i--) {
            Finger f = _fingers[i];
            if(f.sysID == sysID)
                return f;
        }
        return null;
    }

    Finger _ReuseInactiveFinger(int sysID)
    {
        for(int i = _inactiveFingers.Count - 1; i >= 0; i--) {
            Finger f = _inactiveFingers[i];
            if(f.sysID == sysID) {
                _inactiveFingers.RemoveAt(i);
                return f;
            }
        }
        return null;
    }
}

/// A 3D ray from screen space to world space, geared for mouse pointer or a finger press
public struct PointerRay
{
    public Vector2      ViewportPos;
    public bool         InsideViewport; 
    public TouchStatus  Status;
    public Ray          Ray;

    public void UpdatePosition(Vector2 vpPt, Camera camera)
    {
        Ray = camera.ViewportPointToRay(vpPt);
        ViewportPos = vpPt;
        // Bounds are inclusive, so a point exactly on an edge counts as inside.
        InsideViewport = vpPt.x >= 0 && vpPt.x <= 1.0f && vpPt.y >= 0 && vpPt.y <= 1.0f;
    }
};

public class Finger 
{
    public int          sysID;

    public Vector2      Pos;
    public Vector2      PosPrev;
    public Vector2      PosStart;
    public FingerVerb   Verb;

    public float        Pressure;
    public float        PressurePrev;
    public int          TapCount;
    public bool         Stationary;

    public bool         WasDown;
    public bool         IsDown;
    public float        ActiveAge;  // continuously increases while is down, and just after up/end
    public float        InactiveAge;

    /// <summary>
    /// Points from the current position back to the start, opposite to the motion; gesture tests
    /// use magnitudes and the dot product of two such vectors, so the shared sign cancels.
    /// </summary>
    public Vector2      PosDisplacement { get { return PosStart - Pos; } }
    public bool         IsUp            { get { return WasDown && !IsDown; } }
    public float        TotalAge        { get { return ActiveAge + InactiveAge; } }
}

public class StickState
{
    public Vector2      Yoke;
    public Vector3      Thrust;
    public float        Dt;
    public bool         ButtonDown;
    public bool         IsKeyboardBusy;
    public bool         IsTouchCaptured;
}

public class TouchState 
{
    /// <summary>
    /// Extra fingers are still tracked but not copied into a dispatch.
    /// </summary>
    private const int       MAX_POINTERS = 5;
    public TouchStatus      Status; 
    public TouchGesture     Gesture;

    public float            mmPerPixel;
    public int              FingerCount;
    public Finger[]         Finger;
    public float            CaptureTimeRemaining;
    public int              Rev; // if new contacts started in rev

    // Independant of number of fingers, this is the average position of them all 
    public Vector2          Center;
    public Vector2          CenterStart;
    public Vector2          CenterUV;
    public Vector2          CenterStartUV;

    // convenience
    public bool             IsLive          { get { return Status >= TouchStatus.Starting && Status <= TouchStatus.Ending; } }
    public Vector2          CenterDisplacement { get { return CenterStart - Center; } }

    public TouchState()
    {
        Finger = new Finger[MAX_POINTERS];
        Clear();
    }

    public void NormalizeToRect(Rect screenRect) 
    {
        float minX = screenRect.x;
        float minY = screenRect.y;
        // Maps pixel centers into the rect's 0..1 space; e.g. a rect at x 100 with width 200 maps
        // center x 200 to 0.5.
        float spanX = 1.0f / (screenRect.xMax - minX);
        float spanY = 1.0f / (screenRect.yMax - minY);

        CenterUV.Set(spanX * (Center.x - minX), spanY * (Center.y - minY));
        CenterStartUV.Set(spanX * (CenterStart.x - minX), spanY * (CenterStart.y - minY));
    }

    public override string ToString()
    {
        return $"TouchState[ Status={Status}, FingerCount={FingerCount}, Rev={Rev} ]";
    }

    public void Clear()
    {
        Rev = 0;
        Status = TouchStatus.Idle;
        Gesture = TouchGesture.Indeterminate;
        FingerCount = 0;
    }
}
} // DrabeTo
