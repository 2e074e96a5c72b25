/*
 * Sets render queue values on this object's renderer materials once, at Awake.
 */
using UnityEngine;

namespace K {
    [AddComponentMenu("DalleTro/Rendering/SetRenderQueue")]
    internal class KSetRenderQueue:MonoBehaviour {
        [SerializeField]
        protected int[] m_queues = new int[]{ 3000 };

        protected void Awake() {
            Material[] mats = renderer.materials;
            // Pairs materials and queues by index and stops at the shorter array, so unmatched
            // materials keep their queue and surplus entries go unused.
            for(int i=0; i<mats.Length && i<m_queues.Length; ++i) {
                mats[i].renderQueue = m_queues[i];
            }
        }
    }//KSetRenderQueue
}//K
