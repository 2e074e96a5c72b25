/*
 * Lets input scroll a dfScrollPanel or dfListbox on the same object. Each frame, MoveForward or
 * LookDown moves in the negative direction and MoveBackward or LookUp in the positive one, at
 * INPUT.ControllerScrollSpeed times the engine time delta. With _ChangeIndexInstead set, the list
 * box's selection steps through its items instead.
 */
using UnityEngine;
using K;
using PM2;
using Teldelin.Interactable;
using Teldelin;

namespace Teldelin.Gui
{
public class KarGuiScrollWithController : MonoBehaviour
{
  private dfScrollPanel _Panel = null;
  private dfListbox _ListBox = null;

  public bool _ChangeIndexInstead = false;
  protected float _NextChangeIndexTime = -1;

  void Start()
  {
    _Panel = GetComponent<dfScrollPanel>();
    _ListBox = GetComponent<dfListbox>();

    if (_Panel == null && _ListBox == null){
      Log.Error("KarGuiScrollWithController put on [" + gameObject.name + "] that doesn't have a dfScrollPanel or dfListbox component!");
      return;
    }
  }

  void Update()
  {
    if (_Panel == null && _ListBox == null)
      return;

    float dir = 0f;
    // When both directions are held, forward/down wins.
    if (cInput.GetKey("MoveForward") || cInput.GetKey("LookDown")){
      dir = -1f;
    }
    else if (cInput.GetKey("MoveBackward") || cInput.GetKey("LookUp")) {
      dir = 1f;
    }

    if (dir != 0f){
      if (!_ChangeIndexInstead){

        if (_Panel != null){
          Vector2 v = _Panel.ScrollPosition;
          // Example: the default of 500 at a delta of 0.02 moves 10 units per frame.
          v.y += dir * PM2SceneLogicMain.Get().GetEngineTimeDelta() * Globals.sCfg.GetFloat("INPUT.ControllerScrollSpeed", 500);
          _Panel.ScrollPosition = v;
        }

        if (_ListBox != null){
          float v = _ListBox.ScrollPosition;
          v += dir * PM2SceneLogicMain.Get().GetEngineTimeDelta() * Globals.sCfg.GetFloat("INPUT.ControllerScrollSpeed", 500);
          _ListBox.ScrollPosition = v;
        }
      }
      else{

        // Steps at most once per 0.1 s of real time, which keeps working while the time scale is
        // 0; lists with one item are skipped. The index wraps: with 3 items, 2 + 1 becomes 0 and 0
        // - 1 becomes 2.
        if (_ListBox && (_ListBox.Items.Length > 1) && (Time.realtimeSinceStartup > _NextChangeIndexTime)){
          int index = _ListBox.SelectedIndex;
          index += (dir > 0 ? 1 : -1);
          if (index >= _ListBox.Items.Length)
            index = 0;
          if (index < 0)
            index = _ListBox.Items.Length - 1;

          _ListBox.SelectedIndex = index;

          _NextChangeIndexTime = Time.realtimeSinceStartup + 0.1f;
        }
      }
    }
  }
}

} //--
