/*
 * Sublimation demo: the burner button heats the sample toward 95°C at 22°C/s, and with the burner
 * off the temperature falls back toward 25°C at 10°C/s. While burning above 70°C, the solid
 * fraction drops and the deposited fraction rises by the same amount. That shrinks the solid
 * model, grows the lid crystals one after another and raises a frost value on the beaker material.
 * ResetScene restores the starting state. Update runs whenever the host has enabled the component
 * through SetVisible.
 */
using UnityEngine; using UnityEngine.UI;

public class SublimationApparatus : MonoBehaviour
{
    [Header("--- Main Controller ---")]
    public VanishingActModule hostModule;
    [Header("--- 3D Objects & Particles ---")]
    public Transform root3DObject;
    public Transform solidMaterial;
    public Transform crystalsParent;
    public ParticleSystem smokeVFX;
    public ParticleSystem flameVFX;

    [Header("--- Crystal Settings ---")]
    [Tooltip("Maximum scale the crystals will reach when fully deposited.")]
    public float maxCrystalScale = 0.02f; 

    [Header("--- UI References ---")]
    public GameObject uiPanel;
    public Text tempTxt, statusTxt;
    public Button burnerBtn;
    public Text burnerBtnTxt;
    public Button resetBtn;
    public Text resetBtnTxt; 

    bool burning, running;
    float temp = 25f, solidFrac = 1f, depositFrac = 0f;
    const float SubPoint = 70f;
    
    Vector3 initialSolidScale;
    /// <summary>
    /// Cached children of crystalsParent; their child order sets the order in which they grow.
    /// </summary>
    Transform[] lidCrystals;

    [Header("--- Frost Effect ---")]
    [Tooltip("বিকারের কাঁচের (Glass) Renderer টি এখানে দিন")]
    public Renderer beakerGlassRenderer; 
    [Tooltip("সর্বোচ্চ কতটুকু ফ্রস্ট জমবে? (০ থেকে ১ এর মধ্যে)")]
    public float maxFrostAmount = 0.7f; 
    
    Material beakerMaterial;

    void Start()
    {
        if (solidMaterial) initialSolidScale = solidMaterial.localScale;
        
        if (crystalsParent)
        {
            lidCrystals = new Transform[crystalsParent.childCount];
            for (int i = 0; i < crystalsParent.childCount; i++)
                lidCrystals[i] = crystalsParent.GetChild(i);
        }

        if (beakerGlassRenderer)
        {
            // Reading .material gives this renderer its own material instance, so the frost value
            // does not change other objects sharing the asset.
            beakerMaterial = beakerGlassRenderer.material;
        }

        if (burnerBtn) burnerBtn.onClick.AddListener(ToggleBurner);
        if (resetBtn) resetBtn.onClick.AddListener(ResetScene);
        
        // Reset runs last so it can zero the crystals and frost cached above.
        ResetScene();
    }

    void ToggleBurner()
    {
        burning = !burning;
        running = true;
        if (flameVFX)
        {
            if (burning && !flameVFX.isPlaying) flameVFX.Play();
            else if (!burning && flameVFX.isPlaying) flameVFX.Stop();
        }
        // The label names the next action: while burning, it shows the burnerOff text.
        if (burnerBtnTxt) burnerBtnTxt.text = hostModule.Loc(burning ? "burnerOff" : "burnerOn");
    }

    void ResetScene()
    {
        burning = false; running = false; temp = 25f; solidFrac = 1f; depositFrac = 0f;
        if (smokeVFX && smokeVFX.isPlaying) smokeVFX.Stop();
        if (flameVFX && flameVFX.isPlaying) flameVFX.Stop();

        if (solidMaterial)
        {
            solidMaterial.localScale = initialSolidScale;
            solidMaterial.gameObject.SetActive(true);
        }
        
        if (lidCrystals != null)
        {
            foreach (var c in lidCrystals) c.localScale = Vector3.zero;
        }

        if (beakerMaterial)
        {
            beakerMaterial.SetFloat("_FrostAmount", 0f);
        }

        if (burnerBtnTxt) burnerBtnTxt.text = hostModule.Loc("burnerOn");
        UpdateReadout();
    }

    public void OnLangChange(string lang, Font font)
    {
        if (burnerBtnTxt) { burnerBtnTxt.text = hostModule.Loc(burning ? "burnerOff" : "burnerOn"); burnerBtnTxt.font = font; }
        if (resetBtnTxt) { resetBtnTxt.text = hostModule.Loc("reset"); resetBtnTxt.font = font; }
        if (tempTxt) tempTxt.font = font;
        if (statusTxt) statusTxt.font = font;
        UpdateReadout();
    }

    public void SetVisible(bool v)
    {
        if (root3DObject) root3DObject.gameObject.SetActive(v);
        if (uiPanel) uiPanel.SetActive(v);
        enabled = v;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        // Heating from 25°C passes 70°C after about 2 s and reaches 95°C after about 3.2 s.
        if (burning) temp = Mathf.MoveTowards(temp, 95f, 22f * dt);
        else temp = Mathf.MoveTowards(temp, 25f, 10f * dt);

        if (burning && temp > SubPoint && solidFrac > 0f)
        {
            // The loss rate scales from 0 at 70°C to 0.06 per second at 95°C, so at full heat the
            // solid is gone in about 17 s.
            float loss = 0.06f * dt * Mathf.InverseLerp(SubPoint, 95f, temp); 
            solidFrac = Mathf.Max(0f, solidFrac - loss);
            // depositFrac changes only here, so the crystals and frost stay when the burner is
            // turned off, and the deposit always equals what was lost.
            depositFrac = 1f - solidFrac;
            if (smokeVFX && !smokeVFX.isPlaying) smokeVFX.Play();
        }
        else
        {
            if (smokeVFX && smokeVFX.isPlaying) smokeVFX.Stop();
        }

        if (solidMaterial)
        {
             // The solid shrinks to 10% of its start size in X and Y, with Z following X, and is
             // hidden below 1%.
             float curScaleX = Mathf.Lerp(initialSolidScale.x * 0.1f, initialSolidScale.x, solidFrac);
             float curScaleY = Mathf.Lerp(initialSolidScale.y * 0.1f, initialSolidScale.y, solidFrac);
             solidMaterial.localScale = new Vector3(curScaleX, curScaleY, curScaleX);
             solidMaterial.gameObject.SetActive(solidFrac > 0.01f);
        }

        if (lidCrystals != null)
        {
            for (int i = 0; i < lidCrystals.Length; i++)
            {
                float threshold = (float)i / lidCrystals.Length;
                // Crystal i starts growing at depositFrac i/N and is full 0.2 later; with 5
                // crystals, crystal 2 grows between 0.4 and 0.6.
                float currentGrowth = Mathf.Clamp01((depositFrac - threshold) * 5f);
                lidCrystals[i].localScale = Vector3.one * (maxCrystalScale * currentGrowth);
            }
        }

        if (beakerMaterial)
        {
            beakerMaterial.SetFloat("_FrostAmount", depositFrac * maxFrostAmount);
        }

        UpdateReadout();
    }

    void UpdateReadout()
    {
        if (tempTxt) tempTxt.text = string.Format("{0}: {1:0} wWMÖx †mjwmqvm", hostModule.Loc("temp"), temp);
        if (statusTxt)
        {
            // This is the same condition as the loss step in Update, so noMelt shows exactly while
            // sublimation is running; deposit shows once more than 5% has deposited.
            if (burning && temp > SubPoint && solidFrac > 0f) statusTxt.text = hostModule.Loc("noMelt");
            else if (depositFrac > 0.05f) statusTxt.text = hostModule.Loc("deposit");
            else statusTxt.text = "";
        }
    }
}
