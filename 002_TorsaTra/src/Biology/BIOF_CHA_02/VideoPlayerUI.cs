/*
 * Links a UI slider to a video controller. On start, if the slider, controller and clip all exist,
 * the slider's range runs from zero to the video's duration. An EventTrigger on the slider is
 * reused or added, and drag-begin and drag-end entries on it toggle a dragging flag. Slider value
 * changes are passed to the controller as a seek position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Biology.BIOF_CHA_02 {
    public class VideoPlayerUI : MonoBehaviour {
        public Slider videoSlider;
        public VideoPlayerController videoControl;
        private bool _isDragging = false;
        private bool _wasPlayingBeforeDrag = false;

        void Start() {
            if (videoSlider && videoControl && videoControl.videoPlayer.clip) {
                videoSlider.minValue = 0f;
                videoSlider.maxValue = videoControl.GetVideoDuration();

                // Setup Drag Listeners
                var trigger = videoSlider.gameObject.GetComponent<EventTrigger>();
                if (trigger == null) trigger = videoSlider.gameObject.AddComponent<EventTrigger>();

                // 1. On Begin Drag
                EventTrigger.Entry beginDrag = new EventTrigger.Entry();
                beginDrag.eventID = EventTriggerType.BeginDrag;
                beginDrag.callback.AddListener((data) => { _isDragging = true; });
                trigger.triggers.Add(beginDrag);

                // 2. On End Drag
                EventTrigger.Entry endDrag = new EventTrigger.Entry();
                endDrag.eventID = EventTriggerType.EndDrag;
                endDrag.callback.AddListener((data) => { _isDragging = false; });
                trigger.triggers.Add(endDrag);
            }
        }

        void Update() { }

        /// <summary>
        /// The slider value is in the same units as GetVideoDuration, because that call set
        /// maxValue; with no controller the change is ignored.
        /// </summary>
        public void OnSliderValueChanged() {
            if (videoControl) videoControl.SetVideoPosition(videoSlider.value);
        }
    }
}
