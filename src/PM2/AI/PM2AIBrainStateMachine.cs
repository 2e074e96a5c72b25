/*
 * Holds one current state object and ticks it on each entity update. ChangeState swaps it by
 * ending the old state, binding the new one to this brain and starting it.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using KBPair = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<string, float> >;

namespace PM2.AI
{
	[DontStoreAttribute]
	public class PM2AIBrainStateMachine : PM2AIBrainBase
	{
		public State.CStateBase _CurrentState;
		public string _CurrentStateName = string.Empty;

		protected override void EntityUpdate()
		{
			base.EntityUpdate();

			if( _CurrentState != null )
			{
				_CurrentState.OnUpdate();
			}
		}




		//
		// STATE MANAGEMENT
		//
		
		public bool HasCurrentState()
		{
			return (_CurrentState != null);
		}
		
		public State.CStateBase GetCurrentState()
		{
			return _CurrentState;
		}


		public T ChangeState<T>( T inState ) where T : State.CStateBase, new()
		{
			// Clean up old state.
			if( _CurrentState != null )
			{
				_CurrentState.OnEnding();
			}

			_CurrentState = (State.CStateBase)inState;
			// The brain is set before OnStart because states cast _myBrain there to reach the
			// guard or NPC brain.
			_CurrentState._myBrain = this;
			_CurrentState.OnStart();
			
			// Holds the current state's type name, such as "CNPCWander".
			_CurrentStateName = _CurrentState.GetType().Name;

			return _CurrentState as T;
		}

	}



}
