/*
 * Runs one colour theme of the game screen and most of its menus. It owns the camera background
 * colour, the active lamp, the lamp gallery, the buy and unlock flows, and the settings, rate,
 * revive and screenshot panels. Several instances may exist, but the static currentScheme names
 * the visible one: static TurnOn swaps to Settings.randomScheme and then runs that instance's
 * TurnOnImpl, and static TurnOff runs the current one's TurnOffImpl. The static fields inited and
 * lastUsedColorScheme are shared by every scheme, and clearing inited makes the next Update call
 * director.Init again. Many transitions are iTween ValueTo or ScaleTo tweens whose callbacks are
 * named by string, such as OnValueUpdate and OnAlphaChanged, so those method names must keep
 * matching the strings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ColorScheme : MonoBehaviour
{
    /// <summary>
    /// Camera background while the lamp is lit; TurnOn sets it directly and OnShowUnlock fades to
    /// it.
    /// </summary>
    public Color backColorOn;
    /// <summary>
    /// Camera background while the lamp is off; OnEnable, Restart and the turn-off fades use it.
    /// </summary>
    public Color backColorOff;
    public Color fontColor;
    public Color fogColorOn;
    public Color fogColorOff;
    /// <summary>
    /// Lamps owned by this scheme, matched by GameObject name against Settings.selectedLamp in
    /// SelectLamp and by name in the prefab lookups.
    /// </summary>
    public Lamp[] lamps = null;
    /// <summary>
    /// Palette pool. TurnOnImpl picks one without recent repeats, and Update picks one at random
    /// every 15 seconds while lit.
    /// </summary>
    public ColorSchemeData[] colors = null;
    /// <summary>
    /// Text hint whose alpha is faded in and out by Update during the first palette change of a lit
    /// period.
    /// </summary>
    public GameObject putYourHeadphones = null;
    public float backgroundTurnOnTime = 0f;
    public float backgroundTurnOffTime = 0f;
    public iTween.EaseType backgroundOnEase;
    public iTween.EaseType backgroundOffEase;
    public GameObject unknownPoster = null;
    public Text currentLevelFullText = null;
    public Text currentLevelFullTitleText = null;
    /// <summary>
    /// Every entry must carry a CanvasGroup; its alpha is 0.8 after turning on and 1 after turning
    /// off.
    /// </summary>
    public GameObject[] finishBoardGroup = null;
    public Text currentLevelText = null;
    public GameObject confirmationPanel = null;
    public GameObject galery = null;
    public GameObject galeryPanel = null;
    public GameObject galeryRedDot = null;
    public CanvasGroup galeryAdCanvasGroup = null;
    public GameObject galeryShowAdGO = null;
    public GameObject galeryAdShowedGO = null;
    public GameObject settingsPanel = null;
    public GameObject ratePanel = null;
    public GameObject buyPanel = null;
    public GameObject buyButtonsGroup = null;
    public CanvasGroup buyCanvasGroup = null;
    public GameObject buyShowAdGO = null;
    public GameObject buyAdShowedGO = null;
    public GameObject lampFirstRoot = null;
    public GameObject lampSecondRoot = null;
    public GameObject reviwePanel = null;
    public GameObject reviweTextIn = null;
    public GameObject reviweTextOut = null;
    public GameObject reviweButtons = null;
    public GameObject levelCompleted = null;
    public Button galeryConfirmBtn = null;
    /// <summary>
    /// Faded together with settingsBackground by OnAlphaChanged, so opening either panel changes
    /// both sets of images.
    /// </summary>
    public GameObject[] galeryBackground = null;
    public GameObject[] settingsBackground = null;
    public float turnOnPlayAppearTime = 0f;
    public float galeryAppearTime = 0f;
    public iTween.EaseType galeryScaleEaseType;
    public iTween.EaseType galeryFadeEaseType;
    /// <summary>
    /// Alpha the gallery and settings backgrounds fade up to when those panels open.
    /// </summary>
    public float galeryFadeAlpha = 0f;
    public GameObject board = null;
    public float boardAppearTime = 0f;
    public iTween.EaseType boardEaseType;
    public float boardHideTime = 0f;
    public iTween.EaseType boardEaseOutType;
    public GameObject unlockSceneGO = null;
    /// <summary>
    /// Selects which stage OnShowUnlock runs: false starts the unlock scene, true allows the
    /// box-opening stage.
    /// </summary>
    public bool unlockSceneEnabled = false;
    public GameObject postboxGO = null;
    public GameObject unlockLampVFXPrefab = null;
    public GameObject unlockLampVFXTag = null;
    public GameObject boxPulseVFXPrefab = null;
    public GameObject boxPulseVFXTag = null;
    public float lampVFXTime = 0f;
    public float unlockSceneDisableTime = 0f;
    public GameObject boardMainTag = null;
    public GameObject screenShotPrefab = null;
    public GameObject screenshotPanel = null;
    public float coinAdSoundDelay = 1f;
    public float unlockTitleDelay = 0.2f;
    public float unlockBackgroundTurnOffDelay = 0.2f;
    public Color sceenshotStartColor = Color.white;
    public Color sceenshotEndColor = Color.white;
    public iTween.EaseType screenshotColorEase;
    public float timeAppearDisappear = 0.5f;
    public SpriteRenderer socketBackgroundRender = null;
    public Sprite sockedBGDeathSprite = null;
    public float deathFlashDelay = 0.1f;
    /// <summary>
    /// Captured in OnEnable so RestoreSocketBar can undo the death sprite.
    /// </summary>
    private Sprite sockedBGNormalSprite = null;
    public GameObject currentLevelGO = null;
    public GameObject shareButtonGO = null;
    public GameObject galeryButtonGO = null;
    public GameObject settingsButtonGO = null;
    public GameObject turnOnGO = null;
    public iTween.LoopType galeryTweenLoop = iTween.LoopType.none;
    public float galeryTweenAngle = 15f;
    public float galeryTweenTime = 0.8f;
    public Toggle[] locationBtns = null;
    
    /// <summary>
    /// The scheme that is shown; static members and most callbacks act through it.
    /// </summary>
    public static ColorScheme currentScheme = null;

    [HideInInspector]
    public Director director = null;
    Lamp lamp = null;
    
    /// <summary>
    /// Shared by all schemes; false means the next Update must run director.Init(false).
    /// </summary>
    static bool inited = false;
    /// <summary>
    /// Indices into colors used recently; TurnOnImpl skips them and clears the list once it holds
    /// colors.Length entries.
    /// </summary>
    static List<int> lastUsedColorScheme = new List<int>();

    /// <summary>
    /// Set by OnMoveTween when the postbox has arrived; until then a second OnShowUnlock call does
    /// nothing.
    /// </summary>
    bool allowUnlockPostBox = false;
    /// <summary>
    /// Poster of the lamp being unlocked; the confirm methods set it and OnMoveTween reads and
    /// clears it.
    /// </summary>
    GameObject unlockedLampPoster = null;
    int shareButtonHierarchyID = 0;

    /// <summary>
    /// Indices into Settings.GetLockedLamps() chosen by ShowBuyLamp for the first and second buy
    /// slots.
    /// </summary>
    int firstID = 0;
    int secondID = 0;
    /// <summary>
    /// 0 for the first buy slot and anything else for the second, as set by OnBuyLamp.
    /// </summary>
    int selectedLampID = 0;

    /// <summary>
    /// Original scale of the red dot, kept because Update zeroes it when hiding the dot and tweens
    /// back to it when showing.
    /// </summary>
    Vector3 redDotScale;
    /// <summary>
    /// True while the board is up; HideBoard uses it to return a delay only when there is something
    /// to hide.
    /// </summary>
    bool showingBoard = false;
    public void PunchGaleryButton(bool punch)
    {
    }

    private void Awake()
    {
        // Must run before any hide in Update sets the scale to zero, or the show tween would
        // target zero.
        redDotScale = galeryRedDot.transform.localScale;
    }

    // Schemes are destroyed only when the scene is loaded again, which must start it anew.
    private void OnDestroy()
    {
        inited = false;
    }

    /// <summary>
    /// Runs on every activation, including each scheme swap in TurnOn and ChangeSchemeDelayedImpl,
    /// so a swapped-in scheme starts with its lamp shown but off and the camera in backColorOff.
    /// </summary>
    void OnEnable()
    {
        SelectLamp(false);

        shareButtonHierarchyID = shareButtonGO.transform.GetSiblingIndex();
        
        sockedBGNormalSprite = socketBackgroundRender.sprite;

        // Must be found before the PreInit call below, which goes through currentScheme.director.
        director = GetComponentInChildren<Director>();

        Camera.main.backgroundColor = backColorOff;

        // currentScheme is set before the inited check, so PreInit runs on this scheme's director.
        currentScheme = this;
        if (!inited)
        {
            currentScheme.director.PreInit();
        }

        unlockSceneEnabled = false;

        currentLevelText.text = Settings.level.ToString();

        // Adds this object to the purchase manager's listeners each time it is enabled.
        PlatformIAPManager.listeners.Add(gameObject);
    }

    void ShowConfirmation()
    {
        // Stopping tweens on the panel and its children first keeps a running tween from altering
        // the panel after it is shown.
        iTween.Stop(confirmationPanel, true);
        confirmationPanel.SetActive(true);
    }

    /// <summary>
    /// Toggles obj after delay seconds; used to hide ad buttons and the buy panel once their
    /// animations finish.
    /// </summary>
    IEnumerator EnableObj(GameObject obj, float delay, bool enable)
    {
        yield return new WaitForSeconds(delay);

        obj.SetActive(enable);
    }

    /// <summary>
    /// Instantiates obj after delay and, if autoDestroy is set, schedules its destruction
    /// autoDestroyTime seconds later.
    /// </summary>
    IEnumerator SpawnObj(GameObject obj, Vector3 position, Quaternion rotation, float delay, bool autoDestroy = false, float autoDestroyTime = 5f)
    {
        yield return new WaitForSeconds(delay);
        GameObject go = Instantiate(obj, position, rotation);

        if (autoDestroy)
        {
            Destroy(go, autoDestroyTime);
        }
    }
    /// <summary>
    /// Time.time of the next palette change, or -1 while palette cycling is off. TurnOnImpl sets it
    /// to now + 8 and Update moves it 15 seconds ahead after each change; turn-off, Restart and the
    /// unlock flows reset it to -1.
    /// </summary>
    float nextColorChange = -1;
    /// <summary>
    /// Hides the current lamp and makes the lamp named Settings.selectedLamp current. If no lamp
    /// matches, this.lamp keeps its old value and is shown again.
    /// </summary>
    void SelectLamp(bool justUnlocked)
    {
        if (lamp != null)
            lamp.gameObject.SetActive(false);


        bool needUnlock = false;

        // The loop variable hides the field, so the match is stored through this.lamp.
        foreach(var lamp in lamps)
        {
            if (lamp.gameObject.name == Settings.selectedLamp)
            {
                this.lamp = lamp;
                break;
            }
        }

        if (needUnlock && !justUnlocked)
        {
        }
        else if (!needUnlock || justUnlocked)
        {
            // A just-unlocked lamp is only flagged, so LampRestoreDelayed can bring it back later.
            // Otherwise it is turned off.
            lamp.gameObject.SetActive(true);

            if (justUnlocked)
            {
                lamp.justUnlocked = true;
            }
            else
            {
                lamp.TurnOff();
            }
        }
    }

    void MarkFinished()
    {
        director.Init(true);
    }

    /// <summary>
    /// Returns the scheme to its idle state: lamp off, director re-initialised, panels and board
    /// closed, sound stopped.
    /// </summary>
    void Restart()
    {
        // Cleared before the early return, so even an ignored restart stops palette cycling.
        nextColorChange = -1;

        // Restarts are ignored until the delay returned by director.Init has passed. For example,
        // Init at time 10 returning 2 means a restart before 12 does nothing.
        if (Time.time < timeWhenFullyInited)
            return;

        Time.timeScale = 1f;
        // Lets the next Update call director.Init(false) again and set a new timeWhenFullyInited.
        inited = false;

        lamp.TurnOff();

        director.Reset();

        director.PreInit();

        Camera.main.backgroundColor = currentScheme.backColorOff;

        unlockSceneEnabled = false;

        // These closers each return early when their panel is not open, so calling all three is
        // harmless. The gallery close is also skipped while input is locked.
        OnCloseSettings();
        OnDismissGalery(true);
        OnCloseBuy();

        HideBoard(true);

        unlockSceneGO.SetActive(false);

        reviwePanel.SetActive(false);

        Sounds.Stop();
    }

    public static void OnOverwait()
    {
        // Shows the death sprite on the socket bar at once. RestoreSocketBar puts the normal
        // sprite back.
        currentScheme.socketBackgroundRender.sprite = currentScheme.sockedBGDeathSprite;
    }

    public static void OnMissed()
    {
        currentScheme.OnDeathFlash();
    }

    public void OnDeathFlash()
    {
        // The delay is read from currentScheme, not from this instance.
        StartCoroutine(FlashDelayed(currentScheme.deathFlashDelay));
    }

    /// <summary>
    /// Switches to the death sprite only if the director still reports failure after the delay, so
    /// a miss followed by a quick recovery causes no flash.
    /// </summary>
    public IEnumerator FlashDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (director.failed)
        {
            currentScheme.socketBackgroundRender.sprite = currentScheme.sockedBGDeathSprite;
        }
    }

    public static Lamp currentLamp
    {
        get
        {
            return currentScheme.lamp;
        }
    }

    public static Color textColor
    {
        get
        {
            return currentScheme.fontColor;
        }
    }

    public static void OnLevelSaved()
    {
        currentScheme.currentLevelText.text = Settings.level.ToString();
    }

    /// <summary>
    /// Returns the seconds the board needs to hide, which is also when the lamp and background
    /// start turning off.
    /// </summary>
    public static float TurnOff()
    {
        return currentScheme.TurnOffImpl();
    }

    public void ChangeSchemeDelayed(float delay)
    {
        StartCoroutine(ChangeSchemeDelayedImpl(delay));
    }

    /// <summary>
    /// Swaps to Settings.randomScheme after the delay. If that returns the same instance, the
    /// deactivate and reactivate still run OnDisable and OnEnable again before Restart.
    /// </summary>
    public IEnumerator ChangeSchemeDelayedImpl(float delay)
    {
        yield return new WaitForSeconds(delay);

        currentScheme.gameObject.SetActive(false);
        currentScheme = Settings.randomScheme;
        currentScheme.gameObject.SetActive(true);
        Restart();
    }

    public static void OnPlug(float factor)
    {
    }

    /// <summary>
    /// Order matters: the scheme is swapped first, then the lamp is pre-turned, the director
    /// initialised, and TurnOnImpl picks the palette and shows the level result.
    /// </summary>
    public static void TurnOn()
    {
        ColorScheme oldScheme = currentScheme;
        ColorScheme nextScheme = Settings.randomScheme;
        if (currentScheme != nextScheme)
        {
            currentScheme.gameObject.SetActive(false);
            currentScheme = nextScheme;
            currentScheme.gameObject.SetActive(true);

            if (currentScheme != oldScheme)
            {
                Camera.main.backgroundColor = currentScheme.backColorOn;
                currentScheme.lamp.Preturn();
                // A rate prompt asked for on the old scheme is shown on the new one.
                if (oldScheme.ratePanel.activeSelf)
                {
                    oldScheme.ratePanel.SetActive(false);
                    currentScheme.ShowRate();
                }
            }
        }

        // Runs whether or not the scheme changed, so a swap calls Preturn twice, once in the block
        // above and once here.
        currentScheme.lamp.Preturn();
        
        currentScheme.director.Init(true);

        currentScheme.TurnOnImpl();
    }


    public void OnStartGameImpl()
    {
        // Hides the share button and stops its tweens so none of them reactivates or moves it.
        shareButtonGO.SetActive(false);
        iTween.Stop(shareButtonGO, true);
    }

    /// <summary>
    /// Waits for the board to hide, then turns the lamp off and fades the camera from its current
    /// colour to backColorOff through OnValueUpdate. Colours travel as Vector3, so alpha is not
    /// tweened.
    /// </summary>
    IEnumerator TurnOffImplDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        lamp.TurnOff();

        iTween.ValueTo(gameObject, iTween.Hash("from", Color2Vector(Camera.main.backgroundColor), "to", Color2Vector(backColorOff), "time", backgroundTurnOffTime, "easetype", backgroundOnEase,
                                                    "onupdate", "OnValueUpdate"));
    }

    /// <summary>
    /// Starts the turn-off and returns its delay: 0 when no board was shown or boardHideTime
    /// otherwise.
    /// </summary>
    private float TurnOffImpl()
    {
        nextColorChange = -1;

        float delay = HideBoard(false);
        levelCompleted.SetActive(false);

        // The iTween components left on the level-completed banner are destroyed so they do not
        // resume the next time it is activated.
        iTween[] tweens = levelCompleted.GetComponentsInChildren<iTween>();

        foreach(iTween t in tweens)
        {
            Destroy(t);
        }

        foreach (GameObject go in finishBoardGroup)
            go.GetComponent<CanvasGroup>().alpha = 1f;

        StartCoroutine(TurnOffImplDelayed(delay));

        return delay;
    }

    /// <summary>
    /// Chooses a palette for the new turn-on and applies it to the camera, the screenshot camera
    /// and the lamp. It then decides whether the screenshot panel or the level-completed banner
    /// appears.
    /// </summary>
    private void TurnOnImpl()
    {
        List<int> availableSchemes = new List<int>(colors.Length);
        // Builds the candidate indices. For example, with four palettes and [1, 3] recently used,
        // the candidates are [0, 2].
        for (int i=0; i<colors.Length; i++)
        {
            bool wasLastUsed = false;

            for (int j = 0; j < lastUsedColorScheme.Count; j++)
            {
                if(i == lastUsedColorScheme[j])
                {
                    wasLastUsed = true;
                    break;
                }
            }

            if(!wasLastUsed)
            {
                availableSchemes.Add(i);
            }
        }

        // Random.Range with int bounds excludes the maximum, so every candidate can be picked.
        int index = availableSchemes[Random.Range(0, availableSchemes.Count)];

        // Levels up to 2 always use palette 0 and do not record it, so they do not affect the
        // rotation.
        if (Settings.level <= 2)
        {
            index = 0;
        }
        else
        { 
           lastUsedColorScheme.Add(index);

            // Clearing once the count reaches colors.Length means each palette of a scheme is used
            // once before any repeats.
            if (lastUsedColorScheme.Count >= colors.Length)
            {
                lastUsedColorScheme.Clear();
            }
        }

        ColorSchemeData scheme = colors[index];

        Color backColor = scheme.background.random;
        Color fogColor = scheme.fog.random;
        Color glowColor = scheme.glow.random;

        targetBackColor = backColor;

        lamp.TurnOn(fogColor, glowColor);

        // The first palette change comes 8 seconds after turning on. Update handles later ones.
        nextColorChange = Time.time + 8f;

        Camera.main.backgroundColor = backColor;
        // The screenshot camera gets the same colour before Screenshot.Take captures the level.
        Screenshot.activeCamera.backgroundColor = backColor;

        float delay = Screenshot.Take(Settings.level);
        // Passing the rate panel state stops the screenshot from appearing over a rate prompt.
        bool screen = ShowScreenshot(ratePanel.activeSelf);

        PlatformAdsManager.This.ResetVideoCounter();

        // Dims the finish board while lit. TurnOffImpl restores alpha 1.
        foreach (GameObject go in finishBoardGroup)
            go.GetComponent<CanvasGroup>().alpha = 0.8f;

        // The banner appears only when neither the rate prompt nor the screenshot is shown.
        if(!ratePanel.activeSelf && !screen)
        {
            int lvl = Settings.level;

            Text lvlText = levelCompleted.GetComponentInChildren<Text>(true);

            lvlText.text = lvl.ToString();

            // Font size shrinks as the number gains digits: 7 gives 200, 345 gives 180 and 1234
            // gives 150.
            if(lvl >= 1000)
            {
                lvlText.fontSize = 150;
            }
            else if(lvl >= 100)
            {
                lvlText.fontSize = 180;
            }
            else
                lvlText.fontSize = 200;

            levelCompleted.SetActive(true);
        }
    }

    /// <summary>
    /// Shows an upright share button and returns true when the screenshot panel will open 0.2
    /// seconds later.
    /// </summary>
    bool ShowScreenshot(bool rate)
    {
        shareButtonGO.SetActive(true);
        shareButtonGO.GetComponent<RectTransform>().rotation = Quaternion.Euler(0f, 0f, 0f);

        // StepScreenCounter is evaluated first, so the counter advances even when a rate prompt
        // blocks the screenshot.
        if (PlatformAdsManager.This.StepScreenCounter() && !rate)
        {
            StartCoroutine(ShowScreenshotDelayed(0.2f));
            return true;
        }

        return false;
    }
    IEnumerator ShowScreenshotDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        OnScreenshot();
    }

    IEnumerator ShowBoard(float delay)
    {
        unlockedLampPoster = null;

        foreach (Settings.UnlockItem unlock in Settings.instance.unlockable)
        {
            if(unlock.level == Settings.level)
            {
            }
        }

        bool hasScreenShot = false;

        if (unlockedLampPoster != null || hasScreenShot)
        {
            showingBoard = true;

            yield return new WaitForSeconds(delay);


            if (showingBoard)
            {
                board.SetActive(true);

                if (unlockedLampPoster != null)
                {
                    Button.ButtonClickedEvent clickEvent = new Button.ButtonClickedEvent();
                    clickEvent.AddListener(OnShowUnlock);
                    board.GetComponentInChildren<Button>().onClick = clickEvent;
                }
            }
        }
    }

    /// <summary>
    /// Acts on currentScheme rather than this instance, so it resets the visible scheme's socket
    /// bar.
    /// </summary>
    public void RestoreSocketBar()
    {
        currentScheme.socketBackgroundRender.sprite = currentScheme.sockedBGNormalSprite;
    }

    /// <summary>
    /// Always restores the socket bar. Returns 0 when no board was showing or when instantly is
    /// true, otherwise boardHideTime, which TurnOffImpl uses as its delay.
    /// </summary>
    float HideBoard(bool instantly = false)
    {

        RestoreSocketBar();

        if (!showingBoard)
        {
            return 0f;
        }


        showingBoard = false;

        // Removes any running tween on the board. The board object itself stays active here.
        Destroy(board.GetComponent<iTween>());

        if (instantly)
            return 0f;

        return boardHideTime;
    }


    /// <summary>
    /// Drops alpha so iTween can interpolate the colour as a vector.
    /// </summary>
    Vector3 Color2Vector(Color color)
    {
        return new Vector3(color.r, color.g, color.b);
    }

    /// <summary>
    /// The three-argument Color constructor sets alpha to 1, so tweened backgrounds always end
    /// opaque.
    /// </summary>
    Color Vector2Color(Vector3 color)
    {
        return new Color(color.x, color.y, color.z);
    }

    /// <summary>
    /// Receiver of the camera fades started by name in TurnOffImplDelayed and OnShowUnlock.
    /// </summary>
    public void OnValueUpdate(Vector3 val)
    {
        Camera.main.backgroundColor = Vector2Color(val);
    }

    private bool wasOnPause = false;

    private void OnApplicationPause(bool pause)
    {
        if(pause && !PlatformAdsManager.This.videoAdsPlaying && !unlockSceneGO.activeSelf)
        {
            wasOnPause = true;
        }

        if(!pause && wasOnPause)
        {
            wasOnPause = false;
        }
    }

    float timeWhenFullyInited = 0f;

    float curTurnOnPlayTime = -1f;

    /// <summary>
    /// Per-frame work: debug restart and quit keys, one-time director init, the gallery red-dot
    /// badge, the level labels, and palette cycling with the camera colour drift.
    /// </summary>
    private void Update()
    {
        // K is a keyboard restart. Escape is also what the Android back button reports, so back
        // quits the app.
        if (Input.GetKeyDown(KeyCode.K))
        {
            Restart();
        }

        if(Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }

        // Runs once after each reset of the shared inited flag. The delay Init returns gates
        // Restart through timeWhenFullyInited.
        if(!inited)
        {
            float delay = director.Init(false);

            inited = true;
            timeWhenFullyInited = Time.time + delay;
        }

        if (this.lamp.isTurnedOn && curTurnOnPlayTime > 0)
        {
            curTurnOnPlayTime -= Time.deltaTime;

            if (curTurnOnPlayTime < 0.001f)
            {
                curTurnOnPlayTime = -1;
                Settings.firstTurnCompleted = true;
            }
            else if (Input.GetMouseButtonDown(0))
            {
                curTurnOnPlayTime = -1;
                Settings.firstTurnCompleted = true;
            }
        }

        // circles
        if(!galeryRedDot.activeSelf &&
            Settings.coins >= Settings.instance.lampUnlockCost && !director.levelStarted)
        {
            galeryRedDot.SetActive(true);
            iTween.ScaleTo(galeryRedDot, redDotScale, 0.3f);
        }
        // While the badge shows outside a level, the gallery button pulses and the share button's
        // tweens stop.
        if (galeryRedDot.activeSelf &&
            !director.levelStarted)
        {
            galeryRedDot.transform.parent.GetComponent<ScaleTween>().enabled = true;
            iTween.Stop(shareButtonGO);
        }
        // Falling below the cost hides the badge, zeroes its scale so the next show grows it
        // again, and stops the pulse.
        if (Settings.coins < Settings.instance.lampUnlockCost)
        {
            galeryRedDot.SetActive(false);
            galeryRedDot.transform.localScale = Vector3.zero;
            galeryRedDot.transform.parent.GetComponent<ScaleTween>().enabled = false;
            iTween.Stop(galeryRedDot.transform.parent.gameObject);
        }

        // Starting a level stops the pulse but leaves the badge visible.
        if (director.levelStarted &&
            galeryRedDot.transform.parent.GetComponent<ScaleTween>().enabled)
        {
            galeryRedDot.transform.parent.GetComponent<ScaleTween>().enabled = false;
            iTween.Stop(galeryRedDot.transform.parent.gameObject);
        }
        // circles


        currentLevelFullText.text = "Level " + Settings.level;
        currentLevelFullTitleText.text = "Level " + Settings.level;

        // The title label appears only from level 2 on. The full label appears only during play
        // and outside the unlock scene.
        currentLevelFullTitleText.gameObject.SetActive(Settings.level > 1);

        currentLevelFullText.gameObject.SetActive(director.started && !unlockSceneGO.activeSelf);

        // Palette cycling runs only while nextColorChange is non-negative, that is, while the lamp
        // is lit.
        if (nextColorChange >= 0)
        {
            if (Time.time > nextColorChange)
            {
                nextColorChange = Time.time + 15f;

                // Unlike TurnOnImpl, this pick ignores lastUsedColorScheme and may repeat the
                // current palette.
                ColorSchemeData scheme = colors[Random.Range(0, colors.Length)];

                Color backColor = scheme.background.random;
                Color fogColor = scheme.fog.random;
                Color glowColor = scheme.glow.random;

                targetBackColor = backColor;

                // The lamp gets new fog and glow colours at once. The camera only drifts toward
                // targetBackColor below.
                lamp.AdjustColor(fogColor, glowColor);

                // The hint stays active at alpha 0 after it fades out, so it shows once per lit
                // period. Turn-off deactivates it through the else branch.
                if(!putYourHeadphones.activeSelf)
                {
                    putYourHeadphones.SetActive(true);
                    Color c1 = putYourHeadphones.GetComponent<Text>().color;
                    c1.a = 0f;

                    putYourHeadphones.GetComponent<Text>().color = c1;

                    // Fades in to 0.8 over 2.5 seconds, then a second tween fades out over 2.5
                    // seconds after a 5-second delay.
                    iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 0.8f, "time", 2.5f, "onupdate", "OnTextAlphaChanged"));
                    iTween.ValueTo(gameObject, iTween.Hash("from", 0.8f, "to", 0f, "time", 2.5f, "delay", 5f, "onupdate", "OnTextAlphaChanged"));
                }
            }

            // Moves a small fraction of the way each frame. At 60 fps t is 0.005 per frame, which
            // closes about 26% of the remaining gap per second.
            Camera.main.backgroundColor = Color.Lerp(Camera.main.backgroundColor, targetBackColor, 0.3f * Time.deltaTime);
        }
        else
        {
            putYourHeadphones.SetActive(false);
        }
    }

    /// <summary>
    /// Receiver of the hint fades. It changes only the alpha of the text colour.
    /// </summary>
    void OnTextAlphaChanged(float value)
    {
        Color c1 = putYourHeadphones.GetComponent<Text>().color;
        c1.a = value;

        putYourHeadphones.GetComponent<Text>().color = c1;
    }

    Color targetBackColor;

    IEnumerator DisableDelayed(float delay, GameObject obj)
    {
        yield return new WaitForSeconds(delay);

        obj.SetActive(false);
    }

    IEnumerator LaunchGame(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Lets the director start the level as if the player had given input.
        director.forceHasInput = true;
    }

    /// <summary>
    /// Shows the confirmation panel. OnConfirm then routes a yes to the gallery or the buy flow.
    /// </summary>
    public void OnUnlockLamp()
    {
        ShowConfirmation();
    }
    /// <summary>
    /// Unlocks the lamp under the gallery's snapped selection and starts the unlock scene at once.
    /// free skips the coin charge, as in the like and follow unlocks.
    /// </summary>
    public void OnUnlockLampConfirmed(bool free)
    {
        ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();
        Lamp lamp = Settings.GetLampByPoster(scrollSnap.selectedObject.name);

        Settings.selectedLamp = lamp.gameObject.name;
        unlockedLampPoster = lamp.poster;

        Settings.UnlockLamp(lamp.gameObject.name);

        if (!free)
        {
            // Coins are clamped at zero. After a paid unlock the sale price returns to its
            // first-unlock value.
            Settings.coins = Mathf.Max(Settings.coins - Settings.instance.lampUnlockCost, 0);
            Settings.instance.lampUnlockSaleCost = Settings.instance.lampUnlockSaleCostWhenFirstUnlocked;
        }

        // The gallery closes instantly, and palette cycling stops so the unlock scene controls the
        // background.
        OnDismissGalery(true);
        RestoreSocketBar();

        director.OnUnlockLamp();

        PlatformAdsManager.This.HideBanner();
        nextColorChange = -1f;

        showingBoard = true;

        if (showingBoard)
        {
            board.SetActive(true);

            // The board button is rewired so a tap calls OnShowUnlock, which advances the unlock
            // to its box-opening stage once it is allowed.
            if (unlockedLampPoster != null)
            {
                Button.ButtonClickedEvent clickEvent = new Button.ButtonClickedEvent();
                clickEvent.AddListener(OnShowUnlock);
                board.GetComponentInChildren<Button>().onClick = clickEvent;
            }
        }

        PunchGaleryButton(true);
        // Runs the first stage of OnShowUnlock, since unlockSceneEnabled is false here.
        OnShowUnlock();
    }

    /// <summary>
    /// Applies the lamp under the gallery's snapped selection. Choosing the lamp that is already
    /// selected only closes the gallery.
    /// </summary>
    public void OnApplyLamp()
    {
        ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();
        Lamp lamp = Settings.GetLampByPoster(scrollSnap.selectedObject.name);

        bool cont = lamp.gameObject.name == Settings.selectedLamp;

        Settings.selectedLamp = lamp.gameObject.name;

        if (!cont)
        {
            // The first Restart turns off the old lamp and closes the panels. SelectLamp then
            // swaps in the new lamp, and the second Restart runs the reset with it. Either Restart
            // is ignored before timeWhenFullyInited.
            Restart();
        }

        if (!cont)
        {
            SelectLamp(false);
        }

        if (!cont)
        {
            Restart();
        }

        OnDismissGalery(false);
    }

    /// <summary>
    /// Closes the gallery, either at once or by fading the backgrounds and ad button out and
    /// shrinking the panel to zero height before deactivating it. Nothing happens while input is
    /// locked.
    /// </summary>
    public void OnDismissGalery(bool instantly = false)
    {
        if (Settings.instance.inputLocked)
            return;

        // Resets to full height, so the shrink always starts from a fully open panel.
        galeryPanel.transform.localScale = new Vector3(1, 1, 1);

        if (lamp.isTurnedOn)
            lamp.OnRotate();

        if (instantly)
        {
            galery.SetActive(false);
        }
        else
        {
            Color galeryAlpha = galeryBackground[0].GetComponent<UnityEngine.UI.Image>().color;
            iTween.ValueTo(gameObject, iTween.Hash("from", galeryAlpha.a, "to", 0f,
                                                                "time", galeryAppearTime,
                                                                "easetype", galeryFadeEaseType,
                                                                "onupdate", "OnAlphaChanged"));

            iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f,
                                                                "time", galeryAppearTime,
                                                                "easetype", galeryFadeEaseType,
                                                                "onupdate", "OnEarnButtonAlphaChanged"));

            // Fades the buy panel's buttons back in, reversing the fade-out OnGalery applied.
            if (buyPanel.activeSelf)
            {
                iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f,
                                                                    "time", galeryAppearTime,
                                                                    "easetype", galeryFadeEaseType,
                                                                    "onupdate", "OnBuyButtonAlphaChanged"));
            }

            iTween.ScaleTo(galeryPanel, iTween.Hash("y", 0f,
                                                    "time", galeryAppearTime,
                                                    "easetype", galeryScaleEaseType,
                                                    "oncomplete", "OnGaleyAppears",
                                                    "oncompletetarget", gameObject));

            // Deactivates the gallery when the animation time has passed.
            StartCoroutine(DisableDelayed(galeryAppearTime, galery));
        }
        // The coin counter, which OnGalery showed, stays visible only while the lamp is on or
        // after a failure.
        if(!lamp.isTurnedOn && !director.failed)
        {
            director.coinsGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the gallery with the last entry of Settings.GetUnlockedLamps() selected. The selection
    /// is set even when OnGalery returned early.
    /// </summary>
    public void OnGaleryNew()
    {
        OnGalery();

        Lamp[] unlocked = Settings.GetUnlockedLamps();
        ScrollRectSnapping scroll = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();
        scroll.selected = unlocked.Length -1;
    }

    /// <summary>
    /// Resets the revive panel to its question state, with the prompt and buttons shown and the
    /// result text hidden. Input is locked for 1.5 seconds.
    /// </summary>
    public void ShowReviwe()
    {
        iTween.Stop(reviwePanel, true);
        reviwePanel.SetActive(true);
        reviweTextIn.SetActive(true);
        reviweButtons.SetActive(true);
        reviweTextOut.SetActive(false);
        Settings.instance.TryToLockInput(1.5f);

    }

    /// <summary>
    /// Buys from the buy panel slot id (0 is the first slot). Without enough coins for the sale
    /// price the slot shakes. Otherwise OnConfirm(true) is called directly, without the
    /// confirmation panel.
    /// </summary>
    public void OnBuyLamp(int id)
    {
        if(Settings.coins < Settings.instance.lampUnlockSaleCost)
        {
            // show no money shake
            iTween.ShakeRotation(id == 0 ? lampFirstRoot : lampSecondRoot, iTween.Hash("z", 5f, "time", 0.2f));
            Sounds.PlayNoSound();
            return;
        }

        selectedLampID = id;
        OnConfirm(true);
    }

    /// <summary>
    /// Unlocks the lamp in the chosen buy slot, charges the sale price and starts the unlock scene
    /// like OnUnlockLampConfirmed.
    /// </summary>
    public void OnBuyLampConfirmed()
    {
        buyPanel.SetActive(false);
        PlatformAdsManager.This.HideBanner();
        nextColorChange = -1f;
        Lamp[] lockedLamps = Settings.GetLockedLamps();

        // The indices were chosen by ShowBuyLamp against this same list, so
        // Settings.GetLockedLamps() must return the same lamps in the same order between the two
        // calls.
        Lamp lamp = lockedLamps[selectedLampID == 0 ? firstID : secondID];

        Settings.selectedLamp = lamp.gameObject.name;
        unlockedLampPoster = lamp.poster;

        Settings.UnlockLamp(lamp.gameObject.name);

        Settings.coins = Mathf.Max(Settings.coins - Settings.instance.lampUnlockSaleCost, 0);
        Settings.instance.lampUnlockSaleCost = Settings.instance.lampUnlockSaleCostWhenFirstUnlocked;

        RestoreSocketBar();

        director.OnUnlockLamp();

        showingBoard = true;

        if (showingBoard)
        {
            board.SetActive(true);

            if (unlockedLampPoster != null)
            {
                Button.ButtonClickedEvent clickEvent = new Button.ButtonClickedEvent();
                clickEvent.AddListener(OnShowUnlock);
                board.GetComponentInChildren<Button>().onClick = clickEvent;
            }
        }

        PunchGaleryButton(true);
        OnShowUnlock();
    }

    /// <summary>
    /// Hides the confirmation panel and, on yes, completes whichever unlock flow is open.
    /// </summary>
    public void OnConfirm(bool confirm)
    {
        confirmationPanel.SetActive(false);

        if (!confirm)
            return;

        // The gallery opens over the buy panel, so while both are active only the gallery's
        // unlock runs.
        if (galery.activeSelf)
        {
            OnUnlockLampConfirmed(false);
        }
        else if (buyPanel.activeSelf)
        {
            OnBuyLampConfirmed();
        }
    }

    /// <summary>
    /// Fills the two buy slots with two different locked lamps at the sale price and slides the
    /// panel in. With fewer than two locked lamps nothing happens.
    /// </summary>
    public void ShowBuyLamp()
    {
        Lamp[] lockedLamps = Settings.GetLockedLamps();

        if (lockedLamps.Length <= 1)
            return;

        // Destroy is deferred, so the old box remains a child until the end of the frame while the
        // new one is added.
        if (lampFirstRoot.transform.childCount != 0)
            Destroy(lampFirstRoot.transform.GetChild(0).gameObject);

        if (lampSecondRoot.transform.childCount != 0)
            Destroy(lampSecondRoot.transform.GetChild(0).gameObject);

        UIMoveTween[] moveTweens = buyButtonsGroup.GetComponents<UIMoveTween>();
        // Index 0 of these components slides the buttons in and index 1 slides them out (see
        // OnCloseBuy). Disabling both first lets enabling 0 restart the slide-in.
        moveTweens[0].enabled = false;
        moveTweens[1].enabled = false;

        firstID = Random.Range(0, lockedLamps.Length);

        secondID = Random.Range(0, lockedLamps.Length);

        // Resolves a collision by taking the next index, or the previous one at the end. With 3
        // locked lamps, (0,0) becomes (0,1) and (2,2) becomes (2,1).
        if (secondID == firstID)
        {
            secondID = firstID + 1;
            if (secondID == lockedLamps.Length)
            {
                secondID = firstID - 1;
            }
        }

        GameObject select = Instantiate(GetActualBoxPrefab(lockedLamps[firstID].name));

        GameObject unselect = null;

        if (secondID != -1)
            unselect = Instantiate(GetActualBoxPrefab(lockedLamps[secondID].name));

        select.transform.SetParent(lampFirstRoot.transform);
        select.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        select.GetComponent<RectTransform>().localScale = Vector3.one;
        select.GetComponent<Button>().enabled = false;
        // The sale and old-cost children are optional and show the full price struck against the
        // sale price. The lock and text_cost children must exist.
        GameObject sale = GetChild(select, "sale");
        GameObject cost = GetChild(select, "old_cost");
        if (sale != null)
            sale.SetActive(true);

        if (cost != null)
        {
            cost.SetActive(true);
            cost.GetComponentInChildren<Text>(true).text = Settings.instance.lampUnlockCost.ToString();
        }

        GetChild(select, "lock").SetActive(false);
        GetChild(select, "text_cost").GetComponentInChildren<Text>(true).text = Settings.instance.lampUnlockSaleCost.ToString();

        
        if (unselect != null)
        {
            unselect.transform.SetParent(lampSecondRoot.transform);
            unselect.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
            unselect.GetComponent<RectTransform>().localScale = Vector3.one;
            unselect.GetComponent<Button>().enabled = false;

            GameObject sale1 = GetChild(unselect, "sale");
            GameObject cost1 = GetChild(unselect, "old_cost");
            if (sale1 != null)
                sale1.SetActive(true);

            if (cost1 != null)
            {
                cost1.SetActive(true);
                cost1.GetComponentInChildren<Text>(true).text = Settings.instance.lampUnlockCost.ToString();
            }

            GetChild(unselect, "lock").SetActive(false);
            GetChild(unselect, "text_cost").GetComponentInChildren<Text>(true).text = Settings.instance.lampUnlockSaleCost.ToString();
        }

        iTween.Stop(buyPanel, true);
        buyPanel.SetActive(true);
        buyCanvasGroup.alpha = 1f;

        moveTweens[0].enabled = true;
        moveTweens[1].enabled = false;

        Settings.instance.TryToLockInput(1f);

        // The watch-ad button shows only when a rewarded video is ready. The reward label starts
        // hidden either way.
        if (PlatformAdsManager.This.RewardedVideoAdAvailable(true))
        {
            buyShowAdGO.SetActive(true);
            buyAdShowedGO.SetActive(false);
        }
        else
        {
            buyShowAdGO.SetActive(false);
            buyAdShowedGO.SetActive(false);
        }

        director.DestroyForkOnly(0.5f);
    }

    /// <summary>
    /// Returns the first Transform named name in a search of go and all its descendants, inactive
    /// ones included, or null.
    /// </summary>
    public GameObject GetChild(GameObject go, string name)
    {
        Component[] gos = go.GetComponentsInChildren(typeof(Transform), true);

        foreach (Transform t in gos)
        {
            if (t.name == name)
            {
                return t.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Requests a rewarded video whose result arrives at OnBuyVideoAdsShowed by name. The ad button
    /// is hidden after 0.5 seconds.
    /// </summary>
    public void OnBuyVideoAds()
    {
        if (PlatformAdsManager.This.RewardedVideoAdAvailable(true))
        {
            PlatformAdsManager.This.ShowRewardedVideoAd(gameObject, "OnBuyVideoAdsShowed");
            Settings.instance.TryToLockInput(1f);
            StartCoroutine(EnableObj(buyShowAdGO, 0.5f, false));
        }
    }

    /// <summary>
    /// On success the reward is added 0.7 seconds later, the +reward label is shown and the
    /// interstitial counter is reset.
    /// </summary>
    public void OnBuyVideoAdsShowed(bool success)
    {
        if (success)
        {
            StartCoroutine(AddCoinsDelayed(0.7f, Settings.instance.videoCoinReward));
            buyAdShowedGO.SetActive(true);
            buyAdShowedGO.GetComponentInChildren<Text>().text = "+" + Settings.instance.videoCoinReward;

            Sounds.PlayPlug(true, 1f, true, coinAdSoundDelay);

            PlatformAdsManager.This.ResetInterstitialCounter();
        }
    }

    /// <summary>
    /// Shows the rate prompt unless the player has rated. The share button is moved to the rate
    /// panel's sibling index; OnRate and OnScreenshot move it back after turnOnGO.
    /// </summary>
    public void ShowRate()
    {

        if (Settings.rated)
            return;

        shareButtonGO.transform.SetSiblingIndex(ratePanel.transform.GetSiblingIndex());
        iTween.Stop(ratePanel, true);
        ratePanel.SetActive(true);

        Settings.instance.TryToLockInput(1.5f);
    }

    /// <summary>
    /// Runs the unlock scene in two stages. The first call opens the scene and sends the postbox
    /// in. Once OnMoveTween sets allowUnlockPostBox, the next call opens the box and returns to
    /// normal play. Calls at any other time do nothing.
    /// </summary>
    public void OnShowUnlock()
    {
        if (!unlockSceneEnabled)
        {
            // Fades the camera toward backColorOn while the unlock scene plays.
            iTween.ValueTo(gameObject, iTween.Hash("from", Color2Vector(Camera.main.backgroundColor), "to", Color2Vector(backColorOn), "time", backgroundTurnOnTime, "easetype", backgroundOffEase,
                                                    "onupdate", "OnValueUpdate"));

            unlockSceneEnabled = true;

            Sounds.Stop();

            unlockSceneGO.SetActive(true);

            Sounds.PlayDoorOpen();

            Sounds.PlayBoxMove();

            GameObject.FindGameObjectWithTag("PostBox").transform.localScale = new Vector3(1f, 1f, 1f);

            RotateTween[] tweens = GameObject.FindGameObjectWithTag("LightDoor").GetComponents<RotateTween>();
            // The two RotateTween components on the door are a pair: index 0 for the arriving
            // state and index 1 for opening.
            tweens[0].enabled = true;
            tweens[1].enabled = false;
            postboxGO.GetComponent<Animator>().SetBool("start_b", true);
            postboxGO.GetComponent<Animator>().SetBool("open_b", false);

            Settings.instance.TryToLockInput(1f);

            // Makes OnMoveTween fire on this object when the postbox finishes moving.
            postboxGO.GetComponent<MoveTween>().listeners.Add(gameObject);

            OnStartGameImpl();

            allowUnlockPostBox = false;

            lamp.ThrowOut();
        }
        else if (allowUnlockPostBox)
        {
            iTween.Stop(GameObject.FindGameObjectWithTag("PostBox"));
            GameObject.FindGameObjectWithTag("PostBox").GetComponent<ScaleTween>().enabled = false;

            RotateTween[] tweens = GameObject.FindGameObjectWithTag("LightDoor").GetComponents<RotateTween>();
            tweens[0].enabled = false;
            tweens[1].enabled = true;
            postboxGO.GetComponent<Animator>().SetBool("start_b", false);
            postboxGO.GetComponent<Animator>().SetBool("open_b", true);

            // Input stays locked with no timeout here.
            Settings.instance.inputLocked = true;
            
            // Spawns the unlock effect after lampVFXTime and destroys it 7 seconds later.
            StartCoroutine(SpawnObj(unlockLampVFXPrefab, unlockLampVFXTag.transform.position, Quaternion.identity, lampVFXTime, true, 7f));

            GameManager.This.EnableObject(unlockSceneGO, unlockSceneDisableTime, false);

            allowUnlockPostBox = false;

            Sounds.PlayBoxOpen();
            HideBoard(true);
            board.SetActive(false);
            unlockSceneEnabled = false;
            // Resets the director, then restores it with the title delay so play resumes after the
            // unlock.
            director.Reset();
            director.PreInit();
            
            director.Restore(unlockTitleDelay);

            PlatformAdsManager.This.ShowBannerDelayed(5f);

            // Fades back to backColorOff after unlockBackgroundTurnOffDelay. The lamp restore
            // below uses the same delay so both start together.
            iTween.ValueTo(gameObject, iTween.Hash("from", Color2Vector(Camera.main.backgroundColor), "to", Color2Vector(backColorOff), "time", backgroundTurnOffTime, "easetype", backgroundOnEase,
                                                    "onupdate", "OnValueUpdate", "delay", unlockBackgroundTurnOffDelay));

            StartCoroutine(LampRestoreDelayed(unlockBackgroundTurnOffDelay));
        }
    }

    /// <summary>
    /// Brings back the lamp that SelectLamp(true) flagged as just unlocked.
    /// </summary>
    public IEnumerator LampRestoreDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        lamp.RestoreAfterUnlocked();
    }

    public void OnPostBoxOpened()
    {
        unlockSceneGO.SetActive(false);
    }

    public void OnRotateTween()
    {
    }

    /// <summary>
    /// Called when the postbox move finishes. It starts the box pulse and makes the unlocked lamp
    /// current, then enables the second stage of OnShowUnlock. unlockedLampPoster must have been
    /// set by a confirm method.
    /// </summary>
    public void OnMoveTween()
    {
        ScaleTween postBoxScale = GameObject.FindGameObjectWithTag("PostBox").GetComponent<ScaleTween>();

        postBoxScale.enabled = true;
        // Makes OnScaleStart fire on this object when the pulse starts.
        postBoxScale.onStartListener = gameObject;

        Lamp lamp = Settings.GetLampByPoster(unlockedLampPoster.name);

        Settings.selectedLamp = lamp.gameObject.name;

        allowUnlockPostBox = true;
        unlockedLampPoster = null;

        SelectLamp(true);
    }

    /// <summary>
    /// Plays the pulse sound and spawns the pulse effect, which is destroyed after 5 seconds.
    /// </summary>
    void OnScaleStart()
    {
        Sounds.PlayBoxPulse();

        GameObject go = Instantiate(boxPulseVFXPrefab, boxPulseVFXTag.transform.position, Quaternion.identity);
        Destroy(go, 5f);
    }

    /// <summary>
    /// Only the first product, the same one OnAds buys, is handled: it removes ads and records that
    /// they are off.
    /// </summary>
    public void OnPurchaseSucceded(string purchaseID)
    {
        if (purchaseID.CompareTo(PlatformIAPManager.This.products[0]) == 0)
        {
            PlatformAdsManager.This.RemoveAds();
            Settings.adsDisabled = true;
        }
    }
    public void OnPurchaseFailed(string purchaseID)
    {

    }

    public void OnRestoreSucceded()
    {
    }

    public void OnRestoreFailed()
    {

    }

    /// <summary>
    /// Toggles the settings panel. It stays closed during a level before the tutorial is done, and
    /// during a started level while the lamp is off and the player has not failed.
    /// </summary>
    public void OnSettings()
    {
        if(!Settings.tutorialCompleted && director.started)
        {
            return;
        }

        if (director.started && !director.failed && !lamp.isTurnedOn)
            return;

        if (settingsPanel.activeSelf)
        {
            OnCloseSettings();
            return;
        }

        settingsButtonGO.transform.SetSiblingIndex(settingsPanel.transform.GetSiblingIndex());

        Sounds.PlayButtonClick();

        // The location toggles are synced only when a scheme is forced. For example, forceSchemeID
        // 1 turns on only toggle 1.
        if(Settings.instance.forceSchemeID != -1)
        {
            for (int i = 0; i < locationBtns.Length; i++)
            {
                locationBtns[i].isOn = Settings.instance.forceSchemeID == i ? true : false;
            }

        }

        settingsPanel.SetActive(true);

        foreach (GameObject go in settingsBackground)
        {
            Color goAlpha = go.GetComponent<UnityEngine.UI.Image>().color;
            goAlpha.a = 0;
            go.GetComponent<UnityEngine.UI.Image>().color = goAlpha;
        }

        iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", galeryFadeAlpha,
                                                            "time", galeryAppearTime,
                                                            "easetype", galeryFadeEaseType,
                                                            "onupdate", "OnAlphaChanged"));

        // Index 0 is the open scale tween and index 1 the close tween. Clearing their listeners
        // stops OnCloseSettingsComplete from firing on open.
        UIScaleTween[] tweens = settingsPanel.GetComponentsInChildren<UIScaleTween>();
        tweens[0].enabled = true;
        tweens[0].listener = null;
        tweens[0].listenerMessage = string.Empty;

        tweens[1].enabled = false;
        tweens[1].listener = null;
        tweens[1].listenerMessage = string.Empty;

        settingsPanel.GetComponentInChildren<Toggle>().isOn = Settings.soundsEnabled;
    }

    /// <summary>
    /// Slides the buy buttons out and deactivates the panel once the slide-out delay plus its time
    /// has passed.
    /// </summary>
    public void OnCloseBuy()
    {
        if (!buyPanel.activeSelf)
            return;

        UIMoveTween[] moveTweens = buyButtonsGroup.GetComponents<UIMoveTween>();
        moveTweens[0].enabled = false;
        moveTweens[1].enabled = true;

        StartCoroutine(EnableObj(buyPanel, moveTweens[1].delay + moveTweens[1].time, false));
    }

    /// <summary>
    /// Fades the backgrounds out and shrinks the panel. OnSettingsClosed runs when the fade ends,
    /// and the scale tween calls OnCloseSettingsComplete to deactivate the panel.
    /// </summary>
    public void OnCloseSettings()
    {
        if (!settingsPanel.activeSelf)
            return;


        Color settingsAlpha = settingsBackground[0].GetComponent<UnityEngine.UI.Image>().color;
        iTween.ValueTo(gameObject, iTween.Hash("from", settingsAlpha.a, "to", 0f,
                                                            "time", galeryAppearTime,
                                                            "easetype", galeryFadeEaseType,
                                                            "onupdate", "OnAlphaChanged",
                                                            "oncomplete", "OnSettingsClosed"));

        UIScaleTween[] tweens = settingsPanel.GetComponentsInChildren<UIScaleTween>();
        tweens[0].enabled = false;
        tweens[0].listener = null;
        tweens[0].listenerMessage = string.Empty;

        tweens[1].enabled = true;
        tweens[1].listener = gameObject;
        tweens[1].listenerMessage = "OnCloseSettingsComplete";
    }

    void OnSettingsClosed()
    {
        // Moves the settings button back to just after the share button, undoing the move in
        // OnSettings.
        settingsButtonGO.transform.SetSiblingIndex(shareButtonGO.transform.GetSiblingIndex() + 1);
    }

    void OnCloseSettingsComplete()
    {
        settingsPanel.SetActive(false);
    }

    /// <summary>
    /// Reads the toggle itself rather than val, then stops all sound or resumes the lit-lamp sound.
    /// </summary>
    public void OnToggleSound(bool val)
    {
        Sounds.ToggleSounds(settingsPanel.GetComponentInChildren<Toggle>().isOn);
        Sounds.PlayButtonClick();

        if(!settingsPanel.GetComponentInChildren<Toggle>().isOn)
        {
            Sounds.Stop();
        }
        else if(currentLamp.isTurnedOn)
        {
            Sounds.PlayTurnedOn();
        }
    }

    /// <summary>
    /// Acts only when a toggle turns on for a scheme that is not already forced, so the call for a
    /// toggle turning off is ignored. The swap waits 0.3 seconds while settings close.
    /// </summary>
    public void OnToggleLocation(int val)
    {
        if(locationBtns[val].isOn && Settings.instance.forceSchemeID != val)
        {
            Settings.instance.forceSchemeID = val;

            OnCloseSettings();
            ChangeSchemeDelayed(0.3f);
        }
    }

    public void OnLike()
    {
        Sounds.PlayButtonClick();

        Application.OpenURL("https://social.example/studio/");
    }

    public void OnJelly()
    {
        Sounds.PlayButtonClick();

        Application.OpenURL("https://store.example/apps/jellyjump");
    }

    public void OnLB()
    {
        Sounds.PlayButtonClick();

        PlatformGameCenter.ShowLeaderboards();
    }

    public void OnAds()
    {
        Sounds.PlayButtonClick();

        // Starts the remove-ads purchase unless ads are already disabled. OnPurchaseSucceded
        // completes it.
        if(!Settings.adsDisabled)
            PlatformIAPManager.This.BuyProduct(PlatformIAPManager.This.products[0]);
    }

    public void OnRestorePurchases()
    {
        Sounds.PlayButtonClick();

        PlatformIAPManager.This.RestorePurchases();
    }

    /// <summary>
    /// Only a RATED result marks the game as rated, so remind and decline allow the prompt again.
    /// </summary>
    private void OnRatePopUpClose(IOSDialogResult result)
    {
        switch (result)
        {
            case IOSDialogResult.RATED:
                Settings.rated = true;
                break;
            case IOSDialogResult.REMIND:
                break;
            case IOSDialogResult.DECLINED:
                break;
        }
    }

    /// <summary>
    /// Shares a text with the current level and the last captured screenshot texture through the
    /// Android share intent.
    /// </summary>
    public void OnShare()
    {
        string shareSubject = "OMG! I've reached level " + Settings.level + " in #LightOn ! " +					 
		"Can you beat it? https://store.example/apps/lighton";

        AndroidSocialGate.StartShareIntent("Share", shareSubject,
                                            Screenshot.texture1, string.Empty);
    }

    /// <summary>
    /// Opening the store page marks the game as rated. In both cases the share button goes back
    /// after turnOnGO and the prompt closes.
    /// </summary>
    public void OnRate(bool mark)
    {
        if (mark)
        {
            Application.OpenURL("https://store.example/apps/lighton");
            Settings.rated = true;
        }

        shareButtonGO.transform.SetSiblingIndex(turnOnGO.transform.GetSiblingIndex() +1);

        ratePanel.SetActive(false);
    }
    public void OnPlay()
    {
        director.forceHasInput = true;
    }
    public void OnShowCoinAds()
    {
        if (PlatformAdsManager.This.RewardedVideoAdAvailable(true))
        {
            PlatformAdsManager.This.ShowRewardedVideoAd(gameObject, "OnCoinVideoAds");
            Settings.instance.TryToLockInput(1f);
            StartCoroutine(EnableObj(galeryShowAdGO, 0.5f, false));
            // Pauses the lamp's audio sources during the ad. OnCoinVideoAds resumes them.
            if (lamp.isTurnedOn)
            {
                Sounds.instance.src2.Pause();
                Sounds.instance.src3.Pause();
            }
        }
    }
    /// <summary>
    /// Adds the coins after the delay and has the director shake the coin display.
    /// </summary>
    IEnumerator AddCoinsDelayed(float delay, int coins)
    {
        yield return new WaitForSeconds(delay);

        Settings.coins += coins;

        director.ShakeCoins();
    }

    /// <summary>
    /// The lamp audio paused in OnShowCoinAds resumes whether or not the ad succeeded.
    /// </summary>
    public void OnCoinVideoAds(bool success)
    {
        if (success)
        {
            StartCoroutine(AddCoinsDelayed(0.7f, Settings.instance.videoCoinReward));
            galeryAdShowedGO.SetActive(true);
            galeryAdShowedGO.GetComponentInChildren<Text>().text = "+" + Settings.instance.videoCoinReward;

            Sounds.PlayPlug(true, 1f, true, coinAdSoundDelay);
            PlatformAdsManager.This.ResetInterstitialCounter();
        }
        if (lamp.isTurnedOn)
        {
            Sounds.instance.src2.Play();
            Sounds.instance.src3.Play();
        }
    }
    /// <summary>
    /// A yes with an ad ready plays the ad and keeps the panel up until OnReviweVideoAds. A no, or
    /// no ad, closes the panel and lets the director continue.
    /// </summary>
    public void OnReviwe(bool mark)
    {
        if (mark && PlatformAdsManager.This.RewardedVideoAdAvailable(true))
        {
            PlatformAdsManager.This.ShowRewardedVideoAd(gameObject, "OnReviweVideoAds");
            Settings.instance.TryToLockInput(1f);
            reviweTextIn.SetActive(false);
            reviweButtons.SetActive(false);

            director.DismissForkOnly();
            return;
        }

        PlatformAdsManager.This.ResetVideoCounterAfterNo();

        reviwePanel.SetActive(false);
        director.forceHasInput = true;
    }
    /// <summary>
    /// Acts only after a successful ad has shown the result text. It closes the panel, clears the
    /// ad-playing flag and resumes the level.
    /// </summary>
    public void OnReviweTap()
    {
        if(reviweTextOut.activeSelf)
        {
            reviwePanel.SetActive(false);
            PlatformAdsManager.This.videoAdsPlaying = false;
            director.ContinueAfterReview();
        }

    }
    /// <summary>
    /// Opens the screenshot panel with its in animations and closes any rate prompt. The share
    /// button is disabled until OnScreenshotOff.
    /// </summary>
    public void OnScreenshot()
    {
        if (screenshotPanel.activeSelf)
            return;

        if (ratePanel.activeSelf)
        {
            shareButtonGO.transform.SetSiblingIndex(turnOnGO.transform.GetSiblingIndex() +1);
            ratePanel.SetActive(false);
        }


        shareButtonGO.GetComponent<Button>().interactable = false;
        iTween.Stop(shareButtonGO);
        shareButtonGO.GetComponent<RectTransform>().rotation = Quaternion.Euler(0f, 0f, 0f);


        RotateTween[] rotTween = screenshotPanel.GetComponents<RotateTween>();
        ScaleTween[] scaTween = screenshotPanel.GetComponents<ScaleTween>();
        MoveTween[] movTween = screenshotPanel.GetComponents<MoveTween>();


        iTween.Stop(screenshotPanel, true);

        screenshotPanel.SetActive(true);

        // Each tween type comes in a pair on the panel, with index 0 animating in and index 1
        // animating out.
        rotTween[0].enabled = true;
        rotTween[1].enabled = false;

        scaTween[0].enabled = true;
        scaTween[1].enabled = false;

        movTween[0].enabled = true;
        movTween[1].enabled = false;

        // Fades from 30% of the end alpha to the end alpha. An end alpha of 1 gives 0.3 to 1.
        iTween.ValueTo(gameObject, iTween.Hash("from", sceenshotEndColor.a * 0.3f, "to", sceenshotEndColor.a,
                                                "time", timeAppearDisappear,
                                                "easetype", screenshotColorEase,
                                                "onupdate", "OnScreenshotValueUpdate"));
    }

    public void OnScreenshotValueUpdate(float val)
    {
        // Ignores updates once the panel is inactive, so a fade that outlives the panel changes
        // nothing.
        if(screenshotPanel.activeSelf)
            screenshotPanel.GetComponentInChildren<RawImage>().color = new Color(1f, 1f, 1f, val);
    }

    /// <summary>
    /// Reverses OnScreenshot: the out tweens run, the image fades to the start alpha, and the panel
    /// deactivates after 1 second.
    /// </summary>
    public void OnScreenshotOff()
    {
        shareButtonGO.GetComponent<Button>().interactable = true;

        RotateTween[] rotTween = screenshotPanel.GetComponents<RotateTween>();
        ScaleTween[] scaTween = screenshotPanel.GetComponents<ScaleTween>();
        MoveTween[] movTween = screenshotPanel.GetComponents<MoveTween>();

        rotTween[0].enabled = false;
        rotTween[1].enabled = true;

        scaTween[0].enabled = false;
        scaTween[1].enabled = true;

        movTween[0].enabled = false;
        movTween[1].enabled = true;

        iTween.ValueTo(gameObject, iTween.Hash("from", sceenshotEndColor.a, "to", sceenshotStartColor.a,
                                                "time", timeAppearDisappear,
                                                "easetype", screenshotColorEase,
                                                "onupdate", "OnScreenshotValueUpdate"));

        GameManager.This.EnableObject(screenshotPanel, 1f, false);
    }

    /// <summary>
    /// Success revives the player and shows the result text that OnReviweTap waits for. Failure
    /// resets the video counter. Either way the normal socket bar returns.
    /// </summary>
    public void OnReviweVideoAds(bool success)
    {
        if (success)
        {
            director.Reviwe();
            reviweTextOut.SetActive(true);
            PlatformAdsManager.This.ResetInterstitialCounter();
        }
        else
        {
            PlatformAdsManager.This.ResetVideoCounterAfterNo();
        }

        RestoreSocketBar();
    }

    public void OnVideoAdsAvailable()
    {
    }
    /// <summary>
    /// Toggles the gallery. Opening clears the old items, fades in the backgrounds, grows the panel
    /// from zero height and snaps to the selected lamp. OnGaleyAppears fills the items when the
    /// growth ends.
    /// </summary>
    public void OnGalery()
    {
        // && binds tighter than ||, so the gallery is blocked during a started level while the
        // lamp is off and the player has not failed, or whenever settings are open.
        if (director.started && !director.failed && !lamp.isTurnedOn || settingsPanel.activeSelf)
            return;


        if (galery.activeSelf)
        {
            OnDismissGalery(false);
        }
        else
        {

            iTween.Stop(galeryRedDot.transform.parent.gameObject);

            Sounds.PlayButtonClick();

            if (lamp.isTurnedOn)
                lamp.StopRotation();

            galery.SetActive(true);
            director.coinsGroup.SetActive(true);

            galeryPanel.transform.localScale = new Vector3(1, 0, 1);

            HorizontalLayoutGroup layout = galeryPanel.GetComponentInChildren<HorizontalLayoutGroup>();

            List<GameObject> children = new List<GameObject>(layout.transform.childCount);

            for (int i = 0; i < layout.transform.childCount; i++)
                children.Add(layout.transform.GetChild(i).gameObject);

            // Detaching first empties the layout at once, because Destroy only takes effect at the
            // end of the frame.
            layout.transform.DetachChildren();

            foreach (GameObject go in children)
                Destroy(go);

            foreach (GameObject go in galeryBackground)
            {
                Color goAlpha = go.GetComponent<UnityEngine.UI.Image>().color;
                goAlpha.a = 0f;
                go.GetComponent<UnityEngine.UI.Image>().color = goAlpha;
            }

            iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", galeryFadeAlpha, 
                                                                "time", galeryAppearTime,
                                                                "easetype", galeryFadeEaseType,
                                                                "onupdate", "OnAlphaChanged"));

            if (buyPanel.activeSelf)
            {
                iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f,
                                                                    "time", galeryAppearTime,
                                                                    "easetype", galeryFadeEaseType,
                                                                    "onupdate", "OnBuyButtonAlphaChanged"));
            }

            iTween.ScaleTo(galeryPanel, iTween.Hash("y", 1f, 
                                                    "time", galeryAppearTime, 
                                                    "easetype", galeryScaleEaseType, 
                                                    "oncomplete", "OnGaleyAppears", 
                                                    "oncompletetarget", gameObject));

            Lamp[] unlocked = Settings.GetUnlockedLamps();

            int selected = 0;

            // Gives the selected lamp's position among unlocked lamps. With [A, B, C] and B
            // selected it is 1; if no name matches it equals the array length.
            foreach (Lamp l in unlocked)
            {
                if (l.gameObject.name == Settings.selectedLamp)
                    break;

                selected++;
            }

            ScrollRectSnapping scroll = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();
            scroll.selected = selected;

            if (PlatformAdsManager.This.RewardedVideoAdAvailable(true))
            {
                if (galeryAdCanvasGroup != null)
                {
                    galeryAdCanvasGroup.alpha = 1f;
                }

                galeryShowAdGO.SetActive(true);
                galeryAdShowedGO.SetActive(false);
            }
            else
            {
                galeryShowAdGO.SetActive(false);
                galeryAdShowedGO.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Receiver of the background fades. Both the gallery and settings image sets take the same
    /// alpha.
    /// </summary>
    void OnAlphaChanged(float value)
    {
        foreach (GameObject go in galeryBackground)
        {
            Color goAlpha = go.GetComponent<UnityEngine.UI.Image>().color;
            goAlpha.a = value;
            go.GetComponent<UnityEngine.UI.Image>().color = goAlpha;
        }

        foreach (GameObject go in settingsBackground)
        {
            Color goAlpha = go.GetComponent<UnityEngine.UI.Image>().color;
            goAlpha.a = value;
            go.GetComponent<UnityEngine.UI.Image>().color = goAlpha;
        }
    }

    /// <summary>
    /// Changes the ad button group only while it exists and is active.
    /// </summary>
    void OnEarnButtonAlphaChanged(float value)
    {
        if (galeryAdCanvasGroup != null && galeryAdCanvasGroup.gameObject.activeSelf)
        {
            galeryAdCanvasGroup.alpha = value;
        }
    }

    void OnBuyButtonAlphaChanged(float value)
    {
        if (buyCanvasGroup != null && buyCanvasGroup.gameObject.activeSelf)
        {
            buyCanvasGroup.alpha = value;
        }
    }

    /// <summary>
    /// Plays the move click and enables the confirm button unless the last item is selected. With 5
    /// items, indices 0 to 3 enable it.
    /// </summary>
    void OnLampSelected(int selected)
    {
        Sounds.PlayMoveClick();

        ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();

        galeryConfirmBtn.enabled = scrollSnap.selected < scrollSnap.count - 1;
    }

    /// <summary>
    /// Handles a tap on an unlocked poster. Tapping the poster already snapped to applies it, and
    /// tapping another scrolls to it. With touches, only the first touch over UI with a selected
    /// object counts.
    /// </summary>
    void OnLampClicked()
    {
        if (Input.touches.Length > 0)
        {
            foreach (Touch t in Input.touches)
            {
                EventSystem currentEventSystem = EventSystem.current;

                if (!currentEventSystem.IsPointerOverGameObject(t.fingerId))
                    continue;

                if (!currentEventSystem.currentSelectedGameObject)
                    continue;

                ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();

                if (scrollSnap.selectedObject == currentEventSystem.currentSelectedGameObject)
                {
                    OnApplyLamp();
                }
                else
                {
                    scrollSnap.Select(currentEventSystem.currentSelectedGameObject);
                }

                break;
            }
        }
        else
        {
            EventSystem currentEventSystem = EventSystem.current;

            if (!currentEventSystem.IsPointerOverGameObject())
                return;

            if (!currentEventSystem.currentSelectedGameObject)
                return;

            ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();

            if (scrollSnap.selectedObject == currentEventSystem.currentSelectedGameObject)
            {
                OnApplyLamp();
            }
            else
            {
                scrollSnap.Select(currentEventSystem.currentSelectedGameObject);
            }
        }
    }

    /// <summary>
    /// Handles a tap on a locked box. Like-unlocks and follow-unlocks open their page and unlock
    /// for free, enough coins with lamps still locked opens the confirmation, and anything else
    /// shakes the box. Tapping a box not yet snapped to only scrolls to it.
    /// </summary>
    void OnUnlockLampClicked()
    {
        if (Input.touches.Length > 0)
        {
            foreach (Touch t in Input.touches)
            {
                EventSystem currentEventSystem = EventSystem.current;

                if (!currentEventSystem.IsPointerOverGameObject(t.fingerId))
                    continue;

                if (!currentEventSystem.currentSelectedGameObject)
                    continue;

                ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();

                Lamp lamp = Settings.GetLampByPoster(scrollSnap.selectedObject.name);

                if (scrollSnap.selectedObject == currentEventSystem.currentSelectedGameObject)
                {
                    if (Settings.UnlockForLike(lamp.name))
                    {
                        Application.OpenURL("http://social.example/studio");
                        OnUnlockLampConfirmed(true);
                    }
                    else if (Settings.UnlockForFollow(lamp.name))
                    {
                        Application.OpenURL("http://microblog.example/studio");
                        OnUnlockLampConfirmed(true);
                    }
                    else if (Settings.coins >= Settings.instance.lampUnlockCost 
                            && Settings.instance.allLamps.Length != Settings.GetUnlockedLamps().Length)
                    {
                        OnUnlockLamp();
                    }
                    else
                    {
                        iTween.ShakeRotation(scrollSnap.selectedObject, iTween.Hash("z", 5f, "time", 0.2f));
                        Sounds.PlayNoSound();
                    }
                }
                else
                {
                    scrollSnap.Select(currentEventSystem.currentSelectedGameObject);
                }

                break;
            }
        }
        else
        {
            EventSystem currentEventSystem = EventSystem.current;

            if (!currentEventSystem.IsPointerOverGameObject())
                return;

            if (!currentEventSystem.currentSelectedGameObject)
                return;

            ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();

            Lamp lamp = Settings.GetLampByPoster(scrollSnap.selectedObject.name);

            if (scrollSnap.selectedObject == currentEventSystem.currentSelectedGameObject)
            {
                if (Settings.UnlockForLike(lamp.name))
                {
                    Application.OpenURL("http://social.example/studio");
                    OnUnlockLampConfirmed(true);
                }
                else if (Settings.UnlockForFollow(lamp.name))
                {
                    Application.OpenURL("http://microblog.example/studio");
                    OnUnlockLampConfirmed(true);
                }
                else if (Settings.coins >= Settings.instance.lampUnlockCost
                            && Settings.instance.allLamps.Length != Settings.GetUnlockedLamps().Length)
                {
                    OnUnlockLamp();
                }
                else
                {
                    iTween.ShakeRotation(scrollSnap.selectedObject, iTween.Hash("z", 5f, "time", 0.2f));
                    Sounds.PlayNoSound();
                }
            }
            else
            {
                scrollSnap.Select(currentEventSystem.currentSelectedGameObject);
            }
        }
    }

    /// <summary>
    /// Returns the poster of this scheme's lamp with the given name, or null when none matches.
    /// </summary>
    GameObject GetActualPosterPrefab(string lampName)
    {
        for (int i = 0; i < lamps.Length; i++)
        {
            if (lamps[i].name == lampName)
            {
                return lamps[i].poster;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the locked-state box prefab of this scheme's lamp with the given name, or null when
    /// none matches.
    /// </summary>
    GameObject GetActualBoxPrefab(string lampName)
    {
        for (int i = 0; i < lamps.Length; i++)
        {
            if (lamps[i].name == lampName)
            {
                return lamps[i].unlockBox;
            }
        }

        return null;
    }

    /// <summary>
    /// Fills the gallery: unlocked posters first, so their indices match OnGalery's selection
    /// count, then a box for each locked lamp in allLamps order.
    /// </summary>
    void OnGaleyAppears()
    {
        HorizontalLayoutGroup layout = galeryPanel.GetComponentInChildren<HorizontalLayoutGroup>();

        Lamp[] unlocked = Settings.GetUnlockedLamps();

        for (int i = 0; i < unlocked.Length; i++)
        {
            GameObject go = Instantiate(GetActualPosterPrefab(unlocked[i].name));
            go.name = unlocked[i].poster.name;
            go.transform.SetParent(layout.transform);
            go.transform.localScale = Vector3.one;

            Button.ButtonClickedEvent clickEvent = new Button.ButtonClickedEvent();
            clickEvent.AddListener(OnLampClicked);
            go.GetComponent<UnityEngine.UI.Button>().onClick = clickEvent;
        }

        for (int i = 0; i < Settings.instance.allLamps.Length; i++)
        {
            if (!Settings.IsUnlocked(Settings.instance.allLamps[i].name))
            {
                GameObject go = Instantiate(GetActualBoxPrefab(Settings.instance.allLamps[i].name));
                go.transform.SetParent(layout.transform);
                // Boxes take the poster's name, so GetLampByPoster resolves locked and unlocked
                // items alike.
                go.name = Settings.instance.allLamps[i].poster.name;
                go.transform.localScale = Vector3.one;

                Button.ButtonClickedEvent clickEvent = new Button.ButtonClickedEvent();
                clickEvent.AddListener(OnUnlockLampClicked);

                // The box's Button may be on the root or on a child.
                if (go.GetComponent<Button>() != null)
                {
                    go.GetComponent<Button>().onClick = clickEvent;
                }
                else
                {
                    go.GetComponentInChildren<Button>().onClick = clickEvent;
                }

                // The label shows how the lamp unlocks: Follow, Like, or the coin cost.
                if (Settings.UnlockForFollow(Settings.instance.allLamps[i].name))
                {
                    go.GetComponentInChildren<Text>().text = "Follow";
                }
                else if (Settings.UnlockForLike(Settings.instance.allLamps[i].name))
                {
                    go.GetComponentInChildren<Text>().text = "Like";
                }
                else
                {
                    go.GetComponentInChildren<Text>().text = Settings.instance.lampUnlockCost.ToString();
                }
            }
        }

        ScrollRectSnapping scrollSnap = galeryPanel.GetComponentInChildren<ScrollRectSnapping>();
        // The callback is set before Init so the first selection also updates the confirm button.
        scrollSnap.onSelect = OnLampSelected;
        scrollSnap.Init();
    }
}
