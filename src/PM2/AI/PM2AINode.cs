/*
 * Marks a waypoint in an AI path. Each node links to the next through _NextNode, carries a type
 * string and a wait range, and keeps a list of objects heading to it so callers can ask whether
 * anyone is already pursuing it. At runtime the child named editormesh is hidden. In the editor,
 * selecting a node draws its chain of links with arrowheads.
 */
using System.Collections.Generic;
using UnityEngine;
using K;
using PM2;

namespace PM2.AI
{
    public class PM2AINode : MonoBehaviour
    {
        public string _NodeType;
        public GameObject _NextNode;
        public float _WaitTimeMin;
        public float _WaitTimeMax;
        public bool _UseOrientationAsLookDirection = true;


        /// <summary>
        /// Each object is held once: AddNewPursuingObject ignores an object already in the list,
        /// and removing an absent object does nothing.
        /// </summary>
        protected List<GameObject> _CurrentlyPursuingObjects = new List<GameObject>();


        /// <summary>
        /// Count is based on number of GameObjects added.
        /// - So, it'll be approximate if the same GameObject is added more than once via different components.
        /// </summary>
        /// <param name="inObj"></param>
        public void AddNewPursuingObject(GameObject inObj)
        {
            if (!_CurrentlyPursuingObjects.Contains(inObj))
                _CurrentlyPursuingObjects.Add(inObj);
        }


        public void RemovePursuingObject(GameObject inObj)
        {
            _CurrentlyPursuingObjects.Remove(inObj);
        }

        public bool HasAnyPursuingObject()
        {
            return _CurrentlyPursuingObjects.Count > 0;
        }



        



        void Start()
        {
            //Hide editor mesh, these will usually be visible in editor for easy object management.
            Transform tTrans = transform.FindChild("editormesh");
            if (tTrans && tTrans.gameObject)
                tTrans.gameObject.SetActive(false);
        }


        void Update()
        {
        }

        /// <summary>
        /// Draws a sphere one unit above the node, then walks the _NextNode chain. Each link is
        /// drawn lifted 0.1 along the current node's up axis, with an arrowhead at the far end made
        /// of two lines that end one unit back along the link and one unit to either side of it.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Gizmos.DrawSphere(transform.position + transform.up, 0.25F);

            GameObject tThis = this.gameObject;
            GameObject tNextN = this._NextNode;
            int tSafetyLoop = 0;

            while (tNextN != null)
            {
                var tDir = tNextN.transform.position - tThis.transform.position;
                var tOffset = tThis.transform.up * 0.1f;

                var tTemp = Vector3.Cross(tThis.transform.up, tDir);
                tTemp.Normalize();
                tDir.Normalize();

                Gizmos.DrawLine(tThis.transform.position + tOffset, tNextN.transform.position + tOffset);
                Gizmos.DrawLine(tNextN.transform.position + tOffset, tNextN.transform.position + tTemp - tDir + tOffset);
                Gizmos.DrawLine(tNextN.transform.position + tOffset, tNextN.transform.position + (tTemp * -1) - tDir + tOffset);

                tThis = tNextN;
                tNextN = tNextN.GetComponent<PM2AINode>()._NextNode;


                //Break for tight path
                if (tThis == this.gameObject)
                    break;

                // A loop that never returns to this node would otherwise never end, so the walk
                // stops after 101 links.
                ++tSafetyLoop;
                if (tSafetyLoop > 100)
                {
                    Log.Error("AI Node: Path drawing exceeded max nodes " + 100 + ", potentially infinite loop?");
                    break;
                }
            }
        }
    }
}
