using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Module3
{
    public class FreezingBeakerControllerX : MonoBehaviour
    {
        [Header("--- 3D References ---")]
        public Renderer beakerGlassRenderer;    // বিকারের 3D কাচ
        public Transform stirStickTransform;    // নাড়ানোর কাঠি
        
        [Header("--- Spoon & Jar Animation ---")]
        public Transform spoonTransform;        // চামচ (Spoon)
        [Tooltip("চামচের ওপরে থাকা ছোট ত্রিভুজ বা পাউডারের মডেল")]
        public GameObject spoonPowderMesh;      // চামচের ওপর থাকা ছোট ত্রিভুজ বা পাউডারের মডেল (যা সাধারণত হাইড করা থাকবে)
        [Tooltip("ছোট বয়ামের ভেতরে যেখানে চামচটি যাবে পাউডার আনতে")]
        public Transform smallJarPoint;         // ছোট বয়ামের ভেতরে যেখানে চামচটি যাবে পাউডার আনতে
        public float spoonMoveSpeed = 3f;       // চামচ নড়ানোর গতি
        
        [Header("--- Particles & Spawn Points ---")]
        public ParticleSystem powderPourVFX;    // প্রিফ্যাব: পাউডার ঢালার ভিজিউ্যাল
        public Transform powderSpawnPoint;      // চামচের মুখ (যেখান থেকে পাউডার চামচের নল থেকে পড়বে)
        public ParticleSystem waterSplashVFX;   // প্রিফ্যাব: পানি ছিটানোর ভিজিউ্যাল
        public Transform splashSpawnPoint;      // তরলের উপরিভাগ (যেখানে পানি ছিটাবে)
        
        [Header("--- UI References ---")]
        public TextMeshProUGUI txtTemperature;  // বিকারের কাছে ভাসমান বা টেবিলের স্ক্রিন টেম্প ডিসপ্লে
        public TextMeshProUGUI txtGramCount;    // বিকারের উপর ভাসমান গ্রাম ডিসপ্লে
        public Button btnAddPowder;             // NH4Cl যোগ করার বাটন
        public Button btnReset;                 // Reset বাটন

        [Header("--- Simulation Data ---")]
        public float startTemperature = 25f;
        public float tempDropPerSpoon = 5f;
        public int gramPerSpoon = 5;
        public int maxSpoons = 3;

        private float currentTemperature;
        private int currentGram;
        private bool isAnimating = false;
        private Material beakerMaterial;
        
        // চামচের আদি অবস্থান সেভ করে রাখার জন্য (রিসেট বা রিটার্নের জন্য)
        private Vector3 spoonHomePos;
        private Quaternion spoonHomeRot;

        void Start()
        {
            if (beakerGlassRenderer) beakerMaterial = beakerGlassRenderer.material;
            if (spoonTransform)
            {
                spoonHomePos = spoonTransform.position;
                spoonHomeRot = spoonTransform.rotation;
            }
            
            if (btnAddPowder) btnAddPowder.onClick.AddListener(OnAddPowderClicked);
            if (btnReset) btnReset.onClick.AddListener(ResetSimulation);
            
            ResetSimulation();
        }

        // ======================================================
        // বাটন ক্লিক লজিক
        // ======================================================
        public void OnAddPowderClicked()
        {
            // Blocks clicks while a sequence is running and once the limit is reached; with the
            // defaults the limit is 3 × 5 = 15 grams.
            if (isAnimating || currentGram >= maxSpoons * gramPerSpoon) return;
            StartCoroutine(AddPowderRoutine());
        }

        // ======================================================
        // মাস্টার সিকোয়েন্স: প্রতিবার একটি চামচ যোগ করার প্রসেস
        // ======================================================
        private IEnumerator AddPowderRoutine()
        {
            // Set before any yield so a second click during the spoon motion is rejected.
            isAnimating = true;
            
            // ১. চামচ নাড়ানো ও বয়াম থেকে পাউডার আনা + ঢালা (Animation Engine)
            yield return StartCoroutine(SpoonFetchAndPourAnimation());
            
            // ২. গ্রাম আপডেট
            currentGram += gramPerSpoon;
            if (txtGramCount) txtGramCount.text = currentGram + " Gram";

            // ৩. স্টিরিং (Stirring)
            yield return StartCoroutine(StirAnimation());
            
            // ৪. টেম্পারেচার কমা + ফস্ট বাড়া
            float targetTemp = currentTemperature - tempDropPerSpoon;
            // Each spoon lowers the target by tempDropPerSpoon from the current value; with
            // defaults 25, 20, 15, 10 °C.
            yield return StartCoroutine(TempDropAndFrostRoutine(targetTemp));

            isAnimating = false;

            // Checked only after the animation finishes, so the button stays clickable until then
            // but the isAnimating guard rejects it.
            if (currentGram >= maxSpoons * gramPerSpoon)
            {
                if (btnAddPowder) btnAddPowder.interactable = false;
            }
        }

        // ======================================================
        // চামচ বোয়ামে ঢুকিয়ে পাউডার নেওয়া এবং বিকারে ফেলার কোরিওগ্রাফি
        // ======================================================
        private IEnumerator SpoonFetchAndPourAnimation()
        {
            // Without spoon or jar the whole pour, including both particle effects, is skipped,
            // but grams, stirring and temperature still update.
            if (spoonTransform == null || smallJarPoint == null) yield break;

            // ১. চামচ নিয়ে ছোট জারের পাউডারের ভেতরে ডুবিয়ে দেওয়া
            yield return StartCoroutine(MoveSpoon(spoonTransform.position, smallJarPoint.position));
            
            // চামচের পাউডার মডেলটি দেখা যাবে (পাউডার নেওয়ার ভান)
            if (spoonPowderMesh) spoonPowderMesh.SetActive(true);
            yield return new WaitForSeconds(0.3f);

            // ২. বোয়াম থেকে চামচ বাইরে আদি অবস্থানে বের করে আনা
            yield return StartCoroutine(MoveSpoon(spoonTransform.position, spoonHomePos));
            yield return new WaitForSeconds(0.2f);

            // ৩. চামচ উল্টিয়ে বিকারের দিকে ঘোরানো (৯০ ডিগ্রি X অক্ষে উল্টানো পাউডারটি নিচে ঝরানোর জন্য)
            Vector3 targetRot = spoonHomeRot.eulerAngles + new Vector3(90f, 0f, 0f);
            yield return StartCoroutine(RotateSpoon(spoonHomeRot, Quaternion.Euler(targetRot), 0.3f));
            
            // ৪. চামচ ঘুরে যাওয়া মাত্রই ত্রিভুজ পাউডারটি হাইড করে দেওয়া এবং পাউডার ঢালার ভিজ্যুয়াল ছাড়া
            if (spoonPowderMesh) spoonPowderMesh.SetActive(false);
            SpawnAndPlayVFX(powderPourVFX, powderSpawnPoint);
            yield return new WaitForSeconds(0.4f);

            // ৫. পানির উপর পাউডার পড়ার ওই মুহূর্তে ছিটকে পড়া পানির ভিজ্যুয়াল
            SpawnAndPlayVFX(waterSplashVFX, splashSpawnPoint);
            yield return new WaitForSeconds(0.2f);

            // ৬. চামচ আবার আগের অবস্থানে (হোমে) ঘুরিয়ে আনা
            yield return StartCoroutine(RotateSpoon(spoonTransform.rotation, spoonHomeRot, 0.3f));
        }

        // চামচের নড়াচড়া (সহজ লিনিয়ার মুভমেন্ট)
        private IEnumerator MoveSpoon(Vector3 from, Vector3 to)
        {
            float elapsed = 0f;
            // Duration scales with distance so the spoon moves at spoonMoveSpeed units per second;
            // zero distance gives duration 0, the loop is skipped and the end position is set
            // directly.
            float duration = Vector3.Distance(from, to) / spoonMoveSpeed;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // The last frame can overshoot t past 1; Lerp clamps it and the assignment after
                // the loop snaps to the exact target.
                spoonTransform.position = Vector3.Lerp(from, to, elapsed / duration);
                yield return null;
            }
            spoonTransform.position = to;
        }

        // চামচের ঘোরা (বা উল্টানো)
        private IEnumerator RotateSpoon(Quaternion from, Quaternion to, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                spoonTransform.rotation = Quaternion.Slerp(from, to, elapsed / duration);
                yield return null;
            }
            spoonTransform.rotation = to;
        }

        private IEnumerator StirAnimation()
        {
            if (stirStickTransform)
            {
                float duration = 1.5f;
                float elapsed = 0f;
                while (elapsed < duration)
                {
                    elapsed += Time.deltaTime;
                    // ভিজ্যুয়াল স্টিরিং এফেক্ট: স্টিক ঘোরানো
                    stirStickTransform.Rotate(Vector3.up * 360f * Time.deltaTime);
                    yield return null;
                }
            }
        }

        private IEnumerator TempDropAndFrostRoutine(float targetTemp)
        {
            float duration = 1.5f;
            float elapsed = 0f;
            float initialTemp = currentTemperature;
            // Frost is the fraction of the maximum powder added; with defaults 5/15, 10/15 and
            // 15/15.
            float targetFrost = (float)currentGram / (float)(maxSpoons * gramPerSpoon);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                
                currentTemperature = Mathf.Lerp(initialTemp, targetTemp, t);
                if (txtTemperature) txtTemperature.text = currentTemperature.ToString("F1") + " °C";
                
                if (beakerMaterial)
                {
                    float curFrost = beakerMaterial.GetFloat("_FrostAmount");
                    // Lerps from the value read this frame, not the starting value, so frost eases
                    // in faster than linearly and reaches the target when t hits 1.
                    beakerMaterial.SetFloat("_FrostAmount", Mathf.Lerp(curFrost, targetFrost, t));
                }
                yield return null;
            }
            currentTemperature = targetTemp;
            // Final readout switches from one decimal to whole degrees.
            if (txtTemperature) txtTemperature.text = currentTemperature.ToString("F0") + " °C";
        }

        public void ResetSimulation()
        {
            // Stops a running pour mid-way; the spoon is then restored below and the powder mesh
            // hidden.
            StopAllCoroutines();
            isAnimating = false;
            currentGram = 0;
            currentTemperature = startTemperature;

            if (txtTemperature) txtTemperature.text = currentTemperature.ToString("F0") + " °C";
            if (txtGramCount) txtGramCount.text = "0 Gram";
            if (btnAddPowder) btnAddPowder.interactable = true;

            if (beakerMaterial) beakerMaterial.SetFloat("_FrostAmount", 0f);
            
            // রিসেট করার সময় চামচের পাউডার ভিজ্যুয়ালটি হাইড করা এবং চামচ আদি জায়গায় বসিয়ে দেওয়া
            if (spoonPowderMesh) spoonPowderMesh.SetActive(false);
            // A home position exactly at the world origin is treated as unset, so a spoon placed
            // there is never restored.
            if (spoonTransform && spoonHomePos != Vector3.zero)
            {
                spoonTransform.position = spoonHomePos;
                spoonTransform.rotation = spoonHomeRot;
            }
        }

        private void SpawnAndPlayVFX(ParticleSystem vfxPrefab, Transform spawnPoint)
        {
            if (vfxPrefab == null || spawnPoint == null) return;
            ParticleSystem instance = Instantiate(vfxPrefab, spawnPoint.position, spawnPoint.rotation, spawnPoint);
            // Forces the copy onto the spawn point even if the prefab root carries its own offset.
            instance.transform.localPosition = Vector3.zero;
            instance.Play();
            // Lifetime is duration plus the longest start lifetime so the last emitted particles
            // can finish before the object is destroyed.
            Destroy(instance.gameObject, instance.main.duration + instance.main.startLifetime.constantMax);
        }
    }
}
