/*
 * On awake it starts a load for each inspector-assigned scene in array order, with no completion
 * callback. An empty array loads nothing.
 */
using UnityEngine;



namespace ELLEDEX.SceneManagement
{


	public class LoadScenesOnAwake : MonoBehaviour
	{

		#region fields

		[SerializeField]
		private AssetReferenceSceneAsset[] m_arLoadSceneReferences;

		#endregion



		#region methods

		private void Awake()
		{
			LoadScenes();
		}


		private void LoadScenes()
		{
			// Load scenes
			for (int i = 0; i < m_arLoadSceneReferences.Length; ++i)
			{
				LoadRegularScene(m_arLoadSceneReferences[i]);
			}
		}


		private void LoadRegularScene(AssetReferenceSceneAsset _scene)
		{
			UnitySceneManager.LoadScene(_scene, null);
		}

		#endregion
	}
}
