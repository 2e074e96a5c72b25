using UnityEngine;

namespace PM2.Interactable
{
	// Something the player can interact with, by hand or with a tool.
	public class PM2InteractableBase : PM2EntityBehavior
	{
		// True when the interaction was handled.
		public virtual bool HandleInteractedWith(GameObject inInteractor, PM2.Inventory.PM2InvItemBase inTool)
		{
			return false;
		}
	}
}
