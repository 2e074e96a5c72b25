using UnityEngine;
using K;

namespace KEngine
{
    /// <summary>
    /// Virtual Start and Update let subclasses replace Unity's lifecycle callbacks.
    /// </summary>
    public class keGameData : MonoBehaviour
    {
        // Use this for initialization
        public virtual void Start()
        {
        }

        // Update is called once per frame
        public virtual void Update()
        {
        }
    }
}
