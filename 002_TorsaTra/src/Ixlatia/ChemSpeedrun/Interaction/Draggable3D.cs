/*
 * Lets an object be dragged on a horizontal plane just above its height and dropped onto
 * DropTargets. Drag callbacks only record state, namely the pointer's point on the plane and the
 * hovered socket. Update does the moving: toward the pointer while dragging, and back to the home
 * pose after a refused drop. A successful drop hands the item to the DropTarget, which snaps it
 * and makes the anchor its new home; the next drag releases it from that target first. A closed
 * StepGate on the object blocks starting a drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Ixlatia.ChemSpeedrun.Flow;
using Ixlatia.ChemSpeedrun.Util;

namespace Ixlatia.ChemSpeedrun.Interaction
{
    [RequireComponent(typeof(Collider))]
    public class Draggable3D : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public float liftHeight = 0.12f;
        public float followSpeed = 18f;
        public float returnSpeed = 10f;

        private Camera _cam;
        private StepGate _gate;
        private Vector3 _homePos;
        private Quaternion _homeRot;

        private Vector3 _targetPos;
        private float _dragPlaneY;
        private bool _dragging;
        private bool _returning;
        private DropTarget _hovered;
        public DropTarget CurrentTarget { get; private set; }

        private void Awake()
        {
            // Cached once; if there is no main camera at Awake, OnDrag does nothing.
            _cam = Camera.main;
            _gate = GetComponent<StepGate>();
            _homePos = transform.position;
            _homeRot = transform.rotation;
        }

        public void SetHome(Vector3 pos, Quaternion rot) { _homePos = pos; _homeRot = rot; }

        public void OnBeginDrag(PointerEventData e)
        {
            if (_gate != null && !_gate.IsOpen) { return; }
            _dragging = true;
            _returning = false;
            // The plane height is fixed when the drag starts: an item at y 0.8 moves on the plane
            // y 0.92.
            _dragPlaneY = transform.position.y + liftHeight;
            // Picking the item up releases its socket immediately, so onReleased fires even if the
            // item is dropped back on the same socket.
            if (CurrentTarget != null) { CurrentTarget.Release(this); CurrentTarget = null; }
        }

        public void OnDrag(PointerEventData e)
        {
            if (!_dragging || _cam == null) { return; }
            var ray = _cam.ScreenPointToRay(e.position);
            var plane = new Plane(Vector3.up, new Vector3(0f, _dragPlaneY, 0f));
            // If the ray misses the plane, for instance when it points above the horizon, the
            // previous target point is kept.
            if (plane.Raycast(ray, out float enter))
            {
                _targetPos = ray.GetPoint(enter);
            }

            DropTarget nearest = null;
            // Hits on the dragged object's own colliders are skipped, so the nearest other
            // collider under the pointer decides the drop target.
            float best = float.MaxValue;
            foreach (var hit in Physics.RaycastAll(ray, 100f))
            {
                if (hit.distance < best && !hit.collider.transform.IsChildOf(transform))
                {
                    best = hit.distance;
                    // If the nearest collider has no DropTarget above it, nearest becomes null, so
                    // an object in between clears the hover.
                    nearest = hit.collider.GetComponentInParent<DropTarget>();
                }
            }
            // The highlight is recomputed only when the hovered target changes, and it shows only
            // if that target would accept this item.
            if (nearest != _hovered)
            {
                if (_hovered != null) { _hovered.SetHighlighted(false); }
                _hovered = nearest;
                if (_hovered != null) { _hovered.SetHighlighted(_hovered.Accepts(this)); }
            }
        }

        public void OnEndDrag(PointerEventData e)
        {
            // Also runs after a refused begin; with nothing hovered, the item just returns home.
            _dragging = false;
            if (_hovered != null)
            {
                _hovered.SetHighlighted(false);
                // Acceptance is checked again at release, since the gate or occupant may have
                // changed during the drag.
                if (_hovered.Accepts(this))
                {
                    CurrentTarget = _hovered;
                    _hovered.Receive(this);
                    _hovered = null;
                    return;
                }
                _hovered = null;
            }
            _returning = true;
        }

        private void Update()
        {
            if (_dragging)
            {
                // Only position follows while dragging; rotation is left as it is.
                transform.position = Ease.Damp(transform.position, _targetPos, followSpeed, Time.deltaTime);
                return;
            }
            if (_returning)
            {
                transform.position = Ease.Damp(transform.position, _homePos, returnSpeed, Time.deltaTime);
                transform.rotation = Quaternion.Slerp(transform.rotation, _homeRot, Time.deltaTime * returnSpeed);
                // Snaps exactly home once within 0.01 units (squared distance 0.0001) and stops
                // returning.
                if ((transform.position - _homePos).sqrMagnitude < 0.0001f)
                {
                    transform.position = _homePos;
                    transform.rotation = _homeRot;
                    _returning = false;
                }
            }
        }
    }
}
