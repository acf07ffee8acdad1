// Starts the game the way Unity starts a build, with the stand-in of Unity in stubs/ as the host:
// it builds the scenes in code, fills their serialized fields, loads the start scene and runs frames.
using System;
using System.Linq;
using LB_Utility.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;



namespace ELLEDEX.SceneManagement.Example
{


	public static class Program
	{

		#region fields

		private const int c_iMaxFrames = 600;

		#endregion



		#region methods

		public static int Main()
		{
			AssetReferenceSceneAsset _mainMenuScene = NewSceneReference();
			Scene _startScene = LoadStartScene(_mainMenuScene, true);
			bool _bStarted = bRunUntilStarted(_startScene, _mainMenuScene);

			Console.WriteLine("Loaded scenes: " + string.Join(", ", UnityHost.GetLoadedScenes().Select(e => e.name)));
			Console.WriteLine(_startScene.isLoaded ? "The start scene is still loaded." : "The start scene is unloaded.");
			return _bStarted ? 0 : 1;
		}


		/// <summary>
		/// Registers the persistent managers, platform and main menu scenes, then loads the start
		/// scene as Unity loads a build's first scene. Without a platform scene, the managers get no
		/// PlatformSceneContainer.
		/// </summary>
		public static Scene LoadStartScene(AssetReferenceSceneAsset _mainMenuScene, bool _bWithPlatformScene)
		{
			AssetReferenceSceneAsset _persistentManagersScene = NewSceneReference();
			AssetReferenceSceneAsset _platformScene = NewSceneReference();

			UnityHost.RegisterAddressableScene(_persistentManagersScene.AssetGUID, "PersistentManagers", () =>
			{
				GameObject _managers = new GameObject("Managers");
				UnitySceneManager _sceneManager = _managers.AddComponent<UnitySceneManager>();
				UnityHost.SetSerializedField(_sceneManager, "m_mainMenuSceneReference", _mainMenuScene);
				UnityHost.SetSerializedField(_sceneManager, "m_hubCoreSceneReference", NewSceneReference());
				UnityHost.SetSerializedField(_sceneManager, "m_startGameSceneReference", NewSceneReference());
				UnityHost.SetSerializedField(_sceneManager, "m_levelChoiceSceneReference", NewSceneReference());
				UnityHost.SetSerializedField(_sceneManager, "m_emptyScene", NewSceneReference());
				if (_bWithPlatformScene)
				{
					PlatformSceneContainer _platformSceneContainer = new PlatformSceneContainer { name = "PlatformSceneContainer" };
					UnityHost.SetSerializedField(_platformSceneContainer, "m_platformScene", _platformScene);
					UnityHost.SetSerializedField(_sceneManager, "m_platformSceneContainer", _platformSceneContainer);
				}

				PersistentManagersInitializer _initializer = _managers.AddComponent<PersistentManagersInitializer>();
				UnityHost.SetSerializedField(_initializer, "m_arOrderedInitializables", new MonoBehaviour[] { _sceneManager });
			});
			UnityHost.RegisterAddressableScene(_platformScene.AssetGUID, "Platform", () => new GameObject("Platform").AddComponent<PlatformSceneInitializer>());
			UnityHost.RegisterAddressableScene(_mainMenuScene.AssetGUID, "MainMenu", () => new GameObject("MainMenu"));

			return UnityHost.LoadFirstScene("Start", () =>
			{
				GameStartSceneLoader _loader = new GameObject("GameStart").AddComponent<GameStartSceneLoader>();
				UnityHost.SetSerializedField(_loader, "m_persistentManagersScene", _persistentManagersScene);
				UnityHost.SetSerializedField(_loader, "m_mainMenuScene", _mainMenuScene);
			});
		}


		/// <summary>
		/// Runs frames until the scene manager is idle with the main menu loaded and the start scene
		/// gone, for a bounded number of frames; false when that did not come.
		/// </summary>
		public static bool bRunUntilStarted(Scene _startScene, AssetReferenceSceneAsset _mainMenuScene)
		{
			for (int i = 0; i < c_iMaxFrames; ++i)
			{
				if (!UnitySceneManager.bIsLoadingOrUnloading && UnitySceneManager.bIsSceneLoaded(_mainMenuScene) && !_startScene.isLoaded)
				{
					return true;
				}

				UnityHost.RunFrame();
			}

			return false;
		}


		private static AssetReferenceSceneAsset NewSceneReference()
		{
			return new AssetReferenceSceneAsset(Guid.NewGuid().ToString("N"));
		}

		#endregion
	}
}
