using System;
using UnityEngine;



namespace LB_Utility.Unity
{


	/// <summary>
	/// On Awake calls OrderedAwake on each of its initializables in array order, then OrderedStart
	/// the same way. The next one is called only once the one before has invoked its callback.
	/// </summary>
	public class OrderedInitializer : MonoBehaviour
	{

		public delegate void InitializationCallback();



		#region fields

		// Components implementing IOrderedInitializable, in the order the scene sets.
		[SerializeField]
		private MonoBehaviour[] m_arOrderedInitializables = new MonoBehaviour[0];

		private int m_iNextIndex = 0;
		private bool m_bStartPass = false;

		#endregion



		#region methods

		protected virtual void Awake()
		{
			InitializeNext();
		}


		private void InitializeNext()
		{
			if (m_iNextIndex == m_arOrderedInitializables.Length)
			{
				if (m_bStartPass)
				{
					OnInitialized();
					return;
				}

				// The awake pass is over; the start pass goes through the same array.
				m_bStartPass = true;
				m_iNextIndex = 0;
				InitializeNext();
				return;
			}

			IOrderedInitializable _initializable = (IOrderedInitializable)m_arOrderedInitializables[m_iNextIndex++];
			if (m_bStartPass)
			{
				_initializable.OrderedStart(InitializeNext);
			}
			else
			{
				_initializable.OrderedAwake(InitializeNext);
			}
		}


		protected virtual void OnInitialized()
		{

		}

		#endregion
	}



	/// <summary>
	/// An ordered initializer of which one instance at a time is known to the game.
	/// </summary>
	public abstract class OrderedInitializer<T> : OrderedInitializer where T : OrderedInitializer<T>
	{

		#region fields

		private static Action s_onInitialized = null;

		#endregion



		#region properties

		public static T Instance { get; private set; }

		/// <summary>
		/// True once the instance's ordered pass has ended, false again when it is destroyed.
		/// </summary>
		public static bool bInitialized { get; private set; }

		#endregion



		#region methods

		/// <summary>
		/// The listener is invoked once, when the next ordered pass ends.
		/// </summary>
		public static void AddInitializedListener(Action _listener)
		{
			s_onInitialized += _listener;
		}


		protected override void Awake()
		{
			Instance = (T)this;
			base.Awake();
		}


		protected override void OnInitialized()
		{
			bInitialized = true;

			Action _onInitialized = s_onInitialized;
			s_onInitialized = null;
			_onInitialized?.Invoke();
		}


		private void OnDestroy()
		{
			if (Instance == this)
			{
				bInitialized = false;
			}
		}

		#endregion
	}
}
