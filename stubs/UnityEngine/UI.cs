// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// texts, images, buttons, toggles, the scroll view and its layout, and the event system that the
// host's taps go through.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() { listeners.Clear(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (Delegate d in listeners.ToArray()) ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The host's UI taps land here: in the next frame the pointer is over the tapped object, which
    /// becomes the selected one, and its button or toggle acts. A tap on the game field is over nothing.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        static GameObject pendingClick;
        static bool pointerOverUI;

        public GameObject currentSelectedGameObject { get; private set; }

        public bool IsPointerOverGameObject() { return pointerOverUI; }
        public bool IsPointerOverGameObject(int pointerId) { return pointerOverUI; }

        void OnEnable() { current = this; }

        /// <summary>A tap on target, a button or toggle, in the next frame.</summary>
        public static void Click(GameObject target)
        {
            pendingClick = target;
            Input.PressMouse();
        }

        internal static void Deliver()
        {
            if (!Input.GetMouseButtonDown(0)) return;
            GameObject target = pendingClick;
            pendingClick = null;
            pointerOverUI = target != null;
            if (current != null) current.currentSelectedGameObject = target;
            if (target == null || !target.activeInHierarchy) return;
            try
            {
                UI.Button button = target.GetComponent<UI.Button>();
                if (button != null && button.enabled && button.interactable) button.onClick.Invoke();
                UI.Toggle toggle = target.GetComponent<UI.Toggle>();
                if (toggle != null && toggle.enabled && toggle.interactable) toggle.isOn = !toggle.isOn;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on = true;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class CanvasScaler : Behaviour { }

    /// <summary>Lays its active children out left to right, each centred in its width.</summary>
    public class HorizontalLayoutGroup : Behaviour
    {
        public float spacing;

        internal void Layout()
        {
            float x = 0;
            foreach (Transform child in transform.children)
            {
                if (!child.gameObject.activeSelf) continue;
                RectTransform rt = child as RectTransform;
                float w = rt != null ? rt.sizeDelta.x : 0f;
                if (x > 0) x += spacing;
                child.localPosition = new Vector3(x + w / 2, 0, child.localPosition.z);
                x += w;
            }
            RectTransform own = transform as RectTransform;
            if (own != null) own.sizeDelta = new Vector2(x, own.sizeDelta.y);
        }
    }

    /// <summary>
    /// A horizontal scroll view: content's left edge sits at -viewport/2 - position * (content - viewport)
    /// in the view's own space. Swipes from the host move it and leave a velocity that decays.
    /// </summary>
    public class ScrollRect : Behaviour, ITick
    {
        public RectTransform content;
        public Vector2 velocity;
        [NonSerialized] int draggedFrame = -1;

        float Viewport { get { RectTransform rt = transform as RectTransform; return rt != null ? rt.sizeDelta.x : 0f; } }
        float Range { get { return content.sizeDelta.x - Viewport; } }

        public float horizontalNormalizedPosition
        {
            get { return Range <= 0 ? 0 : (-Viewport / 2 - content.localPosition.x) / Range; }
            set
            {
                if (Range <= 0) return;
                Vector3 p = content.localPosition;
                p.x = -Viewport / 2 - value * Range;
                content.localPosition = p;
            }
        }

        /// <summary>One frame of a swipe by dx (a drag, as the host's input delivers it).</summary>
        public void Drag(float dx)
        {
            Vector3 p = content.localPosition;
            p.x += dx;
            content.localPosition = p;
            velocity = new Vector2(Time.unscaledDeltaTime > 0 ? dx / Time.unscaledDeltaTime : 0, 0);
            draggedFrame = Engine.frame + 1;
        }

        void ITick.Tick()
        {
            if (Engine.frame <= draggedFrame) return;
            float dt = Time.unscaledDeltaTime;
            Vector3 p = content.localPosition;
            p.x += velocity.x * dt;
            content.localPosition = p;
            velocity = velocity * (float)Math.Pow(0.135, dt);
            if (Math.Abs(velocity.x) < 1f) velocity = Vector2.zero;
        }
    }
}
