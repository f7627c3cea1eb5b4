/*
 * A socket that Draggable3D items can be dropped into. The draggable calls Accepts while hovering
 * and at release, Receive on a valid drop, and Release when the item is picked up again. The
 * target keeps a single Occupant, snaps the item to the anchor, makes the anchor the item's home,
 * fires its events and completes the configured step on the active LabModule.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Ixlatia.ChemSpeedrun.Flow;

namespace Ixlatia.ChemSpeedrun.Interaction
{
    public class DropTarget : MonoBehaviour
    {
        [Serializable] public class DraggableEvent : UnityEvent<Draggable3D> { }

        [Tooltip("Only Draggable3D objects whose GameObject tag is in this list are accepted. Empty = accept anything.")]
        public string[] acceptedTags = new string[0];
        [Tooltip("Where the received item snaps to.")]
        public Transform anchor;
        [Tooltip("Step completed when a valid item lands here.")]
        public string completesStep = "";
        [Tooltip("Ring/glow shown while a valid item hovers over the socket.")]
        public GameObject highlight;
        public DraggableEvent onReceived;
        public DraggableEvent onReleased;

        public Draggable3D Occupant { get; private set; }

        private StepGate _gate;

        private void Awake()
        {
            _gate = GetComponent<StepGate>();
            // Without an anchor, the socket's own transform is the snap point.
            if (anchor == null) { anchor = transform; }
            SetHighlighted(false);
        }

        /// <summary>
        /// Checks run in this order: missing item, a different occupant, closed gate, then tags.
        /// The current occupant itself passes, so dropping the same item again is accepted.
        /// </summary>
        public bool Accepts(Draggable3D item)
        {
            if (item == null) { return false; }
            if (Occupant != null && Occupant != item) { return false; }
            if (_gate != null && !_gate.IsOpen) { return false; }
            // An empty list accepts any item; otherwise the item's GameObject tag must match one
            // entry.
            if (acceptedTags.Length == 0) { return true; }
            for (int i = 0; i < acceptedTags.Length; i++)
            {
                if (item.CompareTag(acceptedTags[i])) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Receive does not call Accepts itself; it relies on the caller and overwrites any
        /// existing Occupant.
        /// </summary>
        public void Receive(Draggable3D item)
        {
            Occupant = item;
            item.transform.SetPositionAndRotation(anchor.position, anchor.rotation);
            item.SetHome(anchor.position, anchor.rotation);
            onReceived?.Invoke(item);
            // The step is completed on every receive, repeat drops included, and the result of
            // Complete is ignored.
            if (!string.IsNullOrEmpty(completesStep) && LabModule.Active != null)
            {
                LabModule.Active.Complete(completesStep);
            }
        }

        public void Release(Draggable3D item)
        {
            // Called with an item that is not the occupant, this does nothing and fires no event.
            if (Occupant != item) { return; }
            Occupant = null;
            onReleased?.Invoke(item);
        }

        public void SetHighlighted(bool on) { if (highlight != null) { highlight.SetActive(on); } }
    }
}
