// Plain stand-in for the Unity engine: only the members that SteadyMusic and its host call.
// The host sets the clock and the keys; components are driven by reflection, as the engine does.
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        // The game clock in seconds, set by the host each frame.
        public static float time { get; set; }
    }

    public enum KeyCode
    {
        None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        // The key pressed in this frame; the host sets it and clears it after the frame.
        public static KeyCode pressed;

        public static bool GetKeyDown(KeyCode key)
        {
            return key != KeyCode.None && key == pressed;
        }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Object
    {
        public AudioClip clip;
        public float time;
    }

    public class Sprite : Object
    {
    }

    public class Object
    {
        // Destroying a component calls its OnDestroy.
        public static void Destroy(Object obj)
        {
            (obj as Component)?.SendMessage("OnDestroy");
        }
    }

    public class Component : Object
    {
        // Calls the named method, public or not, if the component has one.
        public void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
        }

        // Creates the component and calls its Awake.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.SendMessage("Awake");
            return component;
        }
    }
}
