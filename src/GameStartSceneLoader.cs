/*
 * Boot sequence: it loads the persistent managers scene, then waits for those managers to finish
 * initializing. It then requests a solid loading-screen fade-in, loads the main menu and unloads
 * its own scene.
 */
using UnityEngine;



namespace ELLEDEX.SceneManagement
{


	public class GameStartSceneLoader : MonoBehaviour
	{

		#region fields

		[SerializeField]
		private AssetReferenceSceneAsset m_persistentManagersScene;

		[SerializeField]
		private AssetReferenceSceneAsset m_mainMenuScene;

		#endregion



		#region methods

		void Awake()
		{
			// The listener is added before the load starts, so it is already registered when
			// initialization completes.
			LB_Utility.Unity.OrderedInitializer<LB_Utility.Unity.PersistentManagersInitializer>.AddInitializedListener(OnPersistentManagersInitialized);

			UnitySceneManager.LoadScene(m_persistentManagersScene, null);
		}

		
		private void OnPersistentManagersInitialized()
		{
			LoadingScreenSystem.LoadingScreen.RequestFadeIn(LoadingScreenSystem.TransitionType.Solid, false, 0f);
			UnitySceneManager.LoadScene(m_mainMenuScene, null);

			UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(gameObject.scene);
		}
		
		#endregion
	}
}
