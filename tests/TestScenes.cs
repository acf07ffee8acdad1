using System;
using System.IO;
using UnityEngine;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

// UnitySceneManager's statics live for the whole run, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]



namespace ELLEDEX.SceneManagement.Tests
{


	/// <summary>
	/// Scenes registered with the stand-in of Unity, each under a GUID of its own, and frames run
	/// as Unity runs them.
	/// </summary>
	internal static class TestScenes
	{

		#region methods

		public static AssetReferenceSceneAsset NewReference()
		{
			return new AssetReferenceSceneAsset(Guid.NewGuid().ToString("N"));
		}


		public static AssetReferenceSceneAsset Register(string _strName, Action _buildScene = null)
		{
			AssetReferenceSceneAsset _scene = NewReference();
			UnityHost.RegisterAddressableScene(_scene.AssetGUID, _strName, _buildScene ?? (() => new GameObject(_strName)));
			return _scene;
		}


		/// <summary>
		/// A gameplay core scene: its CoreSceneInitializer holds a RegisterGameplayCoreScene.
		/// </summary>
		public static AssetReferenceSceneAsset RegisterCoreScene()
		{
			return Register("Core", () =>
			{
				GameObject _core = new GameObject("Core");
				RegisterGameplayCoreScene _registerCoreScene = _core.AddComponent<RegisterGameplayCoreScene>();
				UnityHost.SetSerializedField(_core.AddComponent<CoreSceneInitializer>(), "m_arOrderedInitializables", new MonoBehaviour[] { _registerCoreScene });
			});
		}


		public static Scene SceneOf(AssetReferenceSceneAsset _scene)
		{
			Assert.True(UnitySceneManager.bTryGetLoadedSceneInstance(_scene, out SceneInstance _sceneInstance));
			return _sceneInstance.Scene;
		}


		/// <summary>
		/// Runs frames until the scene manager is idle and returns how many it took.
		/// </summary>
		public static int RunUntilIdle()
		{
			int iFrames = 0;
			for (; iFrames < 1000 && UnitySceneManager.bIsLoadingOrUnloading; ++iFrames)
			{
				UnityHost.RunFrame();
			}

			Assert.False(UnitySceneManager.bIsLoadingOrUnloading);
			return iFrames;
		}


		/// <summary>
		/// What the code logs while _action runs.
		/// </summary>
		public static string CaptureLog(Action _action)
		{
			TextWriter _console = Console.Out;
			StringWriter _log = new StringWriter();
			Console.SetOut(_log);
			try
			{
				_action();
			}
			finally
			{
				Console.SetOut(_console);
			}

			return _log.ToString();
		}

		#endregion
	}
}
