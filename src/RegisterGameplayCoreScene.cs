/*
 * In the ordered awake phase it registers its own scene as the gameplay core scene. Both phases
 * signal completion at once through the callback, if one is given.
 */
using LB_Utility.Unity;


namespace ELLEDEX.SceneManagement
{


	public class RegisterGameplayCoreScene : UnityEngine.MonoBehaviour, IOrderedInitializable
	{

		#region methods

		public void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback)
		{
			UnitySceneManager.RegisterGameplayCoreScene(gameObject.scene);
			_finishedCallback?.Invoke();
		}


		public void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback)
		{
			_finishedCallback?.Invoke();
		}

		#endregion
	}
}
