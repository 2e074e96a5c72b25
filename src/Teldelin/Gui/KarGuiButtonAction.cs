/*
 * Lets a dfButton on the same object run one action picked in the inspector. Start hooks
 * HandleClick to the button's Click event. Each click then pops the top GUI screen, pushes
 * _ScreenPrefab, does both, quits to desktop, or logs _Param1.
 */
using UnityEngine;
using K;
using PM2;
using Teldelin.Interactable;
using Teldelin;

namespace Teldelin.Gui
{
public class KarGuiButtonAction : MonoBehaviour
{
  public enum EAction
  {
    PopTop,
    PushScreen,
    PopAndPush,
    QuitToDesktop,
    LogMsg
  }

  public EAction _Action = EAction.PopTop;
  public GameObject _ScreenPrefab = null;
  public string _Param1 = null;

  void Start()
  {
    dfButton b = GetComponent<dfButton>();
    if (b == null){
      Log.Error("KarGuiButtonAction put on [" + gameObject.name + "] that doesn't have a Button component!");
      return;
    }

    b.Click += HandleClick;
  }

  void HandleClick(dfControl control, dfMouseEventArgs mouseEvent)
  {
    switch(_Action){
      case EAction.PopTop:{
        PM2GameController.GetGuiManager().PopTopScreen();
      } break;

      case EAction.PushScreen:{
        // With no prefab assigned, this click does nothing.
        if(_ScreenPrefab){
          PM2GameController.GetGuiManager().PushScreenPrefab(_ScreenPrefab);
        }
      } break;

      case EAction.PopAndPush:{
        // Popping first means the pushed screen takes the old top's place; with no prefab
        // assigned, this case only pops.
        PM2GameController.GetGuiManager().PopTopScreen();
        if(_ScreenPrefab){
          PM2GameController.GetGuiManager().PushScreenPrefab(_ScreenPrefab);
        }
      } break;

      case EAction.QuitToDesktop:{
        PM2GameController.QuitToDesktop();
      } break;

      case EAction.LogMsg:{
        Log.Msg(_Param1);
      } break;
    }

  }
}

} //--
