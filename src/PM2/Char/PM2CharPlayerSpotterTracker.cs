/*
 * Lives on the player and keeps the list of characters currently seeing it, fed by each spotter
 * when its visibility flips. HasAnyIllicitSpotters looks for a guard that should chase the player,
 * or a non-guard whose profile can spot illicit actions, and skips null entries. The list is
 * cleared whenever a level loads.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PM2.Char
{
    public class PM2CharPlayerSpotterTracker : MonoBehaviour
    {
        public List<GameObject> _Spotters;

        public void HandleSpotting( GameObject inObj, bool inIsSpotted )
        {
            if ( inIsSpotted )
            {
                // Add allows duplicates and Remove takes out a single occurrence. Spotters report
                // only on change, which keeps one entry per spotter.
                _Spotters.Add( inObj );
            }
            else
            {
                _Spotters.Remove( inObj );
            }
        }

        // If anyone can see us we pretend we are caught for CCTV or bribery etc
        public bool HasAnySpotters() { return _Spotters.Count > 0; }
        public bool HasAnyIllicitSpotters()
        {
            if ( _Spotters.Count == 0 )
            {
                return false;
            }

            // Check for an illicit character spotting
            for ( int ii = 0; ii < _Spotters.Count; ++ii )
            {
                GameObject spotter = _Spotters[ii];
                if ( spotter == null )
                {
                    continue;
                }

                PM2CharProfile spotterProfile = spotter.GetComponent<PM2CharProfile>();

                // Special case for guards cause they mark all illegal activity as invalid if they're chasing you
                PM2.AI.PM2AIBrainGuard guardBrain = spotter.GetComponent<PM2.AI.PM2AIBrainGuard>();
                // A guard counts only while it should chase the player; its profile is not
                // consulted.
                if ( guardBrain )
                {
                    if ( guardBrain._ShouldChasePlayer )
                    {
                        return true;
                    }
                }
                else if ( spotterProfile != null && spotterProfile.CanSpotIllicitActions() )
                {
                    return true;
                }
            }

            return false;
        }

        public GameObject GetFirstSpotter()
        {
            if ( _Spotters.Count > 0 )
            {
                return _Spotters[0];
            }
            return null;
        }

		private void OnLevelWasLoaded( int level )
		{
			_Spotters.Clear();
		}
    }
}
