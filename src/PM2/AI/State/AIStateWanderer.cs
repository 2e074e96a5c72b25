using UnityEngine;

///////////////////////////////////////// NAMESPACE
namespace PM2.AI.State
{
	///////////////////////////////////////// CLASS
	public class AIStateWanderer : AIStateBase
	{
		///////////////////////////////////////// PUBLIC DATA MEMBERS
		public float		_ProximityToReachTarget		= 1f;
		public float		_TargetReachedWaitTimeMin;
		public float		_TargetReachedWaitTimeMax	= 10f;
		///////////////////////////////////////// PROTECTED DATA MEMBERS
		protected PM2AINode	_TargetNode;
		/// <summary>
		/// Starting as reached with _WaitTime 0 makes the first update pick a target.
		/// </summary>
		protected bool		_HasReachedTarget = true;
		protected float		_WaitTime;

		protected PM2.Char.PM2CharWalker	_myCharWalker;
		protected CharacterController		_myCharacterController;
		protected Animator					_myAnimator;
		///////////////////////////////////////// FUNCTIONS
		
		protected override void Start () 
		{
			base.Start();

			_myCharWalker = GetComponent<PM2.Char.PM2CharWalker>();
			_myCharacterController = GetComponent<CharacterController>();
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
		void Update () 
		{
			if(_HasReachedTarget && PM2SceneLogicMain.Get().GetGameTime()<_WaitTime)
			{
				// the guy stopped at a goal node and he's still waiting! STAY
				if(_TargetNode._UseOrientationAsLookDirection)
				{
					// Turns at the walker's angular speed, in degrees per second.
					transform.rotation = Quaternion.RotateTowards(transform.rotation, 
					                                              _TargetNode.transform.rotation, 
					                                              Time.deltaTime*_myCharWalker._AngularSpeed);
				}
			}
			else if( (_HasReachedTarget && PM2SceneLogicMain.Get().GetGameTime()>_WaitTime) || _TargetNode==null)
			{
				// reached a target node and we need to pick a new one
				// note we also pick one when the target is null! (e.g. no target is set!)

				// GET ALL WAYPOINTS with the 'AINodes' tag!
				GameObject[] ainodes = GameObject.FindGameObjectsWithTag("AINodes");
				// Tagged nodes are searched every frame until a candidate exists. With none, the
				// wanderer stays put.
				var candidateNodes = new System.Collections.Generic.List<PM2AINode>();
				foreach(GameObject node in ainodes) 
				{
					PM2AINode nodeScript = node.GetComponent<PM2AINode>();
					// The current target is excluded, so the same node never comes twice in a row.
					// The type is matched case-insensitively.
					if(nodeScript && _TargetNode!=nodeScript && nodeScript._NodeType.ToLower()=="wandertarget")
					{
						candidateNodes.Add (nodeScript);
					}
				}
				
				// FUNCTIONALITY: Go to a random location
				if (candidateNodes.Count>0)
				{
					_HasReachedTarget	= false;
					_WaitTime			= 0f;
					_TargetNode			= candidateNodes[Random.Range(0, candidateNodes.Count)];
					_myCharWalker.SetDestination(_TargetNode.transform.position);
				}
			}
			else
			{
				// Arrival is judged by straight-line distance, not by the walker's own destination
				// check.
				float distToDest = (_TargetNode.gameObject.transform.position - transform.position).magnitude;
				// still heading toward our target destination...
				if (distToDest <= _ProximityToReachTarget)
				{
					// set the wait timer
					_HasReachedTarget = true;
					// With a max of 0 or less, the next frame picks a new target with no pause.
					if(_TargetReachedWaitTimeMax>0f)
					{
						_WaitTime = PM2SceneLogicMain.Get().GetGameTime()+Random.Range(_TargetReachedWaitTimeMin, _TargetReachedWaitTimeMax);
					}
					else
					{
						_WaitTime = 0f;
					}
				}
			}
		}
		void OnDestroy()
		{
			if(_myCharWalker)
			{
				_myCharWalker.StopAndResetDestination();
			}
		}
	}
}
