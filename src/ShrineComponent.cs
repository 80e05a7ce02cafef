/*
 * Shrine object whose on/off state is kept in thingOp.isOn and shown by colouring a signal
 * renderer. Initialisation applies the stored state, and interaction can only switch the shrine
 * on.
 */
using UnityEngine;

namespace EllaLor
{
    public class ShrineComponent : ThingComponent
    {   
        public RoomModel roomData;
        public Animator animator;
        public Color offColor;
        public Color onColor;
        public Renderer signalRenderer;

        public void InitShrine (RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp)
        {
            Init(roomData, mapNode, thingOp);
            this.roomData = roomData;
            
            SetShrineActive(thingOp.isOn);
        }

        public void InteractShrine ()
        {
            // if already on, do nothing.
            if (!this.thingOp.isOn)
            {
                SetShrineActive(true);
            }
        }

        public void SetShrineActive (bool value)
        {
            // The state is written to thingOp first, so the stored flag and the colour stay in
            // step.
            this.thingOp.isOn = value;

            if (value)
            {
                // Renderer.material gives this renderer its own material instance, so only this
                // shrine's colour changes.
                signalRenderer.material.color = onColor;
            }
            else
            {
                signalRenderer.material.color = offColor;
            }
        }
    }
}
