// Stand-in of the Unity engine's host loop, not Unity itself: it runs frames, coroutines and async
// operations, and holds the scenes. The example and the tests call it to play Unity's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;



namespace UnityStandIn
{


	public static class UnityHost
	{

		#region fields

		private const BindingFlags c_eDeclaredMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static int s_iFrame = 0;
		private static List<Action> s_liNextFrameWork = new List<Action>();
		private static readonly List<(IEnumerator, int)> s_liCoroutines = new List<(IEnumerator, int)>();

		internal static readonly Dictionary<string, (string, Action)> s_dictAddressableScenes = new Dictionary<string, (string, Action)>();
		internal static readonly SceneData s_dontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad") { m_bLoaded = true };
		// Valid scenes in the order they were made.
		internal static readonly List<SceneData> s_liScenes = new List<SceneData> { s_dontDestroyOnLoadScene };
		private static SceneData s_sceneUnderConstruction = null;

		#endregion



		#region properties

		/// <summary>
		/// The scene being built, else the active scene: the first loaded one that is not kept for the whole run.
		/// </summary>
		internal static SceneData SceneForNewGameObject
		{
			get { return s_sceneUnderConstruction ?? s_liScenes.FirstOrDefault(e => e.m_bLoaded && e != s_dontDestroyOnLoadScene) ?? s_dontDestroyOnLoadScene; }
		}

		#endregion



		#region methods

		/// <summary>
		/// Registers an addressable scene under its GUID; _buildScene creates its game objects and
		/// fills their serialized fields, as Unity's scene file would.
		/// </summary>
		public static void RegisterAddressableScene(string _strGuid, string _strName, Action _buildScene)
		{
			s_dictAddressableScenes[_strGuid] = (_strName, _buildScene);
		}


		/// <summary>
		/// Loads a scene that is not addressable at once, as Unity loads a build's first scene.
		/// </summary>
		public static Scene LoadFirstScene(string _strName, Action _buildScene)
		{
			SceneData _scene = CreateScene(_strName, _buildScene);
			_scene.Activate();
			return new Scene(_scene);
		}


		public static List<Scene> GetLoadedScenes()
		{
			return s_liScenes.Where(e => e.m_bLoaded).Select(e => new Scene(e)).ToList();
		}


		/// <summary>
		/// Sets a [SerializeField] field of a component or an asset, as Unity's scene loading does before Awake.
		/// </summary>
		public static void SetSerializedField(object _target, string _strFieldName, object _value)
		{
			FindDeclaredMember<FieldInfo>(_target.GetType(), _strFieldName).SetValue(_target, _value);
		}


		/// <summary>
		/// One frame: the async operations started last frame finish, then each coroutine resumes
		/// once, unless it started this frame or waits on an operation that is not done.
		/// </summary>
		public static void RunFrame()
		{
			s_iFrame++;

			List<Action> _liDueWork = s_liNextFrameWork;
			s_liNextFrameWork = new List<Action>();
			foreach (Action _work in _liDueWork)
			{
				_work();
			}

			foreach ((IEnumerator, int) _coroutine in s_liCoroutines.ToList())
			{
				if (_coroutine.Item2 == s_iFrame || (_coroutine.Item1.Current is AsyncOperation _operation && !_operation.isDone))
				{
					continue;
				}

				if (!_coroutine.Item1.MoveNext())
				{
					s_liCoroutines.Remove(_coroutine);
				}
			}
		}


		/// <summary>
		/// The operation does its work and completes next frame.
		/// </summary>
		internal static AsyncOperation RunNextFrame(Action _work)
		{
			AsyncOperation _operation = new AsyncOperation();
			s_liNextFrameWork.Add(() =>
			{
				_work();
				_operation.Complete();
			});
			return _operation;
		}


		/// <summary>
		/// As in Unity, the coroutine runs to its first yield at once.
		/// </summary>
		internal static void StartCoroutine(IEnumerator _routine)
		{
			if (_routine.MoveNext())
			{
				s_liCoroutines.Add((_routine, s_iFrame));
			}
		}


		/// <summary>
		/// A valid scene that is not loaded yet, holding the game objects that _buildScene creates.
		/// </summary>
		internal static SceneData CreateScene(string _strName, Action _buildScene)
		{
			SceneData _scene = new SceneData(_strName);
			s_liScenes.Add(_scene);
			s_sceneUnderConstruction = _scene;
			_buildScene();
			s_sceneUnderConstruction = null;
			return _scene;
		}


		/// <summary>
		/// Calls a message method such as Awake by reflection, where the component or a base class declares one.
		/// </summary>
		internal static void SendMessage(Component _component, string _strMessage)
		{
			FindDeclaredMember<MethodInfo>(_component.GetType(), _strMessage)?.Invoke(_component, null);
		}


		private static T FindDeclaredMember<T>(Type _type, string _strName) where T : MemberInfo
		{
			for (; _type != null; _type = _type.BaseType)
			{
				T _member = _type.GetMember(_strName, c_eDeclaredMembers).OfType<T>().FirstOrDefault();
				if (_member != null)
				{
					return _member;
				}
			}

			return null;
		}

		#endregion
	}
}
