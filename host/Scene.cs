// Builds the game's one scene in code, as its inspector would have it: every field the scripts read
// is wired here. Art and sounds are blank placeholders (named sprites and clips).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Build must run once, before any frame. It fills the static shot and prefabs fields that later
/// steps read, so the order of the calls inside Build matters.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Every lamp name starts with "Lamp ", five characters. Substring(5) turns "Lamp Gold" into
    /// "Gold", which is the key for the "Poster Gold" and "Box Gold" prefabs. The first entry ends
    /// up as the default lamp.
    /// </summary>
    public static readonly string[] Lamps = { "Lamp Classic", "Lamp Like", "Lamp Follow", "Lamp Gold", "Lamp Neon" };
    /// <summary>
    /// Each entry gets its own ColorScheme, and its index picks the matching row of Offs and
    /// Palettes, so those two arrays need at least as many rows as there are locations.
    /// </summary>
    public static readonly string[] Locations = { "Attic", "Cellar", "Garden" };

    /// <summary>
    /// Off is used as the background of both cameras, as every location's fogColorOff and as
    /// location 0's backColorOff.
    /// </summary>
    static readonly Color Off = new Color(0.08f, 0.08f, 0.1f);
    static readonly Color[] Offs = { Off, new Color(0.05f, 0.08f, 0.12f), new Color(0.06f, 0.1f, 0.06f) };
    /// <summary>
    /// Each palette holds three colours: the first is the lit background and the last is the lit
    /// fog. BuildScheme mixes all three into the scheme's colour sets.
    /// </summary>
    static readonly Color[][] Palettes =
    {
        new[] { new Color(0.9f, 0.6f, 0.3f), new Color(1f, 0.9f, 0.6f), new Color(0.8f, 0.5f, 0.2f) },
        new[] { new Color(0.3f, 0.5f, 0.9f), new Color(0.6f, 0.8f, 1f), new Color(0.2f, 0.3f, 0.7f) },
        new[] { new Color(0.4f, 0.8f, 0.4f), new Color(0.8f, 1f, 0.7f), new Color(0.2f, 0.6f, 0.3f) },
    };

    /// <summary>
    /// shot is set in Build before any scheme is built, because BuildUi puts shot.rt1 on each
    /// location's screenshot panel.
    /// </summary>
    static Screenshot shot;
    /// <summary>
    /// BuildPrefabs fills this by name, and BuildDirector, BuildLamp and BuildUnlockScene read from
    /// it; a key that is missing throws KeyNotFoundException.
    /// </summary>
    static Dictionary<string, GameObject> prefabs;

    public static void Build()
    {
        GameObject cam = Go("Main Camera", null);
        // Camera.main finds this camera by the MainCamera tag, and Program.Show prints its
        // background through it.
        cam.tag = "MainCamera";
        Camera main = cam.AddComponent<Camera>();
        main.backgroundColor = Off;
        // An orthographic size of 5 shows 5 world units above and below the camera's centre.
        main.orthographicSize = 5f;

        Go("EventSystem", null).AddComponent<EventSystem>();

        Settings settings = Go("GameSettings", null).AddComponent<Settings>();
        settings.buyLampSessionPlayed = 3;
        settings.coinSocketSessionPlayed = 2;
        settings.coinSocketProbability = 40f;
        settings.coinSocketProbabilitySameLevel = 15f;
        settings.socketDelayMultiplier = 3f;
        settings.socketDelayMultiplierHard = 2f;
        settings.socketSpeedMultiplierHard = 1.3f;

        BuildSounds();
        Go("GameManager", null).AddComponent<GameManager>();
        PlatformAdsManager ads = Go("AdsManager", null).AddComponent<PlatformAdsManager>();
        ads.interstitialCounter = 3;
        ads.videoCoounter = 3;
        ads.rateCounter = 3;
        ads.screenCounter = 2;
        Go("IAPManager", null).AddComponent<PlatformIAPManager>().products = new[] { "remove_ads" };
        Go("GameCenter", null).AddComponent<PlatformGameCenter>();
        BuildBanners();
        BuildPromo();

        GameObject shotCam = Go("Screenshot Camera", null);
        shotCam.AddComponent<Camera>().backgroundColor = Off;
        shot = shotCam.AddComponent<Screenshot>();
        // The 90×160 render texture is stored on the Screenshot component and is also shown by
        // every location's LevelShot image, so show reports that image as 90x160.
        shot.rt1 = new RenderTexture(90, 160, 24) { name = "LevelShot" };
        shot.time1Min = 0.1f;
        shot.time1Max = 0.3f;
        // The level counter label is parented under the screenshot camera object and starts with
        // empty text.
        shot.levelCounter = Label(shotCam.transform, "ShotLevelCounter", "");

        // Prefabs are built after shot is set and before the schemes, whose directors, lamps and
        // unlock scenes take them from the dictionary.
        prefabs = BuildPrefabs();

        ColorScheme[] schemes = new ColorScheme[Locations.Length];
        for (int i = 0; i < schemes.Length; i++) schemes[i] = BuildScheme(i);
        settings.schemes = schemes;
        // The lamp list and default lamp come from location 0 only, so the default is that
        // location's "Lamp Classic". The other locations keep their own lamp objects. unlockable
        // is an empty array rather than null.
        settings.allLamps = schemes[0].lamps;
        settings.defaultLamp = schemes[0].lamps[0];
        settings.unlockable = new Settings.UnlockItem[0];
    }

    // ---- building blocks ----

    static GameObject Go(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        // SetParent with false keeps the local position, rotation and scale instead of the world
        // ones.
        if (parent != null) go.transform.SetParent(parent, false);
        // The active flag is set after parenting, but a child of an inactive parent stays inactive
        // in the hierarchy whatever its own flag is.
        go.SetActive(active);
        return go;
    }

    static GameObject Ui(string name, Transform parent, float width = 100, float height = 100, bool active = true)
    {
        GameObject go = Go(name, parent, active);
        // The size lives on the RectTransform; a caller that gives no size gets 100×100.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        return go;
    }

    static Text Label(Transform parent, string name, string text, bool active = true)
    {
        // Every label is a 200×50 UI object carrying a Text.
        Text t = Ui(name, parent, 200, 50, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static GameObject Press(Transform parent, string name, string label, UnityAction action)
    {
        GameObject go = Ui(name, parent, 120, 60);
        Button b = go.AddComponent<Button>();
        if (action != null) b.onClick.AddListener(action);
        // The label child takes the button's own name, so Program.Find depends on its Selectable
        // filter to pick the button rather than the text. With a null label, as for Play, the
        // button has no text. A null action leaves onClick empty.
        if (label != null) Label(go.transform, name, label);
        return go;
    }

    static Toggle Switch(Transform parent, string name, UnityAction<bool> action)
    {
        Toggle t = Ui(name, parent, 60, 60).AddComponent<Toggle>();
        // The listener receives the toggle's new value. The label shows the switch's name, so
        // "Sound" reads "Sound".
        t.onValueChanged.AddListener(action);
        Label(t.transform, name, name);
        return t;
    }

    static Image Picture(Transform parent, string name, Color color, bool active = true)
    {
        // Pictures take the full 720×1280 canvas size, so they serve as backgrounds and screen
        // dims.
        Image i = Ui(name, parent, 720, 1280, active).AddComponent<Image>();
        i.color = color;
        return i;
    }

    static SpriteRenderer Sprite(Transform parent, string name, float x, float y, float alpha = 1f)
    {
        GameObject go = Go(name, parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        SpriteRenderer r = go.AddComponent<SpriteRenderer>();
        r.sprite = new Sprite { name = name };
        // The fade goes into the material colour, not SpriteRenderer.color. A sprite built with
        // alpha 0 therefore shows as hidden in Program.Show until its material alpha rises. The
        // sprite itself is blank and carries only the name.
        Color c = r.material.color;
        c.a = alpha;
        r.material.color = c;
        return r;
    }

    static Transform Point(Transform parent, string name, float x, float y)
    {
        // Plain transforms that serve as positions for sockets, forks, tween ends and effect tags.
        GameObject go = Go(name, parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go.transform;
    }

    static RectTransform Marker(Transform parent, string name, float x, float y)
    {
        // Marker is the RectTransform form of Point, used for the ends of UIMoveTween.
        GameObject go = Ui(name, parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        return (RectTransform)go.transform;
    }

    static GameObject Prefab(GameObject root)
    {
        // The root is registered with Engine.Prefab and handed back unchanged, so a prefab can be
        // registered inline as it is stored.
        Engine.Prefab(root);
        return root;
    }

    // Private [SerializeField] fields, as the inspector sets them.
    static void Set(object target, string field, object value)
    {
        // The field is looked up by name on the object's runtime type, instance and non-public
        // only. Private fields declared on a base class are not found this way. For a wrong name
        // GetField returns null, and the SetValue call then throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static AudioClip Clip(string name) { return new AudioClip { name = name }; }

    static AudioClip[] Clips(string name, int count)
    {
        AudioClip[] clips = new AudioClip[count];
        // Clip names are numbered from 1: Clips("title", 2) gives "title 1" and "title 2".
        for (int i = 0; i < count; i++) clips[i] = Clip(name + " " + (i + 1));
        return clips;
    }

    // ---- singletons ----

    static void BuildSounds()
    {
        GameObject go = Go("Sounds", null);
        Sounds s = go.AddComponent<Sounds>();
        s.noSound = Clip("no");
        s.buttonClick = Clip("button click");
        s.moveClick = Clip("move click");
        s.plug = Clip("plug");
        s.coinPlug = Clips("coin plug", 2);
        s.miss = Clip("miss");
        s.turnOnLoop = Clips("turn on loop", 3);
        s.turnOnAmbient = Clips("turn on ambient", 3);
        s.turnOnSingle = Clips("turn on", 3);
        s.doorOpen = Clip("door open");
        s.boxOpen = Clip("box open");
        s.boxMove = Clip("box move");
        s.boxPulse = Clips("box pulse", 3);
        s.plugMovement = Clip("plug movement");
        s.title = Clips("title", 2);
        s.openingNote = Clip("opening note");
        s.forkRestart = Clip("fork restart");
        s.noSoundSettings = s.buttonClickSettings = s.moveClickSettings = s.plugSettings = new VolumeSettings();
        s.coinPlugSettings = s.missSettings = s.doorOpenSettings = s.boxOpenSettings = s.boxMoveSettings = new VolumeSettings();
        s.boxPulseSettings = s.plugMovementSettings = s.titleSettings = s.openingNoteSettings = s.forkRestartSettings = new VolumeSettings();
        // Only the turn-on loop and ambient clips get their own volumes, 0.8 and 0.6. Every other
        // clip group uses default-constructed settings, handed out through the assignment chains
        // above.
        s.turnOnLoopSettings = new VolumeSettings { volume = 0.8f };
        s.turnOnAmbientSettings = new VolumeSettings { volume = 0.6f };
        s.turnOnSingleSettings = new VolumeSettings();
        // There are four AudioSources, each on its own child of the Sounds object.
        s.src1 = Go("src1", go.transform).AddComponent<AudioSource>();
        s.src2 = Go("src2", go.transform).AddComponent<AudioSource>();
        s.src3 = Go("src3", go.transform).AddComponent<AudioSource>();
        s.src4 = Go("src4", go.transform).AddComponent<AudioSource>();
    }

    static void BuildBanners()
    {
        GameObject canvas = Ui("BannerCanvas", null, 720, 1280);
        BannerController b = canvas.AddComponent<BannerController>();
        b.bannerRoot = Ui("BannerRoot", canvas.transform, 600, 120);
        // Two UIScaleTweens sit on the same root. The first grows it from zero width and height
        // and the second shrinks it to zero, with z kept at 1 in both. Both start disabled.
        b.bannerAppearTween = b.bannerRoot.AddComponent<UIScaleTween>();
        b.bannerAppearTween.startScale = new Vector3(0f, 0f, 1f);
        b.bannerAppearTween.time = 0.3f;
        b.bannerAppearTween.enabled = false;
        b.bannerDisappearTween = b.bannerRoot.AddComponent<UIScaleTween>();
        b.bannerDisappearTween.endScale = new Vector3(0f, 0f, 1f);
        b.bannerDisappearTween.time = 0.3f;
        b.bannerDisappearTween.enabled = false;
        // The three banners are labels under the shared root, so the two tweens scale whichever
        // banner is shown.
        b.rateBanner = Label(b.bannerRoot.transform, "RateBanner", "Rate us!").gameObject;
        b.reviweBanner = Label(b.bannerRoot.transform, "ReviweBanner", "Revive with a video!").gameObject;
        b.screenshotBanner = Label(b.bannerRoot.transform, "ScreenshotBanner", "Share your level!").gameObject;
    }

    static void BuildPromo()
    {
        GameObject go = Ui("CrossPromo", null, 720, 1280);
        TelbetorCrossPromo promo = go.AddComponent<TelbetorCrossPromo>();
        // The promo root starts inactive, so nothing under it appears in show until it is
        // activated.
        GameObject root = Ui("PromoRoot", go.transform, 720, 1280, false);
        Picture(root.transform, "PromoBackground", new Color(0, 0, 0, 0));
        // The promo component's fields are private, so Set fills them by field name; each string
        // here must match a field declared on that component.
        Set(promo, "promoRoot", root);
        Set(promo, "gameImage", Picture(root.transform, "PromoImage", new Color(1, 1, 1, 0)));
        // The Install and Close buttons get no listeners here.
        Set(promo, "installButton", Press(root.transform, "PromoInstall", "Install", null).GetComponent<Button>());
        Set(promo, "cancelButton", Press(root.transform, "PromoCancel", "Close", null).GetComponent<Button>());
        Set(promo, "device", Label(root.transform, "PromoDevice", "phone"));
        Set(promo, "maxAlpha", new[] { 0.8f, 1f });
    }

    // ---- prefabs ----

    static Dictionary<string, GameObject> BuildPrefabs()
    {
        Dictionary<string, GameObject> p = new Dictionary<string, GameObject>();
        // The two socket prefabs differ only in coinSocket and needToPlug, and those two flags are
        // always opposite.
        p["Socket"] = SocketPrefab("Socket", false);
        p["CoinSocket"] = SocketPrefab("CoinSocket", true);

        GameObject fork = Go("Fork", null);
        fork.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "Fork" };
        Fork f = fork.AddComponent<Fork>();
        f.appearTime = 0.5f;
        f.plugTime = 0.15f;
        f.plugHeight = 0.4f;
        p["Fork"] = Prefab(fork);

        foreach (string vfx in new[] { "CoinVFX", "LampFX", "ScreenFX", "UnlockVFX", "BoxPulseVFX", "PostBoxVFX", "BoxArriveVFX" })
            p[vfx] = Prefab(Sprite(null, vfx, 0, 0).gameObject);

        for (int i = 0; i < Lamps.Length; i++)
        {
            string lamp = Lamps[i].Substring(5);
            // Each lamp gets one poster and one box, both keyed by the short name: "Lamp Neon"
            // yields "Poster Neon" and "Box Neon".
            GameObject poster = Ui("Poster " + lamp, null, 200, 300);
            poster.AddComponent<Button>();
            Label(poster.transform, "PosterName", lamp);
            p["Poster " + lamp] = Prefab(poster);

            GameObject box = Ui("Box " + lamp, null, 200, 300);
            box.AddComponent<Button>();
            // The box children are named text_cost, lock, sale and old_cost; sale and the old_cost
            // group start inactive.
            Label(box.transform, "text_cost", "");
            Ui("lock", box.transform, 50, 50).AddComponent<Image>();
            Label(box.transform, "sale", "SALE", false);
            GameObject cost = Ui("old_cost", box.transform, 100, 50, false);
            Label(cost.transform, "old_cost_text", "");
            p["Box " + lamp] = Prefab(box);
        }
        return p;
    }

    static GameObject SocketPrefab(string name, bool coin)
    {
        GameObject go = Go(name, null);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        Socket s = go.AddComponent<Socket>();
        s.coinSocket = coin;
        // A coin socket is built with needToPlug off, and a plain socket with it on.
        s.needToPlug = !coin;
        s.coinSocketCost = 10;
        s.maxSpeedFirstLevels = 2.2f;
        s.codirectionalTolerance = 0.3f;
        s.noneCodirectionalTolerance = 0.25f;
        s.speedMult = 0.35f;
        return Prefab(go);
    }

    // ---- a location: its director, lamps, bar and UI ----

    static ColorScheme BuildScheme(int index)
    {
        // Only location 0's root is active. Everything under the other roots is inactive in the
        // hierarchy, so Program.Find and Show ignore it.
        GameObject root = Go("Location " + Locations[index], null, index == 0);
        ColorScheme cs = root.AddComponent<ColorScheme>();
        Color[] palette = Palettes[index];
        cs.backColorOff = Offs[index];
        cs.backColorOn = palette[0];
        cs.fontColor = Color.white;
        cs.fogColorOn = palette[2];
        cs.fogColorOff = Off;
        cs.colors = new ColorSchemeData[3];
        // Worked example: for i = 0 the background is the lerp of palette[0] with itself, so
        // palette[0]; the glow is palette[1] and the fog palette[2]. For i = 2 the background lies
        // halfway between palette[0] and palette[2], the glow is palette[0] and the fog
        // palette[1].
        for (int i = 0; i < 3; i++)
            cs.colors[i] = new ColorSchemeData
            {
                background = new ColorSchemeColor { color = Color.Lerp(palette[0], palette[i], 0.5f) },
                glow = new ColorSchemeColor { color = palette[(i + 1) % 3] },
                fog = new ColorSchemeColor { color = palette[(i + 2) % 3] },
            };
        cs.backgroundTurnOnTime = 0.5f;
        cs.backgroundTurnOffTime = 0.5f;
        cs.galeryAppearTime = 0.3f;
        cs.galeryFadeAlpha = 0.8f;
        cs.boardAppearTime = 0.3f;
        cs.boardHideTime = 0.3f;
        cs.lampVFXTime = 0.5f;
        cs.unlockSceneDisableTime = 2f;
        cs.coinAdSoundDelay = 1f;
        cs.sceenshotStartColor = new Color(1, 1, 1, 0);
        cs.sceenshotEndColor = Color.white;
        cs.timeAppearDisappear = 0.5f;
        cs.deathFlashDelay = 0.4f;

        // The director is built before the bar and the lamps. The Bar sprite sits at the
        // location's origin and is fully opaque.
        Director d = BuildDirector(root.transform);
        cs.socketBackgroundRender = Sprite(root.transform, "Bar", 0, 0);
        // The dead-bar sprite is only a named blank.
        cs.sockedBGDeathSprite = new Sprite { name = "Bar (dead)" };

        cs.lamps = new Lamp[Lamps.Length];
        // Every location gets all five lamps, each built inactive.
        for (int i = 0; i < Lamps.Length; i++) cs.lamps[i] = BuildLamp(root.transform, Lamps[i]);

        // BuildUi needs the director for its texts and for Restart, and it reads shot. The unlock
        // scene is built last.
        BuildUi(root.transform, cs, d, index);
        BuildUnlockScene(root.transform, cs);
        return cs;
    }

    static Director BuildDirector(Transform parent)
    {
        GameObject go = Go("Director", parent);
        Director d = go.AddComponent<Director>();
        d.lampApperaTime = 1f;
        d.socketPrefab = prefabs["Socket"];
        d.coinSocketPrefab = prefabs["CoinSocket"];
        d.forkPrefab = prefabs["Fork"];
        d.coinSocketVFXPrefab = prefabs["CoinVFX"];
        // Both socket points lie on the line y 0, at x -5 and 5. The three fork points sit one
        // unit above, spaced 1.5 apart.
        d.socketPoint1 = Point(go.transform, "SocketPoint1", -5f, 0f);
        d.socketPoint2 = Point(go.transform, "SocketPoint2", 5f, 0f);
        d.forkPoints = new[] { Point(go.transform, "ForkPoint1", -1.5f, 1f), Point(go.transform, "ForkPoint2", 0f, 1f), Point(go.transform, "ForkPoint3", 1.5f, 1f) };
        d.dismissTime = 0.3f;
        d.socketFadeTime = 0.2f;
        d.firstLevelsCount = 3;
        d.tutorialSlowdownFactor = 6;
        d.textFadeTime = 0.3f;
        d.tutorFadeTime = 0.5f;
        d.tutorEaseType = iTween.EaseType.easeInOutSine;
        // Both side fogs start at material alpha 0.
        d.leftFog = Sprite(go.transform, "LeftFog", -4f, 0f, 0f).gameObject;
        d.rightFog = Sprite(go.transform, "RightFog", 4f, 0f, 0f).gameObject;
        return d;
    }

    static Lamp BuildLamp(Transform parent, string name)
    {
        GameObject go = Go(name, parent, false);
        // Each lamp sits 2.5 units above its location's origin. Its socket background at local y
        // -2.5 therefore lands at y 0 in the location, the same line as the director's socket
        // points.
        go.transform.localPosition = new Vector3(0, 2.5f, 0);
        Lamp l = go.AddComponent<Lamp>();
        string shortName = name.Substring(5);
        l.poster = prefabs["Poster " + shortName];
        l.unlockBox = prefabs["Box " + shortName];
        l.lampAll = Go("LampAll", go.transform);
        // Only LampOff, UpperFog and BottomFogOff start opaque. LampOn, Glow, SocketBackground and
        // BottomFogOn start at alpha 0, so an activated lamp first shows as off.
        l.lampOff = Sprite(l.lampAll.transform, "LampOff", 0, 0).gameObject;
        l.lampOn = Sprite(l.lampAll.transform, "LampOn", 0, 0, 0f).gameObject;
        l.glowOn = Sprite(l.lampAll.transform, "Glow", 0, 0, 0f).gameObject;
        l.socketBackground = Sprite(go.transform, "SocketBackground", 0, -2.5f, 0f).gameObject;
        l.upperFog = Sprite(go.transform, "UpperFog", 0, 1f).gameObject;
        l.bottomFogOn = Sprite(go.transform, "BottomFogOn", 0, -4f, 0f).gameObject;
        l.bottomFogOff = Sprite(go.transform, "BottomFogOff", 0, -4f).gameObject;
        l.fxTag = Point(go.transform, "FxTag", 0, -0.5f);
        l.fx = prefabs["LampFX"];
        l.fxScreenshot = new[] { prefabs["ScreenFX"] };
        // The timings, scales, alphas and rotations come as min and max pairs, each with min below
        // max.
        l.turnOnLampMinTime = 0.5f;
        l.turnOnLampMaxTime = 1f;
        l.turnOffTime = 0.3f;
        l.turnSocketBackOnTime = 0.5f;
        l.turnSocketBackOffTime = 0.5f;
        l.scaleMin = 0.9f;
        l.scaleMax = 1.1f;
        l.scaleTimeMin = 1f;
        l.scaleTimeMax = 2f;
        l.alphaMin = 0.6f;
        l.alphaMax = 1f;
        l.alphaTimeMin = 1f;
        l.alphaTimeMax = 2f;
        l.rotateMin = 3f;
        l.rotateMax = 6f;
        l.rotateTimeMin = 1.5f;
        l.rotateTimeMax = 2.5f;
        l.rotateReturnTimeMin = 1f;
        l.rotateReturnTimeMax = 2f;
        l.rotateEaseType = iTween.EaseType.easeInOutSine;
        l.rotateReturnEaseType = iTween.EaseType.easeInOutSine;
        return l;
    }

    static void BuildUi(Transform parent, ColorScheme cs, Director d, int index)
    {
        // Each location has its own Canvas. Object names repeat between locations, so only the
        // active location's copies can be reached by name.
        Transform ui = Ui("Canvas", parent, 720, 1280).transform;
        ui.gameObject.AddComponent<Canvas>();

        d.levelText = Label(ui, "Level", "");
        d.coinsGroup = Ui("CoinsGroup", ui);
        d.coinsGroup.AddComponent<CanvasGroup>();
        d.coinsText = Label(d.coinsGroup.transform, "Coins", "");
        d.leaderboardShortcut = Press(ui, "LeaderboardShortcut", "Leaderboard", cs.OnLB);
        d.leaderboardShortcut.AddComponent<CanvasGroup>();
        Text title = Label(ui, "Title", "Title");
        d.titleText = title.gameObject;
        Label(title.transform, "TapToPlay", "tap to play");
        // Play has no label and is a child of the title text, so it is active exactly when the
        // title is.
        Press(title.transform, "Play", null, cs.OnPlay);
        // Both tutorial texts and the screen dim start inactive; the dim is black at 60 percent
        // alpha.
        d.tutorText = Label(ui, "Tutorial", "Tap when the socket is right under the plug", false);
        d.tutorCoinsText = Label(ui, "CoinsTutorial", "Plug coin sockets to earn coins", false);
        d.screenDim = Picture(ui, "ScreenDim", new Color(0, 0, 0, 0.6f), false);

        cs.currentLevelFullText = Label(ui, "LevelFull", "");
        cs.currentLevelFullTitleText = Label(ui, "LevelFullTitle", "");
        cs.currentLevelText = Label(ui, "CurrentLevel", "");
        cs.currentLevelGO = cs.currentLevelText.gameObject;
        cs.putYourHeadphones = Label(ui, "PutYourHeadphones", "Put your headphones on", false).gameObject;
        GameObject finish = Ui("FinishBoard", ui);
        finish.AddComponent<CanvasGroup>();
        // The finish board group holds a single board, which carries a CanvasGroup.
        cs.finishBoardGroup = new[] { finish };

        cs.shareButtonGO = Press(ui, "Share", "Share", cs.OnScreenshot);
        // The Share button is hidden right after it is made, because Press has no active flag.
        cs.shareButtonGO.SetActive(false);
        cs.turnOnGO = Ui("TurnOn", ui);
        cs.galeryButtonGO = Press(ui, "Galery", "Galery", cs.OnGalery);
        // The gallery button's punch-scale pulse starts disabled.
        ScaleTween pulse = cs.galeryButtonGO.AddComponent<ScaleTween>();
        pulse.isPunchScale = true;
        pulse.endScale = new Vector2(0.2f, 0.2f);
        pulse.startScale = new Vector2(1f, 1f);
        pulse.time = 0.8f;
        pulse.enabled = false;
        cs.galeryRedDot = Ui("RedDot", cs.galeryButtonGO.transform, 20, 20, false);
        cs.settingsButtonGO = Press(ui, "Settings", "Settings", cs.OnSettings);

        BuildGalery(ui, cs);
        BuildSettings(ui, cs, d, index);

        cs.ratePanel = Ui("RatePanel", ui, 600, 400, false);
        Label(cs.ratePanel.transform, "RateText", "Enjoying the game? Rate it!");
        // Both rate buttons call one handler and differ only in the flag they pass.
        Press(cs.ratePanel.transform, "Rate", "Rate", () => cs.OnRate(true));
        Press(cs.ratePanel.transform, "Later", "Later", () => cs.OnRate(false));

        cs.confirmationPanel = Ui("Confirmation", ui, 600, 400, false);
        Label(cs.confirmationPanel.transform, "ConfirmText", "Unlock this lamp?");
        Press(cs.confirmationPanel.transform, "ConfirmYes", "Yes", () => cs.OnConfirm(true));
        Press(cs.confirmationPanel.transform, "ConfirmNo", "No", () => cs.OnConfirm(false));

        BuildBuy(ui, cs);

        cs.reviwePanel = Ui("RevivePanel", ui, 600, 400, false);
        cs.reviweTextIn = Label(cs.reviwePanel.transform, "ReviweText", "Watch a video to continue?").gameObject;
        cs.reviweButtons = Ui("ReviweButtons", cs.reviwePanel.transform);
        Press(cs.reviweButtons.transform, "ReviweYes", "Yes", () => cs.OnReviwe(true));
        Press(cs.reviweButtons.transform, "ReviweNo", "No", () => cs.OnReviwe(false));
        cs.reviweTextOut = Press(cs.reviwePanel.transform, "ReviweTap", "Tap to continue", cs.OnReviweTap);

        cs.levelCompleted = Ui("LevelCompleted", ui, 600, 300, false);
        Label(cs.levelCompleted.transform, "LevelCompletedNumber", "");
        Label(cs.levelCompleted.transform, "LevelCompletedText", "LEVEL COMPLETED");

        cs.board = Ui("Board", ui, 600, 300, false);
        Press(cs.board.transform, "BoardButton", "Open", null);
        // The board's main tag is the board object itself.
        cs.boardMainTag = cs.board;

        cs.screenshotPanel = Ui("ScreenshotPanel", ui, 600, 900, false);
        RawImage image = Ui("LevelShot", cs.screenshotPanel.transform, 540, 800).AddComponent<RawImage>();
        // Every location's LevelShot shows the same render texture, shot.rt1.
        image.texture = shot.rt1;
        Press(cs.screenshotPanel.transform, "ShareScreenshot", "Share", cs.OnShare);
        Press(cs.screenshotPanel.transform, "CloseScreenshot", "Close", cs.OnScreenshotOff);
        // ShotOut lies 1400 below ShotIn, past the 1280-high canvas.
        Transform shotIn = Point(ui, "ShotIn", 0, 0), shotOut = Point(ui, "ShotOut", 0, -1400);
        // Each tween type gets a pair. Index 0 brings the panel in: angle 0, scale 0.5 to 1 and a
        // move from ShotOut to ShotIn. Index 1 sends it out: angle 20, scale 1 to 0.5 and a move
        // from ShotIn to ShotOut. All start disabled.
        for (int i = 0; i < 2; i++)
        {
            RotateTween r = cs.screenshotPanel.AddComponent<RotateTween>();
            r.angle = i == 0 ? 0f : 20f;
            r.time = 0.5f;
            r.enabled = false;
        }
        for (int i = 0; i < 2; i++)
        {
            ScaleTween s = cs.screenshotPanel.AddComponent<ScaleTween>();
            s.startScale = i == 0 ? new Vector2(0.5f, 0.5f) : new Vector2(1f, 1f);
            s.endScale = i == 0 ? new Vector2(1f, 1f) : new Vector2(0.5f, 0.5f);
            s.time = 0.5f;
            s.enabled = false;
        }
        for (int i = 0; i < 2; i++)
        {
            MoveTween m = cs.screenshotPanel.AddComponent<MoveTween>();
            m.startMovePos = i == 0 ? shotOut : shotIn;
            m.endMovePos = i == 0 ? shotIn : shotOut;
            m.time = 0.5f;
            m.enabled = false;
        }
    }

    static void BuildGalery(Transform ui, ColorScheme cs)
    {
        cs.galery = Ui("GaleryView", ui, 720, 1280, false);
        cs.galeryBackground = new[] { Picture(cs.galery.transform, "GaleryBackground", new Color(0, 0, 0, 0)).gameObject };
        cs.galeryPanel = Ui("GaleryPanel", cs.galery.transform, 720, 400);
        GameObject scroll = Ui("GaleryScroll", cs.galeryPanel.transform, 0, 300);
        ScrollRect sr = scroll.AddComponent<ScrollRect>();
        ScrollRectSnapping snap = scroll.AddComponent<ScrollRectSnapping>();
        // Program's drag command finds GaleryScroll by its ScrollRect and calls this
        // ScrollRectSnapping around the moves, so both must stay on this one object.
        snap.minSpeedToSnap = 60f;
        snap.scaleFactor = 1.1f;
        snap.scaleTime = 0.3f;
        GameObject content = Ui("Content", scroll.transform, 0, 300);
        content.AddComponent<HorizontalLayoutGroup>().spacing = 20f;
        // Content carries a horizontal layout with 20 spacing and becomes the ScrollRect's
        // content.
        sr.content = (RectTransform)content.transform;
        // Closing passes false to the dismiss handler.
        Press(cs.galery.transform, "GaleryClose", "Close", () => cs.OnDismissGalery(false));
        cs.galeryShowAdGO = Press(cs.galery.transform, "GaleryVideo", "Watch a video: +20", cs.OnShowCoinAds);
        cs.galeryAdCanvasGroup = cs.galeryShowAdGO.AddComponent<CanvasGroup>();
        cs.galeryAdShowedGO = Ui("GaleryVideoDone", cs.galery.transform, 200, 50, false);
        Label(cs.galeryAdShowedGO.transform, "GaleryVideoReward", "");
        // The gallery OK button gets no listener here.
        cs.galeryConfirmBtn = Press(cs.galery.transform, "GaleryConfirm", "OK", null).GetComponent<Button>();
    }

    static void BuildSettings(Transform ui, ColorScheme cs, Director d, int index)
    {
        cs.settingsPanel = Ui("SettingsPanel", ui, 720, 1280, false);
        cs.settingsBackground = new[] { Picture(cs.settingsPanel.transform, "SettingsBackground", new Color(0, 0, 0, 0)).gameObject };
        Transform window = Ui("SettingsWindow", cs.settingsPanel.transform, 600, 900).transform;
        for (int i = 0; i < 2; i++)
        {
            // The settings window gets an in and out pair of tweens: index 0 grows it from zero to
            // full size, and index 1 shrinks it back. Both keep z at 1 and start disabled.
            UIScaleTween t = window.gameObject.AddComponent<UIScaleTween>();
            t.startScale = i == 0 ? new Vector3(0, 0, 1) : Vector3.one;
            t.endScale = i == 0 ? Vector3.one : new Vector3(0, 0, 1);
            t.time = 0.3f;
            t.delay = 0f;
            t.enabled = false;
        }
        Switch(window, "Sound", cs.OnToggleSound);
        cs.locationBtns = new Toggle[Locations.Length];
        for (int i = 0; i < Locations.Length; i++)
        {
            // id copies i so that each lambda keeps its own location index instead of sharing the
            // loop variable. The handler ignores the toggle's new value.
            int id = i;
            cs.locationBtns[i] = Switch(window, Locations[i], on => cs.OnToggleLocation(id));
        }
        // isOn is set after the listeners are attached, and only this location's own toggle is on.
        for (int i = 0; i < Locations.Length; i++) cs.locationBtns[i].isOn = i == index;
        Press(window, "Like", "Like us", cs.OnLike);
        Press(window, "OtherGame", "Our other game", cs.OnJelly);
        Press(window, "Leaderboard", "Leaderboard", cs.OnLB);
        Press(window, "RemoveAds", "Remove ads", cs.OnAds);
        Press(window, "RestorePurchases", "Restore purchases", cs.OnRestorePurchases);
        // Restart goes straight to the location's director.
        Press(window, "Restart", "Restart", d.Restart);
        Press(window, "CloseSettings", "Close", cs.OnCloseSettings);
    }

    static void BuildBuy(Transform ui, ColorScheme cs)
    {
        cs.buyPanel = Ui("BuyPanel", ui, 720, 600, false);
        cs.buyCanvasGroup = cs.buyPanel.AddComponent<CanvasGroup>();
        Label(cs.buyPanel.transform, "BuyTitle", "Lamp sale!");
        // BuyOut lies 800 below BuyIn, and the buy buttons tween between the two.
        RectTransform buyOut = Marker(cs.buyPanel.transform, "BuyOut", 0, -800), buyIn = Marker(cs.buyPanel.transform, "BuyIn", 0, 0);
        cs.buyButtonsGroup = Ui("BuyButtons", cs.buyPanel.transform, 600, 300);
        for (int i = 0; i < 2; i++)
        {
            // Index 0 moves the buttons in from BuyOut and index 1 moves them back out; both start
            // disabled.
            UIMoveTween m = cs.buyButtonsGroup.AddComponent<UIMoveTween>();
            m.startMovePos = i == 0 ? buyOut : buyIn;
            m.endMovePos = i == 0 ? buyIn : buyOut;
            m.time = 0.4f;
            m.enabled = false;
        }
        // The two lamp slots pass indices 0 and 1 and have no labels.
        cs.lampFirstRoot = Press(cs.buyButtonsGroup.transform, "BuyFirst", null, () => cs.OnBuyLamp(0));
        cs.lampSecondRoot = Press(cs.buyButtonsGroup.transform, "BuySecond", null, () => cs.OnBuyLamp(1));
        cs.buyShowAdGO = Press(cs.buyPanel.transform, "BuyVideo", "Watch a video: +20", cs.OnBuyVideoAds);
        cs.buyAdShowedGO = Ui("BuyVideoDone", cs.buyPanel.transform, 200, 50, false);
        Label(cs.buyAdShowedGO.transform, "BuyVideoReward", "");
        Press(cs.buyPanel.transform, "CloseBuy", "Close", cs.OnCloseBuy);
    }

    static void BuildUnlockScene(Transform parent, ColorScheme cs)
    {
        // The whole unlock scene starts inactive under its location.
        cs.unlockSceneGO = Go("UnlockScene", parent, false);
        Transform scene = cs.unlockSceneGO.transform;
        GameObject door = Sprite(scene, "LightDoor", 0, 3f).gameObject;
        // The door and the post box carry tags, LightDoor and PostBox.
        door.tag = "LightDoor";
        for (int i = 0; i < 2; i++)
        {
            RotateTween r = door.AddComponent<RotateTween>();
            // The door's two rotate tweens use angles 10 and 90 and start disabled.
            r.angle = i == 0 ? 10f : 90f;
            r.time = 0.6f;
            r.enabled = false;
        }
        GameObject box = Sprite(scene, "PostBox", 0, -6f).gameObject;
        box.tag = "PostBox";
        cs.postboxGO = box;
        Animator animator = box.AddComponent<Animator>();
        AnimationActionPlayVFX arrive = new AnimationActionPlayVFX { vfxPrefab = prefabs["PostBoxVFX"], vfxPrefabTime = 0.5f };
        // Animator behaviours are keyed by state name: start_b plays the post box effect for 0.5
        // s, and open_b runs PostBoxOpenState.
        animator.states["start_b"] = new List<StateMachineBehaviour> { arrive };
        animator.states["open_b"] = new List<StateMachineBehaviour> { new PostBoxOpenState() };
        MoveTween move = box.AddComponent<MoveTween>();
        // The box starts at BoxStart, its own position at y -6. It moves up to BoxEnd at y -1 over
        // 1 s, and the arrive effect is placed at that end point.
        move.startMovePos = Point(scene, "BoxStart", 0, -6f);
        move.endMovePos = Point(scene, "BoxEnd", 0, -1f);
        move.time = 1f;
        move.vfxTime = 1f;
        move.tweenEndVFX = prefabs["BoxArriveVFX"];
        move.tweenEndVFXPos = move.endMovePos;
        ScaleTween pulse = box.AddComponent<ScaleTween>();
        // The pulse is a punch scale of 0.3 over 0.6 s and starts disabled.
        pulse.isPunchScale = true;
        pulse.startScale = new Vector2(1f, 1f);
        pulse.endScale = new Vector2(0.3f, 0.3f);
        pulse.time = 0.6f;
        pulse.enabled = false;
        cs.unlockLampVFXPrefab = prefabs["UnlockVFX"];
        // The unlock effect is tagged one unit above the scene's origin, and the box pulse one
        // unit below, where the box stops.
        cs.unlockLampVFXTag = Point(scene, "LampVFXTag", 0, 1f).gameObject;
        cs.boxPulseVFXPrefab = prefabs["BoxPulseVFX"];
        cs.boxPulseVFXTag = Point(scene, "BoxPulseTag", 0, -1f).gameObject;
    }
}
