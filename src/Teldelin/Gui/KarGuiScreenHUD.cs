/*
 * Drives the in-game HUD screen. Awake caches its child controls by name and subscribes to
 * achievement unlocks, and HandlePushedOnStack fetches the player's spotter tracker and resets the
 * icon fades. Each frame, UpdateGuiScreen reads scene state from PM2SceneLogicMain to pick and
 * cross-fade a crosshair and to fade the trespass, spotted, chased, tutorial and achievement
 * elements. It also swaps overlays during guard alerts and rebuilds the notification,
 * equipped-item, FPS and dev-log text. Most fades step by an amount scaled by _IconFadeSpeed, so
 * higher values mean faster transitions.
 */
using UnityEngine;
using K;
using K.Gui;
using PM2;
using PM2.Inventory;
using PM2.Interactable;
using PM2.Char;
using System.Collections.Generic;
using K.Achievements;
using Teldelin.Interactable;

namespace Teldelin.Gui
{
public class KarGuiScreenHUD : KGuiScreenLogic
{
  //...PUBLIC
  public string _ActivePlayerNotifications = string.Empty;

  public bool _ShouldShowSpottedIcon = false;
  public string _ActiveConsoleLogMessages = string.Empty;

  public string _CurrentGameFPS = string.Empty;
  /// <summary>
  /// Fade rate per second for icons, tutorial text, the achievement panel and overlays; at 1, a
  /// linearly stepped icon such as the spotted icon goes from 0 to 1 in one second.
  /// </summary>
  public float _IconFadeSpeed = 1.0f;

  /// <summary>
  /// Overwritten in Awake with the chase overlay's own opacity, which then serves as its fade-in
  /// target.
  /// </summary>
  public float _ChaseOverlayOpacity = 0.6f;

  public float _TrespassIconOpacity = 0f;
  public float _SpottedIconOpacity = 0f;
  public float _ChasedIconOpacity = 0f;
  public float _TutorialMessageOpacity = 0f;
  
  /// <summary>
  /// Target opacity the normal overlay returns to when no guard is alert; captured from the sprite
  /// in Awake.
  /// </summary>
  protected float _OverlayOpacity = 1f;

  public bool _ShouldShowTresspassIcon = false;

  /// <summary>
  /// Last tutorial message seen; it is compared each frame so the label text is only replaced when
  /// the message changes.
  /// </summary>
  protected string _TutorialMessage = null;
  private dfLabel _lblTutorialMessage = null;
  private dfLabel _lblEquippedItem = null;

  private dfGUIManager _GuiManager = null;

  private dfTextureSprite _sprOverlay = null;
  private dfTextureSprite _sprOverlayChase = null;

  private dfPanel _pnlCrosshairs = null;
  private dfSprite _crosshairNormal = null;
  private dfSprite _crosshairInteract = null;
  private dfSprite _crosshairView = null;
  private dfSprite _crosshairTake = null;
  private dfSprite _crosshairTalk = null;

  protected PM2CharPlayerSpotterTracker _PlayerSpotterTracker = null;

  private CAchievement _CurrentAchievement = null;
  private dfPanel _pnlAchievements = null;
  private dfLabel _lblAchievementName = null;
  private dfTextureSprite _texAchievementIcon = null;
  /// <summary>
  /// Game time at which the shown achievement is cleared; -1 means no hide is pending.
  /// </summary>
  private float _HideCurrentAchievementAtTime = -1;

  private enum ECrosshair
  {
    ENormal,
    EInteract,
    EView,
    ETake,
    ETalk,
  }

  // Use this for initialization
  public override void Awake()
  {
    base.Awake();

    _ActiveConsoleLogMessages = string.Empty;

    _TrespassIconOpacity = 0;
    _SpottedIconOpacity = 0;
    _TutorialMessageOpacity = 0;

    _GuiManager = GetComponent<dfGUIManager>();

    _lblTutorialMessage = Unity.FindGameObjectChildRecursive(gameObject, "lblTutorialMessage").GetComponent<dfLabel>();
    // Starts hidden; UpdateGuiScreen fades it in only while a tutorial message is active.
    _lblTutorialMessage.Opacity = 0.0f;
    
    _lblEquippedItem = Unity.FindGameObjectChildRecursive(gameObject, "lblEquippedItem").GetComponent<dfLabel>();

    _lblTutorialMessage.Text = string.Empty;

    
    _sprOverlay = Unity.FindGameObjectChildRecursive(gameObject, "sprOverlay").GetComponent<dfTextureSprite>();
    _OverlayOpacity = _sprOverlay.Opacity;

    _sprOverlayChase = Unity.FindGameObjectChildRecursive(gameObject, "sprOverlayChase").GetComponent<dfTextureSprite>();
    _ChaseOverlayOpacity = _sprOverlayChase.Opacity;

    _pnlCrosshairs = Unity.FindGameObjectChildRecursive(gameObject, "pnlCrosshairs").GetComponent<dfPanel>();
    _crosshairNormal = Unity.FindGameObjectChildRecursive(_pnlCrosshairs.gameObject, "normal").GetComponent<dfSprite>();
    _crosshairInteract = Unity.FindGameObjectChildRecursive(_pnlCrosshairs.gameObject, "interact").GetComponent<dfSprite>();
    _crosshairView = Unity.FindGameObjectChildRecursive(_pnlCrosshairs.gameObject, "view").GetComponent<dfSprite>();
    _crosshairTake = Unity.FindGameObjectChildRecursive(_pnlCrosshairs.gameObject, "take").GetComponent<dfSprite>();
    _crosshairTalk = Unity.FindGameObjectChildRecursive(_pnlCrosshairs.gameObject, "talk").GetComponent<dfSprite>();

    // All crosshair sprites stay active and are switched purely by opacity so they can cross-fade;
    // only the normal one starts visible.
    _crosshairNormal.gameObject.SetActive(true);
    _crosshairNormal.Opacity = 1.0f;

    _crosshairInteract.gameObject.SetActive(true);
    _crosshairInteract.Opacity = 0f;
    
    _crosshairView.gameObject.SetActive(true);
    _crosshairView.Opacity = 0f;
    
    _crosshairTake.gameObject.SetActive(true);
    _crosshairTake.Opacity = 0f;
    
    _crosshairTalk.gameObject.SetActive(true);
    _crosshairTalk.Opacity = 0f;

    _pnlAchievements = Unity.GetChildComponentRecursive<dfPanel>(gameObject, "pnlAchievement");
    _lblAchievementName = Unity.GetChildComponentRecursive<dfLabel>(gameObject, "lblAchievementName");
    _texAchievementIcon = Unity.GetChildComponentRecursive<dfTextureSprite>(gameObject, "texAchievementIcon");
    // The unlock handler is attached only when both the panel and the achievement system exist, so
    // without them the panel is never shown.
    if (_pnlAchievements && KarGameController.GetAchievements()){
      KarGameController.GetAchievements().HandleAchievementUnlocked += HandleHandleAchievementUnlocked;
      _pnlAchievements.Opacity = 0f;
    }

    GameObject lblDemo = Unity.FindGameObjectChildRecursive(gameObject, "lblDemo");
    if (lblDemo){
      // The demo label is visible only in demo builds.
      lblDemo.gameObject.SetActive(PM2GameController.Get().IsDemoBuild());
    }
  }

  private void HandleHandleAchievementUnlocked(CAchievement inAchievement)
  {
    if (_pnlAchievements == null)
      return;
    
    // Players can turn these notifications off with ACHIEVEMENTS.ShowUnlockedNotifications; the
    // setting is checked on each unlock.
    if (!Globals.sCfg.GetBool("ACHIEVEMENTS.ShowUnlockedNotifications", true))
      return;
    
    _CurrentAchievement = inAchievement;
    _pnlAchievements.IsVisible = true;

    if (_lblAchievementName){
      _lblAchievementName.Text = _CurrentAchievement.GetTitleLocalized();
    }

    if (_texAchievementIcon){
      _texAchievementIcon.Texture = _CurrentAchievement.GetCurrentIcon();
    }
    
    
    _CurrentAchievement = inAchievement;
    // A later unlock replaces the shown one and restarts the timer. Example: a game time of 120
    // with the default 5 s gives a hide time of 125.
    _HideCurrentAchievementAtTime = PM2SceneLogicMain.Get().GetGameTime() + Globals.sCfg.GetFloat("HUD.AchievementShowTime", 5f);
  }

  public override void HandlePushedOnStack()
  {
    base.HandlePushedOnStack();

    // Fetched on each push rather than in Awake; if it is missing, the spotted icon is never
    // updated.
    _PlayerSpotterTracker = PM2SceneLogicMain.GetPlayerGO().GetComponent<PM2CharPlayerSpotterTracker>();

    if (_PlayerSpotterTracker == null){
      Log.Msg("KarGuiScreenHUD: Player doesn't have a PM2CharPlayerSpotterTracker, wont be able to properly update HUD!");
    }
    
    // Resetting here stops the icons from showing a fade left over from before the screen was last
    // pushed.
    _TrespassIconOpacity = 0;
    _SpottedIconOpacity = 0;
    _ChasedIconOpacity = 0;
  }

  // Update is called once per frame
  public override void UpdateGuiScreen()
  {
    base.UpdateGuiScreen();

    if (!PM2SceneLogicMain.Exists())
      return;

    float deltaTime = PM2SceneLogicMain.Get().GetGameTimeDelta();
    
    // With the HUD turned off, the whole GUI manager is disabled and the rest of the update is
    // skipped, so every fade value freezes until the HUD is turned back on.
    if (!Globals.sCfg.GetBool("GAME.ShowHud", true)){
      _GuiManager.enabled = false;
      return;
    }
    else{
      if (!_GuiManager.enabled){
        _GuiManager.enabled = true;
      }
    }

    //...Determine crosshair
    GameObject interactGO = PM2SceneLogicMain.Get().GetPlayerInteractObject();
    ECrosshair ch = ECrosshair.ENormal;
    // Checks run in order and each match overrides the one before, so talk beats take, which beats
    // view and interact. Example: a takeable item that also has PM2InteractableBase shows the take
    // crosshair.
    if (interactGO != null){
      
      if (interactGO.GetComponent<PM2InteractableBase>() != null){
        ch = ECrosshair.EInteract;
      }

      PM2InvItemBase asItem = interactGO.GetComponent<PM2InvItemBase>();
      if (asItem){
        if (asItem is PM2InvItemVignette){
          ch = ECrosshair.EView;
        }
        else if (asItem._CanBeTaken){
          ch = ECrosshair.ETake;
        }
      }

      if (interactGO.GetComponent<KarInteractableGizmoGiverLogic>() != null || interactGO.GetComponent<KarInteractableLootLogic>() != null){
        ch = ECrosshair.ETake;
      }

      PM2CharProfile profile = interactGO.GetComponent<PM2CharProfile>();
      if (profile && profile.GetConversation() != null){
        ch = ECrosshair.ETalk;
      }
    }

    // Each crosshair steps toward 1 if chosen and toward 0 otherwise. Example: a delta of 0.016
    // with the default speed of 3 gives 0.048 per frame, so a full swap takes about a third of a
    // second.
    float pcSpeed = deltaTime * Globals.sCfg.GetFloat("GUI.CrosshairChangeSpeed", 3f);
    _crosshairNormal.Opacity  += ((ch == ECrosshair.ENormal) ? (pcSpeed) : (-pcSpeed));
    _crosshairInteract.Opacity += ((ch == ECrosshair.EInteract) ? (pcSpeed) : (-pcSpeed));
    _crosshairView.Opacity  += ((ch == ECrosshair.EView) ? (pcSpeed) : (-pcSpeed));
    _crosshairTake.Opacity  += ((ch == ECrosshair.ETake) ? (pcSpeed) : (-pcSpeed));
    _crosshairTalk.Opacity  += ((ch == ECrosshair.ETalk) ? (pcSpeed) : (-pcSpeed));

    if (_PlayerSpotterTracker){

      // Update spotted icon state
      // Lerp to correct state
      if (_PlayerSpotterTracker.HasAnyIllicitSpotters()){
        // Uses Time.deltaTime rather than the scene's game delta, as do the trespass, tutorial and
        // achievement fades below.
        _SpottedIconOpacity += Time.deltaTime * _IconFadeSpeed;
      }
      else{
        _SpottedIconOpacity -= Time.deltaTime * _IconFadeSpeed;
      }
    
      // Clamped so the value never overshoots and reverses direction immediately when the spotters
      // change.
      _SpottedIconOpacity = Mathf.Clamp01(_SpottedIconOpacity);
    }

    // Update trespass icon state
    if (PM2SceneLogicMain.GetIllicit().IsPlayerInTrespassingZone()){
      _TrespassIconOpacity += Time.deltaTime * _IconFadeSpeed;
    }
    else{
      _TrespassIconOpacity -= Time.deltaTime * _IconFadeSpeed;
    }
    
    _TrespassIconOpacity = Mathf.Clamp01(_TrespassIconOpacity);

    // Update player notifications
    _ActivePlayerNotifications = string.Empty;
    // Rebuilt from scratch every frame, with one line per notification and the money symbol
    // swapped in.
    if (PM2SceneLogicMain.Get()){
      List<PM2SceneLogicMain.CPlayerNotification> notifications = PM2SceneLogicMain.Get().GetPlayerNotifications();
      foreach(PM2SceneLogicMain.CPlayerNotification notification in notifications){
        _ActivePlayerNotifications += KarGameController.SwapMoneySymbol(notification._Msg, false) + "\n";
      }
    }

    // Do tutorial message
    if (_lblTutorialMessage && PM2SceneLogicMain.Get().GetTutorialManager()){
      string msg = PM2SceneLogicMain.Get().GetTutorialManager().GetActiveTutorialMessage();
      if (msg != _TutorialMessage){
        _TutorialMessage = msg;

        // The text is only replaced by a non-empty message, so when the message clears, the old
        // text stays in place while the label fades out.
        if (!string.IsNullOrEmpty(_TutorialMessage)){
          _lblTutorialMessage.Text = _TutorialMessage;
        }
      }

      // Steps up while a message is active and down otherwise, at _IconFadeSpeed per second.
      _lblTutorialMessage.Opacity += (( (!string.IsNullOrEmpty(_TutorialMessage) ) ? 1 : -1) * Time.deltaTime * _IconFadeSpeed);
    }

    if (_pnlAchievements){
      if (_CurrentAchievement != null){
        _pnlAchievements.Opacity += Time.deltaTime * _IconFadeSpeed;

        // Once game time reaches the hide time, the achievement is cleared, and from the next
        // frame on the panel fades out.
        if (_HideCurrentAchievementAtTime >= 0 && PM2SceneLogicMain.Get().GetGameTime() >= _HideCurrentAchievementAtTime){
          _CurrentAchievement = null;
          _HideCurrentAchievementAtTime = -1;
        }
      }
      else{
        _pnlAchievements.Opacity -= Time.deltaTime * _IconFadeSpeed;
      }
    }

    // Update equipped item label
    string str = string.Empty;
    if (PM2SceneLogicMain.GetPlayerGO()){
      PM2InventoryHandler ih = PM2SceneLogicMain.GetPlayerGO().GetComponent<PM2InventoryHandler>();
      if (ih && ih.GetEquippedItem() != null){
        // Stays empty when there is no player, no inventory handler or nothing equipped, which
        // clears the label.
        str = Lang.GetStr("gui", "equipped_item", new string[] {ih.GetEquippedItem()._ItemName.ToString()});
      }
    }

    _lblEquippedItem.Text = str;

    //...Overlay
    if (Globals.sCfg.GetBool("GAME.HudShowOverlay", true)){
        _sprOverlay.IsVisible = true;
    }
    else{
        _sprOverlay.IsVisible = false;
    }
    
    //...Chase overlay
    bool isChasing = PM2SceneLogicMain.Get().IsAnyGuardChasing();
    bool isInvestigating = PM2SceneLogicMain.Get().IsAnyGuardInvestigating();
    // Any guard alert, whether a chase or an investigation, swaps the normal overlay for the chase
    // overlay; each fades toward the target opacity captured in Awake.
    if (isChasing || isInvestigating){
      _sprOverlayChase.Opacity = Math.SpeedLerp(_sprOverlayChase.Opacity, _ChaseOverlayOpacity, _IconFadeSpeed, deltaTime);
      _sprOverlay.Opacity = Math.SpeedLerp(_sprOverlay.Opacity, 0f, _IconFadeSpeed, deltaTime);
    }
    else{
      _sprOverlayChase.Opacity = Math.SpeedLerp(_sprOverlayChase.Opacity, 0f, _IconFadeSpeed, deltaTime);
      _sprOverlay.Opacity = Math.SpeedLerp(_sprOverlay.Opacity, _OverlayOpacity, _IconFadeSpeed, deltaTime);
    }

    // Unlike the overlays, the chased icon responds only to chases, not to investigations.
    _ChasedIconOpacity = Math.SpeedLerp(_ChasedIconOpacity, isChasing ? 1 : 0, _IconFadeSpeed, deltaTime);

    //...Do debug stuff
    _CurrentGameFPS = string.Empty;
    if (Globals.sCfg.GetBool("DEBUG.HUDShowFPS", false)){
      // Four lines: frame rate, fixed-step rate, time scale, and screen width/height.
      _CurrentGameFPS =
                      PM2GameController.Get().GetFPS().ToString() + "\n" +
                      PM2GameController.Get().GetFixedFPS().ToString() + "\n" +
                      Time.timeScale + "\n" +
                      Screen.width + "/" + Screen.height;

    }
    
    _ActiveConsoleLogMessages = string.Empty;

    if (Globals.sCfg.GetBool("DEBUG.HUDShowDevLog", false) && Log.sLogger != null){
      List<Log.CLogger.CLogEntry> logMessages = Log.sLogger.GetAllMessages();

      bool dbgLogShowInfo = Globals.sCfg.GetBool("DEBUG.GuiShowDevLogMessages", true);
      bool dbgLogShowError = Globals.sCfg.GetBool("DEBUG.GuiShowDevLogErrors", true);
      bool dbgLogShowWarn  = Globals.sCfg.GetBool("DEBUG.GuiShowDevLogWarnings", true);

      // Walks the last ten entries, newest first: with 25 entries, i from 0 to 9 reads indices 24
      // down to 15. Filtered entries still use up one of the ten slots, so fewer lines may appear.
      for(int i=0; i < Mathf.Min(logMessages.Count, 10); i++){
        Log.CLogger.CLogEntry entry = logMessages[logMessages.Count - i - 1];

        if (entry._Type == LogType.Log && !dbgLogShowInfo)
          continue;

        if (entry._Type == LogType.Warning && !dbgLogShowWarn)
          continue;

        if ((entry._Type == LogType.Error || entry._Type == LogType.Exception || entry._Type == LogType.Assert) && !dbgLogShowError)
          continue;

        string col = "white";
        switch(entry._Type){
          case LogType.Log:
            col = "white";
          break;

          case LogType.Warning: 
            col = "yellow";
          break;

          case LogType.Error:
            col = "red";
          break;

          case LogType.Exception:
            col = "red";
          break;

          case LogType.Assert:
            col = "red";
          break;
        }

        // Wraps each line in the colour tag chosen above and prefixes its time to two decimals,
        // for example 12.35.
        string line = "[color " + col + "]" + entry._Time.ToString("f2") + " " + entry._Message + "[/Color]";

        _ActiveConsoleLogMessages += line + "\n";
      }
    }
  }
}

} //--
