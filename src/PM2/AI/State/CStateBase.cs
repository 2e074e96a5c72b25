/*
 * Base for AI states: the brain calls OnStart after binding _myBrain, OnUpdate on each tick, and
 * OnEnding before the next state replaces it.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// BASE STATE
	//

	public class CStateBase
	{
		public PM2AIBrainStateMachine _myBrain;
		
		public virtual void OnStart() {}
		public virtual void OnUpdate() {}
		public virtual void OnEnding() {}
	}
}
