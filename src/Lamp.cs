/*
 * Drives a lamp's visual states (off, lit with a coloured glow and fog, and thrown out) by
 * tweening sprite alpha, colour, scale and rotation with iTween. TurnOn fades the lit sprites in,
 * sets target colours and spawns effects. After a random delay it starts three tween loops for
 * scale, alpha and rotation; each loop reschedules itself through iTween's oncomplete until
 * turnedOn goes false. While lit, Update eases the glow and bottom fog toward colours that
 * AdjustColor can change. TurnOff and ThrowOut clear turnedOn, destroy the spawned effects and the
 * parts' running iTween components, then start fade tweens and return how long those fades last.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Lamp : MonoBehaviour {
    public GameObject poster;
    public GameObject unlockBox;

    public GameObject socketBackground;
    public GameObject lampAll;
    public GameObject lampOff;
    public GameObject lampOn;
    public GameObject glowOn;
    public GameObject fx;    
    /// <summary>
    /// TurnOn spawns one randomly chosen entry from this array, and only when the array is
    /// non-empty.
    /// </summary>
    public GameObject[] fxScreenshot;

    public GameObject upperFog;
    public GameObject bottomFogOn;
    public GameObject bottomFogOff;

    /// <summary>
    /// Effects are spawned at this position, moved one unit along negative z.
    /// </summary>
    public Transform fxTag;

    /// <summary>
    /// TurnOn picks one random value in this range and uses it both as lampOn's fade-in duration
    /// and as the delay before the idle loops start.
    /// </summary>
    public float turnOnLampMinTime;
    public float turnOnLampMaxTime;

    public float turnOffTime;

    /// <summary>
    /// The On time is used for fades when the lamp lights. The Off time is used for fades when it
    /// goes out or is thrown out, and by ShowSocketBackground.
    /// </summary>
    public float turnSocketBackOnTime;
    public float turnSocketBackOffTime;
    public float throwOutTime = 0.5f;

    public iTween.EaseType glowEase;
    public iTween.EaseType backgroundEase;

    public iTween.EaseType turnOnLampEase;
    public iTween.EaseType turnOffLampEase;
	public iTween.EaseType turnOffAllEase;
	
    public float scaleMin;
    public float scaleMax;
    public float scaleTimeMin;
    public float scaleTimeMax;
    public iTween.EaseType scaleEaseType;

    public float alphaMin;
    public float alphaMax;
    public float alphaTimeMin;
    public float alphaTimeMax;    
    public iTween.EaseType alphaEaseType;

    /// <summary>
    /// These are z angles in degrees; OnRotate flips their sign on alternate calls.
    /// </summary>
    public float rotateMin;
    public float rotateMax;
    public float rotateTimeMin;
    public float rotateTimeMax;
    public float rotateTimeMinDelay;
    public float rotateTimeMaxDelay;
    public float rotateReturnTimeMin;
    public float rotateReturnTimeMax;
    public float rotateReturnTimeMinDelay;
    public float rotateReturnTimeMaxDelay;
    public iTween.EaseType rotateEaseType;
    public iTween.EaseType rotateReturnEaseType;

    public Vector3 rotateScales;
    public float rotateScalesTime;
    public float rotateScalesDelay;
    public iTween.EaseType rotateScalesEaseType;
    public bool rotateScalesPunch = true;

    /// <summary>
    /// Gates the three idle loops and the colour easing in Update; the loops end once this is
    /// false.
    /// </summary>
    private bool turnedOn;
    /// <summary>
    /// Flips between 1 and -1 on every OnRotate call, so successive swings land on opposite sides
    /// of upright.
    /// </summary>
    private float rotDir = 1;
    
    [HideInInspector]
    public bool justUnlocked;

    private Color colorOff;
    /// <summary>
    /// Kept so TurnOff and ThrowOut can destroy the instances TurnOn created.
    /// </summary>
    private GameObject spawnedFx;
    private GameObject spawnedFx2;

    [HideInInspector]
    public bool canFollowFinger;

    [HideInInspector]
    public Vector3 lampInitialPos;

    /// <summary>
    /// Update lerps the glow and bottom fog toward these while the lamp is lit.
    /// </summary>
    private Color targetGlowColor;
    private Color targetFogColor;

    public bool isTurnedOn
    {
        get
        {
            return turnedOn;
        }
    }

    /// <summary>
    /// Sets alpha instantly on the material colour, with no tween. Update and TurnOn write
    /// SpriteRenderer.color instead.
    /// </summary>
    void SetMaterialAlpha(GameObject obj, float alpha)
    {
        Color color = obj.GetComponent<SpriteRenderer>().material.color;
        color.a = alpha;
        obj.GetComponent<SpriteRenderer>().material.color = color;
    }

    void Awake()
    {
		lampInitialPos = transform.position;        
    }

    void Start()
    {
        colorOff = Camera.main.backgroundColor;

		// A just-unlocked lamp starts fully hidden. Otherwise it starts in the unlit look: off fog
		// opaque, lit fog transparent.
		if (justUnlocked) {
			JustUnlocked();
		} else {
            SetMaterialAlpha(bottomFogOff, 1);
            SetMaterialAlpha(bottomFogOn, 0);
        }
    }

    /// <summary>
    /// Returns lampAll to upright (z = 0) after a random delay, using the return ranges rather than
    /// the swing ranges.
    /// </summary>
    void OnFollowComplete()
    {
        float delay = Random.Range(rotateReturnTimeMinDelay, rotateReturnTimeMaxDelay);
        float time = Random.Range(rotateReturnTimeMin, rotateReturnTimeMax);
        iTween.RotateTo(lampAll, iTween.Hash("z", 0f, "time", time, "easetype", rotateReturnEaseType, "delay", delay));
    }

    /// <summary>
    /// Returns true only when the pointer is over UI and the EventSystem has a selected object.
    /// With touches, every touch must pass both checks. For example, with two touches where one is
    /// off the UI, the result is false.
    /// </summary>
    bool WasUI()
    {
        if (Input.touches.Length > 0)
        {
            foreach (var touch in Input.touches)
            {
                var uiEventSystem = UnityEngine.EventSystems.EventSystem.current;
                if (uiEventSystem.IsPointerOverGameObject(touch.fingerId) == false)
                {
                    return false;
                }
                if (!uiEventSystem.currentSelectedGameObject)
                {
                    return false;
                }
            }
            return true;
        }
        // With no touches, the mouse pointer is checked instead.
        var eventSystem = UnityEngine.EventSystems.EventSystem.current;
        if (eventSystem.IsPointerOverGameObject() == false)
        {
            return false;
        }

        if (!eventSystem.currentSelectedGameObject)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Lerping by 0.3 * deltaTime gives an exponential approach. At 60 fps, t ≈ 0.005, so each
    /// frame closes about 0.5% of the remaining colour gap. Only RGB drifts; the renderer colour's
    /// alpha is reset to 1 every frame.
    /// </summary>
    void Update()
    {
        if (turnedOn)
        {
            Color color = glowOn.GetComponent<SpriteRenderer>().color;
            color = Color.Lerp(color, targetGlowColor, 0.3f * Time.deltaTime);
            color.a = 1.0f;
            glowOn.GetComponent<SpriteRenderer>().color = color;

            color = bottomFogOn.GetComponent<SpriteRenderer>().color;
            color = Color.Lerp(color, targetFogColor, 0.3f * Time.deltaTime);
            color.a = 1.0f;
            bottomFogOn.GetComponent<SpriteRenderer>().color = color;
        }
    }

    /// <summary>
    /// Fades the upper fog and the off fog back to opaque after JustUnlocked hid them. The socket
    /// background is left as it is.
    /// </summary>
    public void RestoreAfterUnlocked()
    {
        iTween.ColorTo(upperFog, iTween.Hash("a", 1f, "time", turnSocketBackOnTime, "easetype", backgroundEase));
        iTween.ColorTo(bottomFogOff, iTween.Hash("a", 1f, "time", turnSocketBackOnTime, "easetype", backgroundEase));
    }

    /// <summary>
    /// Snaps instantly to a lit-looking state: lit fog shown, off fog, upper fog and socket
    /// background hidden.
    /// </summary>
    public void Preturn()
    {
        SetMaterialAlpha(socketBackground, 0);
        SetMaterialAlpha(upperFog, 0);
        SetMaterialAlpha(bottomFogOn, 1);
        SetMaterialAlpha(bottomFogOff, 0);
    }

    /// <summary>
    /// Hides every fog, the glow and the socket background at once. The lamp sprites are not
    /// touched.
    /// </summary>
    public void JustUnlocked()
    {
        SetMaterialAlpha(socketBackground, 0);
        SetMaterialAlpha(upperFog, 0);
        SetMaterialAlpha(glowOn, 0);
        SetMaterialAlpha(bottomFogOn, 0);
        SetMaterialAlpha(bottomFogOff, 0);
    }

    /// <summary>
    /// Running tweens are destroyed first. Otherwise a ColorTo already in progress, such as one
    /// from ShowSocketBackground, would keep rewriting the alpha after it is set to 0.
    /// </summary>
    public void HideSocketBackground()
    {
        var oldTweens = socketBackground.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }

		SetMaterialAlpha(socketBackground, 0);		
    }

    public void ShowSocketBackground()
    {
        // Uses the same duration and ease as the socket fade in TurnOff.
        iTween.ColorTo(socketBackground, iTween.Hash("a", 1f, "time", turnSocketBackOffTime, "easetype", turnOffAllEase));
    }

    /// <summary>
    /// Produces a quick flicker. Each sprite gets two 0.1 s tweens; the second is delayed 0.1 s so
    /// it starts as the first ends and brings alpha back to 0.
    /// </summary>
    public void OnPlug(float factor)
    {
        iTween.ColorTo(lampOn, iTween.Hash("a", Random.Range(0.3f, 0.5f), "time", 0.1f, "easetype", iTween.EaseType.easeInBounce));
        iTween.ColorTo(glowOn, iTween.Hash("a", Random.Range(0.2f, 0.4f), "time", 0.1f, "easetype", iTween.EaseType.easeInBounce));

        iTween.ColorTo(lampOn, iTween.Hash("a", 0.0f, "time", 0.1f, "delay", 0.1f, "easetype", iTween.EaseType.easeInBounce));
        iTween.ColorTo(glowOn, iTween.Hash("a", 0.0f, "time", 0.1f, "delay", 0.1f, "easetype", iTween.EaseType.easeInBounce));
    }

    /// <summary>
    /// Only sets targets. The visible change happens gradually in Update, and only while turnedOn.
    /// </summary>
    public void AdjustColor(Color fogColor, Color glowColor)
    {
        targetFogColor = fogColor;
        targetGlowColor = glowColor;
    }

    public void TurnOn(Color fogColor, Color glowColor)
    {
        // For example, with a range of 0.5–1.5 and a roll of 0.8, lampOn fades in over 0.8 s and
        // the idle loops start at 0.8 s.
        float delay = Random.Range(turnOnLampMinTime, turnOnLampMaxTime);
        iTween.ColorTo(lampOn, iTween.Hash("a", 1.0f, "time", delay, "easetype", turnOnLampEase));
        // A time of 0 makes the unlit sprite disappear immediately.
        iTween.ColorTo(lampOff, iTween.Hash("a", 0.0f, "time", 0f, "delay", 0f, "easetype", turnOffLampEase));
        iTween.ColorTo(socketBackground, iTween.Hash("a", 0.0f, "time", turnSocketBackOnTime, "easetype", backgroundEase));

        iTween.ColorTo(upperFog, iTween.Hash("a", 0f, "time", turnSocketBackOnTime, "easetype", backgroundEase));
        iTween.ColorTo(bottomFogOff, iTween.Hash("a", 0f, "time", turnSocketBackOnTime, "easetype", backgroundEase));
        
        // Targets start equal to the colours written below, so Update holds them steady until
        // AdjustColor changes them.
        targetFogColor = fogColor;
        targetGlowColor = glowColor;

        // The glow starts tiny and pops to scaleMax over 0.1 s. After that, OnScaled takes over
        // with random sizes.
        glowOn.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        Color color = glowColor;
        color.a = 1.0f;
        glowOn.GetComponent<SpriteRenderer>().color = color;

        color = fogColor;
        color.a = 1.0f;
        bottomFogOn.GetComponent<SpriteRenderer>().color = color;

        float scale = Random.Range(scaleMin, scaleMax);
        iTween.ScaleTo(glowOn, iTween.Hash("scale", new Vector3(scaleMax, scaleMax, scaleMax), "time", 0.1f, "easetype", scaleEaseType));

        // Set before the coroutine so the loops pass their turnedOn guard when they start.
        turnedOn = true;

        StartCoroutine(StartAnimation(delay));

        spawnedFx = Instantiate(fx, fxTag.position - Vector3.forward, Quaternion.identity);
        
        if (fxScreenshot.Length > 0)
        {
            // The int overload of Random.Range excludes its upper bound, so the index stays
            // between 0 and Length-1.
            spawnedFx2 = Instantiate(fxScreenshot[Random.Range(0, fxScreenshot.Length)], fxTag.position - Vector3.forward, Quaternion.identity);
        }
    }

    /// <summary>
    /// Waits the same random delay as lampOn's fade-in, then starts the three self-repeating loops
    /// once.
    /// </summary>
    IEnumerator StartAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        OnScaled();
        OnAlpha();
        OnRotate();
    }

    /// <summary>
    /// Tweens lampAll to an absolute z angle and names itself as the oncomplete callback, so the
    /// lamp swings back and forth. For example, with a range of 5–10, successive calls might target
    /// +7, then -6, then +9. The loop stops at the first call made after turnedOn is false.
    /// </summary>
    public void OnRotate()
    {
        if (!turnedOn)
        {
            return;
        }
        float delta = Random.Range(rotateMin, rotateMax) * rotDir;
        rotDir *= -1;
        float delay = Random.Range(rotateTimeMinDelay, rotateTimeMaxDelay);
        float time = Random.Range(rotateTimeMin, rotateTimeMax);
        iTween.RotateTo(lampAll, iTween.Hash("z", delta, "time", time, "easetype", rotateEaseType, "delay", delay, "oncomplete", "OnRotate", "oncompletetarget", gameObject));

        return;        
    }

    /// <summary>
    /// Same self-rescheduling loop, applied to the glow's uniform scale.
    /// </summary>
    void OnScaled()
    {
        if (!turnedOn)
        {
            return;
        }
        float delta = Random.Range(scaleMin, scaleMax);        
        iTween.ScaleTo(glowOn, iTween.Hash("scale", new Vector3(delta, delta, delta), "time", Random.Range(scaleTimeMin, scaleTimeMax), "easetype", scaleEaseType, "oncomplete", "OnScaled", "oncompletetarget", gameObject));        
    }

    /// <summary>
    /// Same self-rescheduling loop, applied to the glow's alpha.
    /// </summary>
    void OnAlpha()
    {
        if (!turnedOn)
        {
            return;
        }
        float delta = Random.Range(alphaMin, alphaMax);        
        iTween.ColorTo(glowOn, iTween.Hash("a", delta, "time", Random.Range(alphaTimeMin, alphaTimeMax), "easetype", alphaEaseType, "oncomplete", "OnAlpha", "oncompletetarget", gameObject));        
    }

    /// <summary>
    /// Unlike TurnOff, this fades every lamp and fog sprite to 0, including lampOff, and leaves the
    /// socket background untouched. It returns the longer fade; for example, 0.3 and 0.6 give 0.6.
    /// </summary>
    public float ThrowOut()
    {
        turnedOn = false;        
        Destroy(spawnedFx);
        Destroy(spawnedFx2);

        // Old tweens are destroyed first so pending fades and loop tweens cannot fight the fades
        // started below.
        var oldTweens = glowOn.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = lampOn.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = lampOff.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = socketBackground.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = upperFog.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = bottomFogOn.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = bottomFogOff.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        // Tweens attached to this object itself are also removed.
        oldTweens = GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        
        iTween.ColorTo(lampOn, iTween.Hash("a", 0.0f, "time", turnOffTime, "easetype", turnOffAllEase));
        iTween.ColorTo(glowOn, iTween.Hash("a", 0.0f, "time", turnOffTime, "easetype", turnOffAllEase));
        iTween.ColorTo(lampOff, iTween.Hash("a", 0.0f, "time", turnOffTime, "easetype", turnOffAllEase));
        iTween.ColorTo(upperFog, iTween.Hash("a", 0.0f, "time", turnSocketBackOffTime, "easetype", backgroundEase));
        iTween.ColorTo(bottomFogOn, iTween.Hash("a", 0f, "time", turnSocketBackOffTime, "easetype", backgroundEase));
        iTween.ColorTo(bottomFogOff, iTween.Hash("a", 0f, "time", turnSocketBackOffTime, "easetype", backgroundEase));

        // Brings lampAll back to upright over the same time as the sprite fades.
        iTween.RotateTo(lampAll, iTween.Hash("z", 0f, "time", turnOffTime, "easetype", rotateEaseType));

        canFollowFinger = false;
		return Mathf.Max(turnOffTime, turnSocketBackOffTime);
    }

    /// <summary>
    /// Sends lampAll back to z = 0 without changing turnedOn.
    /// </summary>
    public void StopRotation()
    {
        iTween.RotateTo(lampAll, iTween.Hash("z", 0f, "time", turnOffTime, "easetype", rotateEaseType));
    }

    public void ThrowIn()
    {
    }

    /// <summary>
    /// Returns to the unlit look: the lit sprites fade out, while lampOff, the socket background,
    /// the upper fog and the off fog fade in. lampAll's tweens are destroyed too, which stops the
    /// swing loop. It returns the longer of the two fade times so callers can wait.
    /// </summary>
    public float TurnOff()
    {
        turnedOn = false;
        canFollowFinger = false;
        Destroy(spawnedFx);
        Destroy(spawnedFx2);

        var oldTweens = glowOn.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = lampAll.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = lampOn.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = lampOff.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = socketBackground.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = upperFog.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = bottomFogOn.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = bottomFogOff.GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }
        oldTweens = GetComponents<iTween>();
        foreach (var t in oldTweens)
        {
            Destroy(t);
        }

		iTween.ColorTo(lampOn, iTween.Hash("a", 0.0f, "time", turnOffTime, "easetype", turnOffAllEase));
		iTween.ColorTo(glowOn, iTween.Hash("a", 0.0f, "time", turnOffTime, "easetype", turnOffAllEase));
		iTween.ColorTo(lampOff, iTween.Hash("a", 1.0f, "time", turnOffTime, "easetype", turnOffAllEase));
		iTween.ColorTo(socketBackground, iTween.Hash("a", 1.0f, "time", turnSocketBackOffTime, "easetype", turnOffAllEase));
		iTween.ColorTo(upperFog, iTween.Hash("a", 1.0f, "time", turnSocketBackOffTime, "easetype", backgroundEase));

        iTween.ColorTo(bottomFogOn, iTween.Hash("a", 0f, "time", turnSocketBackOffTime, "easetype", backgroundEase));
        iTween.ColorTo(bottomFogOff, iTween.Hash("a", 1f, "time", turnSocketBackOffTime, "easetype", backgroundEase));

		iTween.RotateTo(lampAll, iTween.Hash("z", 0f, "time", turnOffTime, "easetype", rotateEaseType));

        return Mathf.Max(turnOffTime, turnSocketBackOffTime);
    }
}
