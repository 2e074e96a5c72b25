/*
 * A pause menu with a main button panel and a quit confirmation panel, of which only one is active
 * at a time. Resume pops the screen, and confirming quit returns to the main menu.
 */
using PM2;
using K;
using UnityEngine;
using K.Gui;

namespace Teldelin.Gui
{
    public class KarGuiScreenLogicPause : KGuiScreenLogic
    {

        protected dfPanel _MainPanel;
        protected dfPanel _QuitConfirmPanel;

        public override void HandlePushedOnStack()
        {
            base.HandlePushedOnStack();

            // Find our panels to show.
            dfGUIManager guiManager = GetComponent<dfGUIManager>();
            if (guiManager == null)
            {
                // Without a dfGUIManager, the panels are not looked up, and the click handlers
                // that use them would find nothing.
                return;
            }

            _MainPanel = Unity.GetComponentInChild<dfPanel>(gameObject, "pnlMainButtons");
            _QuitConfirmPanel = Unity.GetComponentInChild<dfPanel>(gameObject, "pnlQuitConfirm");

            // Each push starts on the main buttons, even if the quit prompt was open when the
            // screen was last closed.
            _MainPanel.gameObject.SetActive(true);
            _QuitConfirmPanel.gameObject.SetActive(false);

            // Disable the achievements button in demo builds.
            dfButton achievementsBut = Unity.FindObjectComponent<dfButton>("btnAchievements");
            if(achievementsBut && PM2GameController.Get().IsDemoBuild())
            {
                achievementsBut.IsInteractive = false;
                achievementsBut.IsEnabled = false;
            }
        }

        public void ClickResume(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PM2GameController.GetGuiManager().PopScreen(this);
        }

        public void ClickQuit(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Quit only swaps to the confirmation panel; leaving happens in ClickQuitConfirmYes.
            _MainPanel.gameObject.SetActive(false);
            _QuitConfirmPanel.gameObject.SetActive(true);
        }

        public void ClickQuitConfirmYes(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Log.Msg("Player quitting game!");
            PM2GameController.Get().ReturnToMainMenu();
        }
        /// <summary>
        /// Returns to the main buttons without closing the pause screen.
        /// </summary>
        public void ClickQuitConfirmNo(dfControl control, dfMouseEventArgs mouseEvent)
        {
            _MainPanel.gameObject.SetActive(true);
            _QuitConfirmPanel.gameObject.SetActive(false);
        }
    }
}
