/*
 * Sets up the options screen when it is pushed onto the screen stack. The controls button opens
 * the key configuration screen. The language dropdown is filled from the localization manager's
 * available languages, and the current language is preselected. A later selection switches the
 * language by its index.
 */
using K;
using K.Gui;
using System;
using UnityEngine;

namespace Teldelin.Gui
{
    /// <summary>
    /// Options screen. Adds a controls remapping screen and localization changer.
    /// </summary>
    public class KarGuiScreenOptions : KGuiScreenLogic
    {
        dfButton _btnControls = null;
        dfDropdown _dropdownLanguage = null;

        public KarGuiScreenOptions()
        {

        }

        public override void HandlePushedOnStack()
        {
            base.HandlePushedOnStack();
            _btnControls = gameObject.FindGameObjectChildRecursive("btnControls").GetComponent<dfButton>();
            _btnControls.Click += ShowControlsSetup;

            _dropdownLanguage = gameObject.FindGameObjectChildRecursive("_dropdownLanguage").GetComponent<dfDropdown>();
            if (_dropdownLanguage)
            {
                // Items are replaced with the manager's list. The current language is matched
                // ignoring case; if nothing matches, the selected index stays as it was.
                _dropdownLanguage.Items = Lang.sLocalizationManager.GetAvailableLanguages().ToArray();
                string currLang = Lang.GetCurrentLanguage().ToLower();
                for (int i = 0; i < _dropdownLanguage.Items.Length; i++)
                {
                    if(currLang == _dropdownLanguage.Items[i].ToLower())
                    {
                        Log.Msg("Setting Lang to: " + currLang);
                        _dropdownLanguage.SelectedIndex = i;
                        break;
                    }
                }
                // Attached after the preselection above, so setting SelectedIndex there does not
                // trigger a language change.
                _dropdownLanguage.SelectedIndexChanged += HandleLanguagechaged;
            }

        }

        public override void UpdateGuiScreen()
        {
            base.UpdateGuiScreen();
        }

        public void ShowControlsSetup(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PM2.PM2GameController.GetGuiManager().ShowKeyConfigScreen();
        }

        public void HandleLanguagechaged(dfControl inControl, int inValue)
        {
            // inValue is the new selected index, used to look up the language name in Items.
            string lang = _dropdownLanguage.Items[inValue];
            Log.Msg("Changing Language to: " + lang);
            K.Lang.sLocalizationManager.ChangeLanguage(lang);
        }
    }
}
