// Stand-in of the Unity engine, not Unity itself: the engine services that the project's code
// calls. Nothing is rendered or simulated; frames are run by UnityHost.RunFrame.
using System;
using System.IO;
using UnityStandIn;



namespace UnityEngine
{


	public static class Debug
	{

		#region methods

		public static void Log(object _message)
		{
			Console.WriteLine(_message);
		}


		public static void LogError(object _message)
		{
			Console.WriteLine("Error: " + _message);
		}

		#endregion
	}



	public static class Time
	{

		#region properties

		public static float timeScale { get; set; } = 1f;

		/// <summary>
		/// Every frame of the stand-in lasts a fixed 1/60 s.
		/// </summary>
		public static float unscaledDeltaTime
		{
			get { return 1f / 60f; }
		}

		#endregion
	}



	public static class Resources
	{

		#region methods

		/// <summary>
		/// There are no asset files here, so nothing is released; the operation ends next frame.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return UnityHost.RunNextFrame(() => { });
		}

		#endregion
	}



	public static class Application
	{

		#region properties

		/// <summary>
		/// A folder on this machine, made when first asked for.
		/// </summary>
		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-stand-in", "persistent")).FullName; }
		}

		#endregion
	}



	public static class Random
	{

		#region fields

		private static readonly System.Random s_random = new System.Random();

		#endregion



		#region methods

		/// <summary>
		/// From _iMin up to, but not including, _iMax.
		/// </summary>
		public static int Range(int _iMin, int _iMax)
		{
			return s_random.Next(_iMin, _iMax);
		}

		#endregion
	}



	public static class Physics
	{

		#region properties

		public static bool autoSimulation { get; set; } = true;

		#endregion
	}



	public class YieldInstruction
	{
	}



	/// <summary>
	/// A coroutine yielding it resumes on the next frame.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}



	/// <summary>
	/// A coroutine yielding it resumes on the next frame.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}



	/// <summary>
	/// A coroutine yielding it resumes once it is done.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{

		#region fields

		private Action<AsyncOperation> m_completed = null;

		#endregion



		#region properties

		public bool isDone { get; private set; }

		/// <summary>
		/// A callback added once the operation is done runs at once.
		/// </summary>
		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone)
				{
					value(this);
				}
				else
				{
					m_completed += value;
				}
			}
			remove { m_completed -= value; }
		}

		#endregion



		#region methods

		internal void Complete()
		{
			isDone = true;
			Action<AsyncOperation> _completed = m_completed;
			m_completed = null;
			_completed?.Invoke(this);
		}

		#endregion
	}
}
