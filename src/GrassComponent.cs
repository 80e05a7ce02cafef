/*
 * Drives a grass object's animation. InitGrass runs the base thing setup, resets the animator,
 * jumps to the cut state if the record is already dead, and can tint every child renderer.
 * CutGrass plays the cut and spawns a particle effect on the first cut only. Units entering or
 * leaving the trigger toggle a lie-down flag.
 */
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
    public class GrassComponent : ThingComponent
    {
        public Animator animator;
        public ParticleSystem particle_grasscut;

        public bool useDynamicColor;
        public Color grassColor;
        public Renderer[] grassRenderer;

        public void InitGrass(RoomModel roomData, MapNode mapNode, ObjectProperty thingOp)
        {
            this.Init(roomData, mapNode, thingOp);
            
            animator.SetTrigger("reset");

            if(thingOp.isDead)
            {
                animator.SetTrigger("cut");
            }
            grassRenderer = GetComponentsInChildren<Renderer>();

            if(useDynamicColor)
            {
                foreach(Renderer ren in grassRenderer)
                {
                    // Reading .material gives each renderer its own material instance, so the tint
                    // changes only this grass.
                    ren.material.color = grassColor;
                }
            }
        }

        private void SetAnimatorEnable()
        {
            animator.enabled = true;
        }
        
        public void CutGrass()
        {
            animator.SetTrigger("cut");
            // Checked before isDead is set below, so later calls to CutGrass spawn no further
            // effect.
            if(!this.thingOp.isDead)
            {
                if(this.particle_grasscut != null)
                {
                    GameObject grassEffect = GameObject.Instantiate(particle_grasscut, this.transform.position + new Vector3(0.0f, 0.5f, 0.0f), Quaternion.Euler(-90f, 0.0f, 0.0f)).gameObject;
                    // The effect object is destroyed once the particle system's main duration has
                    // passed.
                    GameObject.Destroy(grassEffect, particle_grasscut.main.duration);
                }
                else
                {
                    Debug.Log("particle_grasscut is not assigned");
                }
            }
            this.thingOp.isDead = true;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Unit"))
            {
                animator.SetBool("lie", true);
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Unit"))
            {
                animator.SetBool("lie", false);
            }
        }
        
    }
}
