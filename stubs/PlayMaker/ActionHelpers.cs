// Stand-in for PlayMaker's ActionHelpers (PlayMaker is absent): helpers the actions call.
namespace HutongGames.PlayMaker
{
    public static class ActionHelpers
    {
        /// <summary>The layer mask with the given layers set (all other layers when invert); no layers at all means every layer, as in PlayMaker.</summary>
        public static int LayerArrayToLayerMask(FsmInt[] layers, bool invert)
        {
            int mask = 0;
            if (layers != null)
            {
                foreach (FsmInt layer in layers)
                {
                    if (layer != null && !layer.IsNone && layer.Value >= 0 && layer.Value < 32)
                    {
                        mask |= 1 << layer.Value;
                    }
                }
            }
            mask = invert ? ~mask : mask;
            return mask == 0 ? -1 : mask;
        }
    }
}
