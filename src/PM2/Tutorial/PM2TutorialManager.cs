/*
 * Holds at most one active tutorial tag, turns it into localized text from the "tutorial" string
 * table, and clears it either on request or when a game-time deadline passes. SetMsg stores the
 * tag, records it in the scenario data's shown list (which HasShownTag reads back) and sets the
 * deadline; EntityUpdate checks that deadline on every tick. A leading "##" is stripped before
 * table lookups in GetMsgStr and ValidateTag, but the shown list stores and checks the tag exactly
 * as passed.
 */
using UnityEngine;

namespace PM2.Tutorial
{
  public class PM2TutorialManager : PM2EntityBehavior
  {
    protected string _ActiveTutorialTag = string.Empty;
    
    /// <summary>
    /// Zero or negative means no automatic clear; a positive value is an absolute game time.
    /// </summary>
    protected float _ActiveTutorialTagAutoClearTime = -1.0f;

    public string GetActiveTutorialMessage()
    {
      if(!string.IsNullOrEmpty(_ActiveTutorialTag))
      {
        return GetMsgStr(_ActiveTutorialTag);
      }
      return string.Empty;
    }
    /// <summary>
    /// Example: "##Jump" is looked up as "Jump"; if the table lacks it, the error is logged and
    /// "Jump" itself is returned as the text.
    /// </summary>
    public string GetMsgStr(string inTag)
    {
      if(inTag.StartsWith("##"))
      {
        inTag = inTag.Substring(2);
      }

      if(!K.Lang.HasStr("tutorial",inTag,false))
      {
        K.Log.Error("TUTORIAL: Underfined Tutorial Message Tag: " + inTag);
        return inTag;
      }
      
      string str = K.Lang.GetStr ("tutorial", inTag); 
      str = PM2GameController.Get().LocalizeTags(str, string.Empty);
      return str;
    }

    public bool ValidateTag(string inTag)
    {
      if(inTag.StartsWith("##"))
      {
        inTag = inTag.Substring(2);
      }

      return K.Lang.HasStr("tutorial",inTag,false);
    }

    public bool HasShownTag(string inTag)
    {
      return PM2GameController.GetScenarioData()._TutorialMessagesShown.Contains(inTag);
    }

    public void SetMsg( string inTag, float inClearAfter = -1)
    {

      if(!K.Globals.sCfg.GetBool("GAME.EnableTutorialTips",true))
      {
        return;
      }

       // Stored before validation, so an undefined tag still becomes active and GetMsgStr later
       // returns the bare tag.
       _ActiveTutorialTag = inTag;
      
      if(!ValidateTag(_ActiveTutorialTag))
      {
        K.Log.Error("PM2TutorialManager trying to set undefined tutorial Message: [" + inTag+"]");
      }

      //add the tag to the shown tags list
      if(!PM2GameController.GetScenarioData()._TutorialMessagesShown.Contains(inTag))
      {
        PM2GameController.GetScenarioData()._TutorialMessagesShown.Add(inTag);
      }

      // Example: inClearAfter 5 at game time 100 gives a deadline of 105; the default -1 is kept
      // as is, which EntityUpdate treats as no deadline.
      if(inClearAfter <= 0)
      {
        _ActiveTutorialTagAutoClearTime = inClearAfter;
      }
      else
      {
        _ActiveTutorialTagAutoClearTime = PM2SceneLogicMain.Get( true ).GetGameTime() + inClearAfter;
      }
    }
    public void ClearMsg( string inTag )
    {
      // Clears only if this tag is still the active one, so leaving an area does not remove a
      // message that another caller set afterwards.
      if(_ActiveTutorialTag == inTag)
      {
        _ActiveTutorialTag = string.Empty;
      }
    }

    protected override void EntityUpdate()
    {
      // The deadline must be strictly passed; resetting it to -1 stops the check from firing
      // again.
      if(_ActiveTutorialTagAutoClearTime > 0 && PM2SceneLogicMain.Get( true ).GetGameTime() > _ActiveTutorialTagAutoClearTime)
      {
        _ActiveTutorialTag = string.Empty;
        _ActiveTutorialTagAutoClearTime = -1;
      }


    }
  }
}
