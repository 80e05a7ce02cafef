using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Reuses spawned copies of prefabs. The pools are static, so Spawn and Recycle also work in a
	/// scene where InitStartupPools never ran; the component only gives recycled objects a parent
	/// that goes away with its scene.
	/// </summary>
	public class ObjectPool : MonoBehaviour
	{
		static ObjectPool instance;

		static Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();
		static Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Nothing is created ahead of time; Awake already made this component the parent for
		/// recycled objects.
		/// </summary>
		public void InitStartupPools()
		{
		}

		/// <summary>
		/// Returns an active, unparented copy of the prefab, reusing a recycled one when there is
		/// one. Copies destroyed while pooled (with their scene) are skipped.
		/// </summary>
		public static GameObject Spawn(GameObject prefab)
		{
			GameObject obj = null;
			List<GameObject> list;
			if (pooledObjects.TryGetValue(prefab, out list))
			{
				while (obj == null && list.Count > 0)
				{
					obj = list[list.Count - 1];
					list.RemoveAt(list.Count - 1);
				}
			}

			if (obj == null)
			{
				obj = Instantiate(prefab);
			}

			obj.transform.SetParent(null);
			obj.SetActive(true);
			spawnedObjects[obj] = prefab;
			return obj;
		}

		/// <summary>
		/// Deactivates a spawned object and keeps it for the next Spawn of its prefab. An active
		/// object that did not come from Spawn (made by Instantiate) has no pool and is destroyed;
		/// an object already recycled is left as it is.
		/// </summary>
		public static void Recycle(GameObject obj)
		{
			if (obj == null)
			{
				return;
			}

			GameObject prefab;
			if (!spawnedObjects.TryGetValue(obj, out prefab))
			{
				if (obj.activeSelf)
				{
					Destroy(obj);
				}
				return;
			}

			spawnedObjects.Remove(obj);
			if (!pooledObjects.ContainsKey(prefab))
			{
				pooledObjects.Add(prefab, new List<GameObject>());
			}
			pooledObjects[prefab].Add(obj);

			obj.SetActive(false);
			obj.transform.SetParent(instance != null ? instance.transform : null);
		}
	}
}
