// Stand-in for Unity's UI, Events, EventSystems, SceneManagement and XR parts, not Unity itself:
// only the members that src/ calls, plus what the host in example/ needs to play the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class InputField : Behaviour
    {
        static InputField focused;
        public string text = "";
        public Events.UnityEvent onEndEdit = new Events.UnityEvent();
        public bool isFocused => focused == this;
        public void ActivateInputField() => focused = this;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> calls = new List<Action>();
        public void AddListener(Action call) => calls.Add(call);
        public void Invoke() => calls.ForEach(Engine.Call);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class PointerEventData
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Each scene's builder, registered by the host: there are no scene files.</summary>
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string next;

        public static void LoadScene(string sceneName) => next = sceneName;

        /// <summary>At the end of a frame: the scene's objects go and the named scene is built.</summary>
        public static void Apply()
        {
            string name = next;
            next = null;
            if (name == null) return;
            Engine.objects.Clear();
            scenes[name]();
        }
    }
}

namespace UnityEngine.XR
{
    /// <summary>No headset here.</summary>
    public static class XRDevice
    {
        public static bool isPresent => false;
    }

    public static class InputTracking
    {
        public static void Recenter()
        {
        }
    }
}
