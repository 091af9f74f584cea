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
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Persistent listeners (stand-in AddPersistentListener: the inspector wiring) run first, then runtime ones.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> persistent = new List<Delegate>(), calls = new List<Delegate>();
        public int GetPersistentEventCount() => persistent.Count;
        public void RemoveAllListeners() => calls.Clear();
        private protected void Add(Delegate d, bool isPersistent) => (isPersistent ? persistent : calls).Add(d);
        private protected IEnumerable<Delegate> Targets() => persistent.Concat(calls).ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call, false);

        /// <summary>Stand-in: a listener as the inspector would wire it (counted by GetPersistentEventCount).</summary>
        public void AddPersistentListener(UnityAction call) => Add(call, true);

        public void Invoke()
        {
            foreach (UnityAction a in Targets()) a();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>Objects with a UIBehaviour get a RectTransform.</summary>
    public abstract class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => gameObject.EnsureRect();
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        float fill = 1f;
        public Sprite sprite;

        /// <summary>Clamped to 0..1.</summary>
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour
    {
        public Image image => GetComponent<Image>();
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
        public bool isOn { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public void SetLayoutHorizontal() { }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Plays a clip of ClipLength seconds (stand-in) on unscaled time; at its end stops and raises
    /// loopPointReached.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Stand-in: the length of every clip, seconds.</summary>
        public static float ClipLength = 3f;

        public string url;
        public double time;
        public event EventHandler loopPointReached;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;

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
            Stop();
            loopPointReached?.Invoke(this);
        }
    }
}
