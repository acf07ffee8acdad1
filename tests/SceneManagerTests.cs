using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ELLEDEX.SceneManagement.Example;
using LB_Utility.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;
using static ELLEDEX.SceneManagement.Tests.TestScenes;
using static ELLEDEX.SceneManagement.UnitySceneManager;



namespace ELLEDEX.SceneManagement.Tests
{


	public class SceneManagerTests
	{

		#region methods

		[Fact]
		public void GameStartKeepsManagersAndPlatformScenesAndLoadsTheMainMenu()
		{
			AssetReferenceSceneAsset _mainMenuScene = NewReference();
			// bRunUntilStarted allows up to 600 frames. The loading screen logs its message only
			// once its coverage reaches 1, so the start sequence must have asked for a fade-in
			// that then finished.
			string _strLog = CaptureLog(() => Assert.True(Program.bRunUntilStarted(Program.LoadStartScene(_mainMenuScene, true), _mainMenuScene)));
			Assert.Contains("Loading screen covers the screen", _strLog);

			// OrderedInitializer<T>.Awake sets each Instance, so these two scenes are the managers
			// scene and the platform scene. They are captured before everything else is unloaded.
			Scene _managersScene = PersistentManagersInitializer.Instance.gameObject.scene;
			Scene _platformScene = PlatformSceneInitializer.Instance.gameObject.scene;
			UnitySceneManager.Instance.UnloadAllScenes(false);
			RunUntilIdle();
			Assert.True(_managersScene.isLoaded && _platformScene.isLoaded);
			Assert.False(bIsSceneLoaded(_mainMenuScene));

			// Without a PlatformSceneContainer the ordered pass ends without a platform scene.
			int _iPlatformScenes = UnityHost.GetLoadedScenes().Count(e => e.name == "Platform");
			AssetReferenceSceneAsset _otherMainMenuScene = NewReference();
			// A fresh main menu reference is used here. bRunUntilStarted waits for that new
			// reference to be loaded.
			Assert.True(Program.bRunUntilStarted(Program.LoadStartScene(_otherMainMenuScene, false), _otherMainMenuScene));
			Assert.Equal(_iPlatformScenes, UnityHost.GetLoadedScenes().Count(e => e.name == "Platform"));
		}


		[Fact]
		public void LoadScenesOnAwakeLoadsTheListedScenes()
		{
			AssetReferenceSceneAsset _first = Register("First");
			AssetReferenceSceneAsset _second = Register("Second");
			// The field is set inside the build action, before Activate sends Awake, as a scene
			// file's data would be.
			UnityHost.LoadFirstScene("Loader", () => UnityHost.SetSerializedField(new GameObject("Loader").AddComponent<LoadScenesOnAwake>(), "m_arLoadSceneReferences", new[] { _first, _second }));
			RunUntilIdle();
			Assert.True(bIsSceneLoaded(_first) && bIsSceneLoaded(_second));
		}


		[Fact]
		public void LoadScenesLoadsEachSceneOnceAndCallsBackOnceTheBatchEnds()
		{
			int _iBuilds = 0;
			// The build action runs once for each time First is built, so _iBuilds counts the
			// builds.
			AssetReferenceSceneAsset _first = Register("First", () => new GameObject("First" + ++_iBuilds));
			AssetReferenceSceneAsset _second = Register("Second");
			AssetReferenceSceneAsset _unregistered = NewReference();
			List<bool> _liBothLoadedAtCallback = new List<bool>();
			string _strLog = CaptureLog(() =>
			{
				// The batch holds First twice under one GUID, an unregistered GUID and an empty
				// one. Second is requested separately just after.
				LoadScenes(new[] { _first, new AssetReferenceSceneAsset(_first.AssetGUID), _unregistered, new AssetReferenceSceneAsset("") }, () => _liBothLoadedAtCallback.Add(bIsSceneLoaded(_first) && bIsSceneLoaded(_second)));
				LoadScene(_second);
				RunUntilIdle();
			});
			// Exactly one callback ran, and it saw Second loaded as well. So the later request
			// joined the same batch.
			Assert.Equal(new[] { true }, _liBothLoadedAtCallback);
			// The second reference with the same GUID did not build the scene again.
			Assert.Equal(1, _iBuilds);
			// The lookup works by GUID: a new reference object finds the scene built for _first.
			Assert.Equal("First", SceneOf(new AssetReferenceSceneAsset(_first.AssetGUID)).name);
			Assert.Contains($"failed to load Scene {_unregistered.AssetGUID}", _strLog);

			// A reference whose GUID is empty is ignored, and its callback never runs.
			bool _bEmptyReferenceCallback = false;
			LoadScene(new AssetReferenceSceneAsset(""), () => _bEmptyReferenceCallback = true);
			// A valid load gives the following frames a batch to run, so an ignored callback would
			// have had its chance to run.
			LoadScene(Register("Third"));
			RunUntilIdle();
			Assert.False(_bEmptyReferenceCallback);
		}


		[Fact]
		public void UnloadScenesRunsTheirListenersFirstButNotARemovedOne()
		{
			AssetReferenceSceneAsset _first = Register("First");
			AssetReferenceSceneAsset _second = Register("Second");
			LoadScenes(new[] { _first, _second });
			RunUntilIdle();

			Scene _firstScene = SceneOf(_first);
			bool _bLoadedAtListener = false;
			bool _bRemovedListenerCalled = false;
			Action _removedListener = () => _bRemovedListenerCalled = true;
			// This listener records isLoaded at the moment it runs. The assertion below shows
			// listeners run while the scene is still loaded.
			AddSceneUnloadCallbackListener(_firstScene, () => _bLoadedAtListener = _firstScene.isLoaded);
			AddSceneUnloadCallbackListener(_firstScene, _removedListener);
			RemoveSceneUnloadCallbackListener(_firstScene, _removedListener);
			int _iCallbacks = 0;
			// Each call passes one callback, so 2 is expected once both unloads end.
			UnloadScene(_first, () => _iCallbacks++);
			UnloadScenes(new[] { _second }, () => _iCallbacks++);
			RunUntilIdle();

			Assert.True(_bLoadedAtListener);
			Assert.False(_bRemovedListenerCalled);
			Assert.Equal(2, _iCallbacks);
			Assert.False(_firstScene.isLoaded || bIsSceneLoaded(_first) || bIsSceneLoaded(_second));
		}


		[Fact]
		public void UnloadNonAddressableScenesUnloadsThem()
		{
			// LoadFirstScene builds and activates a scene at once, without registering it as
			// addressable.
			Scene _first = UnityHost.LoadFirstScene("FirstNonAddressable", () => new GameObject("First"));
			Scene _second = UnityHost.LoadFirstScene("SecondNonAddressable", () => new GameObject("Second"));
			UnloadNonAddressableScene(_first);
			UnloadNonAddressableScenes(new[] { _second });
			RunUntilIdle();
			Assert.False(_first.isLoaded || _second.isLoaded);

			// A scene unloaded by other means before its turn comes does not hold the batch open.
			Scene _third = UnityHost.LoadFirstScene("ThirdNonAddressable", () => new GameObject("Third"));
			UnloadNonAddressableScene(_third);
			SceneManager.UnloadSceneAsync(_third);
			RunUntilIdle();
			Assert.False(_third.isLoaded);
		}


		[Fact]
		public void UnloadAllScenesKeepsTheCoreSceneOnlyWhenAsked()
		{
			AssetReferenceSceneAsset _core = RegisterCoreScene();
			AssetReferenceSceneAsset _other = Register("Other");
			AssetReferenceSceneAsset _next = Register("Next");
			AssetReferenceSceneAsset _last = Register("Last");
			LoadScenes(new[] { _core, _other });
			RunUntilIdle();

			// With true the core scene is kept; with false, two lines down, it is unloaded too.
			UnitySceneManager.Instance.UnloadAllScenes(true);
			RunUntilIdle();
			Assert.True(bIsSceneLoaded(_core));
			Assert.False(bIsSceneLoaded(_other));

			UnitySceneManager.Instance.UnloadAllThenLoadScene(false, _next);
			RunUntilIdle();
			Assert.False(bIsSceneLoaded(_core));
			Assert.True(bIsSceneLoaded(_next));

			UnitySceneManager.Instance.UnloadAllThenLoadScenes(true, new List<AssetReferenceSceneAsset> { _last });
			RunUntilIdle();
			Assert.False(bIsSceneLoaded(_next));
			Assert.True(bIsSceneLoaded(_last));
		}


		[Fact]
		public void NavigationLoadsEachSceneAndReturnToHubClearsThePools()
		{
			AssetReferenceSceneAsset _startGame = Register("StartGame");
			AssetReferenceSceneAsset _levelChoice = Register("LevelChoice");
			AssetReferenceSceneAsset _hub = Register("Hub");
			AssetReferenceSceneAsset _mainMenu = Register("MainMenu");
			AssetReferenceSceneAsset _core = RegisterCoreScene();
			// No scene is being built here, so the object goes into the active scene. AddComponent
			// therefore sends Awake at once, before the serialized fields below are set.
			UnitySceneManager _manager = new GameObject("Managers").AddComponent<UnitySceneManager>();
			UnityHost.SetSerializedField(_manager, "m_startGameSceneReference", _startGame);
			UnityHost.SetSerializedField(_manager, "m_levelChoiceSceneReference", _levelChoice);
			UnityHost.SetSerializedField(_manager, "m_hubCoreSceneReference", _hub);
			UnityHost.SetSerializedField(_manager, "m_mainMenuSceneReference", _mainMenu);

			_manager.LoadStartGameScene();
			RunUntilIdle();
			Assert.True(bIsSceneLoaded(_startGame));

			int _iLevelChoiceCallbacks = 0;
			// The callback runs once, after Start Game has been swapped for Level Choice.
			_manager.LoadLevelChoiceScene(() => _iLevelChoiceCallbacks++);
			RunUntilIdle();
			Assert.Equal(1, _iLevelChoiceCallbacks);
			Assert.True(bIsSceneLoaded(_levelChoice));
			Assert.False(bIsSceneLoaded(_startGame));

			LoadScene(_core);
			RunUntilIdle();
			int _iPoolClears = 0;
			Action _onClearPool = () => _iPoolClears++;
			// The event is static, so the test unsubscribes after ReturnToHub. Otherwise later
			// tests would go on counting.
			OnSceneLoadingClearPoolEvent += _onClearPool;
			_manager.ReturnToHub();
			RunUntilIdle();
			OnSceneLoadingClearPoolEvent -= _onClearPool;
			Assert.Equal(1, _iPoolClears);
			Assert.True(bIsSceneLoaded(_hub) && bIsSceneLoaded(_core));
			Assert.False(bIsSceneLoaded(_levelChoice));

			bool _bCoreGoneAtCallback = false;
			// The callback checks that the core scene is already unloaded when it runs.
			_manager.BackToMainMenu(() => _bCoreGoneAtCallback = !bIsSceneLoaded(_core));
			RunUntilIdle();
			Assert.True(_bCoreGoneAtCallback);
			Assert.True(bIsSceneLoaded(_mainMenu));
			Assert.False(bIsSceneLoaded(_hub));
		}


		[Fact]
		public void CoreSceneIsLoadedAndInitializedUntilItIsUnloaded()
		{
			AssetReferenceSceneAsset _core = RegisterCoreScene();
			LoadScene(_core);
			RunUntilIdle();
			Assert.True(bCoreSceneLoadedAndInitialized());

			UnloadScene(_core);
			RunUntilIdle();
			Assert.False(bCoreSceneLoadedAndInitialized());
		}


		[Fact]
		public void PersistentScenesSurviveUnloadAllScenesUntilRemoved()
		{
			AssetReferenceSceneAsset _byReference = Register("PersistentByReference");
			AssetReferenceSceneAsset _byScene = Register("PersistentByScene");
			LoadScenes(new[] { _byReference, _byScene });
			RunUntilIdle();
			Scene _scene = SceneOf(_byScene);

			// A scene can be made persistent by reference or by scene handle; both forms are
			// tested.
			AddPersistentScene(_byReference);
			AddPersistentScene(_scene);
			UnitySceneManager.Instance.UnloadAllScenes(false);
			RunUntilIdle();
			Assert.True(bIsSceneLoaded(_byReference) && bIsSceneLoaded(_byScene));

			RemovePersistentScene(_byReference);
			RemovePersistentScene(_scene);
			UnitySceneManager.Instance.UnloadAllScenes(false);
			RunUntilIdle();
			Assert.False(bIsSceneLoaded(_byReference) || bIsSceneLoaded(_byScene));
		}


		[Fact]
		public void PausedLoadIsActivatedOnlyOnceUnpaused()
		{
			AssetReferenceSceneAsset _scene = Register("Paused");
			PauseSceneLoading();
			LoadScene(_scene);
			// Thirty frames are far more than an unpaused load needs, yet the scene stays
			// unloaded.
			for (int i = 0; i < 30; ++i)
			{
				UnityHost.RunFrame();
			}

			Assert.False(bIsSceneLoaded(_scene));
			UnpauseSceneLoading();
			RunUntilIdle();
			Assert.True(bIsSceneLoaded(_scene));
		}


		[Fact]
		public void AssetReleaseModesEndEachBatchOnce()
		{
			// ReleaseAfterDelay takes up a request made during the delay.
			AssetReferenceSceneAsset _first = Register("DelayedRelease");
			AssetReferenceSceneAsset _second = Register("DuringDelay");
			int _iFirstCallbacks = 0;
			int _iSecondCallbacks = 0;
			eAssetReleaseMode = AssetReleaseMode.ReleaseAfterDelay;
			LoadScene(_first, () => _iFirstCallbacks++);
			// This loop stops as soon as First is loaded, or after 100 frames.
			for (int i = 0; i < 100 && !bIsSceneLoaded(_first); ++i)
			{
				UnityHost.RunFrame();
			}

			UnityHost.RunFrame();
			// One frame after loading, First's callback has not run, so the batch is still open
			// during the delay.
			Assert.Equal(0, _iFirstCallbacks);
			LoadScene(_second, () => _iSecondCallbacks++);
			RunUntilIdle();
			Assert.True(bIsSceneLoaded(_second));
			// The request made during the delay joined the same batch. Both callbacks ran exactly
			// once.
			Assert.Equal((1, 1), (_iFirstCallbacks, _iSecondCallbacks));

			// DontRelease ends the batch without waiting for the release.
			eAssetReleaseMode = AssetReleaseMode.ReleaseWithoutDelay;
			LoadScene(Register("Released"));
			// RunUntilIdle returns the number of frames it ran, which lets the two modes be
			// compared.
			int _iReleasingFrames = RunUntilIdle();
			eAssetReleaseMode = AssetReleaseMode.DontRelease;
			LoadScene(Register("NotReleased"));
			int _iNotReleasingFrames = RunUntilIdle();
			// The mode is set back so that later tests see ReleaseWithoutDelay.
			eAssetReleaseMode = AssetReleaseMode.ReleaseWithoutDelay;
			Assert.True(_iNotReleasingFrames < _iReleasingFrames);
		}


		[Fact]
		public void FinishedBatchWritesAMemorySnapshot()
		{
			bAutoMemorySnapShotEnabled = true;
			string _strLog = CaptureLog(() =>
			{
				LoadScene(Register("Snapshotted"));
				RunUntilIdle();
			});
			bAutoMemorySnapShotEnabled = false;

			string _strPath = Regex.Match(_strLog, "Took Snapshot (.+), arg 2 True").Groups[1].Value;
			Assert.StartsWith(Application.persistentDataPath, _strPath);
			Assert.Contains("Scene Snapshotted", File.ReadAllText(_strPath));
			File.Delete(_strPath);
		}


		[Fact]
		public void PhysicsIsBlockedWhileABatchRuns()
		{
			LoadScene(Register("Physics"));
			UnityHost.RunFrame();
			// After one frame the batch holds a physics blocker, so autoSimulation is off. It
			// comes back on only once all blockers have been removed.
			Assert.False(Physics.autoSimulation);
			RunUntilIdle();
			Assert.True(Physics.autoSimulation);
		}

		#endregion
	}
}
