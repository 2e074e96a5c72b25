/*
 * Gives a player noise value from movement state, scaled by carried stat-modifier items. A
 * matching noise-cancelling item drops the value to zero. Start caches the controller and
 * inventory, Update recomputes the level each frame, and GetNoiseLevel reads it.
 */
using UnityEngine;
using K;
using PM2.Inventory;

namespace PM2.Player
{
	//---------------------------------------------------------------
    public class PM2PlayerNoiseLevel : MonoBehaviour    {

        //-----------------------------------------------------------
		public float						_StandingNoiseLevel						= 0.0f;
		public float						_MovingNoiseLevel						= 0.5f;
		public float						_RunningNoiseLevel						= 1.0f;
		public float						_CrouchingNoiseLevel					= 0.2f;
		public float						_CrouchingRunningNoiseLevel				= 0.5f;
		/// <summary>
		/// Public and 1.0 until the first Update overwrites it.
		/// </summary>
		public float						_CurrentNoiseLevel						= 1.0f;

		/// <summary>
		/// Only its object name is used, as an ID passed to HasItemOfID.
		/// </summary>
		public GameObject	_NoiseCanellingItem;

		protected KPlayerFPSController		_PlayerFPSController;
		protected PM2InventoryHandler		_PlayerInv;

		//-----------------------------------------------------------
		public float GetNoiseLevel()
		{
			// The noise-cancelling check happens at read time, so picking up or losing the item
			// takes effect at once.
			if(_NoiseCanellingItem && _PlayerInv && _PlayerInv.HasItemOfID(_NoiseCanellingItem.name))
				return 0.0f;

			return _CurrentNoiseLevel;
		}

		//-----------------------------------------------------------
        void Start()
        {
			_PlayerFPSController = GetComponent<KPlayerFPSController>();
			if(_PlayerFPSController == null)
			{
				K.Log.Error(GetType().Name + ": Player GameObject doesn't have an FPS Controller, can't check for crouch!");
			}

			_PlayerInv = GetComponent<PM2InventoryHandler>();
			if(_PlayerInv == null)
			{
				K.Log.Error(GetType().Name + ": Player GameObject doesn't have an Inventory, can't scan for items!");
			}
        }

        //-----------------------------------------------------------
        void Update()
        {
			if(_PlayerFPSController == null)
			{
				// Without a controller the player always counts as standing.
				_CurrentNoiseLevel = _StandingNoiseLevel;
				return;
			}
			
			bool isMoving = _PlayerFPSController.GetIsMovingXZ();
			if(!isMoving)
			{
				_CurrentNoiseLevel = _StandingNoiseLevel;
				return;
			}
			
			bool isCrouching = _PlayerFPSController.GetIsCrouching();
			bool isRunning = _PlayerFPSController.GetIsRunning();
			
			// Running while crouched uses its own level instead of either the running or the
			// crouching value.
			if(isRunning)
			{
				if(isCrouching)
				{
					_CurrentNoiseLevel = _CrouchingRunningNoiseLevel;
				}
				else
				{
					_CurrentNoiseLevel = _RunningNoiseLevel;
				}
			}
			else if(isCrouching)
			{
				_CurrentNoiseLevel = _CrouchingNoiseLevel;
			}
			else
			{
				_CurrentNoiseLevel = _MovingNoiseLevel;
			}

			if(_PlayerInv != null)
			{
				foreach(PM2InvItemBase item in _PlayerInv.GetItemList())
				{
					PM2InvItemStatModifier iStatMod = item as PM2InvItemStatModifier;
					if(iStatMod != null)
					{
						// Multipliers stack: running at 1.0 with two items of 0.5 gives 0.25.
						// Negative multipliers are skipped, so none can make the level negative.
						if(iStatMod._NoiseLevelMul >= 0.0f)
							_CurrentNoiseLevel *= iStatMod._NoiseLevelMul;
					}
				}
			}

        }


    }
}
