/*
 * A player trigger volume that owns the mesh renderers overlapping its box collider and the other
 * sectors whose boxes overlap it. Entering or leaving sets _PlayerLocationChanged, which the
 * manager polls and resets. BuildVisSet adds the static renderers to the visible set when this
 * sector or an active neighbor holds the player, and to the invisible set otherwise. Dynamic
 * renderers are collected and drawn as gizmos but never put into either set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PM2.Vis
{
  public class PM2VisSector : PM2.AreaTrigger.PM2AreaPlayerTrigger
  {
    private List<GameObject> _StaticRenderers = new List<GameObject>();
    private List<GameObject> _DynamicRenderers = new List<GameObject>();
    public List<PM2VisSector> _Neighbors = new List<PM2VisSector>();

    private BoxCollider _myBoxCollider;

    public bool _PlayerLocationChanged = false;

    protected override void Start()
    {
      base.Start();
      // The cast gives null when the collider is not a box; CacheGameObjects and ComputeNeighbors
      // then do nothing, and other sectors skip this one as a neighbor.
      _myBoxCollider = this.gameObject.collider as BoxCollider;
      if (_myBoxCollider == null)
      {
        Debug.LogError("Sector " + gameObject.name + " has no collider!");
        return;

      }
    }

    protected override void HandlePlayerEntered()
    {
      base.HandlePlayerEntered();
      _PlayerLocationChanged = true;

    }
    protected override void HandlePlayerExited()
    {
      base.HandlePlayerExited();
      _PlayerLocationChanged = true;
    }

    /// <summary>
    /// Scans every GameObject in the scene: an object is kept when it is active, has a MeshRenderer
    /// and its world bounds overlap this box, so one object can belong to several sectors.
    /// </summary>
    public void CacheGameObjects()
    {
      _StaticRenderers = new List<GameObject>();

      if (_myBoxCollider == null)
      {
        return;
      }
      System.Object[] all = GameObject.FindObjectsOfType(typeof(GameObject));


      foreach (var curr in all)
      {
        if (!(curr is GameObject))
        {
          continue;
        }
        GameObject currGO = curr as GameObject;

        if (!currGO.activeInHierarchy || !currGO.activeSelf)
        {
          continue;
        }

        MeshRenderer currRenderer = currGO.GetComponent<MeshRenderer>();
        if (currRenderer == null)
        {
          continue;
        }

        // Both bounds are axis-aligned world boxes, so a rotated collider's test volume is its
        // enclosing box, not its exact shape.
        if (!currRenderer.bounds.Intersects(_myBoxCollider.bounds))
        {
          continue;
        }

        if (currGO.isStatic)
        {
          _StaticRenderers.Add(currGO);
        }
        else
        {
          _DynamicRenderers.Add(currGO);
        }
      }
    }

    /// <summary>
    /// Overlap is symmetric, so when two sectors both run this, each lists the other.
    /// </summary>
    public void ComputeNeighbors()
    {
      if (_myBoxCollider == null)
      {
        return;
      }
      PM2VisSector[] sectors = FindObjectsOfType<PM2VisSector>();
      foreach (var currSec in sectors)
      {
        if (currSec == this ||
          !currSec.gameObject.activeSelf ||
          !currSec.gameObject.activeInHierarchy ||
          currSec._myBoxCollider == null)
        {
          continue;
        }

        if (currSec._myBoxCollider.bounds.Intersects(_myBoxCollider.bounds))
        {
          _Neighbors.Add(currSec);
        }
      }
    }

    public bool IsNeighborOf(PM2VisSector inSector)
    {
      return _Neighbors.Contains(inSector);
    }

    void OnDrawGizmosSelected()
    {
      // Editor-only drawing: blue for this box, green for neighbors, white for static renderers,
      // red for dynamic ones.
      if (collider == null ||
        !(collider is BoxCollider))
      {
        return;
      }

      BoxCollider c = collider as BoxCollider;
      Gizmos.color = Color.blue;
      Gizmos.DrawWireCube(c.bounds.center, c.bounds.size);

      Gizmos.color = Color.green;
      foreach (PM2VisSector currSec in _Neighbors)
      {
        if (currSec.collider && currSec.collider is BoxCollider)
        {
          c = currSec.collider as BoxCollider;
          Gizmos.DrawWireCube(c.bounds.center, c.bounds.size);
        }
      }


      Gizmos.color = Color.white;
      foreach (GameObject currRend in _StaticRenderers)
      {
        Gizmos.DrawWireCube(currRend.renderer.bounds.center, currRend.renderer.bounds.size);
      }

      Gizmos.color = Color.red;
      foreach (GameObject currRend in _DynamicRenderers)
      {
        Gizmos.DrawWireCube(currRend.renderer.bounds.center, currRend.renderer.bounds.size);
      }
    }

    /// <summary>
    /// Sets the renderers directly, without the shared sets, so a renderer also owned by another
    /// sector can be turned off here while that sector is visible.
    /// </summary>
    public void ToggleVisibility(bool inIsVisible)
    {
      foreach (GameObject currObj in _StaticRenderers)
      {
        //RenderOnlyInEditor objects are left alone here.
        if (null != currObj.GetComponent<K.Util.RenderOnlyInEditor>())
        {
          continue;
        }

        currObj.renderer.enabled = inIsVisible;
      }
    }

    /// <summary>
    /// Example: sectors B and C share object X, and B neighbors the sector holding the player while
    /// C does not. B puts X in oVisible and removes it from oInvisible; C finds X already visible
    /// and leaves it. In either order X ends up visible, so X is hidden only when none of its
    /// sectors is visible.
    /// </summary>
    public void BuildVisSet(HashSet<GameObject> oVisible, HashSet<GameObject> oInvisible, bool inForceVisible = false)
    {


      // The manager forces this when no sector holds the player, so every renderer is shown.
      bool isVisible = inForceVisible || HasPlayer();

      if (!isVisible)
      {
        foreach (PM2VisSector currNeighbor in _Neighbors)
        {
          // A destroyed neighbor compares equal to null in Unity and is skipped; only activeSelf
          // is checked here.
          if (currNeighbor && currNeighbor.gameObject.activeSelf && currNeighbor.HasPlayer())
          {
            isVisible = true;
            break;
          }
        }
      }

      foreach (GameObject currObj in _StaticRenderers)
      {
        // Catches renderers destroyed after CacheGameObjects ran.
        if (null == currObj)
        {
          continue;
        }

        //RenderOnlyInEditor objects are left alone here.
        if (null != currObj.GetComponent<K.Util.RenderOnlyInEditor>())
        {
          continue;
        }

        if (isVisible)
        {
          if (!oVisible.Contains(currObj))
          {
            oVisible.Add(currObj);
          }
          if (oInvisible.Contains(currObj))
          {
            oInvisible.Remove(currObj);
          }
        }
        else
        {

          if (!oVisible.Contains(currObj) && !oInvisible.Contains(currObj))
          {
            oInvisible.Add(currObj);
          }
        }

      }
    }
  }
}
