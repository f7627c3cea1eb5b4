/*
 * Turns pointer input on a UI rect into lab actions: dragging orbits, scrolling zooms, and a plain
 * click is raycast into the model scene to inspect what it hits. The dragged flag is cleared on
 * pointer down and set when a drag starts, so the click that ends a drag does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace WellaLio.Chemistry.ChapterEight
{
    public class ChapterEightViewport:MonoBehaviour,IDragHandler,IScrollHandler,IPointerClickHandler,IBeginDragHandler,IEndDragHandler ,IPointerDownHandler
    {
        
        public ChapterEightLab lab;
        bool dragged;

        public void OnPointerDown(PointerEventData e)
        {
            dragged=false;
        }

        public void OnBeginDrag(PointerEventData e)
        {
            dragged=true;
        }

        public void OnEndDrag(PointerEventData e)
        {
            
        }

        public void OnDrag(PointerEventData e){lab.Orbit(e.delta);}
        public void OnScroll(PointerEventData e){lab.Zoom(e.scrollDelta.y);}
        public void OnPointerClick(PointerEventData e)
        {
            if(dragged)
            {
                dragged=false;
                return;
            }

            var r=transform as RectTransform;
            if(!RectTransformUtility.ScreenPointToLocalPointInRectangle(r,e.position,e.pressEventCamera,out var p))return;
            // Normalizes the local point to 0..1 across the rect to use as a viewport point, e.g.
            // a click at the rect's centre gives (0.5, 0.5).
            var uv=new Vector2((p.x-r.rect.xMin)/r.rect.width,(p.y-r.rect.yMin)/r.rect.height);
            if(Physics.Raycast(lab.modelCamera.ViewportPointToRay(uv),out var hit,100f,1<<31))lab.Inspect(hit.collider.name);
        }
    }
}
