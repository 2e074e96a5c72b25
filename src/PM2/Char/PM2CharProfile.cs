/*
 * Ties a scene object to a character entry in the scenario library and supplies the conversation
 * used to confront the player. EntityStart looks up the character asset and state by _CharID. For
 * characters able to spot illicit actions, it then preloads the conversation and checks for the
 * trespassing and picklocking entry points, only logging errors. GetConversation prefers this
 * component's own conversation over the profile's, and CanSpotIllicitActions combines the local
 * flags with the profile's.
 */
using UnityEngine;

namespace PM2.Char
{
	// A character profile entity, abstracts the profile so it can be applied to any object, also holds the convo to start if necessary
	[DoNotSerializePublic]
	public class PM2CharProfile : PM2EntityBehavior
	{
		// Parameters
		public string _CharID;
		public K.Convo.KConversation _Conversation;
		public string _ConvoEntryPoint	 = string.Empty;

		public bool _IsBribedToIgnoreIllicit = false;
		public bool _CanSpotIllicitActions = true;

		public float _ConfrontPlayerSpeedMul = 3.0f;

		[SerializeThis]
		public bool _HasSpottedPlayerDoingIllicit = false;


		protected PM2CharacterAsset _CharProfile;
		protected PM2CharacterState _CharState;

        protected override void EntityStart()
        {
            // With no ID, the profile lookup is skipped; the conversation checks below still run.
            PM2GameController gc = string.IsNullOrEmpty( _CharID ) ? null : PM2GameController.Get();
            if ( gc )
            {
                PM2Library_Characters chars = PM2GameController.GetScenario().LibChars();
                if ( chars )
				{
					_CharProfile = chars.GetCharacterOfID( _CharID );
					_CharState = chars.GetCharacterStateOfID( _CharID );

					if ( _CharProfile == null )
					{
						K.Log.Error( "Failed to find a Character Profile of ID " + _CharID );
					}

					if ( _CharState == null )
					{
						K.Log.Error( "Failed to find a Character State of ID " + _CharID );
					}
				}
            }

			if ( _CanSpotIllicitActions )
			{
				// GetConversation can fall back to the profile looked up above, so this check has
				// to run after that lookup.
				if ( GetConversation() == null )
				{
					K.Log.Error( "GameObject [" + gameObject.name + "] has PM2CharProfile that can confront player, but it doesn't have a conversations." );
				}
				else
				{
					// Pre-load conversation
					GetConversation().EnsureIsLoaded();

					// Check conversation 
	                if ( !GetConversation().HasEntryPoint( PM2.Illicit.IllicitManager.sConvoEntryTrespassing ) )
	                {
	                    K.Log.Error( "GameObject [" + gameObject.name + "] has PM2CharProfile that can confront player, but its conversation [" + GetConversation().name + "] does not have entry point: " + PM2.Illicit.IllicitManager.sConvoEntryTrespassing );
	                }

	                if ( !GetConversation().HasEntryPoint( PM2.Illicit.IllicitManager.sConvoEntryPicklocking ) )
	                {
	                    K.Log.Error( "GameObject [" + gameObject.name + "] has PM2CharProfile that can confront player, but its conversation [" + GetConversation().name + "] does not have entry point: " + PM2.Illicit.IllicitManager.sConvoEntryPicklocking );
	                }
				}
			}
        }

		public PM2CharacterAsset GetCharProfile() { return _CharProfile; }
		public PM2CharacterState GetCharState() { return _CharState; }
		public K.Convo.KConversation GetConversation()
		{
			if ( _Conversation != null )
			{
				return _Conversation;
			}

			if ( _CharProfile != null )
			{
				return _CharProfile._Conversation;
			}

			return null;
		}

		// Conditionals:- Check character profile and whether we are bribed to ignore illict spotting
		public bool CanSpotIllicitActions()
		{
			if ( !_CanSpotIllicitActions || _IsBribedToIgnoreIllicit )
			{
				return false;
			}

			// Both local flags must allow spotting first. After that, a missing profile defaults
			// to true; otherwise the profile decides.
			return ( _CharProfile != null ) ? _CharProfile._CanSpotIllicitActions : true;
		}
	}
}
