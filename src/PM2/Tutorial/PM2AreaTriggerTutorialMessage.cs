using UnityEngine;

namespace PM2.Tutorial
{
  /// <summary>
  /// Shows a vignette if one is set, otherwise a tutorial tip, when the player enters.
  /// </summary>
  public class PM2AreaTriggerTutorialMessage : AreaTrigger.PM2AreaPlayerTrigger {

    public string _TutorialMsgTag;

    public GameObject _TutorialVignette;
    public bool _ShowOnlyOnce = false;
    
    /// <summary>
    /// When true, the tip stays until exit, and _DisplayDuration and _ShowOnlyOnce do not apply to
    /// it. When false, the tip clears after _DisplayDuration seconds.
    /// </summary>
    public bool _DisplayWhileInArea = true;
    public float _DisplayDuration = 5.0f;

    protected override void EntityStart()
    {
      base.EntityStart();

      // Checked at start so a bad tag is logged once, not on every entry.
      if (!PM2SceneLogicMain.Get().GetTutorialManager().ValidateTag(_TutorialMsgTag))
      {
        K.Log.Error("PM2AreaTriggerTutorialMessage ["+ gameObject.name +"] has undefined tutorial message: " + _TutorialMsgTag );
      }
    }

    protected override void HandlePlayerEntered()
    {
      if(_TutorialVignette)
      {
        //Show the vignette unless it is limited to once and has already been viewed
        if(!_ShowOnlyOnce ||
          !PM2SceneLogicMain.Get().HasPlayerViewedVignette(_TutorialVignette.name))
        {
          PM2SceneLogicMain.Get().ShowVignette( _TutorialVignette );  
        }

      }
      else
      {
        if(_DisplayWhileInArea )
        {
          PM2SceneLogicMain.Get().GetTutorialManager().SetMsg(_TutorialMsgTag);
        }
        else
        {
          if(!_ShowOnlyOnce || 
            !PM2SceneLogicMain.Get().GetTutorialManager().HasShownTag(_TutorialMsgTag))
          {
            PM2SceneLogicMain.Get().GetTutorialManager().SetMsg(_TutorialMsgTag, _DisplayDuration);
          }
        }
      }
    }

    protected override void HandlePlayerExited()
    {
      // Vignettes are left open on exit.
      if(_TutorialVignette)
      {
        return;
      }

      // if we only want to show the tutorial tip while the player is in the area, 
      // clear the tutorial tip message as the player comes out of the area
      // if we set it to clear itself, the rest of the display_duration timer is ignored on player exit trigger 
      if(_DisplayWhileInArea)
      { 
        PM2SceneLogicMain.Get().GetTutorialManager().ClearMsg(_TutorialMsgTag);
      }
    }
  }
}
