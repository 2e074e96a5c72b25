/*
 * A screen whose only added behavior is a close handler that pops itself from the GUI manager's
 * screen stack.
 */
using PM2;
using K;
using UnityEngine;
using K.Gui;

namespace Teldelin.Gui
{
    public class KarGuiScreenLogicGenericMenu : KGuiScreenLogic
    {
        public override void HandlePushedOnStack()
        {
            base.HandlePushedOnStack();
        }
        public override void UpdateGuiScreen()
        {
            base.UpdateGuiScreen();
        }
        /// <summary>
        /// Does nothing if no GUI manager is available.
        /// </summary>
        public void OnCloseMeClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (PM2GameController.GetGuiManager())
            {
                PM2GameController.GetGuiManager().PopScreen(this);
            }
        }
    }
}
