using LB_Utility.Singletons;



namespace LB_Utility.Unity
{


	/// <summary>
	/// Runs the coroutines of static code.
	/// </summary>
	public class Coroutiner : MonoBehaviourSingleton<Coroutiner>
	{
	}
}
