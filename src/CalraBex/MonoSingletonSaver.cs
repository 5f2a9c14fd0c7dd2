/*
 * Keeps a static registry of singleton components, with at most one live entry per concrete type,
 * and records whether each type carries ExecuteInEditMode. Outside play mode, UpdateInEditMode and
 * LateUpdateInEditMode forward Update and LateUpdate messages to the flagged entries. Sweep drops
 * entries whose component has been destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CalraBex
{
	public static class MonoSingletonSaver
	{
		public static bool Exists (Type type)
		{
			for (int i=0; i<_items.Count; i++) {
				if (_items[i].type != type)
					continue;
				// A matching entry whose component was destroyed does not count, so Save can add a
				// fresh entry next to the stale one.
				if (_items[i].behaviour != null)
					return true;
			}
			return false;
		}

		public static void Sweep ()
		{
			_items.RemoveAll (e => e.behaviour == null);
		}

		public static void Save (Component behaviour)
		{
			if (behaviour != null) {
				Type type = behaviour.GetType ();
				if (Exists (type))
					return;
				Item item = new Item ();
				item.type = type;
				item.attributes = type.GetCustomAttributes (true);
				item.executeInEditMode = false;
				item.behaviour = behaviour;
				if (item.attributes != null) {
					for (int k=0,len=item.attributes.Length; k<len; k++) {
						object obj = item.attributes[k];
						if (obj is ExecuteInEditMode) {
							item.executeInEditMode = true;
							break;
						}
					}
				}
				_items.Add (item);
			}
		}

		public static bool Remove (Component behaviour)
		{
			for (int i=0; i<_items.Count; i++) {
				if (_items[i].behaviour == behaviour) {
					_items.RemoveAt (i);
					return true;
				}
			}
			return false;
		}

		public static void UpdateInEditMode ()
		{
			if (Application.isPlaying)
				return;
			// The count is read once, so the messaged components must not add or remove entries
			// while the loop runs.
			for (int i=0,len=_items.Count; i<len; i++) {
				Item item = _items[i];
				if (item.executeInEditMode && item.behaviour != null) {
					// DontRequireReceiver lets a component with no Update method be passed over
					// without an error.
					item.behaviour.SendMessage ("Update", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		public static void LateUpdateInEditMode ()
		{
			if (Application.isPlaying)
				return;
			for (int i=0,len=_items.Count; i<len; i++) {
				Item item = _items[i];
				if (item.executeInEditMode && item.behaviour != null) {
					item.behaviour.SendMessage ("LateUpdate", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		//-------------------------------------------------------------------------
		struct Item
		{
			public Type 		type;
			public Component	behaviour;
			public object[]		attributes;
			public bool			executeInEditMode;
		}
		static List<Item>		_items = new List<Item>();
	}
}
