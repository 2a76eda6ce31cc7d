using UnityEngine;
using Plan;

namespace SpaceTestScene
{
    /// <summary>
    /// Puts a space's view into a panel as opening a space channel does, without a repo, so that its viewport
    /// (container, camera, grid and navigation) can be driven on its own.
    /// </summary>
    public class SpaceTest : MonoBehaviour
    {
        public DockPanel _Panel;
        public DockTab _Tab;
        public string _Grid = "Base2Quads";

        void Start()
        {
            ChAdapterInfo info = AppSession.CARegistry.GetAdapterForChTypeID("plan/ch/space");
            var space = (CASpace)info.InstantiateCA(null);
            space.ChAdapterInfo = info;   // InstantiateCA leaves it unset
            _Panel.Tab = _Tab;
            _Panel.Content = space;
            space.Container.Realloc(new CordSpaceInfo { MinY = -1000, MaxY = +5000 });   // as CASpace.OnChannelStart
            space.OnChAttribChanged(ChRoot.kChAttrib_Grid, _Grid);
        }
    }
}
