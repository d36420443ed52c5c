/*
 * Bundles a layer number, an index and a hop flag into one object, set once by its constructor.
 */
namespace SoldaTo.Classes
{
    public class LayerInfo
    {
        public int Layer;
        public int LayerIndex;
        public bool LayerHopToggle;
        public LayerInfo(int layer, int layerIndex, bool layerHopToggle)
        {
            Layer = layer;
            LayerIndex = layerIndex;
            LayerHopToggle = layerHopToggle;
        }
    }
}
