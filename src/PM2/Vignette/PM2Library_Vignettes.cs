/*
 * Builds a case-insensitive lookup of vignette prefabs from the serialized list of GameObjects,
 * keyed by each GameObject's name, and seeds one viewed/not-viewed state per vignette into the
 * game data. ConfigureScenarioData has to run before the getters can find anything. The lookup is
 * built only on the first call that finds it empty, while missing states are added on every call
 * that has game data. The getters log an error and return null for unknown IDs.
 */
using System;
using K;
using System.Collections.Generic;
using UnityEngine;

namespace PM2.Vignette
{
  [Serializable]
  public class PM2Library_Vignettes : PM2LibraryBase
  {
    public List<GameObject> _Vignettes = new List<GameObject>();
    
    /// <summary>
    /// Keys ignore case, so "Intro" and "intro" collide and the second is skipped as a duplicate.
    /// </summary>
    protected Dictionary<string, CVignetteAsset> _VignettesInternal = new Dictionary<string, CVignetteAsset>(StringComparer.OrdinalIgnoreCase);

    public override void ConfigureScenarioData(PM2GameData inData)
    {
      base.ConfigureScenarioData(inData);

      if(_VignettesInternal.Count == 0)
      {
        foreach(GameObject go in _Vignettes)
        {
          PM2VignetteObject po = go.GetComponent<PM2VignetteObject>();
          // Entries without a PM2VignetteObject never reach the lookup, so HasVignette reports
          // false for them.
          if(po == null)
          {
            K.Log.Error("PM2Library_Vignettes: Vignette (" + go.name + ") does not have a VignetteObject component. Skipping...");
            continue;
          }

          if(_VignettesInternal.ContainsKey(go.name))
          {
            K.Log.Error("PM2Library_Vignettes: Vignette (" + go.name + ") is a duplicate. Skipping...");
            continue;
          }

          CVignetteAsset asset = new CVignetteAsset();
          asset._VignetteID = go.name;
          asset._Prefab = po;

          _VignettesInternal.Add(asset._VignetteID,asset);
        }
      }
      
      if(_GameData == null)
      {
        return;
      }

      // Existing states are left untouched, so viewed flags survive repeated calls; only IDs with
      // no state get one, set to not viewed.
      foreach(KeyValuePair<string,CVignetteAsset> kvp in _VignettesInternal)
      {
        if(!_GameData._VignetteStates.ContainsKey(kvp.Key))
        {
          CVignetteState state = new CVignetteState();
          state._VignetteID = kvp.Key;
          state._HasBeenViewed = false;
          _GameData._VignetteStates.Add(kvp.Key,state);
        }
      }
    }

    public bool HasVignette(string inVignetteID)
    {
      return _VignettesInternal.ContainsKey(inVignetteID);
    }

    public PM2VignetteObject GetVignettePrefab(string inVignetteID)
    {
      if(!_VignettesInternal.ContainsKey(inVignetteID))
      {
        K.Log.Error("Trying to get Vignette Prefab of ID " + inVignetteID + " which doesn't exist");
        return null;
      }

      return _VignettesInternal[inVignetteID]._Prefab;
    }

    /// <summary>
    /// Returns null both when no game data is attached and when the ID is unknown; only the second
    /// case logs.
    /// </summary>
    public CVignetteState GetVignetteState(string inVignetteID)
    {
      if(_GameData == null)
      {
        return null;
      }

      if(!_GameData._VignetteStates.ContainsKey(inVignetteID))
      {
        K.Log.Error("Trying to get Vignetted State of ID " + inVignetteID + " which doesn't exist");
        return null;
      }
      
      return _GameData._VignetteStates[inVignetteID];
    }

  }

  [Serializable]
  public class CVignetteAsset
  {
    public string _VignetteID;
    public PM2VignetteObject _Prefab;
  }

  [Serializable]
  public class CVignetteState
  {
    public string _VignetteID;
    public bool _HasBeenViewed;
  }
}
