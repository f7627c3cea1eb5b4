/*
 * Switches a 3D mango between a raw state and a ripe state with one button. Start wires the button
 * and calls ResetToRaw, which sets the raw color, spawns a random sour prefab at each spawn point
 * and shows the sour panel. A click while raw starts RipenMangoRoutine, which blends the color
 * over ripenDuration while MagicAtomSwapRoutine replaces each atom with a random sweet prefab. A
 * click while ripe resets at once. isAnimating blocks clicks during ripening, isRipe picks the
 * direction, and activeAtoms is the list that both spawning and swapping change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using _TALTANOR.Script.Chemistry.Module1;

namespace _SSC.Script.Chemistry.Module1
{
    public class MangoModuleController : MonoBehaviour
    {
        [Header("--- 3D References ---")]
        public Renderer mangoRenderer;
        [Tooltip("আমের চারপাশে যেখানে অণুগুলো বসবে সেই খালি GameObject-গুলো এখানে দিন")]
        public Transform[] atomSpawnPoints;

        [Header("--- Atom Prefabs ---")]
        public GameObject[] sourAtoms;
        public GameObject[] sweetAtoms;

        [Header("--- UI References ---")]
        public Button btnTimeLapse;
        public TextMeshProUGUI txtTimeLapseBtn;

        [Header("--- Info Panels ---")]
        public GameObject panelSourAcids;
        public GameObject panelSweetSugars;

        [Header("--- Colors & Timing ---")]
        public Color rawMangoColor = new Color(0.3f, 0.7f, 0.2f);
        public Color ripeMangoColor = new Color(0.9f, 0.8f, 0.1f);
        public float ripenDuration = 2.5f;

        private bool isRipe = false;
        private bool isAnimating = false;
        private List<GameObject> activeAtoms = new List<GameObject>();

        private void Start()
        {
            if (btnTimeLapse != null)
            {
                // Clearing first stops runtime listeners from piling up on the button.
                btnTimeLapse.onClick.RemoveAllListeners();
                btnTimeLapse.onClick.AddListener(OnTimeLapseClicked);
            }
            ResetToRaw();
        }

        public void OnTimeLapseClicked()
        {
            // Clicks are dropped while ripening; the reset is instant, so it needs no guard.
            if (isAnimating) return;

            if (!isRipe) StartCoroutine(RipenMangoRoutine());
            else ResetToRaw();
        }

        private IEnumerator RipenMangoRoutine()
        {
            isAnimating = true;
            float elapsed = 0f;

            UpdateInfoPanels(true);
            if (txtTimeLapseBtn) txtTimeLapseBtn.text = "কাঁচা করুন";

            StartCoroutine(MagicAtomSwapRoutine());

            Vector3 originalScale = mangoRenderer.transform.localScale;

            while (elapsed < ripenDuration)
            {
                elapsed += Time.deltaTime;
                // On the last frame t can slightly exceed 1. Color.Lerp clamps it, and the scale
                // is restored after the loop.
                float t = elapsed / ripenDuration;

                mangoRenderer.material.color = Color.Lerp(rawMangoColor, ripeMangoColor, t);

                // Sin(t*pi) rises from 0 to 0.05 at t = 0.5 and falls back, stretching x and z
                // while squashing y by the same amount.
                float wiggle = Mathf.Sin(t * Mathf.PI) * 0.05f;
                mangoRenderer.transform.localScale = originalScale + new Vector3(wiggle, -wiggle, wiggle);

                yield return null;
            }

            mangoRenderer.transform.localScale = originalScale;
            isRipe = true;
            isAnimating = false;
        }

        private IEnumerator MagicAtomSwapRoutine()
        {
            // Spreads the swaps over half the ripening time: 2.5 s with 5 atoms gives 1.25 / 5 =
            // 0.25 s between swaps. Max(1, ...) avoids dividing by zero when there are no atoms.
            float delay = (ripenDuration * 0.5f) / Mathf.Max(1, activeAtoms.Count);

            for (int i = 0; i < activeAtoms.Count; i++)
            {
                if (activeAtoms[i] == null) continue;

                Vector3 pos = activeAtoms[i].transform.position;
                MagicAtomVFX.SpawnMagicPoof(pos, Color.cyan);

                Destroy(activeAtoms[i]);

                // With no sweet prefabs the sour atom is still destroyed. Its entry keeps the
                // destroyed object, which later compares equal to null and is skipped.
                if (sweetAtoms != null && sweetAtoms.Length > 0)
                {
                    GameObject newAtom = Instantiate(sweetAtoms[Random.Range(0, sweetAtoms.Length)], pos, Quaternion.identity);
                    newAtom.transform.parent = this.transform;
                    activeAtoms[i] = newAtom;

                    StartCoroutine(PopInRoutine(newAtom.transform));
                }

                yield return new WaitForSeconds(delay);
            }
        }

        private void SpawnAtoms(GameObject[] prefabsToChooseFrom)
        {
            // All current atoms are destroyed first, so the list holds only one set at a time.
            foreach (GameObject atom in activeAtoms)
            {
                if (atom != null) Destroy(atom);
            }
            activeAtoms.Clear();

            // Without spawn points or prefabs the list stays empty, and ripening then swaps
            // nothing.
            if (atomSpawnPoints == null || prefabsToChooseFrom == null || prefabsToChooseFrom.Length == 0) return;

            foreach (Transform spot in atomSpawnPoints)
            {
                if (spot == null) continue;

                GameObject prefab = prefabsToChooseFrom[Random.Range(0, prefabsToChooseFrom.Length)];
                GameObject newAtom = Instantiate(prefab, spot.position, Quaternion.identity);

                newAtom.transform.parent = this.transform;
                activeAtoms.Add(newAtom);
            }
        }

        private void ResetToRaw()
        {
            mangoRenderer.material.color = rawMangoColor;
            SpawnAtoms(sourAtoms);

            UpdateInfoPanels(false);
            if (txtTimeLapseBtn) txtTimeLapseBtn.text = "পাকা করুন";
            isRipe = false;
        }

        private void UpdateInfoPanels(bool showSweetPanel)
        {
            if (panelSourAcids != null) panelSourAcids.SetActive(!showSweetPanel);
            if (panelSweetSugars != null) panelSweetSugars.SetActive(showSweetPanel);
        }

        /// <summary>
        /// Grows the transform from zero toward 1.2 times its scale over 0.3 s, then snaps it back
        /// to the original scale, giving a brief overshoot.
        /// </summary>
        private IEnumerator PopInRoutine(Transform t)
        {
            Vector3 finalScale = t.localScale;
            t.localScale = Vector3.zero;
            float el = 0;
            while (el < 0.3f)
            {
                el += Time.deltaTime;
                t.localScale = Vector3.Lerp(Vector3.zero, finalScale * 1.2f, el / 0.3f);
                yield return null;
            }
            t.localScale = finalScale;
        }
    }
}
