/*
 * Animates two sets of texture scrollers and two materials in alternating halves, and draws a sine
 * line beside its rectified copy. OnEnable starts one looping coroutine that runs CycleHalf for
 * the clockwise set and then for the anticlockwise set. Each frame of a half sets scroller speeds
 * and material colors and redraws both lines. OnDisable stops the loop and sets each non-null
 * scroller's speed to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Phys.HSC_Part2.CH10
{
    public class FullWaveScrollControler : MonoBehaviour
    {
        public TextureScrolling[] clockScroller;
        public TextureScrolling[] aniClockScroller;

        [Header("Wave Motion")] public float maxSpeed = 0.4f;
        public float frequency = 2f;
        public float halfWaveTime = 1f;

        public Color activeColor = Color.green;
        public Color inactiveColor = Color.red;

        /// <summary>
        /// Cached shader property id, used to recolor both materials on every frame.
        /// </summary>
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        public int resolution = 100;
        public float amplitude = 1f;
        public float waveSpacing = 0.1f;
        public float dcOffset = -2f;

        /// <summary>
        /// Accumulates across frames and halves, so the drawn waves keep moving without a jump
        /// between halves.
        /// </summary>
        private float phase;

        [Header("Materials")] public Material clockMaterial;
        public Material aniClockMaterial;

        [Header("Wave Renderer")] public LineRenderer acWave;

        public LineRenderer dcWave;

        Coroutine mainRoutine;

        void OnEnable()
        {
            if (mainRoutine != null) StopCoroutine(mainRoutine);
            mainRoutine = StartCoroutine(PhaseSyncedSystem());
        }

        void OnDisable()
        {
            if (mainRoutine != null) StopCoroutine(mainRoutine);

            SetSpeed(clockScroller, 0);
            SetSpeed(aniClockScroller, 0);
        }

        IEnumerator PhaseSyncedSystem()
        {
            while (enabled)
            {
                // Waiting on each nested coroutine makes the two halves run strictly one after the
                // other.
                yield return StartCoroutine(CycleHalf(true));
                yield return StartCoroutine(CycleHalf(false));
            }
        }

        IEnumerator CycleHalf(bool isClockwise)
        {
            float t = 0;

            while (t < halfWaveTime)
            {
                t += Time.deltaTime;
                // The speed traces half a sine period over halfWaveTime, rising from 0 and falling
                // back toward 0; with the defaults, at t = 0.5 s it is sin(pi/2) * 0.4 = 0.4.
                float wave = Mathf.Sin((t / halfWaveTime) * Mathf.PI) * maxSpeed;

                // The active set gets the eased speed and activeColor, while the other set is held
                // at speed 0 and shown in inactiveColor.
                if (isClockwise)
                {
                    SetSpeed(clockScroller, wave);
                    SetSpeed(aniClockScroller, 0);

                    clockMaterial.SetColor(BaseColor, activeColor);
                    aniClockMaterial.SetColor(BaseColor, inactiveColor);
                }
                else
                {
                    SetSpeed(clockScroller, 0);
                    SetSpeed(aniClockScroller, wave);

                    clockMaterial.SetColor(BaseColor, inactiveColor);
                    aniClockMaterial.SetColor(BaseColor, activeColor);
                }

                DrawWaves();
                yield return null;
            }
        }

        void DrawWaves()
        {
            if (!acWave || !dcWave) return;

            acWave.positionCount = resolution;
            dcWave.positionCount = resolution;

            // Phase advances by frequency radians per second; x spans 0 to (resolution - 1) *
            // waveSpacing, which is 9.9 units with the defaults.
            phase += Time.deltaTime * frequency;

            for (int i = 0; i < resolution; i++)
            {
                float x = i * waveSpacing;

                // smooth signed sine (AC)
                float y = Mathf.Sin(x + phase) * amplitude;

                // DC = magnitude only
                float dc = Mathf.Abs(y);

                acWave.SetPosition(i, new Vector3(x, y, 0));
                // The second line uses the absolute value of each sine sample, so negative lobes
                // flip upward, then shifts it by dcOffset so it sits apart from the first; the
                // default -2 puts it 2 units lower.
                dcWave.SetPosition(i, new Vector3(x, dc + dcOffset, 0));
            }
        }

        void SetSpeed(TextureScrolling[] scrollers, float s)
        {
            if (scrollers == null) return;

            foreach (var t in scrollers)
            {
                if (t != null)
                    t.scrollSpeedY = s;
            }
        }
    }
}
