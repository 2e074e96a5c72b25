/*
 * SpeedLerp steps a value toward a target at a fixed rate without overshooting. Shuffle reorders a
 * list in place with Fisher–Yates swaps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/////////////////////////////////////////
/////////////////////////////////////////
namespace K
{
	public static class Math
	{
		public static float SpeedLerp(float inFrom, float inTo, float inSpeed, float inTimeDelta)
		{
			float diff = inTo - inFrom;
			float amount = inSpeed * inTimeDelta;
			if (Mathf.Abs(diff) < amount)
				return inTo;
			
			return inFrom + amount * Mathf.Sign(diff);
		}

		public static void Shuffle<T>(List<T> list)
		{
			int n = list.Count;
			while (n > 1) 
			{
				n--;
				// The integer Range excludes its max, so k runs from 0 to n.
				int k = UnityEngine.Random.Range(0, n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}
		
		
		
		
	}

}
