namespace ELLEDEX.SceneManagement
{
	/// <summary>
	/// Base interface for instantiators that depend on scenes and need to do stuff when scenes are (un)loaded
	/// </summary>
	public interface ISceneDependantBehaviour
	{
		#region properties

		/// <summary>
		/// Static, shared by all implementers; either event may be null when nothing subscribes.
		/// </summary>
		public static System.Action<ISceneDependantBehaviour> s_registerSceneDependantObjectEvent { get; set; }

		public static System.Action<ISceneDependantBehaviour> s_unregisterSceneDependantObjectEvent { get; set; }

		#endregion



		#region methods

		void OnDependantSceneLoaded();

		void OnDependantSceneUnloaded();

		/// <summary>
		/// Called once the behaviour has been taken in via the register event.
		/// </summary>
		void OnSceneDependantBehaviourRegistered();

		#endregion
	}
}
