/*
 * Fetches an XML list of promoted apps and picks the first one shown fewer times than its repeat
 * field allows. It then downloads that app's image and fades in a promo with install and cancel
 * buttons. Start calls DisplayPromo, which runs LoadFile and then LoadImage before ShowPromo
 * unless the data is already loaded. ShowPromo raises the display count for CurrentPromoDisplay
 * and saves every count to PlayerPrefs through Displays. Update drives both the fade-in and the
 * Cancel fade-out by lerping each child Image's alpha between from and to over appearTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class TelbetorCrossPromo : MonoBehaviour
{
    public class GameData
    {
        public string id;
        public string repeat;
        public string link;
        public string itunesId;
        public string imageUrl;
        public string appname;
    }

    public class PromoDisplays
    {
        public int displays;
        public string id;
        public string link;
    }

    public class OneString
    {
        public string all;
    }

    /// <summary>
    /// PlayerPrefs key for per-app display counts, stored as JSON objects separated by newlines.
    /// </summary>
    private const string DISPLAYS_KEY = "CROSS_PROMO_DISPLAYS";

    private const string GAME_URL_IPAD = "http://promo.example/iphone/pushnotification/interstitiel/interstitiel_ipad.xml?app=jellyjump";
    private const string GAME_URL_PHONE = "http://promo.example/iphone/pushnotification/interstitiel/interstitiel.xml?app=jellyjump";
    private const string GAME_URL_ANDROID = "http://promo.example/iphone/pushnotification/interstitiel_android.php?app=jellyjump";

    private static TelbetorCrossPromo instance;

    private List<GameData> data = new List<GameData>();

    [SerializeField]
    private GameObject promoRoot;

    [SerializeField]
    private Image gameImage;

    [SerializeField]
    private Button installButton;

    [SerializeField]
    private Button cancelButton;

    [SerializeField]
    private Text device;

    /// <summary>
    /// One entry per child Image of promoRoot, in GetComponentsInChildren order; Update indexes it
    /// with the same counter, so it needs at least as many entries as there are Images.
    /// </summary>
    [SerializeField]
    private float[] maxAlpha;

    [SerializeField]
    private float openURLDelay=3.0f;

    private Coroutine loadURLEnumerator;
    private List<PromoDisplays> displays;

    private float appearTime = 1.0f;
    /// <summary>
    /// A value above zero means a fade is running; Update counts it down to zero.
    /// </summary>
    private float curAppearTime = -1.0f;
    private float from;
    private float to = 1.0f;
    /// <summary>
    /// Set only by Cancel; makes the end of a fade deactivate promoRoot.
    /// </summary>
    private bool need2Close;


    public static TelbetorCrossPromo Instance
    {
        get { return TelbetorCrossPromo.instance; }
        // The first assignment wins; any later one logs an error and keeps the existing instance.
        protected set
        {
            if (TelbetorCrossPromo.instance == null)
            {
                TelbetorCrossPromo.instance = value;
            }
            else
            {
                Debug.LogError("One or more instance of " + typeof(TelbetorCrossPromo));
            }
        }
    }

    public bool IsCrossPromoShowed { get; set; }
    private bool IsDataLoaded { get; set; }
    /// <summary>
    /// Parsed from PlayerPrefs on first read and cached. The setter replaces the cache and rewrites
    /// the whole stored string, so callers edit the list and assign it back to save it.
    /// </summary>
    private List<PromoDisplays> Displays
    {
        get
        {
            if (displays == null)
            {
                var temp = PlayerPrefs.GetString(DISPLAYS_KEY, null);
                displays = new List<PromoDisplays>();
                if (!string.IsNullOrEmpty(temp))
                {
                    string[] separator = new string[] { "\n" };
                    // Two JSON objects joined by one newline yield two entries; an empty or
                    // missing stored value gives an empty list.
                    string[] splited = temp.Split(separator, StringSplitOptions.None);
                    for (int i = 0; i < splited.Length; i++)
                    {
                        displays.Add(JsonUtility.FromJson<PromoDisplays>(splited[i]));
                    }

                }

            }
            return displays;
        }
        set
        {
            displays = value;
            var temp = string.Empty;
            for (int i = 0; i < displays.Count; i++)
            {
                temp += JsonUtility.ToJson(displays[i]);
                // The newline goes only between entries, matching the split in the getter.
                if (i < displays.Count-1)
                {
                    temp += "\n";
                }
            }
            PlayerPrefs.SetString(DISPLAYS_KEY, temp);
            PlayerPrefs.Save();
        }
    }

    private Sprite GameSprite { set; get; }
    private PromoDisplays CurrentPromoDisplay { get; set; }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        DisplayPromo();
    }

    private void OnEnable()
    {
        if (installButton != null)
        {
            // Listeners are added on each enable and removed on disable, so toggling the object
            // does not stack handlers.
            installButton.onClick.AddListener(() =>
            {
                OpenUrl();
            });
        }
        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(() =>
            {
                Cancel();
            });
        }
    }

    private void OnDisable()
    {
        if (installButton != null)
        {
            installButton.onClick.RemoveAllListeners();
        }
        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
        }
    }

    private void Update()
    {
        if (curAppearTime > 0)
        {
            curAppearTime -= Time.deltaTime;
            // Clamping to zero makes the last frame set exact target alphas. With appearTime 1 and
            // 0.25 left, value is 0.75, so alpha is three quarters of the way from from*max to
            // to*max.
            if (curAppearTime < 0.0001f)
            {
                curAppearTime = 0;
            }
            var value = 1.0f - curAppearTime / appearTime;
            var i = 0;
            foreach (var item in promoRoot.GetComponentsInChildren<Image>())
            {
                var alpha = Mathf.Lerp(from*maxAlpha[i], to*maxAlpha[i], value);
                var color = item.color;
                color.a = alpha;
                item.color = color;
                i++;
            }
            if (curAppearTime < 0.0001f)
            {
                if (need2Close)
                {
                    promoRoot.SetActive(false);
                }
            }
        }
    }
    public void DisplayPromo()
    {
        if (IsCrossPromoShowed)
        {
            return;
        }
        // ShowPromo sets IsCrossPromoShowed, so later calls return early unless it is cleared.
        if (IsDataLoaded)
        {
        ShowPromo();
        }
        else
        {
            // ShowPromo runs only if both the XML and the image load succeed, because LoadImage
            // invokes the callback only on success.
            StartCoroutine(LoadFile(() => { ShowPromo(); }));
        }
    }

    private void LoadImpl(string text)
    {
        var doc = new XmlDocument();
        var stringReader = new System.IO.StringReader(text);
        // Reads and discards one character, so the XmlReader starts from the second character of
        // the response.
        stringReader.Read();
        var reader = XmlReader.Create(stringReader);
        doc.Load(reader);
        // Each app element becomes one GameData; other children are ignored and missing ones stay
        // null. The link comes from the package element, and results are appended to data without
        // clearing it.
        XmlNodeList appNodes = doc.GetElementsByTagName("app");
        foreach (XmlNode node in appNodes)
        {
            var gameData = new GameData();
            var children = node.ChildNodes;
            foreach (XmlNode child in children)
            {
                if (child.Name == "id")
                {
                    gameData.id = child.InnerText;
                }
                if (child.Name == "repeat")
                {
                    gameData.repeat = child.InnerText;
                }
                if (child.Name == "image")
                {
                    gameData.imageUrl = child.InnerText;
                }
                if (child.Name == "package")
                {
                    gameData.link = child.InnerText;
                }
            }
            data.Add(gameData);
        }
    }

    public void OpenUrl()
    {
        if (loadURLEnumerator != null)
        {
            // A pending open is stopped and restarted, so repeated taps restart the wait instead
            // of opening several links.
            StopCoroutine(loadURLEnumerator);
        }
        loadURLEnumerator = StartCoroutine(OpenURLCoroutine());
    }

    private IEnumerator OpenURLCoroutine()
    {
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
        Handheld.StartActivityIndicator();
        yield return new WaitForSeconds(openURLDelay);
        Handheld.StopActivityIndicator();
        if (CurrentPromoDisplay != null)
        {
            // Cleared only when a link is opened.
            loadURLEnumerator = null;
            Application.OpenURL(CurrentPromoDisplay.link);
        }
    }

    public void Cancel()
    {
        Handheld.StopActivityIndicator();
        if (loadURLEnumerator!=null)
        {
            StopCoroutine(loadURLEnumerator);
        }
        // Reverses the fade, taking alphas from maxAlpha down to zero over appearTime; Update then
        // hides the root.
        from = 1.0f;
        to = 0.0f;
        curAppearTime = appearTime;
        need2Close = true;
    }

    IEnumerator LoadImage(string imageUrl, Action action = null)
    {
        var www = new WWW(imageUrl);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("Image load error = " + www.error);
        }
        else
        {
            // LoadImageIntoTexture resizes the texture to the downloaded image, and the sprite
            // covers the whole texture with a centred pivot.
            var texTmp = new Texture2D(590, 960);
            www.LoadImageIntoTexture(texTmp);
            GameSprite = Sprite.Create(texTmp, new Rect(0, 0, texTmp.width, texTmp.height), new Vector2(0.5f, 0.5f));
            // Set only after a successful image download, so a failed load leaves the next
            // DisplayPromo call to fetch again.
            IsDataLoaded = true;
            if (action != null)
            {
                action();
            }
        }
    }

    IEnumerator LoadFile(Action action = null)
    {
        var www = new WWW(GAME_URL_ANDROID);
     
        yield return www;

        if (www.error != null)
        {
            Debug.Log("Error load file = " + www.error);
        }

        else
        {
            LoadImpl(www.data);

            var tempDisplays = Displays;
            foreach (var item in data)
            {
                // Picks the first app in XML order whose stored count is below its repeat value:
                // with repeat 3, a count of 2 qualifies and a count of 3 does not. An app never
                // shown gets a fresh record. If none qualifies, no image loads and the callback
                // never runs.
                var display = tempDisplays.Find(x => x.id.Equals(item.id));
                if (display==null || (display != null && display.displays<int.Parse(item.repeat)))
                {
                    if (display == null)
                    {
                        CurrentPromoDisplay = new PromoDisplays();
                        CurrentPromoDisplay.id = item.id;
                        CurrentPromoDisplay.link = item.link;
                    }
                    else
                    {
                        CurrentPromoDisplay = display;
                    }
                    StartCoroutine(LoadImage(item.imageUrl,action));
                    break;
                }
            }
        }
    }

    private void ShowPromo()
    {
        IsCrossPromoShowed = true;
        curAppearTime = appearTime;
        from = 0;
        to = 1.0f;
        promoRoot.SetActive(true);
        gameImage.sprite = GameSprite;
        var tempScale = Vector3.one;
        // Screens with a height-to-width ratio of at least 1.4 use fixed factors. Otherwise, for
        // example at 768x1024, x = 0.75 and y = (0.75 / 0.6145833) * 0.75 ≈ 0.915.
        if (((float)Screen.height)/Screen.width>=1.4f)
        {
            tempScale.x = 0.921875f;
            tempScale.y = 0.8450704f;
        }
        else
        {
            tempScale.x = ((float)Screen.width) / Screen.height;
            tempScale.y = (tempScale.x / 0.6145833f)*((float)Screen.width / Screen.height);
        }
        gameImage.GetComponent<RectTransform>().localScale = tempScale;

        var temp = Displays;
        // Counts are kept per id. A new id is appended with its count raised from 0 to 1, while an
        // existing record is incremented. The list is then assigned back so the setter saves it.
        var display = temp.Find(x => x.id.Equals(CurrentPromoDisplay.id));
        if (display==null)
        {
            CurrentPromoDisplay.displays++;
            temp.Add(CurrentPromoDisplay);
        }
        else
        {
            display.displays++;
        }
        Displays = temp;
    }
}
