using UnityEngine;



namespace LB_Utility.Singletons
{


	/// <summary>
	/// One component of type T for the game. Where none is set, Instance creates one on a new game
	/// object that is kept across scene loads.
	/// </summary>
	public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
	{

		#region fields

		private static T s_instance = null;

		#endregion



		#region properties

		public static T Instance
		{
			get
			{
				if (s_instance == null)
				{
					GameObject _gameObject = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(_gameObject);
					s_instance = _gameObject.AddComponent<T>();
				}

				return s_instance;
			}
		}

		#endregion



		#region methods

		/// <summary>
		/// Makes this component the instance, in the scene it stands in.
		/// </summary>
		protected void CreateInstance()
		{
			s_instance = (T)this;
		}

		#endregion
	}
}
