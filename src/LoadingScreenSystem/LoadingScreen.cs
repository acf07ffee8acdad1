using System;
using System.Collections;
using LB_Utility.Singletons;
using UnityEngine;



namespace LoadingScreenSystem
{


	public enum TransitionType
	{
		Solid
	}



	/// <summary>
	/// The screen that covers scene changes. It keeps how far it covers the screen and logs once
	/// it covers it fully.
	/// </summary>
	public class LoadingScreen : MonoBehaviourSingleton<LoadingScreen>
	{

		#region fields

		private TransitionType m_eTransitionType = TransitionType.Solid;
		private bool m_bShowLoadingIndicator = false;
		// 0: the screen is clear, 1: fully covered.
		private float m_fCoverage = 0f;

		#endregion



		#region methods

		/// <summary>
		/// Fades in over _fDuration seconds of unscaled time; 0 covers the screen at once.
		/// </summary>
		public static void RequestFadeIn(TransitionType _eTransitionType, bool _bShowLoadingIndicator, float _fDuration)
		{
			Instance.m_eTransitionType = _eTransitionType;
			Instance.m_bShowLoadingIndicator = _bShowLoadingIndicator;
			Instance.StartCoroutine(Instance.coroFadeIn(_fDuration));
		}


		private IEnumerator coroFadeIn(float _fDuration)
		{
			if (_fDuration <= 0f)
			{
				m_fCoverage = 1f;
			}

			while (m_fCoverage < 1f)
			{
				yield return null;
				m_fCoverage = Math.Min(1f, m_fCoverage + Time.unscaledDeltaTime / _fDuration);
			}

			Debug.Log($"Loading screen covers the screen ({m_eTransitionType} transition, loading indicator {(m_bShowLoadingIndicator ? "shown" : "hidden")}).");
		}

		#endregion
	}
}
