/*
 * Runs all scene loading and unloading through one queue-driven coroutine that is shared by every
 * instance. Public calls only enqueue Addressables scene references or plain Unity scenes and
 * attach finish callbacks. The first accepted request starts coroLateUpdate, which then runs every
 * frame and never stops. Each batch runs Idle → Unloading → Loading → Finished: queued unloads
 * start first, unused assets are released, then queued loads run and their scenes are activated.
 * The finish callbacks fire together once every queue is empty. During ordered initialization an
 * optional platform scene is loaded, and the init callback is held until that scene reports it is
 * ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LB_Utility.Singletons;
using LB_Utility.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Profiling.Memory.Experimental;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace ELLEDEX.SceneManagement
{
    /// <summary>
    /// Instance members handle initialization and the navigation helpers, while every queue, flag
    /// and dictionary is static, so a request has the same effect whichever instance issues it.
    /// </summary>
    public class UnitySceneManager : MonoBehaviourSingleton<UnitySceneManager>, IOrderedInitializable
    {
        /// <summary>
        /// Picks how Finished waits under ReleaseAfterDelay: a count of frames taken from
        /// s_iResourceReleaseFrameDelay, or unscaled seconds taken from s_fResourceReleaseDelay.
        /// </summary>
        private enum AssetReleaseDelay
        {
            Frames,
            Time
        }

        /// <summary>
        /// Controls the Resources.UnloadUnusedAssets plus GC.Collect pass in the Finished state:
        /// run it after a wait, run it right away, or skip it.
        /// </summary>
        public enum AssetReleaseMode
        {
            ReleaseAfterDelay,
            ReleaseWithoutDelay,
            DontRelease
        }

        public delegate void SceneOperationFinishedEvent();

        /// <summary>
        /// Idle waits for bIsLoadingOrUnloading to become true, and Finished either jumps back into
        /// Unloading or Loading or returns to Idle.
        /// </summary>
        private enum State
        {
            Idle,
            Unloading,
            Loading,
            Finished
        }

        [SerializeField] private AssetReferenceSceneAsset m_mainMenuSceneReference = null;
        [SerializeField] private AssetReferenceSceneAsset m_hubCoreSceneReference = null;
        [SerializeField] private AssetReferenceSceneAsset m_startGameSceneReference = null;
        [SerializeField] private AssetReferenceSceneAsset m_levelChoiceSceneReference = null;
        [SerializeField] private PlatformSceneContainer m_platformSceneContainer = null;
        [SerializeField] private AssetReferenceSceneAsset m_emptyScene = null;

        /// <summary>
        /// Set once the coroutine has been started and never cleared, so at most one coroutine is
        /// ever started.
        /// </summary>
        private static bool s_bUpdateRunning = false;
        /// <summary>
        /// While true, scenes whose load completes are parked in s_liInactiveLoadedScenes instead
        /// of being activated.
        /// </summary>
        private static bool s_bSceneLoadingPaused = false;

        private static uint s_iResourceReleaseFrameDelay = 5;
        private static float s_fResourceReleaseDelay = 1f;

        /// <summary>
        /// Plain Unity scenes that have an UnloadSceneAsync in flight; the queue below holds unload
        /// requests that have not started yet.
        /// </summary>
        private static HashSet<Scene> s_hashNonAddressableScenesCurrentlyUnloading = new HashSet<Scene>();
        private static Queue<Scene> s_queuePendingUnloadingNonAddressableScenes = new Queue<Scene>();

        /// <summary>
        /// Addressable references that have a load or unload in flight. TryAddSceneOperation
        /// refuses any reference in this set, so a request for a scene that is mid-operation is
        /// dropped rather than deferred.
        /// </summary>
        private static HashSet<AssetReferenceSceneAsset> s_hashScenesCurrentlyLoadingOrUnloading = new HashSet<AssetReferenceSceneAsset>();
        private static Queue<AssetReferenceSceneAsset> s_queuePendingLoadingScenes = new Queue<AssetReferenceSceneAsset>();
        private static Queue<AssetReferenceSceneAsset> s_queuePendingUnloadingScenes = new Queue<AssetReferenceSceneAsset>();

        /// <summary>
        /// Scenes that finished loading while loading was paused; they wait here until
        /// UnpauseSceneLoading activates them.
        /// </summary>
        private static List<(SceneInstance, AssetReferenceSceneAsset)> s_liInactiveLoadedScenes = new List<(SceneInstance, AssetReferenceSceneAsset)>();
        /// <summary>
        /// Activations still in progress; the Loading state cannot finish while this list is
        /// non-empty.
        /// </summary>
        private static List<AsyncOperation> s_liActivatingLoadedScenes = new List<AsyncOperation>();

        /// <summary>
        /// Holds only fully activated addressable scenes. A reference enters when its activation
        /// completes and leaves as soon as its unload is started.
        /// </summary>
        private static Dictionary<AssetReferenceSceneAsset, SceneInstance> s_dictActiveLoadedScenes = new Dictionary<AssetReferenceSceneAsset, SceneInstance>();

        /// <summary>
        /// Scenes that UnloadAllScenes never selects for unloading.
        /// </summary>
        private static HashSet<Scene> s_hashPersistentScenes = new HashSet<Scene>();
        /// <summary>
        /// Per-scene listeners that run synchronously just before an addressable unload of that
        /// scene is started.
        /// </summary>
        private static Dictionary<Scene, Action> s_dictSceneUnloadCallbacks = new Dictionary<Scene, Action>();

        private static State s_eActiveState = State.Idle;

        public static bool bAutoMemorySnapShotEnabled = false;

        /// <summary>
        /// By default assets are released right after each batch; BackToMainMenu also forces this
        /// mode.
        /// </summary>
        private static AssetReleaseMode s_eAssetReleaseMode = AssetReleaseMode.ReleaseWithoutDelay;
        /// <summary>
        /// Private and assigned only here, so ReleaseAfterDelay waits in unscaled seconds.
        /// </summary>
        private static AssetReleaseDelay s_eAssetReleaseDelay = AssetReleaseDelay.Time;

        /// <summary>
        /// Every callback registered during a batch fires once, at the end of the whole batch
        /// rather than when its own request completes.
        /// </summary>
        public static event SceneOperationFinishedEvent OnSceneOperationsFinished;

        private static Dictionary<AssetReferenceSceneAsset, AsyncOperationHandle<SceneInstance>> s_dictLoadingScenesHandles = new Dictionary<AssetReferenceSceneAsset, AsyncOperationHandle<SceneInstance>>();
        
        private AssetReferenceSceneAsset m_playerRespawnScene = null;
        private OrderedInitializer.InitializationCallback m_orderedInitializerCallback = null;

        /// <summary>
        /// Counts only loads and unloads in flight; activations are tracked separately in
        /// s_liActivatingLoadedScenes.
        /// </summary>
        private static bool bHasAnyActiveSceneOperations => s_hashScenesCurrentlyLoadingOrUnloading.Count > 0
                                                            || s_hashNonAddressableScenesCurrentlyUnloading.Count > 0;

        private static bool bHasAnyPendingUnloadingOperations => s_queuePendingUnloadingScenes.Count > 0
                                                                 || s_queuePendingUnloadingNonAddressableScenes.Count > 0;

        public static Scene GameplayCoreScene { get; private set; }

        /// <summary>
        /// Set by every accepted request, and cleared only in Finished once no unloads or loads
        /// remain queued.
        /// </summary>
        public static bool bIsLoadingOrUnloading { get; private set; }

        /// <summary>
        /// Set by UnloadAllScenes. While true, the Unloading state raises
        /// OnSceneLoadingClearPoolEvent. It is reset at the start of Finished.
        /// </summary>
        private static bool bPerformingMajorSceneLoading { get; set; }

        public static event Action OnSceneLoadingClearPoolEvent;

        public static AssetReleaseMode eAssetReleaseMode
        {
            get { return s_eAssetReleaseMode; }
            set { s_eAssetReleaseMode = value; }
        }

        /// <summary>
        /// Registers the singleton first, then either reports initialization finished at once or
        /// waits for the platform scene.
        /// </summary>
        public void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            CreateInstance();
            TryLoadPlatformScene(_finishedCallback);
        }

        /// <summary>
        /// If there is no platform scene with a valid runtime key, initialization finishes
        /// immediately. Otherwise the callback is stored for OnPlatformSceneInitialized, and that
        /// listener is registered before the load is queued.
        /// </summary>
        private void TryLoadPlatformScene(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            if (m_platformSceneContainer == null || m_platformSceneContainer.PlatformScene == null
                                                 || !m_platformSceneContainer.PlatformScene.RuntimeKeyIsValid())
            {
                _finishedCallback?.Invoke();
                return;
            }
            
            m_orderedInitializerCallback = _finishedCallback;

            PlatformSceneInitializer.AddInitializedListener(OnPlatformSceneInitialized);
            LoadScene(m_platformSceneContainer.PlatformScene);
        }

        /// <summary>
        /// Marks the platform scene persistent so UnloadAllScenes never removes it, then invokes
        /// the stored init callback and clears it so it runs only once.
        /// </summary>
        private void OnPlatformSceneInitialized()
        {
            AddPersistentScene(PlatformSceneInitializer.Instance.gameObject.scene);
            
            m_orderedInitializerCallback?.Invoke();
            m_orderedInitializerCallback = null;
        }

        /// <summary>
        /// Makes the scene that holds this manager persistent.
        /// </summary>
        public void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            AddPersistentScene(gameObject.scene);
            _finishedCallback?.Invoke();
        }

        /// <summary>
        /// GameplayCoreScene is a default, invalid Scene until RegisterGameplayCoreScene is called,
        /// so this returns false before registration.
        /// </summary>
        public static bool bCoreSceneLoadedAndInitialized()
        {
            return GameplayCoreScene.IsValid() && CoreSceneInitializer.bInitialized;
        }

        public void LoadStartGameScene()
        {
            UnloadAllThenLoadScene(true, m_startGameSceneReference);
        }

        public void LoadLevelChoiceScene(SceneOperationFinishedEvent _finishedCallback)
        {
            UnloadAllThenLoadScene(true, m_levelChoiceSceneReference, _finishedCallback);
        }

        /// <summary>
        /// Unlike the other navigation helpers, this also unloads the core scene. The main menu
        /// load is queued only from the unload callback, so it runs as a new batch after the unload
        /// batch finishes, or right away if nothing was active. Asset release is forced to happen
        /// without delay.
        /// </summary>
        public void BackToMainMenu(SceneOperationFinishedEvent _unloadedScenesCallback = null)
        {
            eAssetReleaseMode = AssetReleaseMode.ReleaseWithoutDelay;
            UnloadAllScenes(false, () =>
            {
                _unloadedScenesCallback?.Invoke();
                LoadScene(m_mainMenuSceneReference);
            }, true);
        }

        public void ReturnToHub(SceneOperationFinishedEvent _onHubSceneLoadedCallback = null)
        {
            UnloadAllThenLoadScene(true, m_hubCoreSceneReference, _onHubSceneLoadedCallback, true);
        }

        /// <summary>
        /// Both requests are queued in the same call. When the coroutine is idle, it picks
        /// Unloading first because unloads are pending. The old scenes are therefore unloaded and
        /// assets released before the new scene loads, all in one batch, and the callback fires
        /// after the load.
        /// </summary>
        public void UnloadAllThenLoadScene(bool _bSkipUnloadCore, AssetReferenceSceneAsset _loadScene, SceneOperationFinishedEvent _finishedCallback = null, bool _bMajorLoadingOperation = false)
        {
            UnloadAllScenes(_bSkipUnloadCore, null, _bMajorLoadingOperation);
            LoadScene(_loadScene, _finishedCallback);
        }
        
        /// <summary>
        /// The major flag is left at its default of false here, which resets
        /// bPerformingMajorSceneLoading.
        /// </summary>
        public void UnloadAllThenLoadScenes(bool _bSkipUnloadCore, List<AssetReferenceSceneAsset> _liLoadScene, SceneOperationFinishedEvent _finishedCallback = null)
        {
            UnloadAllScenes(_bSkipUnloadCore);
            LoadScenes(_liLoadScene, _finishedCallback);
        }

        /// <summary>
        /// Only scenes in s_dictActiveLoadedScenes are candidates, so scenes still loading or
        /// parked while paused are not unloaded. Example: with menu, hub and core active, core
        /// registered and _bSkipUnloadCore true, only menu and hub are queued. With nothing to
        /// unload, the callback runs synchronously instead of waiting for the coroutine.
        /// </summary>
        public void UnloadAllScenes(bool _bSkipUnloadCore, SceneOperationFinishedEvent _finishedCallback = null, bool _bMajorLoadingOperation = false)
        {
            // Set even when nothing ends up being unloaded; it stays set until the next Finished
            // pass.
            bPerformingMajorSceneLoading = _bMajorLoadingOperation;

            List<AssetReferenceSceneAsset> _liScenesToUnload = s_dictActiveLoadedScenes
                                                              .Where(e => !bSkipUnloadScene(e.Value.Scene, _bSkipUnloadCore))
                                                              .Select(e => e.Key)
                                                              .ToList();

            if (_liScenesToUnload.Count > 0)
            {
                UnloadScenes(_liScenesToUnload, _finishedCallback);
            }
            else
            {
                _finishedCallback?.Invoke();
            }
        }

        /// <summary>
        /// Persistent scenes are always skipped. The core scene is skipped only when the caller
        /// asks for it and GameplayCoreScene is currently loaded and valid.
        /// </summary>
        private bool bSkipUnloadScene(Scene _scene, bool _bSkipCoreScene)
        {
            if (s_hashPersistentScenes.Contains(_scene))
            {
                return true;
            }

            if (_bSkipCoreScene)
            {
                if (GameplayCoreScene.isLoaded)
                {
                    if (GameplayCoreScene.IsValid() && _scene == GameplayCoreScene)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works only for a scene that has already been activated; for any other reference the call
        /// does nothing.
        /// </summary>
        public static void AddPersistentScene(AssetReferenceSceneAsset _scene)
        {
            if (bTryGetLoadedSceneInstance(_scene, out SceneInstance _sceneInstance))
            {
                AddPersistentScene(_sceneInstance.Scene);
            }
        }
        
        /// <summary>
        /// Invalid scenes, such as a default Scene, are ignored, and the HashSet makes repeated
        /// adds have no extra effect.
        /// </summary>
        public static void AddPersistentScene(Scene _scene)
        {
            if (!_scene.IsValid())
            {
                return;
            }

            s_hashPersistentScenes.Add(_scene);
        }

        /// <summary>
        /// Does nothing if the reference is not an active loaded scene.
        /// </summary>
        public static void RemovePersistentScene(AssetReferenceSceneAsset _scene)
        {
            if (bTryGetLoadedSceneInstance(_scene, out SceneInstance _sceneInstance))
            {
                RemovePersistentScene(_sceneInstance.Scene);
            }
        }
        
        public static void RemovePersistentScene(Scene _scene)
        {
            s_hashPersistentScenes.Remove(_scene);
        }

        public static void RegisterGameplayCoreScene(Scene _gameplayCoreScene)
        {
            GameplayCoreScene = _gameplayCoreScene;
        }

        /// <summary>
        /// The coroutine runs on Coroutiner.Instance, and the flag is set right after it starts.
        /// </summary>
        private static void TryStartUpdateCoroutine()
        {
            if (s_bUpdateRunning)
            {
                return;
            }

            Coroutiner.Instance.StartCoroutine(coroLateUpdate());
            s_bUpdateRunning = true;
        }

        /// <summary>
        /// Loading and Finished use this to jump straight back into unloading when new requests
        /// arrived mid-batch.
        /// </summary>
        private static bool bTrySkipToUnloading()
        {
            if (bHasAnyPendingUnloadingOperations)
            {
                s_eActiveState = State.Unloading;
                return true;
            }

            return false;
        }

        private static bool bTrySkipToLoading()
        {
            if (s_queuePendingLoadingScenes.Count > 0)
            {
                s_eActiveState = State.Loading;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs one pass per frame, forever. A goto case runs another state's code within the same
        /// pass, so a request that arrives during Finished is handled without returning to Idle or
        /// releasing the physics blocker.
        /// </summary>
        private static IEnumerator coroLateUpdate()
        {
            while (true)
            {
                if (s_bSceneLoadingPaused)
                {
                    // While paused, each pass waits one extra frame and then still runs the
                    // switch; the hold on activation itself happens in the load completion
                    // callback.
                    yield return null;
                }

                switch (s_eActiveState)
                {
                    case State.Idle: // If we're currently not loading or unloading anything
                        if (bIsLoadingOrUnloading) // Check if we just started the process to load or unload something
                        {
                            // If there are any pending unloading scenes always start with unloading first.
                            if (bHasAnyPendingUnloadingOperations)
                            {
                                s_eActiveState = State.Unloading;
                            }
                            // Otherwise start with loading new scenes.
                            else
                            {
                                s_eActiveState = State.Loading;
                            }

                            // Paired with RemovePhysicsBlocker at the end of Finished. Idle is
                            // entered once per batch, so there is one add per batch.
                            UnityHelper.AddPhysicsBlocker();
                        }
                        break;
                    case State.Unloading:
                        // Starts every queued unload in the same frame; the state stays Unloading
                        // on later frames until each completion callback has fired.
                        ProcessPendingUnloadingOperations();
                        if (!bHasAnyActiveSceneOperations)
                        {
                            // Wait a bit to make sure pending async operation have actually finished, some otherwise leak.
                            if (Time.timeScale > 0)
                            {
                                // FixedUpdate does not run while Time.timeScale is 0, and waiting
                                // for it then would stall the coroutine, so these extra frames are
                                // skipped in that case.
                                yield return new WaitForEndOfFrame();
                                yield return new WaitForFixedUpdate();
                                yield return null;
                            }

                            if (bPerformingMajorSceneLoading)
                            {
                                Debug.Log("Performing major scene unloading operation!");
                                // Raised only for major operations such as ReturnToHub and
                                // BackToMainMenu, and before unused assets are released.
                                OnSceneLoadingClearPoolEvent?.Invoke();
                            }

                            // Releases whatever the unloaded scenes left unreferenced before any
                            // new scene begins loading.
                            yield return Resources.UnloadUnusedAssets();
                            GC.Collect();
                            yield return null;

                            // Loading is entered even when nothing is queued to load; it then
                            // passes straight to Finished.
                            s_eActiveState = State.Loading;
                        }

                        break;
                    case State.Loading:
                        // Requests that arrive while in this state are started on the next frame's
                        // pass.
                        ProcessPendingLoadingOperations();
                        // Check if all pending loading operations are done, all loaded scenes are activated and no scenes are still scheduled for activation.
                        if (!bHasAnyActiveSceneOperations && s_liInactiveLoadedScenes.Count == 0 && s_liActivatingLoadedScenes.Count == 0)
                        {
                            // Check if something else wants to unload things first, because then we need to be in the Unloading state, otherwise we start working on possible pending loading operations.
                            if (bTrySkipToUnloading())
                            {
                                // Unloads that arrived during loading run before the batch can
                                // finish; once they complete, Unloading moves back to Loading.
                                goto case State.Unloading;
                            }

                            s_eActiveState = State.Finished;
                        }

                        break;
                    case State.Finished:
                        bPerformingMajorSceneLoading = false;
                        if (bAutoMemorySnapShotEnabled)
                        {
                            CaptureFlags _snapShotFlags = CaptureFlags.ManagedObjects | CaptureFlags.NativeObjects | CaptureFlags.NativeAllocations | CaptureFlags.NativeAllocationSites |
                                                        CaptureFlags.NativeStackTraces;
                            // Random.Range with int bounds excludes the upper bound, so names run
                            // from Snapshot0.snap to Snapshot9999.snap in the persistent data
                            // path.
                            string _snapshotName = "Snapshot" + UnityEngine.Random.Range(0, 10000) + ".snap";

                            MemoryProfiler.TakeSnapshot(Path.Combine(Application.persistentDataPath, _snapshotName), OnMemorySnapshotCreated, _snapShotFlags);
                        }

                        if (s_eAssetReleaseMode != AssetReleaseMode.DontRelease)
                        {
                            if (s_eAssetReleaseMode == AssetReleaseMode.ReleaseAfterDelay)
                            {
                                if (s_eAssetReleaseDelay == AssetReleaseDelay.Frames)
                                {
                                    int iWaitedFrames = 0;
                                    // Waits up to s_iResourceReleaseFrameDelay frames (5) and
                                    // checks for new work after each one.
                                    while (iWaitedFrames < s_iResourceReleaseFrameDelay)
                                    {
                                        yield return null;
                                        iWaitedFrames++;
                                        // Skip to another state if additional load/unload operations have been started already.
                                        if (bTrySkipToUnloading())
                                        {
                                            goto case State.Unloading;
                                        }

                                        if (bTrySkipToLoading())
                                        {
                                            goto case State.Loading;
                                        }
                                    }
                                }
                                else
                                {
                                    float fTime = 0f;
                                    // Accumulates unscaledDeltaTime, so the delay ignores
                                    // Time.timeScale; with the 1 second default at 60 fps that is
                                    // about 60 frames. If new requests arrive during the wait, the
                                    // wait is abandoned and the coroutine jumps to their state.
                                    while (fTime < s_fResourceReleaseDelay)
                                    {
                                        // Skip to another state if additional load/unload operations have been started already.
                                        if (bTrySkipToUnloading())
                                        {
                                            goto case State.Unloading;
                                        }

                                        if (bTrySkipToLoading())
                                        {
                                            goto case State.Loading;
                                        }

                                        fTime += Time.unscaledDeltaTime;

                                        yield return null;
                                    }
                                }
                            }

                            // ReleaseWithoutDelay reaches this line directly. When new work cuts a
                            // delay short, the release here is skipped and happens in a later
                            // Finished pass instead.
                            yield return Resources.UnloadUnusedAssets();
                            GC.Collect();
                            yield return null;
                        }

                        // Skip to another state if additional load/unload operations have been started already.
                        if (bTrySkipToUnloading())
                        {
                            goto case State.Unloading;
                        }

                        if (bTrySkipToLoading())
                        {
                            goto case State.Loading;
                        }

                        // Cleared before the callbacks run, so a callback that queues new work
                        // raises the flag again and starts a fresh batch from Idle.
                        bIsLoadingOrUnloading = false;
                        s_eActiveState = State.Idle;

                        // The event is copied and cleared before the copy is invoked, so callbacks
                        // registered by these listeners belong to the next batch.
                        SceneOperationFinishedEvent onSceneOperationsFinished = OnSceneOperationsFinished;
                        OnSceneOperationsFinished = null;
                        onSceneOperationsFinished?.Invoke();

                        UnityHelper.RemovePhysicsBlocker();
                        break;
                }

                yield return null;
            }

            // ReSharper disable once IteratorNeverReturns
        }

        private static void OnMemorySnapshotCreated(string _snapshotPath, bool _bSuccess)
        {
            Debug.Log($"Took Snapshot {_snapshotPath}, arg 2 {_bSuccess}");
        }

        /// <summary>
        /// Addressable unloads are started before plain scene unloads, all in the same call.
        /// </summary>
        private static void ProcessPendingUnloadingOperations()
        {
            ProcessPendingAddressableUnloadingOperations();
            ProcessPendingNonAddressableUnloadingOperations();
        }

        /// <summary>
        /// Empties the queue completely. A reference is unloaded only if it is currently active and
        /// not already mid-operation. Removing it from s_dictActiveLoadedScenes first makes
        /// bIsSceneLoaded return false as soon as the unload starts. Registered unload listeners
        /// for the scene run before UnloadSceneAsync, and their entry is then dropped.
        /// </summary>
        private static void ProcessPendingAddressableUnloadingOperations()
        {
            while (s_queuePendingUnloadingScenes.Count > 0)
            {
                AssetReferenceSceneAsset sceneRef = s_queuePendingUnloadingScenes.Dequeue();
                // If we are not already unloading this scene or already unloaded it somehow.
                if (s_dictActiveLoadedScenes.Remove(sceneRef, out SceneInstance _sceneInstance) && s_hashScenesCurrentlyLoadingOrUnloading.Add(sceneRef))
                {
                    if (s_dictSceneUnloadCallbacks.TryGetValue(_sceneInstance.Scene, out Action _unloadedCallback))
                    {
                        _unloadedCallback?.Invoke();
                        _unloadedCallback = null;
                        s_dictSceneUnloadCallbacks.Remove(_sceneInstance.Scene);
                    }

                    Addressables.UnloadSceneAsync(_sceneInstance).Completed += (_asyncOperationHandle) =>
                    {
                        s_hashScenesCurrentlyLoadingOrUnloading.Remove(sceneRef);

                        // On failure the scene is still forgotten, because it has already left
                        // both the active dictionary and the in-flight set.
                        if (_asyncOperationHandle.Status != AsyncOperationStatus.Succeeded)
                        {
                            Debug.LogError($"SceneManager failed to unload Scene {sceneRef.AssetGUID}!");
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Skips scenes that are no longer loaded or are already unloading; the in-flight set keeps
        /// Unloading waiting until each completion fires. Scene unload listeners are not invoked on
        /// this path.
        /// </summary>
        private static void ProcessPendingNonAddressableUnloadingOperations()
        {
            while (s_queuePendingUnloadingNonAddressableScenes.Count > 0)
            {
                Scene sceneRef = s_queuePendingUnloadingNonAddressableScenes.Dequeue();
                // If we are not already unloading this scene or already unloaded it somehow.
                if (sceneRef.isLoaded && s_hashNonAddressableScenesCurrentlyUnloading.Add(sceneRef))
                {
                    SceneManager.UnloadSceneAsync(sceneRef, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects).completed += (_asyncOperation) =>
                    {
                        s_hashNonAddressableScenesCurrentlyUnloading.Remove(sceneRef);
                    };
                }
            }
        }

        /// <summary>
        /// Scenes that are already active or mid-operation are skipped, so duplicate entries in the
        /// queue are dropped here.
        /// </summary>
        private static void ProcessPendingLoadingOperations()
        {
            while (s_queuePendingLoadingScenes.Count > 0)
            {
                AssetReferenceSceneAsset _scene = s_queuePendingLoadingScenes.Dequeue();
                // If we don't already have a loaded scene ref and have not already started loading this scene.
                if (!s_dictActiveLoadedScenes.ContainsKey(_scene) && s_hashScenesCurrentlyLoadingOrUnloading.Add(_scene))
                {
                    // Loads additively with activateOnLoad false and priority 100, so every scene,
                    // paused or not, is activated explicitly through ActivateLoadedScene or
                    // parked.
                    Addressables.LoadSceneAsync(_scene, LoadSceneMode.Additive, false, 100).Completed += (_asyncOperationHandle) =>
                    {
                        s_hashScenesCurrentlyLoadingOrUnloading.Remove(_scene);

                        if (_asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
                        {
                            // The pause flag is read when the load completes, not when the load
                            // was requested.
                            if (s_bSceneLoadingPaused)
                            {
                                s_liInactiveLoadedScenes.Add((_asyncOperationHandle.Result, _scene));
                            }
                            else
                            {
                                ActivateLoadedScene(_asyncOperationHandle.Result, _scene);
                            }
                        }
                        else
                        {
                            // A failed load leaves no trace in the bookkeeping, so the batch still
                            // finishes and its callbacks still fire.
                            Debug.LogError($"SceneManager failed to load Scene {_scene.AssetGUID}!");
                        }
                    };
                }
            }
        }

        /// <summary>
        /// The reference becomes visible to bIsSceneLoaded and UnloadAllScenes only once activation
        /// completes; until then, Loading keeps waiting on s_liActivatingLoadedScenes.
        /// </summary>
        private static void ActivateLoadedScene(SceneInstance _sceneInstance, AssetReferenceSceneAsset _scene)
        {
            AsyncOperation _asyncOperation = _sceneInstance.ActivateAsync();
            s_liActivatingLoadedScenes.Add(_asyncOperation);
            _asyncOperation.completed += (_asyncOp) =>
            {
                s_liActivatingLoadedScenes.Remove(_asyncOp);
                s_dictActiveLoadedScenes[_scene] = _sceneInstance;
            };
        }

        public static void PauseSceneLoading()
        {
            SetSceneLoadingPausedState(true);
        }

        public static void UnpauseSceneLoading()
        {
            SetSceneLoadingPausedState(false);
        }

        /// <summary>
        /// A call with the current value is ignored. Unpausing activates the parked scenes in the
        /// order their loads completed, then empties the list. Pausing does not affect activations
        /// that have already started.
        /// </summary>
        private static void SetSceneLoadingPausedState(bool _bPaused)
        {
            if (s_bSceneLoadingPaused == _bPaused)
            {
                return;
            }

            s_bSceneLoadingPaused = _bPaused;

            if (!s_bSceneLoadingPaused)
            {
                foreach ((SceneInstance, AssetReferenceSceneAsset) _inactiveSceneLoadPair in s_liInactiveLoadedScenes)
                {
                    ActivateLoadedScene(_inactiveSceneLoadPair.Item1, _inactiveSceneLoadPair.Item2);
                }

                s_liInactiveLoadedScenes.Clear();
            }
        }

        /// <summary>
        /// Only activated addressable scenes are found; references that are still loading or parked
        /// return false.
        /// </summary>
        public static bool bTryGetLoadedSceneInstance(AssetReferenceSceneAsset _scene, out SceneInstance o_sceneInstance)
        {
            return s_dictActiveLoadedScenes.TryGetValue(_scene, out o_sceneInstance);
        }

        public static bool bIsSceneLoaded(AssetReferenceSceneAsset _scene)
        {
            return s_dictActiveLoadedScenes.ContainsKey(_scene);
        }

        public static void LoadScene(AssetReferenceSceneAsset _scene, SceneOperationFinishedEvent _callback = null)
        {
            OnSingleSceneOperationRequested(_scene, s_queuePendingLoadingScenes, _callback);
        }

        public static void LoadScenes(IList<AssetReferenceSceneAsset> _liScenes, SceneOperationFinishedEvent _callback = null)
        {
            OnSceneCollectionOperationRequested(_liScenes, s_queuePendingLoadingScenes, _callback);
        }

        /// <summary>
        /// The callback is registered even if no scene in the list qualifies, in which case it
        /// fires at the end of whichever batch finishes next.
        /// </summary>
        public static void UnloadNonAddressableScenes(IList<Scene> _sceneList, SceneOperationFinishedEvent _callback = null)
        {
            if (_callback != null)
            {
                OnSceneOperationsFinished += _callback;
            }

            for (int i = 0; i < _sceneList.Count; i++)
            {
                TryAddNonAddressableSceneUnloadOperation(_sceneList[i]);
            }
        }
        
        /// <summary>
        /// Unlike the list variant, a scene that is not loaded returns before the callback is
        /// registered.
        /// </summary>
        public static void UnloadNonAddressableScene(Scene _scene, SceneOperationFinishedEvent _callback = null)
        {
            if (!_scene.isLoaded)
            {
                return;
            }
            
            if (_callback != null)
            {
                OnSceneOperationsFinished += _callback;
            }

            TryAddNonAddressableSceneUnloadOperation(_scene);
        }

        public static void UnloadScene(AssetReferenceSceneAsset _scene, SceneOperationFinishedEvent _callback = null)
        {
            OnSingleSceneOperationRequested(_scene, s_queuePendingUnloadingScenes, _callback);
        }

        public static void UnloadScenes(IList<AssetReferenceSceneAsset> _liScenes, SceneOperationFinishedEvent _callback = null)
        {
            OnSceneCollectionOperationRequested(_liScenes, s_queuePendingUnloadingScenes, _callback);
        }

        /// <summary>
        /// A null or invalid reference is rejected before the callback is attached. A valid
        /// reference that TryAddSceneOperation then refuses still leaves the callback attached to
        /// the current batch.
        /// </summary>
        private static void OnSingleSceneOperationRequested(AssetReferenceSceneAsset _scene, Queue<AssetReferenceSceneAsset> _addToQueue, SceneOperationFinishedEvent _callback = null)
        {
            if (_scene == null || !_scene.RuntimeKeyIsValid())
            {
                return;
            }

            if (_callback != null)
            {
                OnSceneOperationsFinished += _callback;
            }

            TryAddSceneOperation(_scene, _addToQueue);
        }

        /// <summary>
        /// Each entry is checked on its own, so invalid ones are skipped. With an empty list, the
        /// callback waits for the next batch that finishes.
        /// </summary>
        private static void OnSceneCollectionOperationRequested(IList<AssetReferenceSceneAsset> _liScenes, Queue<AssetReferenceSceneAsset> _addToQueue, SceneOperationFinishedEvent _callback = null)
        {
            if (_callback != null)
            {
                OnSceneOperationsFinished += _callback;
            }

            for (int i = 0; i < _liScenes.Count; i++)
            {
                TryAddSceneOperation(_liScenes[i], _addToQueue);
            }
        }

        /// <summary>
        /// The shared entry point for addressable requests. It starts the coroutine on first use
        /// and raises bIsLoadingOrUnloading, which is what moves Idle into a batch. Duplicates
        /// already waiting in the queue are not filtered here; processing skips them later.
        /// </summary>
        private static void TryAddSceneOperation(AssetReferenceSceneAsset _scene, Queue<AssetReferenceSceneAsset> _addToQueue)
        {
            if (_scene == null || !_scene.RuntimeKeyIsValid() || s_hashScenesCurrentlyLoadingOrUnloading.Contains(_scene))
            {
                return;
            }

            // Start coroutine if not already running.
            TryStartUpdateCoroutine();

            // General indicator for loading or unloading operations.
            bIsLoadingOrUnloading = true;

            _addToQueue.Enqueue(_scene);
        }

        /// <summary>
        /// Does for plain Scene values what TryAddSceneOperation does for references, rejecting
        /// scenes that are not loaded or are already unloading.
        /// </summary>
        private static void TryAddNonAddressableSceneUnloadOperation(Scene _scene)
        {
            if (!_scene.isLoaded || s_hashNonAddressableScenesCurrentlyUnloading.Contains(_scene))
            {
                return;
            }

            // Start coroutine if not already running.
            TryStartUpdateCoroutine();

            // General indicator for loading or unloading operations.
            bIsLoadingOrUnloading = true;

            s_queuePendingUnloadingNonAddressableScenes.Enqueue(_scene);
        }

        /// <summary>
        /// Listeners are combined into one multicast delegate per scene, so a listener added twice
        /// runs twice.
        /// </summary>
        public static void AddSceneUnloadCallbackListener(Scene _scene, Action _listener)
        {
            if (_listener == null)
            {
                return;
            }

            if (s_dictSceneUnloadCallbacks.TryGetValue(_scene, out Action _unloadCallbacks))
            {
                s_dictSceneUnloadCallbacks[_scene] = _unloadCallbacks + _listener;
            }
            else
            {
                s_dictSceneUnloadCallbacks[_scene] = _listener;
            }
        }

        /// <summary>
        /// Removing the last listener leaves a null delegate under the key; the unload path invokes
        /// it with ?. so nothing runs.
        /// </summary>
        public static void RemoveSceneUnloadCallbackListener(Scene _scene, Action _listener)
        {
            if (_listener == null)
            {
                return;
            }

            if (s_dictSceneUnloadCallbacks.TryGetValue(_scene, out Action _unloadCallbacks))
            {
                s_dictSceneUnloadCallbacks[_scene] = _unloadCallbacks - _listener;
            }
        }
    }
}
