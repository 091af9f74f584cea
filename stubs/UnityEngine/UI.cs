// Stand-in for UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI and UnityEngine.Video (Unity engine):
// no renderer; components hold their values, onClick.Invoke() is a click, the video plays a clip of a fixed length.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Persistent listeners (stand-in AddPersistentListener: the inspector wiring) run first, then runtime ones.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> persistent = new List<Delegate>(), calls = new List<Delegate>();
        public int GetPersistentEventCount() => persistent.Count;
        public void RemoveAllListeners() => calls.Clear();
        private protected void Add(Delegate d, bool isPersistent) => (isPersistent ? persistent : calls).Add(d);
        private protected void Remove(Delegate d) => calls.Remove(d);
        private protected IEnumerable<Delegate> Targets() => persistent.Concat(calls).ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call, false);
        public void RemoveListener(UnityAction call) => Remove(call);

        /// <summary>Stand-in: a listener as the inspector would wire it (counted by GetPersistentEventCount).</summary>
        public void AddPersistentListener(UnityAction call) => Add(call, true);

        public void Invoke()
        {
            foreach (UnityAction a in Targets()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call, false);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        /// <summary>Stand-in, as UnityEvent.AddPersistentListener.</summary>
        public void AddPersistentListener(UnityAction<T0> call) => Add(call, true);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in Targets()) a(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>Objects with a UIBehaviour get a RectTransform.</summary>
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour { }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData() { }
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position, delta, pressPosition;
        public int pointerId;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => gameObject.EnsureRect();
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public Font font;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        float fill = 1f;
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;

        /// <summary>Clamped to 0..1.</summary>
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image => targetGraphic as Image ?? GetComponent<Image>();
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>onClick.Invoke() stands for a click.</summary>
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool value;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A change raises onValueChanged.</summary>
        public bool isOn
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool on) => value = on;
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public int constraintCount = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Plays a clip of ClipLength seconds (stand-in) on unscaled time; at its end raises loopPointReached and
    /// starts over if isLooping, else stops.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Stand-in: the length of every clip, seconds.</summary>
        public static float ClipLength = 3f;

        public string url;
        public bool isLooping, playOnAwake = true;
        public double time;
        public event EventHandler loopPointReached, prepareCompleted;
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }

        public void Prepare()
        {
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            isPrepared = true;
            isPlaying = true;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        internal void Advance(float dt)
        {
            if (!isPlaying) return;
            time += dt;
            if (time < ClipLength) return;
            if (isLooping) time -= ClipLength;
            else Stop();
            loopPointReached?.Invoke(this);
        }
    }
}
