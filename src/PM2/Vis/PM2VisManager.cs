/*
 * Drives renderer culling by sector. At start it gathers the active sectors and has each one cache
 * its overlapping renderers and neighbors; on each update it polls the sectors for a player enter
 * or exit. Only when one changed does it rebuild the visible and invisible sets across all sectors
 * and switch renderers on or off. If no sector holds the player, every sector is forced visible.
 * The config switch is checked in both phases.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PM2.Vis
{
  public class PM2VisManager : PM2EntityBehavior
  {
    public bool _DoVisibilityCheck = true;
    
    /// <summary>
    /// Filled once in EntityStart; sectors activated later are never added or culled.
    /// </summary>
    private List<PM2VisSector> _Sectors = new List<PM2VisSector>();


    protected override void EntityStart()
    {
      base.EntityStart();
      if(!K.Globals.sCfg.GetBool("GRAPHICS.EnableVisCulling", true))
      {
        return;
      }

      
      // ComputeNeighbors skips any sector whose collider its own Start has not yet cached, so
      // neighbor lists depend on the sectors' Start having run first.
      PM2VisSector[] sectors = FindObjectsOfType<PM2VisSector>();

      foreach (var currSector in sectors)
      {
        if(!currSector.gameObject.activeSelf || !currSector.gameObject.activeInHierarchy)
        {
          continue;
        }
        _Sectors.Add(currSector);

        currSector.CacheGameObjects();
        currSector.ComputeNeighbors();
      }
    }

    protected override void EntityUpdate()
    {
      base.EntityUpdate();
      if (! K.Globals.sCfg.GetBool("GRAPHICS.EnableVisCulling", true))
      {
        return;
      }
      if (!_DoVisibilityCheck)
      { 
        return; 
      }

      PM2VisSector currPlayerSector = null;
      bool changed = false;
      foreach(var curr in _Sectors)
      {
        // The flag is reset as it is read, so each enter or exit causes one rebuild; if several
        // sectors hold the player, the last one in the list is the one kept.
        if(curr._PlayerLocationChanged)
        {
          curr._PlayerLocationChanged = false;
          changed = true;
        }
        if(curr.HasPlayer())
        {
          currPlayerSector = curr;
        }
      }

      if(changed)
      {
        if(K.Globals.sCfg.GetBool("DEBUG.LogVisCuller",false))
        {
          K.Log.Msg("PM2Vis: Current Player Holder changed to: " + ((currPlayerSector)? currPlayerSector.gameObject.name : "NULL"));
        }
        // Each rebuild starts from empty sets, so the result depends only on where the player is
        // now.
        HashSet<GameObject> visible = new HashSet<GameObject>();
        HashSet<GameObject> invisible = new HashSet<GameObject>();
        foreach(var curr in _Sectors)
        {
          curr.BuildVisSet(visible, invisible, currPlayerSector==null);
        }

        // Objects without a renderer are skipped in both passes.
        foreach(var curr in visible)
        {
          if(curr.renderer)
          {
            curr.renderer.enabled = true;
          }
        }
        foreach(var curr in invisible)
        {
          if(curr.renderer)
          {
            curr.renderer.enabled = false;
          }
        }
      }


    }

  }
}
