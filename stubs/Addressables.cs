// Stand-in of Unity's Addressables and ResourceManagement packages, not the packages themselves:
// an addressable scene is one that the host (UnityHost.cs) registered under its GUID.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityStandIn;



namespace UnityEngine.AddressableAssets
{


	public class AssetReference
	{

		#region fields

		[SerializeField]
		private string m_strAssetGUID;

		#endregion



		#region properties

		public string AssetGUID
		{
			get { return m_strAssetGUID; }
		}

		#endregion



		#region methods

		public AssetReference(string _strGuid)
		{
			m_strAssetGUID = _strGuid;
		}


		public bool RuntimeKeyIsValid()
		{
			return Guid.TryParse(m_strAssetGUID, out Guid _guid);
		}


		public virtual bool ValidateAsset(Object _obj)
		{
			return true;
		}


		public virtual bool ValidateAsset(string _strPath)
		{
			return true;
		}

		#endregion
	}



	public static class Addressables
	{

		#region methods

		/// <summary>
		/// Completes next frame: Failed for a key that the host did not register, else with the
		/// scene built but not loaded until ActivateAsync. The project always loads additively and
		/// activates itself, so the mode, activateOnLoad and the priority change nothing here.
		/// </summary>
		public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object _key, LoadSceneMode _eLoadMode = LoadSceneMode.Single, bool _bActivateOnLoad = true, int _iPriority = 100)
		{
			string _strGuid = (_key as AssetReference)?.AssetGUID ?? _key as string ?? "";
			AsyncOperationHandle<SceneInstance> _handle = new AsyncOperationHandle<SceneInstance>();
			UnityHost.RunNextFrame(() =>
			{
				if (UnityHost.s_dictAddressableScenes.TryGetValue(_strGuid, out (string, Action) _registeredScene))
				{
					SceneData _scene = UnityHost.CreateScene(_registeredScene.Item1, _registeredScene.Item2);
					_handle.Complete(AsyncOperationStatus.Succeeded, new SceneInstance(new Scene(_scene)));
				}
				else
				{
					_handle.Complete(AsyncOperationStatus.Failed, default);
				}
			});
			return _handle;
		}


		public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance _sceneInstance)
		{
			AsyncOperationHandle<SceneInstance> _handle = new AsyncOperationHandle<SceneInstance>();
			UnityHost.RunNextFrame(() =>
			{
				_sceneInstance.Scene.m_data.Unload();
				_handle.Complete(AsyncOperationStatus.Succeeded, _sceneInstance);
			});
			return _handle;
		}

		#endregion
	}
}



namespace UnityEngine.ResourceManagement.AsyncOperations
{


	public enum AsyncOperationStatus
	{
		None,
		Succeeded,
		Failed
	}



	public class AsyncOperationHandle<TObject>
	{

		#region fields

		private Action<AsyncOperationHandle<TObject>> m_completed = null;

		#endregion



		#region properties

		public AsyncOperationStatus Status { get; private set; } = AsyncOperationStatus.None;

		public TObject Result { get; private set; }

		/// <summary>
		/// A callback added once the operation has finished runs at once.
		/// </summary>
		public event Action<AsyncOperationHandle<TObject>> Completed
		{
			add
			{
				if (Status != AsyncOperationStatus.None)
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

		internal void Complete(AsyncOperationStatus _eStatus, TObject _result)
		{
			Status = _eStatus;
			Result = _result;
			Action<AsyncOperationHandle<TObject>> _completed = m_completed;
			m_completed = null;
			_completed?.Invoke(this);
		}

		#endregion
	}
}



namespace UnityEngine.ResourceManagement.ResourceProviders
{


	public struct SceneInstance
	{

		#region properties

		public Scene Scene { get; }

		#endregion



		#region methods

		internal SceneInstance(Scene _scene)
		{
			Scene = _scene;
		}


		/// <summary>
		/// Next frame the scene is loaded and its components get Awake; then the callbacks run.
		/// </summary>
		public AsyncOperation ActivateAsync()
		{
			return UnityHost.RunNextFrame(Scene.m_data.Activate);
		}

		#endregion
	}
}
