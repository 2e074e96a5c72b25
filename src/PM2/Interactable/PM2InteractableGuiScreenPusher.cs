/*
 * Opens a GUI screen from a prefab when interacted with, using the GUI manager's delayed push, and
 * can destroy its own game object afterward. A missing prefab is only logged, and the interaction
 * still counts as handled.
 */
using UnityEngine;


using PM2.Audio;
using PM2.Vignette;
using PM2.Inventory;

namespace PM2.Interactable
{
    public class PM2InteractableGuiScreenPusher : PM2InteractableBase
    {
        public GameObject _ScreenPrefab;
        public bool _OnInteractDestroySelf;

        public override bool HandleInteractedWith(GameObject inInteractor, PM2InvItemBase inTool)
        {
            if (_ScreenPrefab)
            {
                PM2GameController.GetGuiManager().PushScreenPrefab_Delayed(_ScreenPrefab);
            }
            else
                K.Log.Error("PM2InteractableGuiScreenPusher[" + this.gameObject.name + "]: No Screen prefab set!");

            if (_OnInteractDestroySelf)
                GameObject.Destroy(gameObject);

            return true;
        }
    }
}
