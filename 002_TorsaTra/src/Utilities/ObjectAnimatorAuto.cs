/*
 * Plays procedural scale, rotation, position and color effects on this object, either continuously
 * or on a timer. With interval at zero or below, Update drives a looping Bounce, Pulse or Rotate
 * from Time.time. With a positive interval, Update calls PlayEffect each time the interval
 * elapses, which starts one of the timed coroutines. Each coroutine sets isRunningEffect and
 * clears it when it ends. While it is set, Update and further PlayEffect calls do nothing, so only
 * one timed effect runs at a time. Scale, rotation and color captured in Awake are the bases the
 * effects work from, and the timed effects restore them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Utilities
{
    public class ObjectAnimatorAuto : MonoBehaviour
    {
        [Header("Animation Setup")]
        public AnimationMode animationType = AnimationMode.Bounce;

        [Header("General Settings")]
        public float speed = 1f;
        public float intensity = 0.2f;
        [Tooltip("If > 0, animation will play periodically at this interval (seconds)")]
        public float interval = 0f;

        [Header("Attached Objects")]
        public List<Transform> attachedObjects = new List<Transform>();
        public bool swingAttached = true;
        public float swingSpeed = 2f;
        public float swingAngle = 15f;
        public float followDistance = 0.5f;

        [Header("Color Flash Settings")]
        public SpriteRenderer targetRenderer;
        public Color flashColor = Color.yellow;

        private Vector3 startScale;
        private Quaternion startRot;
        /// <summary>
        /// Set only when targetRenderer is assigned at Awake.
        /// </summary>
        private Color originalColor;
        private bool isRunningEffect = false;
        private float lastPlayTime;

        private void Awake()
        {
            startScale = transform.localScale;
            startRot = transform.rotation;
            if (targetRenderer)
            {
                originalColor = targetRenderer.color;
            }
        }

        private void Update()
        {
            // While a timed effect runs, the whole frame is skipped, including the swing of
            // attached objects.
            if (isRunningEffect) return;

            // Handle interval auto-play
            if (interval > 0f && (Time.time - lastPlayTime) >= interval)
            {
                lastPlayTime = Time.time;
                PlayEffect(animationType);
                return;
            }

            // Looping animations like Bounce, Pulse, Rotate
            if (interval <= 0f)
            {
                PlayContinuous(animationType);
            }

            AnimateAttachedObjects();
        }

        void PlayContinuous(AnimationMode mode)
        {
            switch (mode)
            {
                case AnimationMode.Bounce:
                    // Bounce adds a sine offset to every axis: with intensity 0.2, a scale of 1
                    // swings between 0.8 and 1.2, completing a cycle every 2π/speed seconds.
                    float bounceOffset = Mathf.Sin(Time.time * speed) * intensity;
                    transform.localScale = startScale + Vector3.one * bounceOffset;
                    break;

                case AnimationMode.Pulse:
                    // Pulse remaps the sine from −1..1 to 0..1, so the scale only grows: intensity
                    // 0.2 multiplies startScale by a factor from 1 to 1.2.
                    float pulse = (Mathf.Sin(Time.time * speed) + 1f) * 0.5f;
                    transform.localScale = startScale * (1f + pulse * intensity);
                    break;

                case AnimationMode.Rotate:
                    // Turns about the local z axis at 50 degrees per second per unit of speed,
                    // frame-rate independent through deltaTime.
                    transform.Rotate(Vector3.forward, speed * 50f * Time.deltaTime);
                    break;
            }
        }

        void AnimateAttachedObjects()
        {
            if (!swingAttached) return;

            for (int i = 0; i < attachedObjects.Count; i++)
            {
                if (attachedObjects[i])
                {
                    // Adding the index shifts each object's phase so neighbours do not swing in
                    // step; each object is pinned followDistance below this one in world space and
                    // given an absolute z rotation.
                    float swing = Mathf.Sin(Time.time * swingSpeed + i) * swingAngle;
                    attachedObjects[i].position = transform.position + Vector3.down * followDistance;
                    attachedObjects[i].rotation = Quaternion.Euler(0, 0, swing);
                }
            }
        }

        public void PlayEffect(AnimationMode mode)
        {
            // A request made while an effect is running is dropped, not queued.
            if (isRunningEffect) return;

            switch (mode)
            {
                case AnimationMode.Shake:
                    StartCoroutine(ShakeRoutine());
                    break;
                case AnimationMode.Boom:
                    StartCoroutine(BoomRoutine());
                    break;
                case AnimationMode.SquashStretch:
                    StartCoroutine(SquashStretchRoutine());
                    break;
                case AnimationMode.SpinPop:
                    StartCoroutine(SpinPopRoutine());
                    break;
                case AnimationMode.ColorFlash:
                    StartCoroutine(ColorFlashRoutine());
                    break;
            }
        }

        IEnumerator ShakeRoutine()
        {
            isRunningEffect = true;
            Vector3 originalPos = transform.localPosition;
            float t = 0;
            while (t < 0.3f)
            {
                // Jitters within a circle of radius intensity in the XY plane for 0.3 s, then
                // snaps back to the position saved at the start.
                transform.localPosition = originalPos + (Vector3)Random.insideUnitCircle * intensity;
                t += Time.deltaTime;
                yield return null;
            }
            transform.localPosition = originalPos;
            isRunningEffect = false;
        }

        IEnumerator BoomRoutine()
        {
            isRunningEffect = true;
            float t = 0;
            while (t < 0.25f)
            {
                // sin(t/0.25·π) rises from 0 to 1 at mid-effect and falls back, so the scale peaks
                // at startScale·(1+intensity) halfway through.
                float scaleFactor = Mathf.Lerp(1f, 1f + intensity, Mathf.Sin(t / 0.25f * Mathf.PI));
                transform.localScale = startScale * scaleFactor;
                t += Time.deltaTime;
                yield return null;
            }
            transform.localScale = startScale;
            isRunningEffect = false;
        }

        IEnumerator SquashStretchRoutine()
        {
            isRunningEffect = true;
            float t = 0;
            while (t < 0.3f)
            {
                float s = Mathf.Sin(t / 0.3f * Mathf.PI);
                transform.localScale = new Vector3(
                    startScale.x * (1 + s * intensity),
                    startScale.y * (1 - s * 0.5f),
                    startScale.z);
                t += Time.deltaTime;
                yield return null;
            }
            transform.localScale = startScale;
            isRunningEffect = false;
        }

        IEnumerator SpinPopRoutine()
        {
            isRunningEffect = true;
            float t = 0;
            while (t < 0.3f)
            {
                float scaleFactor = Mathf.Lerp(1f, 1f + intensity, Mathf.Sin(t / 0.3f * Mathf.PI));
                transform.localScale = startScale * scaleFactor;
                // One full turn over 0.3 s on top of the Awake rotation, applied in world space
                // through transform.rotation.
                transform.rotation = startRot * Quaternion.Euler(0, 0, 360 * t / 0.3f);
                t += Time.deltaTime;
                yield return null;
            }
            transform.localScale = startScale;
            transform.rotation = startRot;
            isRunningEffect = false;
        }

        IEnumerator ColorFlashRoutine()
        {
            // Without a renderer the routine ends before setting isRunningEffect, so other effects
            // are not blocked.
            if (!targetRenderer)
                yield break;

            isRunningEffect = true;
            float t = 0;
            while (t < 0.2f)
            {
                targetRenderer.color = Color.Lerp(originalColor, flashColor, Mathf.Sin(t / 0.2f * Mathf.PI));
                t += Time.deltaTime;
                yield return null;
            }
            targetRenderer.color = originalColor;
            isRunningEffect = false;
        }

        public enum AnimationMode
        {
            None,
            Bounce,
            Pulse,
            Rotate,
            Shake,
            Boom,
            SquashStretch,
            SpinPop,
            ColorFlash
        }
    }
}
