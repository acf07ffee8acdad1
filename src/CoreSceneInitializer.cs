using LB_Utility.Unity;



namespace ELLEDEX.SceneManagement
{


	/// <summary>
	/// Initializes the gameplay core scene in order.
	/// </summary>
	public class CoreSceneInitializer : OrderedInitializer<CoreSceneInitializer>
	{
	}
}
