// Stands in for the Unity engine (see README.md): colliders, raycasts, trigger events, a Rigidbody
// that simulates nothing of its own, and navigation along straight lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public abstract class Collider : Component {
		internal List<Collider> touching = new List<Collider>();

		public bool isTrigger;
		public Vector3 center;

		/// <summary>
		/// Scale plays no part here, neither in this center nor in any size below, whereas Unity's
		/// colliders grow and shrink with the transform's scale.
		/// </summary>
		internal Vector3 worldCenter { get { return transform.position + transform.rotation * center; } }

		/// <summary>Casts in the collider's own space, from its center; false when the origin is inside.</summary>
		internal abstract bool LocalCast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);

		internal bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal) {
			Quaternion inverse = Quaternion.Inverse(transform.rotation);
			bool hit = LocalCast(inverse * (origin - worldCenter), inverse * direction, out distance, out normal);
			normal = transform.rotation * normal;
			return hit;
		}

		/// <summary>Where a ray from outside first meets a sphere, if it does.</summary>
		internal static bool CastSphere(Vector3 origin, Vector3 direction, Vector3 sphereCenter, float radius, ref float distance, ref Vector3 normal) {
			Vector3 offset = origin - sphereCenter;
			float b = Vector3.Dot(offset, direction);
			float discriminant = b * b - (offset.sqrMagnitude - radius * radius);
			if (discriminant < 0f)
				return false;
			float t = -b - MathF.Sqrt(discriminant);
			if (t < 0f || t >= distance)
				return false;
			distance = t;
			normal = (origin + direction * t - sphereCenter).normalized;
			return true;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 size = new Vector3(1f, 1f, 1f);

		internal override bool LocalCast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal) {
			float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
			float[] half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			int axis = 0;
			bool inside = true;
			for (int i = 0; i < 3; i++) {
				inside &= MathF.Abs(o[i]) < half[i];
				if (MathF.Abs(d[i]) < 1e-8f) {
					if (MathF.Abs(o[i]) > half[i])
						near = float.PositiveInfinity;
					continue;
				}
				float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
				if (MathF.Min(t1, t2) > near) {
					near = MathF.Min(t1, t2);
					axis = i;
				}
				far = MathF.Min(far, MathF.Max(t1, t2));
			}
			float[] n = new float[3];
			n[axis] = d[axis] > 0f ? -1f : 1f;
			normal = new Vector3(n[0], n[1], n[2]);
			distance = near;
			return !inside && near <= far && near >= 0f;
		}
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;

		internal override bool LocalCast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal) {
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			return origin.sqrMagnitude > radius * radius && CastSphere(origin, direction, Vector3.zero, radius, ref distance, ref normal);
		}
	}

	/// <summary>Upright in its object: its axis is the object's y.</summary>
	public class CapsuleCollider : Collider {
		public float radius = 0.5f;
		public float height = 2f;

		internal override bool LocalCast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal) {
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			float halfSegment = MathF.Max(0f, height * 0.5f - radius);
			Vector3 axisPoint = new Vector3(0f, Mathf.Clamp(origin.y, -halfSegment, halfSegment), 0f);
			if ((origin - axisPoint).sqrMagnitude <= radius * radius)
				return false;

			bool hit = false;
			float a = direction.x * direction.x + direction.z * direction.z;
			float b = origin.x * direction.x + origin.z * direction.z;
			float discriminant = b * b - a * (origin.x * origin.x + origin.z * origin.z - radius * radius);
			if (a > 1e-8f && discriminant >= 0f) {
				float t = (-b - MathF.Sqrt(discriminant)) / a;
				Vector3 point = origin + direction * t;
				if (t >= 0f && MathF.Abs(point.y) <= halfSegment) {
					hit = true;
					distance = t;
					normal = new Vector3(point.x, 0f, point.z).normalized;
				}
			}
			hit |= CastSphere(origin, direction, Vector3.up * halfSegment, radius, ref distance, ref normal);
			hit |= CastSphere(origin, direction, Vector3.down * halfSegment, radius, ref distance, ref normal);
			return hit;
		}
	}

	public struct RaycastHit {
		public Vector3 point;
		public Vector3 normal;
		public Collider collider;
		public float distance;
	}

	public static class Physics {
		static IEnumerable<Collider> LiveColliders() {
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider>());
		}

		/// <summary>The nearest non-trigger collider on an active object in layerMask; colliders holding the origin are passed.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			hitInfo = new RaycastHit { distance = float.PositiveInfinity };
			direction.Normalize();
			foreach (Collider collider in LiveColliders()) {
				// Triggers are always skipped here, whereas Unity's Physics.Raycast also reports
				// triggers by default, as Physics.queriesHitTriggers is true unless changed.
				if (collider.isTrigger || ((1 << collider.gameObject.layer) & layerMask) == 0)
					continue;
				if (collider.Raycast(origin, direction, out float distance, out Vector3 normal) && distance <= maxDistance && distance < hitInfo.distance)
					hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal, collider = collider, distance = distance };
			}
			return hitInfo.collider != null;
		}

		/// <summary>A trigger sphere tells its behaviours when another collider's center comes inside it and when it leaves.</summary>
		internal static void UpdateTriggers() {
			List<Collider> live = LiveColliders().ToList();
			foreach (SphereCollider sphere in Engine.objects.SelectMany(o => o.components.OfType<SphereCollider>()).ToList()) {
				List<Collider> inside = new List<Collider>();
				if (sphere.isTrigger && live.Contains(sphere))
					inside = live.Where(c => c != sphere && (c.worldCenter - sphere.worldCenter).magnitude <= sphere.radius).ToList();
				foreach (Collider entered in inside.Except(sphere.touching).ToList())
					Engine.SendToObject(sphere.gameObject, "OnTriggerEnter", entered);
				foreach (Collider left in sphere.touching.Except(inside).ToList())
					Engine.SendToObject(sphere.gameObject, "OnTriggerExit", left);
				sphere.touching = inside;
			}
		}
	}

	public class Rigidbody : Component {
		public bool isKinematic;
		public bool freezeRotation;
		public bool useGravity = true;
		public Vector3 velocity;

		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}

		/// <summary>Moves at once.</summary>
		public void MovePosition(Vector3 position) { this.position = position; }
	}

	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public class NavMeshPath {
		public Vector3[] corners = new Vector3[0];
		public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
	}

	/// <summary>The whole ground is one navigation mesh: the path to a point with ground below it
	/// is the straight line; to any other point there is none.</summary>
	public static class NavMesh {
		public const int AllAreas = -1;

		/// <summary>
		/// This stub ignores areaMask, whereas Unity's NavMesh.CalculatePath routes only over the
		/// areas in that mask.
		/// </summary>
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
			bool found = Physics.Raycast(targetPosition + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, float.PositiveInfinity, ~0);
			path.corners = found ? new Vector3[] { sourcePosition, targetPosition } : new Vector3[0];
			path.status = found ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
			return found;
		}
	}

	public class NavMeshAgent : Behaviour {
		public bool updatePosition = true;
		public bool updateRotation = true;
		public Vector3 nextPosition;
		public Vector3 velocity;

		/// <summary>
		/// Here it is enough to be enabled and active, whereas Unity's isOnNavMesh stays false
		/// while the agent is not placed on a navigation mesh.
		/// </summary>
		public bool isOnNavMesh { get { return enabled && gameObject.activeInHierarchy; } }

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) {
			return NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path);
		}
	}
}
