/*
 * Shows the vignette the scene logic currently has in focus as a GUI overlay, instantiating it
 * once and keeping it in front. Each UpdateGuiScreen reads the current vignette; with none the
 * screen pops itself, otherwise it spawns the prefab or its GUI template through the dfGUIManager,
 * applies the vertical offset, fills template names and images, localizes labels, and fades
 * category indicator panels toward the vignette's category. Escape or Cancel asks the scene logic
 * to close the vignette, and popping hands the vignette back to it. LocalizeVignetteGUI and
 * PrepareVignetteTemplate walk the instanced hierarchy recursively.
 */
using UnityEngine;
using K;
using K.Gui;
using PM2;
using PM2.Vignette;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicVignetteViewer : KGuiScreenLogic
	{
		 public GameObject _VignettePrefab = null;// should be disabled!
		 /// <summary>
		 /// Component of the current vignette; its settings decide pausing, localization, the
		 /// template, image replacements and the category.
		 /// </summary>
		 private PM2VignetteObject _VignettePrefabComp = null;// should be disabled!
		 protected GameObject _VignetteInstance = null;
		 private dfPanel _pnlCatIndicators = null;
		 /// <summary>
		 /// Minimum top position of the spawned vignette, in GUI units.
		 /// </summary>
		 public float _VerticalOffset = 25.0f;

		 public override bool ShouldPauseGame() { 
			 if( _ShouldPauseGame ) { return true; }
			 // The screen's own pause flag wins; otherwise the vignette's flag, or no pause while
			 // no vignette is known.
			 return _VignettePrefabComp ? _VignettePrefabComp._ShouldPauseGame : false; // depends on current vignette
		 }

		//------------------------------------------------------------
		// SETTINGS
		//------------------------------------------------------------
		public static bool ShouldSwapMoneySymbol() {
			return Globals.sCfg.GetBool( "GUI.ShouldSwapMoneySymbolInVigs", false );
		}

		//------------------------------------------------------------
		// Awake
		//------------------------------------------------------------
		public override void Awake()
		{
			base.Awake();

			// Every indicator panel is activated but fully transparent, so the fade step can raise
			// the matching one.
			_pnlCatIndicators = Unity.FindGameObjectChildRecursive(gameObject,"pnlCategoryIndicators").GetComponent<dfPanel>();
			if( _pnlCatIndicators ) {
				foreach( Transform ind in _pnlCatIndicators.gameObject.transform ) {
					dfPanel p = ind.gameObject.GetComponent<dfPanel>();
					if( p ) { 
						p.gameObject.SetActive( true );
						p.Opacity = 0.0f;
					}
				}
			}
		}

		//------------------------------------------------------------
		// ShouldLocalize()
		//------------------------------------------------------------
		protected bool ShouldLocalize() {
			if( !Globals.sCfg.GetBool( "LOCALIZATION.LocalizeGui", true ) ) { return false; } // global switch
			// With no known vignette, localization is on whenever the global switch is.
			return _VignettePrefabComp == null || _VignettePrefabComp._ShouldLocalize;
		}

		//------------------------------------------------------------
		// UpdateGuiScreen()
		//------------------------------------------------------------
		public override void UpdateGuiScreen()
		{
			base.UpdateGuiScreen();
			
			// check which vignette is in focus
			_VignettePrefab = PM2SceneLogicMain.Get().GetCurrentVignetteGO();
			if( _VignettePrefab ) {
				// Refetched each update so the component belongs to whichever vignette is current.
				_VignettePrefabComp = _VignettePrefab.GetComponent<PM2VignetteObject>();

			// spawn new vignette if we don't have one
				if( _VignetteInstance == null ) {

					dfGUIManager guiman = GetComponent<dfGUIManager>();
					if( !guiman ) {
						Log.Error( "KarGuiScreenLogicVignetteViewer: Can't show vigentte " + _VignettePrefab.name + " because we don't have a dfGUIManager Component!" );
						return;
					}
					if( _VignettePrefabComp == null ) {
						Log.Error( "KarGuiScreenLogicVignetteViewer: Can't show vigentte " + _VignettePrefab.name + " because it doesn't have a PM2VignetteObject component!" );
						return;
					}

					////////
					// instance prefab
					dfControl cnt = guiman.AddPrefab( _VignettePrefabComp._GuiTemplate ? _VignettePrefabComp._GuiTemplate : _VignettePrefab );

					////////
					// set vertical offset
					Vector3 pos = cnt.RelativePosition;
					// Moves the instance down to at least _VerticalOffset: with 25, a y of 10
					// becomes 25 while 40 stays. The vignette's GUI template is spawned in
					// preference to the prefab itself.
					if( pos.y <= _VerticalOffset ) { // only place lower
						pos.y = _VerticalOffset;
						cnt.RelativePosition = pos;
					}
					
					// The instance is created once and reused while it exists.
					_VignetteInstance = cnt.gameObject;
					if( _VignettePrefabComp._GuiTemplate ) {
						// Template preparation runs before localization because it renames tpl_
						// objects to the names localization uses as keys.
						PrepareVignetteTemplate( _VignetteInstance );
					}
					if( ShouldLocalize() ) {
						LocalizeVignetteGUI( _VignetteInstance );
					}
					if( _pnlCatIndicators ) {
						// Indicators are raised above the freshly added vignette.
						_pnlCatIndicators.BringToFront();
					}
				}

			// Fade indicator boxes
				if( _VignetteInstance && _pnlCatIndicators && Globals.sCfg.GetBool( "GAME.ShowVignettePlotIndicators", true ) ) {
					// Fade step is game-time delta times the configured speed; at 0.02 s and speed
					// 1 the matching panel gains 0.02 opacity per update and the others lose 0.02.
					float delta = PM2SceneLogicMain.Get().GetGameTimeDelta() * Globals.sCfg.GetFloat( "GUI.VigIndicatorFadeSpeed", 1.0f );
					foreach( Transform ind in _pnlCatIndicators.gameObject.transform ) {
						dfPanel p = ind.gameObject.GetComponent<dfPanel>();
						if( p ) { 
							// Category match is case-insensitive through lowercasing both names.
							p.Opacity += ( p.gameObject.name.ToLower() == _VignettePrefabComp._Category.ToLower() ) ? delta : -1.0f * delta;
							p.BringToFront();
						}
					}
				}
				// bring front panel to front
				dfControl btnclose = Unity.GetThisOrChildComponentRecursive<dfControl>( gameObject, "pnlFront" );
				if( btnclose ) {
					btnclose.BringToFront();
				}
			} else {
				// No vignette in focus leaves nothing to show, so the screen closes itself and
				// skips input polling.
				PopSelf();
				return;
			}

			// controller assistance: always qiut with Escape or AButton
			if( cInput.GetButtonUp( "Escape" ) || cInput.GetButtonUp( "Cancel" ) ) {
				// Closing is requested from the scene logic rather than popping directly.
				PM2SceneLogicMain.Get().CloseVignette();
			}
		}
		//------------------------------------------------------------
		// HandlePoppedOffStack
		//------------------------------------------------------------
		public override void HandlePoppedOffStack()
		{
			base.HandlePoppedOffStack();

			// Skipped when no scene logic instance is present.
			if( PM2SceneLogicMain.Get() ) {
				PM2SceneLogicMain.Get().HandleViewedVignetteSelfClosing( _VignettePrefab ); // some logic need this to handle the result of the vignette they opened
			}
		}


		//////////////////////////////////////////////////////////////////////////
		// LOCALIZED VIEWING
		//////////////////////////////////////////////////////////////////////////
		public static void LocalizeVignetteGUI( GameObject inGui ) {
			// A leading underscore leaves the object and its whole subtree untranslated, since
			// this return comes before the recursion.
			if( inGui.name.StartsWith( "_" ) ) { return; } // doesnt have to be translated

			// Picks the lookup key: the object's name by default, or its current text; the key is
			// lowercased, e.g. "Intro_Text" becomes "intro_text".
			bool useLabelInGameObject = Globals.sCfg.GetBool( "LOCALIZATION.VigUseNameAsTag", true );

			//////////
			// Text Label
			dfLabel lbl = inGui.GetComponent<dfLabel>(); 
			if( lbl ) {
				string id = ( useLabelInGameObject ? lbl.name : lbl.Text ).ToLower();
				// Looked up in the vignettes table, then passed through tag localization.
				lbl.Text = PM2GameController.Get().LocalizeTags( Lang.GetStr( "vignettes", id ), string.Empty );
				if( ShouldSwapMoneySymbol() ) {
					// Plain labels pass false here where rich text labels pass true.
					lbl.Text = KarGameController.SwapMoneySymbol( lbl.Text, false );
				}
				// Markup processing is turned on so tags in the translated text render.
				lbl.ProcessMarkup = true;
			}

			//////////
			// Richtext Label
			dfRichTextLabel rlbl = inGui.GetComponent<dfRichTextLabel>(); 
			if( rlbl ) {
				string id = ( useLabelInGameObject ? rlbl.name : rlbl.Text ).ToLower();
				rlbl.Text = PM2GameController.Get().LocalizeTags( Lang.GetStr( "vignettes", id ), string.Empty );
				if( ShouldSwapMoneySymbol() ) {
					rlbl.Text = KarGameController.SwapMoneySymbol( rlbl.Text, true );
				}
			}

			//////////
			foreach( Transform ta in inGui.transform ) {
				// Recurses into every child, so the whole subtree is handled.
				LocalizeVignetteGUI( ta.gameObject );
			}
		}

		protected void PrepareVignetteTemplate( GameObject inRoot ) { // replace tpl_ stuff

			//////////
			// recursive call children
			foreach( Transform ta in inRoot.gameObject.transform ) { if( ta && ta.gameObject ) { 
					// Children are processed before their parent, depth first.
					PrepareVignetteTemplate( ta.gameObject );
			}}

			//////////
			// replace "tpl_" object name if there's a localization tag
			if( inRoot.name.StartsWith( "tpl_" ) ) {
				// Replace swaps every "tpl" occurrence: with vignette "Bar", "tpl_title" becomes
				// "Bar_title".
				string replaced = inRoot.name.Replace( "tpl", _VignettePrefab.name );
				// The vignette-specific name is kept when localization is off or a vignettes
				// string exists for it; otherwise "tpl" is replaced by the template's own name.
				if( !ShouldLocalize() || Lang.HasStr( "vignettes", replaced, false ) ) { // only set new name if tag exists or global disable localization
					inRoot.name = replaced;
				} else { // comes out on Prefab name: restore it
					inRoot.name = inRoot.name.Replace( "tpl", _VignettePrefabComp._GuiTemplate.name );
				}
			}

			//////////
			// replace images in template
			dfTextureSprite texSpr = inRoot.GetComponent<dfTextureSprite>();
			if( texSpr ) {
				// Each pair whose name matches the sprite name, ignoring case, sets the texture;
				// with duplicate names the last match wins.
				for( int i = 0; i < _VignettePrefabComp._TemplateImgReplace.Count; ++i ) {
					PM2VignetteObject.CPairStrTex p = _VignettePrefabComp._TemplateImgReplace[i];
					if( texSpr.name.ToLower() == p.First.ToLower() ) {
						texSpr.Texture = p.Second;
					}
				}
			}
		}
	}

} //end of Gui namespace
