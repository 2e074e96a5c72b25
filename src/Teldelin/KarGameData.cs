/*
 * Declares a serializable component that stores achievement state for saving.
 */
using UnityEngine;
using K;
namespace Teldelin
{
	[System.Serializable]
	[SerializeAll]
	public class KarGameData : MonoBehaviour {

		public KarAchievementController.CState	_TeldelinAchievementState;

	};

}
