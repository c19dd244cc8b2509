/*
 * Bundles four flags for whether the camera updates and whether data is loaded, updated and drawn,
 * set by the constructor in that order.
 */
namespace bridaNo
{
    public struct EngineState
    {
        public bool updateCamera;
        public bool loadData;
        public bool updateData;
        public bool drawData;

        public EngineState(bool _updateCamera, bool _loadData, bool _updateData, bool _drawData)
        {
            this.updateCamera = _updateCamera;
            this.loadData = _loadData;
            this.updateData = _updateData;
            this.drawData = _drawData;

        }
    }
}
