/*
 * Interaction handler that toggles a sibling jukebox's pause, keeps a sibling animator running
 * only while music plays, plays an optional toggle sound, and reports handled even without a
 * jukebox.
 */
using UnityEngine;

using PM2;
using PM2.Audio;
using PM2.Inventory;

namespace PM2.Interactable
{
	public class PM2InteractableJukebox : PM2InteractableBase 
	{
		public AudioClip	_SfxToggle;

		public override bool HandleInteractedWith(GameObject inInteractor, PM2InvItemBase inTool)
		{
			Animator animator = GetComponent<Animator>();
			PM2EntityJukebox jukebox = GetComponent<PM2EntityJukebox>();
			if (jukebox)
			{
				jukebox.TogglePause();
				if (animator)
				{
					animator.enabled = !jukebox.IsPaused();
				}
				if (_SfxToggle)
				{
					EntityPlaySFX(_SfxToggle);
				}
			}

			return true;
		}
	}
}
