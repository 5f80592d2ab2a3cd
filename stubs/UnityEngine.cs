// Stand-in for the Unity engine, which these machines lack and no registry serves. It holds only
// what src/ calls, and Engine.RunFrame, the frame that the engine runs; the example and the tests
// run frames through it.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_Destroyed;

		/// <summary>
		/// Destroys a GameObject at once: each of its components runs OnDestroy and leaves the frame loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			GameObject gameObject = (GameObject)obj;
			if (gameObject.m_Destroyed) {
				return;
			}
			gameObject.m_Destroyed = true;
			foreach (MonoBehaviour component in gameObject.m_Components)
			{
				component.m_Destroyed = true;
				Engine.s_Live.Remove(component);
				component.SendMessage("OnDestroy");
			}
		}

		// There are no scene loads here, so every object is kept already.
		public static void DontDestroyOnLoad(Object target)
		{
		}

		// False for a destroyed object, as in the engine.
		public static implicit operator bool(Object obj)
		{
			return obj != null && !obj.m_Destroyed;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<MonoBehaviour> m_Components = new List<MonoBehaviour>();

		public string name;
		public readonly Transform transform = new Transform();

		public GameObject(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Adds the component and runs its Awake and then, unless Awake destroyed it, its OnEnable.
		/// </summary>
		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T();
			component.gameObject = this;
			m_Components.Add(component);
			Engine.s_Live.Add(component);
			component.SendMessage("Awake");
			if (!component.m_Destroyed) {
				component.SendMessage("OnEnable");
			}
			return component;
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		// Calls the script's own method of that name, private or not, as the engine does.
		internal void SendMessage(string methodName)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null) {
				method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}

	public class Transform
	{
		public Vector3 eulerAngles { get; set; }
		public Vector3 localPosition { get; set; }

		public void Rotate(Vector3 eulers)
		{
			eulerAngles = new Vector3(eulerAngles.x + eulers.x, eulerAngles.y + eulers.y, eulerAngles.z + eulers.z);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public static class Random
	{
		private static readonly System.Random s_Random = new System.Random();

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
		}
	}

	public static class Mathf
	{
		public static float Min(float a, float b)
		{
			return System.Math.Min(a, b);
		}

		public static float Max(float a, float b)
		{
			return System.Math.Max(a, b);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			System.Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			System.Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message, Object context)
		{
			System.Console.WriteLine("Error: " + message);
		}
	}

	public static class Application
	{
		public static void Quit()
		{
			System.Environment.Exit(0);
		}
	}

	public static class Engine
	{
		internal static readonly List<MonoBehaviour> s_Live = new List<MonoBehaviour>();

		/// <summary>
		/// One frame: sets Time.deltaTime and calls Update on every live behaviour, in the order they were added.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			foreach (MonoBehaviour behaviour in s_Live.ToArray())
			{
				if (!behaviour.m_Destroyed) {
					behaviour.SendMessage("Update");
				}
			}
		}
	}
}
