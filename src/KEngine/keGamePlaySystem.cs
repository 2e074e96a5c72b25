/*
 * Base component for gameplay systems, with empty virtual Start and Update for subclasses to
 * override and protected logging helpers that pass each message to the matching K.Log call.
 */
using UnityEngine;
using K;

namespace KEngine
{
	public class keGamePlaySystem : MonoBehaviour
	{
        // Use this for initialization
        public virtual void Start()
        {
        }

        // Update is called once per frame
        public virtual void Update()
        {
        }

        protected void LogError(string inMsg)
        {
            // GetType() gives the concrete subclass, so a subclass named Foo logging "ready" sends
            // "Foo: ready".
            K.Log.Error(GetType().Name + ": " + inMsg);
        }

        protected void LogMsg(string inMsg)
        {
            K.Log.Msg(GetType().Name + ": " + inMsg);
        }

        protected void LogMsgVerbose(string inMsg)
        {
            K.Log.MsgVerbose(GetType().Name + ": " + inMsg);
        }

        protected void LogWarn(string inMsg)
        {
            K.Log.Warn(GetType().Name + ": " + inMsg);
        }

        protected void LogWarnVerbose(string inMsg)
        {
            K.Log.WarnVerbose(GetType().Name + ": " + inMsg);
        }
    }
}
