using LB_Utility.Unity;



namespace ELLEDEX.SceneManagement
{


	/// <summary>
	/// Initializes the platform scene in order; UnitySceneManager waits for it.
	/// </summary>
	public class PlatformSceneInitializer : OrderedInitializer<PlatformSceneInitializer>
	{
	}
}
