/*
 * Makes interactable objects glow as the player approaches and looks at them. At start it switches
 * the renderer's material to a highlight shader and can prepend an outline material instance.
 * Every update computes one strength from distance, view angle and an optional pulse, and writes
 * it to both the highlight property and the outline alpha. The strength is zero while the item is
 * stored in an inventory, and the outline instance is destroyed along with this component.
 */
using UnityEngine;

using PM2.Inventory;

namespace PM2
{
    [DontStore]
    public class PM2ObjectOutliner : PM2EntityBehavior
    {
        public float _GlowMul = 1;

        protected Material _DefaultMaterial;
        protected Material _HilightMaterialInstance;
        protected GameObject _PlayerGO;
        protected PM2InvItemBase _Item;

        /// <summary>
        /// Fallback distances: glow begins at the far distance and reaches full strength at the
        /// near one.
        /// </summary>
        protected float _StartPlayerDistance = 2;
        protected float _EndPlayerDistance = 1;

        protected override void EntityStart()
        {
            _EndPlayerDistance = K.Globals.sCfg.GetFloat("GAME.InteractableGlowDistanceMin", 1);
            _StartPlayerDistance = K.Globals.sCfg.GetFloat("GAME.InteractableGlowDistanceMax", 2);

            _Item = GetComponent<PM2InvItemBase>();
            // Falls back to the parent's item, so an outliner on a child mesh follows the parent's
            // inventory state.
            if (_Item == null && gameObject.transform.parent != null)
            {
                _Item = gameObject.transform.parent.gameObject.GetComponent<PM2InvItemBase>();
            }

            Renderer rdr = K.Unity.GetThisOrChildComponentRecursive<Renderer>(gameObject);
            if (rdr == null)
            {
                K.Log.Error(GetType().Name + ": GameObject " + gameObject.name + " doesn't have a Mesh Rendered!");
                return;
            }

            // Renderer.material gives this renderer its own material instance, so the shader swap
            // and _Hilight changes affect only this object.
            _DefaultMaterial = rdr.material;

            if (K.Globals.sCfg.GetBool("GAME.InteractableGlowEnabled", true) && _DefaultMaterial && PM2SceneLogicMain.Get()._ObjectHilightShader)
            {
                _DefaultMaterial.shader = PM2SceneLogicMain.Get()._ObjectHilightShader;
            }

            if (K.Globals.sCfg.GetBool("GAME.InteractableOutlineEnabled", false) 
                && PM2SceneLogicMain.Get()._ObjectOutlineMaterial != null)
            {
                _HilightMaterialInstance = GameObject.Instantiate(PM2SceneLogicMain.Get()._ObjectOutlineMaterial) as Material;
                if(_HilightMaterialInstance == null)
                {
                    K.Log.Error(this.GetType().Name + ": GameObject " + gameObject.name + " failed to instantiate prefab instance!!");
                }

                // The outline material goes first in the new array, ahead of all the renderer's
                // existing materials.
                Material[] matsCopy = new Material[rdr.materials.Length + 1];
                matsCopy[0] = _HilightMaterialInstance;
                for(int i = 0; i < rdr.materials.Length; ++i)
                {
                    matsCopy[i+1] = rdr.materials[i];
                }

                rdr.materials = matsCopy;
            }

            UpdateHilightColor();
        }

        protected override void EntityUpdate()
        {
            UpdateHilightColor();
        }

        private void UpdateHilightColor()
        {
            if (_PlayerGO == null)
            {
                _PlayerGO = GameObject.FindGameObjectWithTag("Player");
                if (_PlayerGO == null)
                    return;
            }

            float distance = (_PlayerGO.transform.position - gameObject.transform.position).magnitude;
            
            // Config values, read every frame, take precedence over the distances set at start.
            float startDist = K.Globals.sCfg.GetFloat("GAME.InteractableOutlineStartDist", _StartPlayerDistance);
            float endDist = K.Globals.sCfg.GetFloat("GAME.InteractableOutlineEndDist", _EndPlayerDistance);
            // For example, with start 2 and end 1, a distance of 1.5 gives (2-1.5)/(2-1) = 0.5; at
            // 2.5 it clamps to 0, and at 0.8 it clamps to 1.
            float srcDistFactor = Mathf.Clamp01((startDist - distance) / (startDist - endDist));
            
            if(_Item != null && _Item.IsInInventory())
               srcDistFactor = 0;

            Ray lookRay = PM2SceneLogicMain.Get().GetPlayerLookRay();

            Vector3 dirToMe;
            Collider col = collider;
            // Uses the parent's collider when this object has none, and aims at the collider's
            // center rather than the pivot when it is a box, capsule or sphere.
            if(col == null && transform.parent != null)
                col = transform.parent.collider;
                
            if(col is BoxCollider)
                dirToMe = col.transform.TransformPoint((col as BoxCollider).center) - lookRay.origin;
            else if(col is CapsuleCollider)
                dirToMe = col.transform.TransformPoint((col as CapsuleCollider).center) - lookRay.origin;
            else if(col is SphereCollider)
                dirToMe = col.transform.TransformPoint((col as SphereCollider).center) - lookRay.origin;
            else
                dirToMe = transform.position - lookRay.origin;
            
            dirToMe.Normalize();
            float lookingAngle = Vector3.Angle(lookRay.direction, dirToMe);
            float lookingAngleArea = K.Globals.sCfg.GetFloat("GAME.InteractableGlowLookAngle", 55);
            // Look factor runs from the 0.3 base outside the angle cone up to 0.9 when looking
            // straight at the object; for example, with 55 degrees and an angle of 27.5, 0.3 + 0.5
            // * 0.6 = 0.6.
            float srcLookMul = K.Globals.sCfg.GetFloat("GAME.InteractableGlowLookMulBase", 0.3F) + Mathf.Clamp01((lookingAngleArea - lookingAngle)/lookingAngleArea) * K.Globals.sCfg.GetFloat("GAME.InteractableGlowLookMulStrength", 0.6f);
            srcLookMul *= _GlowMul;
            
            if(K.Globals.sCfg.GetBool("GAME.InteractableGlowAnimate", true))
            {   
                float animValue = Time.time *  K.Globals.sCfg.GetFloat("GAME.InteractableGlowSpeed", 2f);
                // Triangle wave between 0 and 1: the fractional part rises when the integer part
                // is even and falls when it is odd, so at speed 2 the glow pulses once per second.
                srcLookMul *= ((int)animValue) % 2 == 0 ? animValue%1 : 1-animValue%1;
            }
	        
            UpdateOutline(srcDistFactor*srcLookMul);
            UpdateHilight(srcDistFactor*srcLookMul);        
        }
        
        protected void UpdateOutline(float inAmount)
        {
            if (_HilightMaterialInstance)
            {
                Color origOutlineColor = _HilightMaterialInstance.GetColor("_OutlineColor");
                // Only the alpha changes; the outline's color stays as copied from the source
                // material.
                origOutlineColor.a = inAmount;
                _HilightMaterialInstance.SetColor("_OutlineColor", origOutlineColor);
            }
        }

        protected void UpdateHilight(float inAmount)
        {
            if (_DefaultMaterial && _DefaultMaterial.HasProperty("_Hilight"))
            {
                // _Hilight runs from 1 with no glow up to 3 at full strength.
                _DefaultMaterial.SetFloat("_Hilight", 1+inAmount*2);
            }
        }

        /// <summary>
        /// Frees the outline material instance created in EntityStart.
        /// </summary>
        void OnDestroy()
        {
            if(_HilightMaterialInstance)
            {
                DestroyImmediate(_HilightMaterialInstance);
            }
        }
    }
}
