using UnityEngine;
using K;

using PM2.AI.State;


namespace PM2.AI
{
	/// <summary>
	/// Finds the animator on this object or on its "character_mesh" child.
	/// </summary>
	[DontStore]
	public class PM2AIBrainBase : PM2EntityBehavior {

		protected Animator	_myAnimator;

		protected override void EntityStart()
		{
			_myAnimator = GetComponent<Animator>();
			if (_myAnimator == null)
			{
				// try to find PM2 character mesh for the animator
				Transform meshTransform = transform.FindChild("character_mesh");
				GameObject meshGO = meshTransform ? meshTransform.gameObject : null;
				if (meshGO)
				{
					_myAnimator = meshGO.GetComponent<Animator>();
				}
			}	
		}

		public virtual void HandleInteractedWith(GameObject inInteractor) {}

		public Animator GetMyAnimator()
		{
			return _myAnimator;
		}
	}

	public class PM2AIBrainStateBehaviorMachine : PM2AIBrainBase
	{
		///////////////////////////////////////// PUBLIC DATA MEMBERS
		public AIStateBase		_CurrentState;

		///////////////////////////////////////// FUNCTIONS
		protected override void EntityStart()
		{
			// Takes the first AIStateBase component on the object.
			base.EntityStart();
			// NOTE > I might not need a currentstate variable, now that I know I can get the component directly!
			_CurrentState = gameObject.GetComponent<AIStateBase>();
		}
		protected override void EntityUpdate()
		{
			base.EntityUpdate();
		}
		public bool HasCurrentState()
		{
			return _CurrentState!=null;
		}
		public AIStateBase GetCurrentState()
		{
			return _CurrentState;
		}
		protected AIStateBase ChangeState<T>()
		{
			if (_CurrentState!=null)
			{
				// Destroy is deferred to the end of the frame, so the old state still updates this
				// frame.
				Destroy(_CurrentState);
			}
			// Returns the new T, not an old one of the same type still on the object. The result is
			// null if T does not derive from AIStateBase.
			_CurrentState = gameObject.AddComponent(typeof(T)) as AIStateBase;
			return _CurrentState;
		}
	}
}
