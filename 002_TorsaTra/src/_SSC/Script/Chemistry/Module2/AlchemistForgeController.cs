/*
 * Runs a 3D furnace puzzle in which metals dragged in by DraggableMetal3D are recorded by name and
 * destroyed. Once two or more are in, the heat button turns on. Heating waits 1.5 seconds and
 * succeeds only if the list holds exactly the two configured metals; success spawns a floating,
 * spinning sword, and anything else plays the failure effects. ResetForge clears the list, removes
 * the sword and asks a MetalSpawner to respawn the metals. It runs at Start, on the reset button
 * and when the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Module2
{
    public class AlchemistForgeController : MonoBehaviour
    {
        [Header("--- Metal Ingredients ---")]
        public string correctMetal1 = "Copper";
        public string correctMetal2 = "Tin";
        /// <summary>
        /// Names are kept in drop order. Duplicates and extra entries are kept too, and either one
        /// makes heating fail.
        /// </summary>
        private List<string> addedMetals = new List<string>();

        [Header("--- 3D References ---")]
        public Transform furnaceDropZone;
        public GameObject bronzeSwordPrefab;
        public Transform swordSpawnPoint; 

        [Header("--- Particles & Audio ---")]
        public ParticleSystem explosionSmoke; 
        public ParticleSystem magicSparkles;  
        public AudioSource audioSource;
        public AudioClip errorBlastSound;
        public AudioClip successMagicSound;

        [Header("--- UI References ---")]
        public TextMeshProUGUI txtMessage;
        public Button btnHeatFurnace;
        public Button btnReset;
        
        /// <summary>
        /// ForgeRoutine sets this and only ResetForge clears it, so after one result, drops and
        /// heating are ignored until a reset.
        /// </summary>
        private bool isProcessing = false;
        private GameObject spawnedSword;

        void Start()
        {
            if (btnHeatFurnace) btnHeatFurnace.onClick.AddListener(ProcessMetals);
            if (btnReset) btnReset.onClick.AddListener(ResetForge);
            ResetForge();
        }

        void OnDisable() { ResetForge(); }

        public void AddMetalToFurnace(string metalName, GameObject metalObj)
        {
            // While heating, a dropped metal is neither recorded nor destroyed.
            if (isProcessing) return;

            addedMetals.Add(metalName);
            
            Destroy(metalObj); // Drop into furnace
            
            txtMessage.text = "Pzwjø‡Z †hvM Kiv n‡q‡Q: " + GetAnsiMetalName(metalName);
            txtMessage.color = Color.yellow;

            // The button stays on after a third drop. The limit of exactly two is applied only in
            // ForgeRoutine.
            if (addedMetals.Count >= 2 && btnHeatFurnace != null)
            {
                btnHeatFurnace.interactable = true; 
                txtMessage.text += "\nGLb Zvc `vI!";
            }
        }

        void ProcessMetals()
        {
            if (isProcessing || addedMetals.Count < 2) return;
            StartCoroutine(ForgeRoutine());
        }

        IEnumerator ForgeRoutine()
        {
            isProcessing = true;
            if (btnHeatFurnace != null) btnHeatFurnace.interactable = false;
            
            txtMessage.text = "Pzwjø‡Z Zvc †`Iqv n‡”Q...";
            txtMessage.color = Color.white;

            yield return new WaitForSeconds(1.5f);

            bool hasCopper = addedMetals.Contains(correctMetal1);
            bool hasTin = addedMetals.Contains(correctMetal2);

            // Copper plus copper fails because tin is missing. Copper, tin and iron fails because
            // the list has three entries.
            if (hasCopper && hasTin && addedMetals.Count == 2)
            {
                if (magicSparkles) magicSparkles.Play();
                if (audioSource && successMagicSound) audioSource.PlayOneShot(successMagicSound);

                txtMessage.text = "Awfb›`b! Zzwg Zvgv I wUb wgwk‡q msKi avZz Ô‡eªvÄÕ ˆZwi K‡i‡Qv!";
                txtMessage.color = Color.green;

                if (bronzeSwordPrefab && swordSpawnPoint)
                {
                    // The sword is parented to the spawn point and keeps floating until ResetForge
                    // destroys it.
                    spawnedSword = Instantiate(bronzeSwordPrefab, swordSpawnPoint.position, Quaternion.identity, swordSpawnPoint);
                    StartCoroutine(FloatAndSpinRoutine(spawnedSword.transform)); 
                }
            }
            else
            {
                if (explosionSmoke) explosionSmoke.Play();
                if (audioSource && errorBlastSound) audioSource.PlayOneShot(errorBlastSound);

                txtMessage.text = "eøv÷! Avj‡Kwg÷iv Gfv‡eB †jvnv I wmmv w`‡q †mvbv evbv‡Z wM‡q e¨_© n‡qwQj| wn›Umt Zvgv I wUb wgwk‡q †`‡Lv|";
                txtMessage.color = Color.red;
            }
        }

        public void ResetForge()
        {
            isProcessing = false;
            addedMetals.Clear();
            
            if (spawnedSword) Destroy(spawnedSword);
            if (btnHeatFurnace != null) btnHeatFurnace.interactable = false;
            
            if (txtMessage != null)
            {
                txtMessage.text = "wgkbt  Pzwjø‡Z 2wU avZz †d‡jv|";
                txtMessage.color = Color.white;
            }

            // FindObjectOfType finds only active objects. If no spawner is found, the metals are
            // not restored.
            MetalSpawner spawner = FindObjectOfType<MetalSpawner>();
            if (spawner != null) spawner.SpawnAllMetals();
        }

        IEnumerator FloatAndSpinRoutine(Transform target)
        {
            Vector3 startPos = target.position;
            // Unity's null check becomes true once the sword is destroyed, which ends the loop.
            // Each frame the sword turns 50 degrees per second about its local up axis and bobs
            // 0.2 units around its first position, with a period of about 3.1 seconds.
            while (target != null)
            {
                target.Rotate(Vector3.up * 50f * Time.deltaTime); 
                target.position = startPos + new Vector3(0, Mathf.Sin(Time.time * 2f) * 0.2f, 0); 
                yield return null;
            }
        }

        private string GetAnsiMetalName(string englishName)
        {
            // Returns the display string used in the messages for the four known metals. Any other
            // name is returned unchanged.
            switch (englishName)
            {
                case "Copper": return "Zvgv ";
                case "Tin": return "wUb";
                case "Iron": return "‡jvnv ";
                case "Lead": return "wmmv";
                default: return englishName;
            }
        }
    }
}
