using UnityEngine;

///////////////////////////////////////// NAMESPACE
namespace PM2.AI.State
{
	///////////////////////////////////////// CLASS
	// NOTE > This class might not be needed b/c it is only used to provide common functionality for the states
	public class AIStateBase : MonoBehaviour 
	{
		///////////////////////////////////////// PUBLIC DATA MEMBERS
		public PM2AIBrainStateBehaviorMachine	_myBrainAI;
		///////////////////////////////////////// FUNCTIONS
		protected virtual void Start () 
		{
			// The brain is looked up once in Start; a brain added later is not seen.
			_myBrainAI = gameObject.GetComponent<PM2AIBrainStateBehaviorMachine>();
		}
		void Update () 
		{
		}
	}
}
