/*
 * Ends the demo when the player walks into one of two triggers found by name. AT_BUY opens the buy
 * URL and quits the application, and AT_QUIT returns to the main menu. Either path sends a web
 * stat event when the stats component exists, then fades to black over _QuitDelay and acts after
 * the same delay in a coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using K;
using PM2;
using PM2.AreaTrigger;



namespace Teldelin.SceneScripts
{
    public class KarDemoEndSceneScripts : PM2EntityBehavior
    {
        public float _QuitDelay = 2.0f;

        protected PM2GameController _GC;
        protected Webstats.KarWebstatsController _WebStats;
        protected PM2AreaPlayerTrigger _atBuy;
        protected PM2AreaPlayerTrigger _atQuit;
        /// <summary>
        /// Latch so the ending runs once, even while the player stays in the trigger.
        /// </summary>
        private bool _Ended = false;


        void Start()
        {
            _GC = PM2GameController.Get();
            _WebStats = PM2GameController.Get().GetComponent<Webstats.KarWebstatsController>();

            //DEMO URL BUY instead of Version
            Text tLblDemoURL = K.Unity.FindObjectComponent<Text>("lblDemoURL");
            // The label is filled only if it exists in the scene.
            if (tLblDemoURL)
                tLblDemoURL.text = _GC._DemoBuyURL;


            _atBuy = K.Unity.FindObjectComponent<PM2AreaPlayerTrigger>("AT_BUY");
            _atQuit = K.Unity.FindObjectComponent<PM2AreaPlayerTrigger>("AT_QUIT");
        }


        // Update is called once per frame
        void Update()
        {
            if (_Ended)
                return;

            if (_atBuy.HasPlayer())
            {
                _Ended = true;

                //Send web-log
                if (_WebStats)
                    _WebStats.SendWebStatEvent("democompleted_buy", true, true, true, true, true);

                //Show buy webpage and quit
                K.Log.Msg("Demo BUY & QUITTING!");
                StartCoroutine(this.DelayedQuit(true, _QuitDelay)); 
            }

            if (_atQuit.HasPlayer())
            {
                _Ended = true;

                //Send web-log
                if (_WebStats)
                    _WebStats.SendWebStatEvent("democompleted_quit", true, true, true, true, true);

                //Return to main menu
                K.Log.Msg("Demo QUITTING!");
                StartCoroutine(this.DelayedQuit(false, _QuitDelay));
            }

            // The fade length equals the coroutine wait, so the screen is already black when the
            // quit or the menu return happens.
            if (_Ended)
                PM2SceneLogicMain.Get().GetComponent<PM2ScreenFader>().FadeToBlack(_QuitDelay); 

        }


        private IEnumerator DelayedQuit(bool showWebsite, float time)
        {
            yield return new WaitForSeconds(time);

            // Both paths log the exit; only the buy path opens the browser, and it then quits the
            // application instead of returning to the menu.
            if (showWebsite)
            {
                K.Log.Msg("DEMO opening buy website...");
                Application.OpenURL(_GC._DemoBuyURL);
            }
                
            K.Log.Msg("DEMO exiting...");

            if (showWebsite)
                Application.Quit();
            else
                PM2GameController.Get().ReturnToMainMenu(); 
        }
    }
}
