/*
 * Maps materials to footstep and fall sound clips. Each lookup walks _Entries in list order,
 * returns the first entry whose material list matches, and otherwise falls back to _Generic; the
 * clip getters read from whichever entry comes back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using K;

namespace PM2
{
	// assigns materials to sound effects
	public class PM2Library_MaterialSounds : PM2LibraryBase
	{		
		
		[System.Serializable]
		public class CEntry
		{
			public string					_Name;
			public AudioClip				_FootstepsSound;
			public AudioClip				_FallSound;
			public List<Material>			_MaterialsToMatch = new List<Material>();
		}
		
		public List<CEntry>					_Entries = new List<CEntry>();
		public CEntry						_Generic;
		
		/// <summary>
		/// Matches by Material reference, so if a material is listed in two entries, the earlier
		/// entry wins.
		/// </summary>
		public CEntry GetEntryForMaterial(Material inMaterial)
		{
			foreach (CEntry entry in _Entries) {
				if (entry._MaterialsToMatch.Contains(inMaterial)) {
					return entry;
				}
			}			
			return _Generic;
		}
		public CEntry GetEntryForMaterial(string inMaterialName)
		{
			foreach (CEntry entry in _Entries) {
				foreach (Material mat in entry._MaterialsToMatch) {
					// Skips empty material slots and compares names exactly, so the first
					// same-named material in list order wins.
					if (mat && mat.name == inMaterialName) {
						return entry;
					}
				}
			}
			return _Generic;
		}

		public AudioClip GetFootstepsForMaterial(Material inMaterial)
		{
			return GetEntryForMaterial(inMaterial)._FootstepsSound;
		}
		public AudioClip GetFootstepsForMaterial(string inMaterial)
		{
			return GetEntryForMaterial(inMaterial)._FootstepsSound;
		}
		public AudioClip GetFallSfxForMaterial(Material inMaterial)
		{
			return GetEntryForMaterial(inMaterial)._FallSound;
		}
		public AudioClip GetFallSfxForMaterial(string inMaterial)
		{
			return GetEntryForMaterial(inMaterial)._FallSound;
		}
	}
}
