/*
 * Drives the UI Toolkit menu bar. On enable, it finds buttons by element name and wires them to
 * scene loading, signed-in web links, a quick-MCQ page, the on-screen keyboard and the chapter
 * video toggle. Start reads the stored token and book and chapter ids, and subscribes to the video
 * manager's availability event. One frame later, a coroutine connects the mute buttons and the
 * volume slider to AudioManager. The mute flags are shared state, and UpdateUI turns them into the
 * button icon and tint. After audio setup, an endless coroutine pulses the scale of one button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Script.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;

public class MenuBarController : MonoBehaviour
{
    [SerializeField] private VideoManager videoManager;
    /// <summary>
    /// Scene loaded by the menu button unless MyBack reports demo mode.
    /// </summary>
    [SerializeField] private string physicMenuScene;

    [Header("Menu BUttons Section")]
    private Button menuButton;
    Button cneButton;
    Button mcqButton;
    Button mslButton;
    Button keyButton;


    [Header("Audio Manager Section")]
    Button bgsoundButton;
    Button masterSoundBtn;
    Slider soundSlider;
    /// <summary>
    /// Applied to the audio manager once audio setup runs.
    /// </summary>
    private float currentVolume = 0.5f;


    [Header("Video Manager Section")]
    Button bookVideoBtn;


    /// <summary>
    /// Both flags start muted once audio setup runs, and UpdateUI reads both.
    /// </summary>
    private bool _isMasterMuted;
    private bool _isBGMMuted;


    /// <summary>
    /// Index 0 is the muted icon and index 1 the unmuted icon, so UpdateUI needs at least two
    /// entries.
    /// </summary>
    [SerializeField] Sprite[] mvbSprite;
    [SerializeField] protected Color activeColor;
    [SerializeField] private Color deActiveColor;



    /// <summary>
    /// Records each handler added through AddButtonAction so OnDisable can detach exactly those.
    /// </summary>
    private readonly Dictionary<Button, Action> buttonCallbacks = new Dictionary<Button, Action>();


    const string MSL_url = "https://learning-portal.example/";

    const string CNE_url = "https://learning-portal.example/contact";
    const string BASE_URL = "https://learning-portal.example/my-courses/";


    string _authToken;
    int subjectId;
    int chapterId;
    private AudioManager audioManager;
    Coroutine mslButtonAnimRoutine;


    /// <summary>
    /// Audio setup is deferred by one frame through the coroutine rather than done here.
    /// </summary>
    private void Start()
    {
        _authToken = UserPreferences.GetAuthToken();
        this.subjectId = UserPreferences.GetBookId();
        this.chapterId = UserPreferences.GetChapterId();

        StartCoroutine(InitializeAfterFrameForAudio());
        videoManager.OnVideoAvailablilityCheck += VideoManager_OnVideoAvailablilityCheck;
    }


    public UIDocument _uiDocument;
    VisualElement root;
    void OnEnable()
    {
        // Q returns null for a name missing from the document, and AddButtonAction then skips that
        // button.
        root = _uiDocument.rootVisualElement;
        menuButton = root.Q<Button>("MenuBtn");
        cneButton = root.Q<Button>("cneBtn");
        mcqButton = root.Q<Button>("mcqBtn");
        mslButton = root.Q<Button>("mslBtn");
        keyButton = root.Q<Button>("keybBtn");
        bookVideoBtn = root.Q<Button>("bookVideoBtn");

        AddButtonAction(menuButton, OnMenuSceneClick);
        AddButtonAction(cneButton, () => OpenUrl(CNE_url));
        AddButtonAction(mslButton, () => OpenUrl(MSL_url));
        AddButtonAction(mcqButton, OpenMCQUrl);
        AddButtonAction(keyButton, OpenOSK);
        AddButtonAction(bookVideoBtn, OpenCurrentChapterVideo);



        bgsoundButton = root.Q<Button>("bgsoundBtn");
        masterSoundBtn = root.Q<Button>("masterSoundBtn");
        soundSlider = root.Q<Slider>("soundSlider");


        keyButton.style.visibility = Visibility.Visible;
    }

    void OnDisable()
    {
        // Only handlers recorded by AddButtonAction are removed. The list is then cleared so the
        // next OnEnable starts empty.
        foreach (var b in buttonCallbacks)
        {
            b.Key.clicked -= b.Value;
        }
        buttonCallbacks.Clear();
    }

    private void AddButtonAction(Button btn, Action action)
    {
        // Keeps one action per button; a second call for the same button overwrites the recorded
        // action.
        if (btn == null || action == null) return;
        buttonCallbacks[btn] = action;
        btn.clicked += action;
    }



    private void VideoManager_OnVideoAvailablilityCheck(bool obj)
    {
        // Hidden keeps the button's layout space while making it invisible.
        bookVideoBtn.style.visibility = obj ? Visibility.Visible : Visibility.Hidden;
    }

    #region Menu_Options
    //----------------------Menu_Buttons_Section-------------------//

    private void OnMenuSceneClick()
    {
        // Chooses the demo scene when sceneTypeMyBack equals "Demo", and the serialized scene
        // otherwise.
        SceneManager.LoadScene((MyBack.sceneTypeMyBack == "Demo") ? MyBack.demoSceneMyBack : physicMenuScene);
    }

    private void OpenCurrentChapterVideo()
    {
        videoManager.ToggleVideo();
    }
    public void OpenOSK()
    {
        Process.Start("osk.exe");
    }
    void OpenMCQUrl()
    {
        // Combines the base address with the book id and chapter id read in Start.
        var url = $"{BASE_URL}{subjectId}/exams/quick-mcq?chapterId={chapterId}";
        // The page opens only with a non-null token, which WebsiteLink attaches. Otherwise only a
        // warning is logged.
        if (!string.IsNullOrEmpty(url) && _authToken != null)
        {
            Application.OpenURL(WebsiteLink.WithToken(url, _authToken));
        }
        else
        {
            Debug.LogWarning("URL is empty or null.");
        }

    }

    void OpenUrl(string url)
    {
        WebsiteLink.OpenSignedIn(url);
    }

    #endregion



    #region Audio_BackgroundMusic_Section

    IEnumerator InitializeAfterFrameForAudio()
    {
        // Waits one frame before reading AudioManager.Instance. If it is still null, the method
        // logs and stops, and the audio buttons and slider stay unwired.
        yield return null;
        audioManager = AudioManager.Instance;
        if (audioManager == null)
        {
            Debug.LogError("AudioManager instance not found!");
            yield break;
        }
        masterSoundBtn.clicked += ToggleMasterMute;
        bgsoundButton.clicked += ToggleBGMMute;

        soundSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            SetVolume(evt.newValue);
        });
        // 0.5 is not near zero, so this sets the master flag to unmuted. The next lines then force
        // both flags to muted, so the menu always starts muted.
        SetVolume(currentVolume);

        _isMasterMuted = true;
        _isBGMMuted = true;
        audioManager.MuteUnmuteMaster(true, true);

        UpdateUI();

        // Clears coroutines on this behaviour before starting the pulse, so only one animation
        // runs.
        StopAllCoroutines();
        StartMSLButtonAnimation(1.08f, 1.2f);
    }

    private void ToggleMasterMute()
    {
        _isMasterMuted = !_isMasterMuted;

        if (_isMasterMuted)
        {
            // While master is muted, both mute arguments are true.
            audioManager.MuteUnmuteMaster(true, true);
            UpdateUI();
        }
        else
        {
            // Unmuting master passes the current BGM flag, which restores background music as the
            // user last set it.
            audioManager.MuteUnmuteMaster(false, _isBGMMuted);
            UpdateUI();
        }
    }

    private void ToggleBGMMute()
    {
        _isBGMMuted = !_isBGMMuted;

        // While master is muted, a BGM toggle only changes the flag and the tint. The flag reaches
        // AudioManager on the next master unmute.
        if (!_isMasterMuted)
        {
            audioManager.MuteUnmuteMaster(false, _isBGMMuted);

        }
        UpdateUI();
    }

    private void SetVolume(float volume)
    {
        currentVolume = volume;
        audioManager.SetMasterVolume(volume);
        // A slider at about zero counts as master-muted for the icon. Moving it up clears the flag
        // without calling MuteUnmuteMaster.
        _isMasterMuted = Mathf.Approximately(volume, 0);
        UpdateUI();
    }

    void UpdateUI()
    {
        masterSoundBtn.style.backgroundImage = new StyleBackground(_isMasterMuted ? this.mvbSprite[0] : this.mvbSprite[1]);

        // The BGM button is dimmed whenever either master or BGM is muted.
        Color tintcolor = (_isMasterMuted || _isBGMMuted) ? deActiveColor : activeColor;
        bgsoundButton.style.unityBackgroundImageTintColor = tintcolor;
    }



    void StartMSLButtonAnimation(float scaleAmount = 1.05f, float speed = 1.5f)
    {
        if (mslButton == null) return;

        // Stops a previous pulse so that two coroutines never fight over the scale.
        if (mslButtonAnimRoutine != null) StopCoroutine(mslButtonAnimRoutine);

        mslButtonAnimRoutine = StartCoroutine(AnimateMSLButton(mslButton, scaleAmount, speed));
    }

    IEnumerator AnimateMSLButton(VisualElement button, float scaleAmount, float speed)
    {
        Vector3 baseScale = button.transform.scale;
        Vector3 targetScale = baseScale * scaleAmount;

        float t = 0f;
        while (true)
        {
            // PingPong runs t from 0 to 1 and back, so with speed 1.2 one full grow-and-shrink
            // takes about 1.67 s. At t = 0.5, SmoothStep gives 0.5, and with scaleAmount 1.08 the
            // scale is 1.04 × base. The loop never ends on its own; only stopping the coroutine
            // ends it.
            t += Time.deltaTime * speed;
            float lerpFactor = Mathf.PingPong(t, 1f);
            float easedFactor = Mathf.SmoothStep(0f, 1f, lerpFactor);

            button.transform.scale = Vector3.LerpUnclamped(baseScale, targetScale, easedFactor);
            button.MarkDirtyRepaint();

            yield return null;
        }
    }

    #endregion

}
