/*
 * Adds a shared top navigation menu to a GUI screen on Start. It instantiates _MenuPrefab into the
 * screen's dfGUIManager, localizes it, binds its sound effects, sends it behind the screen's other
 * controls and focuses the button named _CurrentButtonName. It does nothing unless the object has
 * both KGuiScreenLogic and dfGUIManager.
 */
using UnityEngine;
using K;
using K.Gui;
using PM2;
using Teldelin.Interactable;
using Teldelin;

namespace Teldelin.Gui
{
public class KarGuiTopNavAdder : MonoBehaviour
{
  public GameObject _MenuPrefab = null;
  public string _CurrentButtonName = null;
  
  void Start()
  {
    if (_MenuPrefab == null)
      return;

    KGuiScreenLogic screenLogic = GetComponent<KGuiScreenLogic>();
    if (screenLogic == null)
      return;

    dfGUIManager gui = GetComponent<dfGUIManager>();
    if (gui == null)
      return;

    dfControl panel = gui.AddPrefab(_MenuPrefab);

    KGuiScreenLogic.LocalizeControlsRecursive(panel.gameObject, screenLogic._LocalizationChangesFont);
    PM2GameController.GetGuiManager().BindSfxRecursive(panel.gameObject);

    panel.SendToBack();

    GameObject currentButton = Unity.FindGameObjectChildRecursive(panel.gameObject, _CurrentButtonName);
    if (currentButton){
      dfButton asButton = currentButton.GetComponent<dfButton>();
      if (asButton){
        asButton.Focus();
      }
    }
  }
}

} //--
