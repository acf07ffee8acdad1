// Stand-in of Unity's memory profiler, not Unity itself: a snapshot is a text file listing the
// loaded scenes and their game objects, not Unity's binary capture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityStandIn;



namespace UnityEngine.Profiling.Memory.Experimental
{


	[Flags]
	public enum CaptureFlags : uint
	{
		ManagedObjects = 1,
		NativeObjects = 2,
		NativeAllocations = 4,
		NativeAllocationSites = 8,
		NativeStackTraces = 16
	}



	public static class MemoryProfiler
	{

		#region methods

		public static void TakeSnapshot(string _strPath, Action<string, bool> _finishCallback, CaptureFlags _eCaptureFlags)
		{
			List<string> _liLines = new List<string> { "Capture flags: " + _eCaptureFlags };
			foreach (Scene _scene in UnityHost.GetLoadedScenes())
			{
				_liLines.Add("Scene " + _scene.name + ": " + string.Join(", ", _scene.m_data.m_liGameObjects.Select(e => e.name)));
			}

			File.WriteAllLines(_strPath, _liLines);
			_finishCallback?.Invoke(_strPath, true);
		}

		#endregion
	}
}
