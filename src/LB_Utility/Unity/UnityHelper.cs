using System;
using UnityEngine;



namespace LB_Utility.Unity
{


	public static class UnityHelper
	{

		#region fields

		private static int s_iPhysicsBlockers = 0;

		#endregion



		#region methods

		/// <summary>
		/// Physics simulation is off while one or more blockers are held.
		/// </summary>
		public static void AddPhysicsBlocker()
		{
			s_iPhysicsBlockers++;
			Physics.autoSimulation = false;
		}


		public static void RemovePhysicsBlocker()
		{
			s_iPhysicsBlockers = Math.Max(0, s_iPhysicsBlockers - 1);
			Physics.autoSimulation = s_iPhysicsBlockers == 0;
		}

		#endregion
	}
}
