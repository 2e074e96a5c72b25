/*
 * Inventory item that adds only a noise level multiplier, defaulting to 1.
 */
using UnityEngine;


namespace PM2.Inventory
{
    public class PM2InvItemStatModifier : PM2InvItemBase
    {
        public float _NoiseLevelMul = 1f;
    }
}
