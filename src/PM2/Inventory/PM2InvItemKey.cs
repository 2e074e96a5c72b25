/*
 * Marks an inventory item as a key, adding nothing to the base item.
 */
using UnityEngine;


namespace PM2.Inventory
{
    public class PM2InvItemKey : PM2InvItemBase
    {
        
    }
}
