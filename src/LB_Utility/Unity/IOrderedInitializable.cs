namespace LB_Utility.Unity
{


	/// <summary>
	/// A component that an OrderedInitializer initializes in turn. Each call must invoke its
	/// callback, at once or later, or the initializer waits on it.
	/// </summary>
	public interface IOrderedInitializable
	{

		#region methods

		void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback);

		void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback);

		#endregion
	}
}
