/*
 * Exposes Unity's Awake and OnDestroy, also in edit mode, as assignable callbacks, and swallows
 * any exception a callback throws.
 */
using UnityEngine;

namespace CalraBex
{
	[ExecuteInEditMode]
	public class MonoBehaviourTracker : MonoBehaviour
	{
		public System.Action		onAwake;
		public System.Action		onDestroy;

		void Awake()
		{
			if (onAwake != null) {
				try {
					onAwake();
				} catch {
				}
			}
		}

		void OnDestroy()
		{
			if (onDestroy != null) {
				try {
					onDestroy();
				} catch {
				}
			}
		}
	}
}
