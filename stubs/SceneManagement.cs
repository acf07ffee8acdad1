// Stand-in of Unity's UnityEngine.SceneManagement, not Unity itself: scenes are built in code by
// the host (UnityHost.cs), not read from files.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;



namespace UnityEngine.SceneManagement
{


	public enum LoadSceneMode
	{
		Single,
		Additive
	}



	public enum UnloadSceneOptions
	{
		None,
		UnloadAllEmbeddedSceneObjects
	}



	/// <summary>
	/// A handle on a scene; the default one is invalid, and so is one whose scene was unloaded.
	/// </summary>
	public struct Scene : IEquatable<Scene>
	{

		#region fields

		internal readonly SceneData m_data;

		#endregion



		#region properties

		public string name
		{
			get { return m_data?.m_strName; }
		}

		public bool isLoaded
		{
			get { return m_data != null && m_data.m_bLoaded; }
		}

		#endregion



		#region methods

		internal Scene(SceneData _data)
		{
			m_data = _data;
		}


		public bool IsValid()
		{
			return m_data != null && m_data.m_bValid;
		}


		public bool Equals(Scene _other)
		{
			return m_data == _other.m_data;
		}


		public override bool Equals(object _other)
		{
			return _other is Scene _scene && Equals(_scene);
		}


		public override int GetHashCode()
		{
			return m_data?.GetHashCode() ?? 0;
		}


		public static bool operator ==(Scene _left, Scene _right)
		{
			return _left.Equals(_right);
		}


		public static bool operator !=(Scene _left, Scene _right)
		{
			return !_left.Equals(_right);
		}

		#endregion
	}



	public static class SceneManager
	{

		#region methods

		public static AsyncOperation UnloadSceneAsync(Scene _scene)
		{
			return UnloadSceneAsync(_scene, UnloadSceneOptions.None);
		}


		/// <summary>
		/// There are no embedded assets here, so both options unload the same way, next frame.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(Scene _scene, UnloadSceneOptions _eOptions)
		{
			return UnityHost.RunNextFrame(_scene.m_data.Unload);
		}

		#endregion
	}



	/// <summary>
	/// The stand-in's record of one scene: its game objects, and whether it is valid and loaded.
	/// </summary>
	internal sealed class SceneData
	{

		#region fields

		internal readonly string m_strName;
		internal readonly List<GameObject> m_liGameObjects = new List<GameObject>();
		internal bool m_bValid = true;
		internal bool m_bLoaded = false;

		#endregion



		#region methods

		internal SceneData(string _strName)
		{
			m_strName = _strName;
		}


		/// <summary>
		/// The scene is loaded, then each of its components gets Awake, as Unity sends it.
		/// </summary>
		internal void Activate()
		{
			m_bLoaded = true;
			SendToComponents("Awake");
		}


		/// <summary>
		/// Each component gets OnDestroy, then the game objects are gone and the scene is invalid.
		/// </summary>
		internal void Unload()
		{
			SendToComponents("OnDestroy");
			m_liGameObjects.Clear();
			m_bLoaded = false;
			m_bValid = false;
			UnityHost.s_liScenes.Remove(this);
		}


		private void SendToComponents(string _strMessage)
		{
			foreach (Component _component in m_liGameObjects.SelectMany(e => e.m_liComponents).ToList())
			{
				UnityHost.SendMessage(_component, _strMessage);
			}
		}

		#endregion
	}
}
