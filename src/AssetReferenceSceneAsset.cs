/*
 * Addressable reference to a scene asset whose identity is its asset GUID. Equality and hashing
 * both use the GUID, and a scene name serialized by the editor is exposed read-only.
 */
namespace ELLEDEX.SceneManagement
{


	[System.Serializable]
	public class AssetReferenceSceneAsset : UnityEngine.AddressableAssets.AssetReference, System.IEquatable<AssetReferenceSceneAsset>
	{

		#region fields

		// For Editor
		[UnityEngine.SerializeField]
		private string m_strSceneName;

		#endregion



		#region properties

		public string strSceneName
		{
			get { return m_strSceneName; }
		}

		#endregion



		#region methods

		public AssetReferenceSceneAsset(string guid) : base(guid)
		{

		}


		public override bool ValidateAsset(UnityEngine.Object obj)
		{
			return false;
		}

		public override bool ValidateAsset(string path)
		{
			return false;
		}


		/// <summary>
		/// Without a GUID the hash falls back to the base implementation. Otherwise references with
		/// the same GUID hash alike, which matches Equals.
		/// </summary>
		public override int GetHashCode()
		{
			if (AssetGUID == null)
			{
				return base.GetHashCode();
			}

			return AssetGUID.GetHashCode();
		}


		public bool Equals(AssetReferenceSceneAsset _other)
		{
			// The cast to object keeps the null check off any overloaded == operator. A null
			// argument is never equal.
			if ((object)_other == null)
			{
				return false;
			}

			return AssetGUID == _other.AssetGUID;
		}

		#endregion
	}
}
