using UnityEngine;

using K;
using K.Convo;

///////////////////////////////////////// NAMESPACE
namespace PM2.AI.State
{
	///////////////////////////////////////// CLASS
	public class AIStateGuard : AIStateBase
	{
		///////////////////////////////////////// PUBLIC DATA MEMBERS
		public string	_AIState	= "";
		
		public bool					_ShouldChasePlayer	= true;
		public float				_ChaseGiveUpTime	= 3f;
		public float				_AttackProximity	= 1.5f;
		public GameObject			_PatrolStartNode;
		public KConversation		_ConvoWhenCaughtPlayer;
		///////////////////////////////////////// PROTECTED DATA MEMBERS
		protected PM2AINode						_PatrolNextNode;
		protected float							_PatrolWaitUntil;
		protected PM2.Char.PM2CharWalker		_myCharWalker;
		protected PM2.Char.PM2CharPlayerSpotter _myPlayerSpotter;
		protected Animator						_myAnimator;
		///////////////////////////////////////// FUNCTIONS
		
		protected override void Start () 
		{
			base.Start();
			
			_myCharWalker		= GetComponent<PM2.Char.PM2CharWalker>();
			_myPlayerSpotter	= GetComponent<PM2.Char.PM2CharPlayerSpotter>();
			_myAnimator			= GetComponent<Animator>();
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
		void Update () 
		{
			// Chase lasts only while the spotter has seen the player within the last
			// _ChaseGiveUpTime seconds; after that the guard patrols.
			if(_ShouldChasePlayer && _myPlayerSpotter && _myPlayerSpotter.HasSpottedPlayerRecently(_ChaseGiveUpTime))
			{
				// Straight-line distance to the player, e.g. under 1.5 units means caught.
				if ((transform.position - PM2SceneLogicMain.GetPlayerGO().transform.position).magnitude < _AttackProximity)
				{
					// The player is really close/can't get away!
					_AIState = "attacking";
					// Runs on every Update while the player stays in range.
					DoAttack();
				}
				else
				{
					_AIState = "chasing";
					DoChase();
				}
			}
			else
			{
				// Coming back from chase or attack restarts the route at _PatrolStartNode instead
				// of where the guard left off.
				if (_AIState != "patrolling")
				{
					_PatrolNextNode = null;
				}
				_AIState = "patrolling";
				DoPatrol();
			}
		}
		void DoAttack()
		{
			if (_ConvoWhenCaughtPlayer)
			{
				PM2SceneLogicMain.Get().GetConvoManager().BeginConvo(_ConvoWhenCaughtPlayer, gameObject);
			}
			else
			{
				// This should be an error because I need to know that a guard has a convo attached to him if I want to use him in a scenario.
				Log.Error("AI Guard " + gameObject.name+" caught player but doesn't have a convo associated!");
			}
		}
		void DoChase()
		{
			if(_myPlayerSpotter == null)
			{
				return; // no spotter, no chasing
			}

			// Head toward where the player should be now, using their last known position and velocity.
			Vector3 lastSpottedPosition = _myPlayerSpotter.GetLastSpottedPosition();
			Vector3 lastSpottedVelocity = _myPlayerSpotter.GetLastSpottedVelocity();
			float lastSpottedTimeElapsed = PM2SceneLogicMain.Get().GetGameTime()-_myPlayerSpotter.GetLastSpottedTime();

			// Predicted position: last seen at (0,0,0) moving (2,0,0), 1.5 s ago, gives (3,0,0).
			_myCharWalker.SetDestination (lastSpottedPosition + lastSpottedVelocity*lastSpottedTimeElapsed);
		}
		
		void DoPatrol()
		{
			if(_PatrolNextNode==null)
			{
				// -1 is always already passed, so the wait branch sends the guard to the start
				// node at once.
				_PatrolWaitUntil	= -1f;
				
				// if we set our first node, let's go!
				if(_PatrolStartNode==null)
				{
					Log.Error("AIStateGuard ["+gameObject.name+"]: NULL patrol start node!");
					return; // no node? no patrol!
				}
				else
				{
					_PatrolNextNode = _PatrolStartNode.GetComponent<PM2AINode>();
					if(_PatrolNextNode==null)
					{
						Log.Error("AIStateGuard ["+gameObject.name+"]: patrol start node doesn't have PM2.AI.PM2AINode!");
						return;
					}
				}
			}
			
			// Waiting at wander node...
			if(_PatrolWaitUntil!=0f)
			{
				// Done waiting? Go to next then!
				if(PM2SceneLogicMain.Get ().GetGameTime()>=_PatrolWaitUntil)
				{
					// Zero means walking. Any other value is a wait deadline.
					_PatrolWaitUntil 	= 0f;
					_myCharWalker.SetDestination(_PatrolNextNode.transform.position);
				}
				return;
			}
			
			// Arrived at Node and done waiting...
			if(_myCharWalker.HasReachedDestination())
			{
				// With no wait configured, the deadline is now, so the walk to the next node
				// starts on the following frame.
				if (_PatrolNextNode._WaitTimeMax>0f)
				{
					_PatrolWaitUntil = PM2SceneLogicMain.Get().GetGameTime()+Random.Range(_PatrolNextNode._WaitTimeMin, _PatrolNextNode._WaitTimeMax);
					// Faces the node's forward direction while waiting.
					_myCharWalker.SetDesiredFacingDir(_PatrolNextNode.transform.forward);
				}
				else
				{
					_PatrolWaitUntil = PM2SceneLogicMain.Get().GetGameTime();
				}
				
				// Go to next node...
				PM2AINode nextAINode = (_PatrolNextNode._NextNode!=null)? _PatrolNextNode._NextNode.GetComponent<PM2AINode>():null;
				// A missing link keeps _PatrolNextNode unchanged, so the guard walks back to the
				// same node and logs again on each arrival.
				if(nextAINode==null)
				{
					Log.Error("AIRoute: Node "+_PatrolNextNode.gameObject.name+" has NULL next node, or next node doesn't have AINode script!");
					return;
				}
				
				// Routes follow _NextNode links and loop only if the chain closes.
				_PatrolNextNode = nextAINode;
			}
		}

		void OnDestroy()
		{
			// Stops the walker so it does not keep walking after this state is destroyed.
			if(_myCharWalker)
			{
				_myCharWalker.StopAndResetDestination();
			}
		}
	}
}
