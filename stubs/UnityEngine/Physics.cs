// Stand-in for UnityEngine's physics: colliders, rigidbodies (state only: projectiles move themselves) and ray casts
// against box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger;
	}

	/// <summary>A box of the given size around center, in the collider transform's space.</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public Vector3 velocity;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public static class Physics
	{
		/// <summary>
		/// Every box collider on an active object that the ray enters (triggers included),
		/// nearest first. A ray starting inside a box does not hit it.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				float distance;
				if (Intersect(ray, box, out distance))
				{
					RaycastHit hit = new RaycastHit();
					hit.collider = box;
					hit.distance = distance;
					hits.Add(hit);
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		/// <summary>Slab test in the box's local space (position, rotation and lossy scale of its transform).</summary>
		private static bool Intersect(Ray ray, BoxCollider box, out float distance)
		{
			distance = 0f;
			Transform t = box.transform;
			Quaternion rotation = t.rotation;
			Vector3 scale = t.lossyScale;
			Vector3[] axes = { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
			float[] scales = { scale.x, scale.y, scale.z };
			float[] centers = { box.center.x, box.center.y, box.center.z };
			float[] halves = { Math.Abs(box.size.x) * 0.5f, Math.Abs(box.size.y) * 0.5f, Math.Abs(box.size.z) * 0.5f };
			Vector3 offset = ray.origin - t.position;
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (scales[i] == 0f)
				{
					return false;
				}
				float origin = Vector3.Dot(offset, axes[i]) / scales[i] - centers[i];
				float direction = Vector3.Dot(ray.direction, axes[i]) / scales[i];
				if (Math.Abs(direction) < 1e-9f)
				{
					if (origin < -halves[i] || origin > halves[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (-halves[i] - origin) / direction;
				float t2 = (halves[i] - origin) / direction;
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
				if (tMin > tMax)
				{
					return false;
				}
			}
			if (tMin < 0f)
			{
				return false;
			}
			distance = tMin;
			return true;
		}
	}
}
