namespace LB_Utility.Unity
{


	/// <summary>
	/// Initializes the managers of the persistent managers scene in order.
	/// </summary>
	public class PersistentManagersInitializer : OrderedInitializer<PersistentManagersInitializer>
	{
	}
}
