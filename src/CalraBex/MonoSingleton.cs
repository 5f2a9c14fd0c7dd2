/*
 * Gives each component type T one shared instance. The accessor finds or creates it lazily, names
 * it, parents it under Root.node and registers it with MonoSingletonSaver. Awake and OnDestroy
 * keep the static reference in step with the scene. Subclasses hook in through OnInitialize,
 * OnUninitialize and OnAppQuit.
 */
using UnityEngine;
using System.Collections.Generic;

using Common;

namespace CalraBex
{	
	public class MonoSingleton <T> : MonoBehaviour where T : Component
	{	
		static T		_sharedInstance = null;
		static bool		_hasQuit = false;
	
		public static bool		valid{ get{ return _sharedInstance != null;}}

		public static T sharedInstance{ get{

				// The cast to object tests the raw reference, while Unity's overloaded == also
				// reports a destroyed object as null, so a destroyed instance is looked up again.
				if((object)_sharedInstance == null||_sharedInstance == null){//编辑器自动销毁兼容
					// 因为要兼容自动销毁问题，如果程序刚退出则不创建实例。
					if(_hasQuit == false || Application.isPlaying == false){
						string typeName = typeof(T).Name;
						ULogFile.sharedInstance.Log("Initialize MonoSingleton {0}...",typeName);
						_sharedInstance = (T)FindObjectOfType(typeof(T));
						if(_sharedInstance ==null){
							ULogFile.sharedInstance.Log("new MonoSingleton: {0}",typeName);
							GameObject go = new GameObject(typeName); 
							_sharedInstance = go.AddComponent<T>();
						}
						_sharedInstance.name = "["+typeName+"]";
						_sharedInstance.transform.parent = Root.node.transform;
						MonoSingletonSaver.Save(_sharedInstance);
					}
				}
				return _sharedInstance;
		}}

		public static T Create()
		{
			return sharedInstance;
		}

		public static void Destroy()
		{
			if(_sharedInstance != null){
				MonoSingletonSaver.Remove(_sharedInstance);
				Object.Destroy(_sharedInstance.gameObject);
			}
			_sharedInstance = null;
		}

		protected void Awake()
		{
			if(_sharedInstance != null && _sharedInstance.gameObject != base.gameObject) {
				// 如果被检测到在场景上有重复的Clone，则删除它（Singleton特征）
				Object.Destroy(base.gameObject);
			} 
			else if(_sharedInstance == null) {
				// 第一次得到的Clone对象为这个Singleton实例
				_sharedInstance = this.GetComponent<T>();
			}
			// Runs even on a duplicate that was just scheduled for destruction, because
			// Object.Destroy only takes effect later in the frame.
			OnInitialize ();
		}

		protected virtual void OnInitialize()
		{
		}

		protected virtual void OnUninitialize()
		{
		}

		protected virtual void OnAppQuit()
		{

		}

		protected void OnApplicationQuit()
		{
			// Once play stops this stays true, so the accessor does not create a new instance
			// during teardown.
			_hasQuit = true;
			OnAppQuit ();
		}

		protected void OnDestroy()
		{
			ULogFile.sharedInstance.Log("MonoSingleton<{0}>.OnDestroy()",typeof(T).Name);
			OnUninitialize ();
			if(_sharedInstance != null && _sharedInstance.gameObject == base.gameObject) {
				// 当所属物体被删除时，清除单例引用
				_sharedInstance = null;
				
			}
		}
	}

}
