using UnityEngine;
using UnityEngine.SceneManagement;



namespace ELLEDEX.SceneManagement
{


	/// <summary>
	/// Holds a scene asset together with its name as set in the inspector
	/// </summary>
	[System.Serializable]
	public class SceneObject
	{

		#region fields

		/// <summary>
		/// Kept as a plain Object so the inspector can take a scene asset directly.
		/// </summary>
		[SerializeField]
		private Object m_sceneObject;

		[SerializeField]
		private string m_strSceneName = "";

		#endregion



		#region properties

		/// <summary>
		/// Returns the scene asset object.
		/// </summary>
		public Object SceneAsset
		{
			get { return m_sceneObject; }
		}


		/// <summary>
		/// Returns scene name accessed in the inspector.
		/// </summary>
		public string strSceneName
		{
			get { return m_strSceneName; }
		}

		#endregion

		// implicit cast from SceneObject to string
		public static implicit operator string(SceneObject _sceneObject) => _sceneObject.strSceneName;




		#region methods

		/// Default constructor.
		public SceneObject()
		{

		}


		/// Takes an Object and stores it along with its string representation as the scene name.
		public SceneObject(Object _sceneObject)
		{
			m_sceneObject = _sceneObject;
			// The name comes from the object's ToString, so it follows whatever text that returns;
			// a null object throws here.
			m_strSceneName = _sceneObject.ToString();
		}


		#endregion
	}
}
