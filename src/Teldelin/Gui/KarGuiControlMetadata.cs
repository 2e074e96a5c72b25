/*
 * Attaches inspector-set data to a GUI control: one GameObject reference plus a CIStrStrMap.
 */
using UnityEngine;
using K;
using PM2;
using Teldelin.Interactable;
using Teldelin;

namespace Teldelin.Gui
{
public class KarGuiControlMetadata : MonoBehaviour
{
  public GameObject _DataGameObject1 = null;
  public CIStrStrMap _Data = new CIStrStrMap();
}

} //--
