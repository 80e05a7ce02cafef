/*
 * A switch object in a room, built on ThingComponent. Its on/off state lives in the ObjectProperty
 * it was initialized with. Each change plays the on or off animation, recolors the light and, if
 * there is a transmitter, passes the new state to it.
 */
using UnityEngine;
using SYNONEX;

namespace EllaLor {
    public class SwitcherComponent : ThingComponent
    {
        public RoomModel roomData;
        public Animator animator;
        public Color offColor;
        public Color onColor;
        public Renderer lightRenderer;
        public Color assignedColor;
        public Renderer dynamicRenderer;
        public TransmitterComponent transmitter;

        public void InitSwitcher(RoomModel roomData, MapNode mapNode, ObjectProperty thingOp) {
            Init(roomData, mapNode, thingOp);


            this.roomData = roomData;
            // With no color key, assignedColor keeps its inspector value and is still applied to
            // the dynamic renderer.
            if (thingOp.color != null && !thingOp.color.Equals(string.Empty)) {
                this.assignedColor = RepositoryManager.Instance.GetColor(thingOp.color, 1f);
            }

            this.dynamicRenderer.material.color = this.assignedColor;
            if (this.transmitter != null) {
                if (thingOp.contents != null && !thingOp.contents.Equals(string.Empty)) {
                    this.transmitter.InitTransmitter(thingOp.contents, roomData);
                }
            }

            // The initial state goes through the same path as a toggle, so a transmitter also
            // receives it at init.
            SetSwitcherActive(thingOp.isOn, false);
        }


        public void InteractSwitcher() {
            SetSwitcherActive(!this.thingOp.isOn, true);
            
        }

        public void SetSwitcherActive(bool value, bool withMessage) {
            // Writing thingOp.isOn keeps the state where InteractSwitcher reads it to flip it.
            // Reading Renderer.material gives this renderer its own material copy, so recoloring
            // does not affect other objects.
            thingOp.isOn = value;
            if (thingOp.isOn) {
                animator.SetTrigger("on");
                lightRenderer.material.color = onColor;
            }
            else {
                animator.SetTrigger("off");
                lightRenderer.material.color = offColor;
            }

            if (transmitter != null) {
                transmitter.TransmitMessage(thingOp.isOn);
            }

        }


    }
}
