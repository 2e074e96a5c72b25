/*
 * Endgame screen logic that adds nothing to its base screen logic.
 */
using UnityEngine;


namespace Teldelin.Gui {
	public class KarGuiScreenLogicEndgame : K.Gui.KGuiScreenLogic{
		public KarGuiScreenLogicEndgame(){}
	}
}
