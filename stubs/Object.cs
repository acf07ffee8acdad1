// Stand-in of the Unity engine, not Unity itself: objects, game objects and components, with only
// the members that the project's code calls. UnityHost.cs runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityStandIn;



namespace UnityEngine
{


	public class Object
	{

		#region properties

		public string name { get; set; }

		#endregion



		#region methods

		public override string ToString()
		{
			return name;
		}


		/// <summary>
		/// Moves the game object, or the one holding the component, into the scene kept for the whole run.
		/// </summary>
		public static void DontDestroyOnLoad(Object _target)
		{
			GameObject _gameObject = _target as GameObject ?? ((Component)_target).gameObject;
			_gameObject.MoveTo(UnityHost.s_dontDestroyOnLoadScene);
		}

		#endregion
	}



	public class GameObject : Object
	{

		#region fields

		internal readonly List<Component> m_liComponents = new List<Component>();

		#endregion



		#region properties

		public Scene scene { get; private set; }

		#endregion



		#region methods

		/// <summary>
		/// A new game object goes into the scene being built, or else into the active scene.
		/// </summary>
		public GameObject(string _strName)
		{
			name = _strName;
			MoveTo(UnityHost.SceneForNewGameObject);
		}


		/// <summary>
		/// In a scene that is loaded already the component gets Awake at once; in a scene being
		/// built it gets it when the scene is activated.
		/// </summary>
		public T AddComponent<T>() where T : Component
		{
			T _component = Activator.CreateInstance<T>();
			_component.gameObject = this;
			m_liComponents.Add(_component);

			if (scene.isLoaded)
			{
				UnityHost.SendMessage(_component, "Awake");
			}

			return _component;
		}


		internal void MoveTo(SceneData _scene)
		{
			scene.m_data?.m_liGameObjects.Remove(this);
			_scene.m_liGameObjects.Add(this);
			scene = new Scene(_scene);
		}

		#endregion
	}



	public class Component : Object
	{

		#region properties

		public GameObject gameObject { get; internal set; }

		#endregion
	}



	public class MonoBehaviour : Component
	{

		#region methods

		public void StartCoroutine(IEnumerator _routine)
		{
			UnityHost.StartCoroutine(_routine);
		}

		#endregion
	}



	public class ScriptableObject : Object
	{
	}



	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}



	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
	}
}
