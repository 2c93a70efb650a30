// Stand-in for Unity's UI, events, TextMeshPro and pointer events.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        // Listeners set in the scene: a target and the name of its method without parameters.
        public List<(Object target, string method)> persistentCalls = new List<(Object, string)>();

        internal UnityEventBase Clone(Func<Object, Object> map)
        {
            var clone = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var (target, method) in persistentCalls) clone.persistentCalls.Add((map(target), method));
            return clone;
        }

        protected void InvokePersistent()
        {
            foreach (var (target, method) in persistentCalls)
            {
                if (target) target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, null);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        Action calls;
        public void AddListener(Action call) => calls += call;
        public void Invoke()
        {
            // Runtime listeners run before the scene's persistent calls in this stub, while Unity
            // runs persistent calls first.
            calls?.Invoke();
            InvokePersistent();
        }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        Action<T> calls;
        public void AddListener(Action<T> call) => calls += call;
        public void Invoke(T value)
        {
            calls?.Invoke(value);
            InvokePersistent();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Behaviour
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool on = true;
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Behaviour
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float minValue, maxValue = 1;
        float current;
        public float value
        {
            get => current;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class RawImage : Behaviour
    {
        public Texture texture;
    }

    public class CanvasScaler : Behaviour { }

    public class GraphicRaycaster : Behaviour { }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        string shown;
        public string text
        {
            get => shown;
            set
            {
                // Changing the text also prints it to the console in this stub, which TextMeshPro
                // itself never does.
                if (shown != value) System.Console.WriteLine($"[text] {name}: {value}");
                shown = value;
            }
        }

        public void SetText(string sourceText) => text = sourceText;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
