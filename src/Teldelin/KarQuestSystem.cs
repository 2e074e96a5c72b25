/*
 * Declares the game's quest system, adding nothing beyond the base behaviour.
 */
using UnityEngine;

using PM2.Quest;

namespace Teldelin
{
	public class KarQuestSystem : PM2QuestSystem
	{
		public KarQuestSystem() : base()
		{

		}

		public override void Update ()
		{
			base.Update ();
		}
	}
}
