/*
 * Asset, creatable from Unity's Create menu, that holds one inspector-set scene reference and
 * exposes it read-only.
 */
using UnityEngine;


namespace ELLEDEX.SceneManagement
{


	[CreateAssetMenu]
	public class PlatformSceneContainer : ScriptableObject
	{

		#region fields

		[SerializeField]
		private AssetReferenceSceneAsset m_platformScene;

		#endregion



		#region properties

		public AssetReferenceSceneAsset PlatformScene
		{
			get { return m_platformScene; }
		}

		#endregion
	}
}
