/*
 * Hosts a 3D space view for a channel. When added to a panel, it obtains a container from the
 * container manager, routes viewport scrolling to the camera control, takes the container's root
 * node space and renders the container to a texture. On channel start it sets the container's
 * vertical range and syncs nodes under "global-nodes/"; on closing it releases the container and
 * cancels that sync. Channel attributes set the skybox, grid, camera options, move speed and the
 * initial camera state. The settings menu writes these same keys to the channel root.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Plan;
using Plan.Cmdr;
using Plan.Common;
using DrabeTo;
using DrabeTo.Crates;
using DrabeTo.Repo;


namespace Plan
{
    public class CASpace : ChAdapter
    {
        Container           _container;

        public CamControl   CamControl;
        public ViewportRect Viewport;
        public InputRect    ViewportInput;

        public NodeSpace    NodeSpace;
        public Image        CenterReticle;

        /// <summary>
        /// Set on each channel start, so only the first "cam-state" attribute that arrives
        /// afterwards is applied.
        /// </summary>
        bool                _awaitingCamState;
        public const string kGlobalNodePath = "global-nodes/";
        
        public Container Container {
            get { return _container; }
        }
        
        public override void OnAddedToPanel ()
        {
            base.OnAddedToPanel();

            _container = ContainerMgr.Instance.InstantiateContainer();
            ViewportInput.OnScrollTarget = CamControl.OnScroll;
            this.NodeSpace = _container.RootNodeSpace;
            _container.BindToSpace(this);
            _container.Status = ContainerStatus.RenderToTex;
        }
        public override void OnChannelStart ()
        {
            base.OnChannelStart();
            _awaitingCamState = true;
            // Gives the container's space a vertical range of -1000 to 5000 before node sync
            // begins.
            _container.Realloc(new CordSpaceInfo { MinY= -1000, MaxY= +5000 });
            NodeSpace.StartSync(ChRoot, kGlobalNodePath);
        }
        protected override void OnChannelClosing ()
        {
            // The container is released once and cleared, and the NodeSpace sync is cancelled
            // either way.
            if (_container != null) {
                _container.ReleaseSpace();
                _container = null;
            }
            NodeSpace.CancelSync();
            base.OnChannelClosing();
        }
        public override void OnChAttribChanged (string attrib, string value)
        {
            // Each attribute is handled by name, and every one is passed on to the base class
            // afterwards.
            if (attrib == "skybox") { 
                CrateDepot.Instance.LoadAndApplySkybox(value, Container.Camera);
            }
            else if (attrib == "grid") {
                _container.ResetGrid(value);
            }
            else if (attrib == "cam-hide-alt") {
                // A true value sets the hide-altitude flag; anything else clears all options.
                CamControlOpts opts = Parse.Bool(value) ? CamControlOpts.HideAltitudeUnits : 0;
                CamControl.SetOpts(opts);
            }
            else if (attrib == "cam-move-speed") {
                // Parsing with the invariant culture reads "1.5" the same under any locale. Text
                // that does not parse leaves the speed as it was.
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float moveSpeed))
                    _container.NavTracker.MoveSpeed = moveSpeed;
            }
            else if (attrib == "cam-state" && _awaitingCamState) {
                _awaitingCamState = false;
                CamControl.ImportCameraState(value, false);
            }
            base.OnChAttribChanged(attrib, value);
        }
        protected override void buildChRootMenu (CmdrRoot root)
        {
            base.buildChRootMenu(root);
            root.AddMenu("Space Settings", "plan/ch/space", (ref CmdrEvent evt) => {
                CmdrItem settingsMenu = evt.Item;
                
                settingsMenu.AddMenu("Skybox", "sys/skybox", (ref CmdrEvent browserRegen) =>
                {
                    CmdrItem skyboxMenu = browserRegen.Item;
                    var assetFilter = new AssetFilter();  {{
                        assetFilter.DefaultAssetIconURI = "sys/skybox";
                        assetFilter.RequireFlags = AssetFlags.IsSkybox;
                        // The chosen skybox's URI is stored as the channel's "skybox" attribute
                        // instead of being applied here.
                        assetFilter.OnAssetSelected = (asset) => {
                            _chRoot.PutStr("skybox", asset.AssetURI);
                        };
                    }}
                    assetFilter.SelectAsset(skyboxMenu);
                });
                settingsMenu.Store = _chRoot;
                settingsMenu.AddItems("menus/space_settings");

                // The toggle and the text field are bound to the "cam-hide-alt" and
                // "cam-move-speed" keys on the channel root, the same keys that OnChAttribChanged
                // handles.
                CmdrToggle.AddToMenu(settingsMenu, "Hide Altitude Units", "cam-hide-alt", _chRoot).IconID = "sys/setting";
                CmdrTextEdit.AddToMenu(settingsMenu, "Camera Move Speed", "cam-move-speed", _chRoot).IconID = "sys/setting";

                settingsMenu.AddItem("Store Camera State", "button/enter", CellTypeID.ButtonCell).BindInvoke((ref CmdrEvent storeEvt) => {
                    string camState = CamControl.Delegate.ExportCameraState();
                    _chRoot.PutStr("cam-state", camState);
                }, 0);
                    
                // Recall reads the stored state and imports it with animation, unlike the import
                // at channel start.
                settingsMenu.AddItem("Recall Camera State", "button/enter", CellTypeID.ButtonCell).BindInvoke((ref CmdrEvent storeEvt) => {
                    string camState = _chRoot.GetStr("cam-state");
                    CamControl.ImportCameraState(camState, true);
                }, 0);
            });
        }
        public override void ApplyUITheme ()
        {
            base.ApplyUITheme();
            string centerReticleURI = DrabeTo.App.Settings.GetStr("user/client/ui/reticle.center");
            // An empty reticle setting hides the center reticle.
            if (string.IsNullOrEmpty(centerReticleURI))
                CenterReticle.gameObject.SetActive(false);
            else
                UITheme.Instance.ApplySprite(centerReticleURI, CenterReticle, 0f, true);
        }
        public override void OnTakeFocus ()
        {
            // While this view has focus, stick input goes to the container's nav tracker.
            InputPad.Instance.StickFocus = _container.NavTracker.OnStickUpdate;
        }
    }
}
