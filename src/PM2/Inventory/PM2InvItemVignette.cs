/*
 * Shows the item's vignette when a Player-tagged object interacts with it while it lies in the
 * world, then falls through to the normal pickup. GetVigCategory reads the category from the
 * vignette's PM2VignetteObject, or returns null when there is no vignette.
 */
using UnityEngine;
using PM2.Vignette;

namespace PM2.Inventory
{
    public class PM2InvItemVignette : PM2InvItemBase
    {
        [Header("Vignette")]
        public GameObject _Vignette;

        public override void InteractOn(GameObject inInteractor)
        {
            if (!IsInInventory() && _Vignette && inInteractor.tag == "Player")
            {
                PM2SceneLogicMain.Get().ShowVignette(_Vignette);
            }

            base.InteractOn(inInteractor);
        }

        public string GetVigCategory()
        {
            if (_Vignette)
            {
                return _Vignette.GetComponent<PM2VignetteObject>()._Category;
            }

            return null;
        }
    }
}
