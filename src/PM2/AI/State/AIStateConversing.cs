/*
 * Conversation state that only stores the target given to HandleBeginningConvo and drops that
 * reference when destroyed.
 */
using UnityEngine;

namespace PM2.AI.State
{
	public class AIStateConversing : AIStateBase
	{
		protected GameObject	_goConvoTarget;

		public void HandleBeginningConvo(GameObject inTarget)
		{
			_goConvoTarget = inTarget;
		}

		public void HandleEndingConvo()
		{

		}

		protected override void Start() 
		{
			base.Start();
		}
		void Update () 
		{
		}

		void OnDestroy()
		{
			_goConvoTarget = null;
		}
	}
}
