using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Rigidbody))]
public class Motor : MonoBehaviour {
	private enum MoveState {
		Normal,
		FollowWaypoints
	}

	private enum RotateState {
		Normal,
		RotateToTarget,
		TrackTarget
	}

	private const int lastVelocitiesLength = 30;

	private const float waypointOffset = 1.5f;
	private const float preciseWaypointArrivalBuffer = 0.01f;
	private const float horizontalWaypointBuffer = 0.2f;
	private const float verticalWaypointBuffer = 2f;
	private const float preciseHorizontalWaypointBuffer = 0.075f;
	private const float preciseVerticalWaypointBuffer = 2f;

	private const float rotateBuffer = 0.01f;
	private const float velocityOrientationBuffer = 0.01f;
	private const float clampStrength = 4f;

	private MoveState moveState = MoveState.Normal;
	private RotateState rotateState = RotateState.Normal;

	private Rigidbody rigidbody = null;
	private NavMeshAgent navMeshAgent = null;
	private CapsuleCollider capsuleCollider = null;

	[Header("Head")]
	public Transform head = null;
	public float minHeadTurnDegree = -90f;
	public float maxHeadTurnDegree = 90f;

	// Movement
	private Vector3 currentVelocity;
	private Vector2 planarVelocity;
	private Vector2 targetPlanarVelocity;

	private Vector3[] lastVelocities;
	private int lastVelocityIndex;

	[Header("Movement")]
	public float moveSpeed = 5f;
	public bool useMoveAcceleration = true;
	public float moveAcceleration = 10f;
	public bool usePreciseWaypointArrival = true;
	public bool useWaypointArrivalDeceleration = true;
	public float waypointArrivalDeceleration = 0.5f;

	// Following waypoints
	private Vector3[] waypoints;
	private int waypointIndex;

	// Rotation
	private Vector2 rotateVelocity;
	/// <summary>
	/// x is body yaw and y is head pitch, both in degrees per second.
	/// </summary>
	private Vector2 targetRotateVelocity;

	private Quaternion initialRotation = Quaternion.identity;
	private Quaternion rotateTarget;
	private Quaternion headRotateTarget;
	private Timer rotateTimer;

	private Transform trackingTarget;
	private bool stopTrackingTargetOnSight;

	[Header("Rotation")]
	public float rotateSpeed = 360f;
	public bool useRotateAcceleration = true;
	public float rotateAcceleration = 720f;

	public bool orientToVelocity = true;
	private Quaternion velocityOrientation = Quaternion.identity;
	public bool useRotateArrivalDeceleration = true;
	public float rotateArrivalDeceleration = 0.5f;

	private bool isClamping;
	private Vector2 clampOrigin;
	private float clampAngle;

	// Ground
	private bool isGrounded = true;

	[Header("Ground")]
	public float groundOffset = 0.1f;
	public float groundCheckRange = 0.2f;
	public float groundCheckBuffer = 0.2f;
	public LayerMask groundLayers = -1;
	public float slopeLimit = 45f;

	private float groundCheckDistance;
	private Vector3 groundCheckOffset;
	private Vector3 groundNormal;
	private Quaternion groundPlaneRotation;

	// Air
	[Header("Air")]
	public float gravity = 9.81f;
	private float verticalVelocity;
	private float gravityModifier = 1f;

	public float terminalVelocity = 10f;

	public event System.Action ArrivedAtWaypoint;
	public event System.Action RotatedToTarget;
	public event System.Action<Transform> Tracking;
	public event System.Action<bool> Grounded;

	public Rigidbody Rigidbody {
		get { return rigidbody; }
	}
	public CapsuleCollider CapsuleCollider {
		get { return capsuleCollider; }
	}

	public Vector3 CurrentVelocity {
		get { return currentVelocity; }
	}
	/// <summary>
	/// The implicit Vector2-to-Vector3 conversion puts planar forward in y and leaves z at 0,
	/// unlike CurrentVelocity.
	/// </summary>
	public Vector3 TargetVelocity {
		get { return targetPlanarVelocity; }
	}
	public Vector3 LastVelocity {
		get {
			Vector3 velocity = Vector3.zero;

			if (lastVelocities.Length > 0) {
				velocity = lastVelocities[lastVelocityIndex];
			}

			return velocity;
		}
	}
	/// <summary>
	/// All 30 slots are averaged. Until 30 steps have run, unwritten slots are zero and pull the
	/// result toward zero.
	/// </summary>
	public Vector3 AverageVelocity {
		get {
			Vector3 averageVelocity = Vector3.zero;

			if (lastVelocities.Length > 0) {
				for (int i = 0; i < lastVelocities.Length; i++) {
					averageVelocity += lastVelocities[i];
				}

				averageVelocity /= lastVelocities.Length;
			}

			return averageVelocity;
		}
	}

	public Vector2 PlanarVelocity {
		get { return planarVelocity; }
	}

	public float VerticalVelocity {
		get { return verticalVelocity; }
		set { verticalVelocity = value; }
	}
	public float GravityModifier {
		get { return gravityModifier; }
		set { gravityModifier = value;}
	}

	public Vector2 RotateVelocity {
		get { return rotateVelocity; }
		set { rotateVelocity = value; }
	}
	public Vector2 TargetRotateVelocity {
		get { return targetRotateVelocity; }
		set { targetRotateVelocity = value; }
	}

	public bool IsMoving {
		// The comparison is squared: moving means faster than 0.1 units per second, with vertical
		// speed included.
		get { return currentVelocity.sqrMagnitude > 0.1f * 0.1f; }
	}
	public bool IsGrounded {
		get { return isGrounded; }
	}

	public Transform TrackingTarget {
		get { return trackingTarget; }
	}

	public Vector3[] Waypoints {
		get { return waypoints; }
	}

	private void Awake( ) {
		lastVelocities = new Vector3[lastVelocitiesLength];

		rotateTimer = new Timer( );

		rigidbody = GetComponent<Rigidbody>( );
		navMeshAgent = GetComponent<NavMeshAgent>( );
		capsuleCollider = GetComponent<CapsuleCollider>( );
	}

	private void Start( ) {
		if (rigidbody)
			InitializeRigidbody( );

		if (navMeshAgent)
			InitializeNavMeshAgent( );

		// The capsule gap is kept smaller than the distance the ground ray reaches below the
		// original bottom.
		if (groundOffset >= groundCheckRange) {
			Debug.LogError("Ground Offset must be less than Ground Check Range! Adjusting value...");
			groundOffset = Mathf.Clamp(groundOffset, 0f, groundCheckRange - 0.1f);
		}

		// This is computed before the capsule is shrunk, so the ray starts groundCheckBuffer above
		// the original capsule bottom and reaches groundCheckRange below it. Example: center y 1,
		// height 2, buffer 0.2 and range 0.2 start the ray at y 0.2 and end it at y -0.2.
		groundCheckOffset = Vector3.zero;
		groundCheckOffset += capsuleCollider.center;
		groundCheckOffset.y -= capsuleCollider.height * 0.5f;
		groundCheckOffset.y += groundCheckBuffer;
		groundCheckDistance = groundCheckRange + groundCheckBuffer;

		// Shrinking the capsule by groundOffset and raising its center by half that keeps the top
		// in place and lifts the bottom, leaving a gap under it. Example: height 2, center y 1,
		// offset 0.1 gives height 1.9, center y 1.05, bottom at 0.1.
		capsuleCollider.height -= groundOffset;
		Vector3 center = capsuleCollider.center;
		center.y += groundOffset * 0.5f;
		capsuleCollider.center = center;
	}

	private void InitializeRigidbody( ) {
		rigidbody.isKinematic = false;
		rigidbody.freezeRotation = true;
		rigidbody.useGravity = false;
	}

	private void InitializeNavMeshAgent( ) {
		navMeshAgent.enabled = true;
		navMeshAgent.updatePosition = false;
		navMeshAgent.updateRotation = false;
	}

	/// <summary>
	/// Grounding is resolved first so that movement and gravity in this step use the fresh ground
	/// state and normal.
	/// </summary>
	private void FixedUpdate( ) {
		UpdateGrounded( );

		UpdateMove( );
		UpdateRotation( );
	}

	private void UpdateGrounded( ) {
		// While rising there is no ground test, so a jump or an upward VerticalVelocity clears
		// isGrounded at once without raising the Grounded event for that change.
		if (verticalVelocity > 0) {
			isGrounded = false;
			return;
		}

		bool lastIsGrounded = isGrounded;

		isGrounded = false;

		Vector3 start = transform.position + groundCheckOffset;

		RaycastHit hit;
		if (Physics.Raycast(start, -Vector3.up, out hit, groundCheckDistance, groundLayers)) {
			float angle = Vector3.Angle(hit.normal, Vector3.up);

			if (angle < slopeLimit) {
				isGrounded = true;
			}
		}

		// If grounded status changed...
		if (lastIsGrounded != isGrounded) {
			if (isGrounded) {
				// On landing the transform snaps to the hit point, so the transform origin is
				// treated as the feet. This happens only on the step where grounding is gained.
				transform.position = hit.point;
			}

			// Invoke Grounded event if the grounded status changed and event has subscribers.
			// Otherwise, do not invoke the event.
			if ((lastIsGrounded != isGrounded) && (Grounded != null)) {
				Grounded(isGrounded);
			}
		}

		// Update ground values every frame while grounded to simulate proper walking on slopes.
		if (isGrounded) {
			// hit is valid here because isGrounded only becomes true after a successful raycast.
			if (groundNormal != hit.normal) {
				// Only update ground rotation if the normals are different.
				groundNormal = hit.normal;
				groundPlaneRotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
			}
		}
		else {
			// Avoid using this if at all possible.  Only use ground values for when grounded.
			groundNormal = Vector3.up;
			groundPlaneRotation = Quaternion.identity;
		}
	}

	private void UpdateMove( ) {
		// Update nav mesh
		if (navMeshAgent != null) {
			// With updatePosition off, the agent is told where the body is each step so its path
			// queries start from the right place.
			navMeshAgent.nextPosition = transform.position;
		}

		UpdateLastVelocity( );

		switch (moveState) {
			case MoveState.Normal:
				// Normal movement from controller input
				break;
			case MoveState.FollowWaypoints:
				bool finishedWaypoints = false;

				// Several waypoints can be passed in one physics step. The loop stops at the first
				// one not yet within its arrival buffers.
				while (true) {
					Vector3 delta = waypoints[waypointIndex] - transform.position;
					Vector2 planarDelta = new Vector2(delta.x, delta.z);

					// Ignore height of waypoints
					float horizontalDist = planarDelta.magnitude;
					float verticalDist = Mathf.Abs(delta.y);

					bool isLastWaypoint = usePreciseWaypointArrival && (waypointIndex == (waypoints.Length - 1));

					// Only the final waypoint under precise arrival uses the tighter 0.075
					// horizontal buffer, and every other waypoint uses 0.2. Height may differ by
					// up to 2 in both cases.
					if (!isLastWaypoint && (horizontalDist <= horizontalWaypointBuffer) && (verticalDist <= verticalWaypointBuffer) ||
						isLastWaypoint && (horizontalDist <= preciseHorizontalWaypointBuffer) && (verticalDist <= preciseVerticalWaypointBuffer)) {
						++waypointIndex;

						// If end of waypoints...
						if (waypointIndex >= waypoints.Length) {
							// Replace target velocity without resetting the planar velocity
							// Planar velocity eases towards target velocity
							targetPlanarVelocity = Vector2.zero;

							waypoints = null;
							StopRotating( );

							moveState = MoveState.Normal;

							// Handlers may call MoveToWaypoint, which sets moveState back to
							// FollowWaypoints, and the loop then continues on the new list within
							// the same step. By the time the event runs, waypoints is already null
							// and rotation has been stopped.
							if (ArrivedAtWaypoint != null) {
								ArrivedAtWaypoint( );
							}

							// Stop following unless new waypoints were assigned on arrival
							if (moveState == MoveState.Normal) {
								finishedWaypoints = true;
								break;
							}
						}

						// Go to next waypoint
					}
					else {
						break;
					}
				}

				if (!finishedWaypoints) {
					CalculateWaypointVelocity( );
				}
				break;
		}

		// Update walk speed
		// Velocity eased to target velocity with acceleration
		if (useMoveAcceleration) {
			planarVelocity = Vector2.MoveTowards(planarVelocity, targetPlanarVelocity, moveAcceleration * Time.deltaTime);
		}
		else {
			// Otherwise set velocity as target velocity
			planarVelocity = targetPlanarVelocity;
		}

		// Update vertical velocity
		if (!isGrounded) {
			verticalVelocity = Mathf.MoveTowards(verticalVelocity, -terminalVelocity, gravity * gravityModifier * Time.deltaTime);
			// Gravity pulls toward -terminalVelocity at gravity times GravityModifier per second,
			// and the clamp also caps upward speed. Example: a jump of 15 with terminalVelocity 10
			// becomes 10 after the first step.
			verticalVelocity = Mathf.Clamp(verticalVelocity, -terminalVelocity, terminalVelocity);
		}
		else {
			verticalVelocity = 0f;
		}

		// Update movement velocity directly
		currentVelocity = new Vector3(planarVelocity.x, verticalVelocity, planarVelocity.y);
		// Tilting the combined velocity by the ground rotation makes planar movement follow the
		// slope. In the air this rotation is identity.
		currentVelocity = groundPlaneRotation * currentVelocity;

		Vector3 motion = currentVelocity * Time.deltaTime;

		if (rigidbody) {
			rigidbody.MovePosition(rigidbody.position + motion);
			// Motion is applied only through MovePosition. Clearing the Rigidbody velocity keeps
			// collisions and leftover physics velocity from adding their own drift.
			rigidbody.velocity = Vector3.zero;
		}
		else {
			transform.position += motion;
		}

		if (navMeshAgent) {
			navMeshAgent.velocity = currentVelocity;
		}
	}

	private void UpdateLastVelocity( ) {
		if (lastVelocities.Length > 0) {
			lastVelocityIndex++;
			lastVelocityIndex %= lastVelocities.Length;
			// The index is advanced before writing, so lastVelocityIndex always points at the
			// newest entry. The value stored is the previous step's velocity, because
			// currentVelocity is recomputed later in UpdateMove.
			lastVelocities[lastVelocityIndex] = currentVelocity;
		}
	}

	private void CalculateWaypointVelocity( ) {
		Vector3 delta = waypoints[waypointIndex] - transform.position;

		bool isLastWaypoint = usePreciseWaypointArrival && (waypointIndex == (waypoints.Length - 1));

		// planarVelocity is in ground-plane space, so the waypoint offset is rotated into that
		// space before the two are compared.
		delta = Quaternion.Inverse(groundPlaneRotation) * delta;

		Vector2 planarDelta = new Vector2(delta.x, delta.z);

		// Update direction to waypoint
		Vector2 planarDirection = planarDelta.normalized;
		float planarDistance = planarDelta.magnitude;

		// The velocity is split into the part along the waypoint direction and the sideways
		// remainder. Only the along part is capped below and added back, and the remainder is left
		// for MoveTowards to ease out.
		float speed = Vector2.Dot(planarVelocity, planarDirection);

		Vector2 deceleration = planarDirection * speed;

		// Subscract deceleration from planar velocity so that acceleration towards target velocity is accurate
		planarVelocity -= deceleration;

		// Update target velocity and target speed
		targetPlanarVelocity = planarDirection * moveSpeed;
		float targetSpeed = targetPlanarVelocity.magnitude;

		// If last waypoint...
		if (waypointIndex == (waypoints.Length - 1)) {
			// ...and decelerating upon arrival...
			if (useWaypointArrivalDeceleration && waypointArrivalDeceleration > 0f) {
				// ...adjust speeds to decelerate appropriately
				float arrivalSpeed = planarDistance / waypointArrivalDeceleration;

				// Arrival deceleration caps speed at distance divided by
				// waypointArrivalDeceleration. Example: 2 units away with 0.5 allows at most 4, so
				// a moveSpeed of 5 drops to 4 and then shrinks linearly toward 0.
				speed = Mathf.Min(speed, arrivalSpeed);
				targetSpeed = Mathf.Min(targetSpeed, arrivalSpeed);
			}

			// ...and precisely arriving at the waypoint...
			if (isLastWaypoint && Time.deltaTime > 0) {
				// ...limit speeds so that the motor will arrive at the waypoint perfectly within the physics update

				if (planarDistance > preciseWaypointArrivalBuffer) {
					// Speed is capped so this step does not carry the motor past the point.
					// Example: 0.05 away with a step of 0.02 allows at most 2.5.
					float distanceMoved = speed * Time.deltaTime;

					if (planarDistance < distanceMoved) {
						speed = planarDistance / Time.deltaTime;
					}

					float targetDistanceMoved = targetSpeed * Time.deltaTime;

					if (planarDistance < targetDistanceMoved) {
						targetSpeed = planarDistance / Time.deltaTime;
					}
				}
				else {
					// Force motor to completely stop if planar distance is less than the buffer to avoid jittering back and forth
					speed = 0f;
					targetSpeed = 0f;
				}
			}
		}

		// Combine deceleration and acceleration
		deceleration = planarDirection * speed;
		planarVelocity = planarVelocity + deceleration;

		// Finalize target velocity
		targetPlanarVelocity = planarDirection * targetSpeed;
	}

	private void UpdateRotation( ) {
		switch (rotateState) {
			case RotateState.Normal:
				if (orientToVelocity) {
					// At or below 0.01 the target rotate speed drops to zero and the turn eases
					// out. Only the yaw of the offset direction is kept.
					if (planarVelocity.magnitude > velocityOrientationBuffer) {
						Vector3 orientationDirection = velocityOrientation * new Vector3(planarVelocity.x, 0f, planarVelocity.y);
						Quaternion orientationRotation = Quaternion.LookRotation(orientationDirection, Vector3.up);

						Debug.DrawLine(transform.position, transform.position + (orientationDirection * 3f));

						Vector3 rotationEulers = orientationRotation.eulerAngles;
						rotateTarget = Quaternion.Euler(0f, rotationEulers.y, 0f);

						// Match head rotation with body rotation if in freelook mode
						if (head != null)
							headRotateTarget = head.rotation;

						CalculateRotateToTargetVelocity( );
					}
					else {
						// No velocity so no target rotate velocity
						targetRotateVelocity = Vector2.zero;
					}
				}

				break;
			case RotateState.RotateToTarget:
				// The rotation finishes once both yaw and head pitch are within 0.1 degrees. It
				// then snaps exactly, clears velocities and fires RotatedToTarget.
				if (Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, rotateTarget.eulerAngles.y)) <= 0.1f &&
					(head == null || Mathf.Abs(Mathf.DeltaAngle(head.eulerAngles.x, headRotateTarget.eulerAngles.x)) <= 0.1f)) {
					// Rotate to target if rotation target is nearly aligned with current rotation
					transform.rotation = rotateTarget;

					if (head != null)
						head.rotation = headRotateTarget;

					rotateVelocity = Vector2.zero;
					targetRotateVelocity = Vector2.zero;

					rotateState = RotateState.Normal;

					if (RotatedToTarget != null) {
						RotatedToTarget( );
					}
				}
				else {
					CalculateRotateToTargetVelocity( );
				}

				break;
			case RotateState.TrackTarget:
				// Finalize values while tracking target
				// Check against existing vectors so that the motor does not halt from minor differences
				// This rotation may be multiplied or added onto later, so we do not want it reset to the target
				Quaternion rotation = Quaternion.LookRotation(trackingTarget.position - transform.position);

				Vector3 trackingEulers = rotation.eulerAngles;
				rotateTarget = Quaternion.Euler(0f, trackingEulers.y, 0f);

				// Rotate head only if head exists
				if (head != null) {
					headRotateTarget = Quaternion.Euler(trackingEulers.x, 0f, 0f);
				}

				// This is an exact quaternion comparison. With stopTrackingTargetOnSight false,
				// tracking never ends on its own, and trackingTarget must stay non-null while in
				// this state.
				if (transform.rotation == rotateTarget &&
					 (head == null || (head.localRotation == headRotateTarget))) {
					if (stopTrackingTargetOnSight) {
						rotateVelocity = Vector2.zero;
						targetRotateVelocity = Vector2.zero;

						rotateState = RotateState.Normal;
					}
				}
				else {
					// Only calculate target rotate velocity if necessary
					CalculateRotateToTargetVelocity( );
				}

				break;
		}

		// Acceleration or no acceleration
		if (useRotateAcceleration) {
			rotateVelocity = Vector2.MoveTowards(rotateVelocity, targetRotateVelocity, rotateAcceleration * Time.deltaTime);
		}
		else {
			rotateVelocity = targetRotateVelocity;
		}

		Vector2 clampCorrectionVelocity = Vector2.zero;

		if (isClamping) {
			// Clamping requires head. The correction pushes back at four degrees per second for
			// each degree of overshoot. Example: clampAngle 30 and a combined offset of 40 give 40
			// degrees per second back toward the origin.
			Vector2 currentRotation = new Vector2(transform.eulerAngles.y, head.eulerAngles.x);
			Vector2 deltaAngle = new Vector2(Mathf.DeltaAngle(clampOrigin.x, currentRotation.x), Mathf.DeltaAngle(clampOrigin.y, currentRotation.y));

			float magnitude = deltaAngle.magnitude;

			if (magnitude > clampAngle) {
				// Rotate back to clamp angle
				clampCorrectionVelocity = -deltaAngle.normalized * (magnitude - clampAngle) * clampStrength;
			}
		}

		// Update rotation
		transform.Rotate(Vector3.up, (rotateVelocity.x + clampCorrectionVelocity.x) * Time.deltaTime);

		if (head != null) {
			// Update head rotation
			float newHeadAngle = head.transform.localEulerAngles.x;
			newHeadAngle += (rotateVelocity.y + clampCorrectionVelocity.y) * Time.deltaTime;

			// Convert range from [0 to 360] to [-180 to 180]
			if (newHeadAngle >= 180f) {
				// localEulerAngles reports 0 to 360, so 350 becomes -10 before it is clamped
				// against limits such as -90 to 90.
				newHeadAngle -= 360f;
			}

			float clampedHeadAngle = Mathf.Clamp(newHeadAngle, minHeadTurnDegree, maxHeadTurnDegree);
			// If newHeadAngle exceeds min or max head angle, clear velocity so that the head doesn't jerk back and forth due to clamping.
			if (newHeadAngle != clampedHeadAngle) {
				rotateVelocity.y = 0;
				targetRotateVelocity.y = 0;
			}

			head.transform.localEulerAngles = new Vector3(clampedHeadAngle, 0f, 0f);
		}
	}

	// Calculate rotateVelocity based on target angle.
	private void CalculateRotateToTargetVelocity( ) {
		// Determine delta angle components
		float planarAngle = Mathf.DeltaAngle(transform.rotation.eulerAngles.y, rotateTarget.eulerAngles.y);
		float headAngle = (head != null) ? Mathf.DeltaAngle(head.rotation.eulerAngles.x, headRotateTarget.eulerAngles.x) : 0f;

		Vector2 deltaAngleVector = new Vector2(planarAngle, headAngle);
		float magnitude = deltaAngleVector.magnitude;

		if (magnitude > rotateBuffer) {
			// Normalize angle vector to get cos and sin of how far the vector should rotate
			Vector2 direction = deltaAngleVector.normalized;

			// Acceleration computation to match movement
			// Projection removes undesired rotation while acceleration is able to handle prepared controller input
			float speed = Vector2.Dot(rotateVelocity, direction);

			Vector2 deceleration = direction * speed;

			// Subscract deceleration from rotate velocity so that acceleration towards target rotate velocity is accurate
			rotateVelocity = rotateVelocity - deceleration;

			// Calculate wanted angular velocity
			// This is the velocity if rotation was not eased by acceleration
			targetRotateVelocity = new Vector2(rotateSpeed * (planarAngle / magnitude), rotateSpeed * (headAngle / magnitude));
			// The target is split between yaw and head pitch in proportion to the remaining
			// angles. Example: 30 and 40 degrees left give a magnitude of 50 and, at a speed of
			// 360, targets of 216 and 288.
			float targetSpeed = targetRotateVelocity.magnitude;

			// Implement deceleration
			if (useRotateArrivalDeceleration && rotateArrivalDeceleration > 0f) {
				// Example: 50 degrees left with a deceleration of 0.5 caps speed at 100 degrees
				// per second.
				float arrivalSpeed = magnitude / rotateArrivalDeceleration;

				speed = Mathf.Min(speed, arrivalSpeed);
				targetSpeed = Mathf.Min(targetSpeed, arrivalSpeed);
			}

			// Stop were able to rotate to target within physics update by forcing zero or precalculated rotate velocity
			if (Time.deltaTime > 0f) {
				// Rotation distance from target
				if (magnitude > rotateBuffer) {
					// Rotation distane to be moved this frame
					float distanceMoved = speed * Time.deltaTime;

					if (magnitude < distanceMoved) {
						// Example: 1 degree left with a step of 0.02 allows at most 50 degrees per
						// second, so the rotation lands on the target instead of passing it.
						speed = magnitude / Time.deltaTime;
					}

					// Rotation distance to be moved this frame with target velocity
					float targetDistanceMoved = targetSpeed * Time.deltaTime;

					if (magnitude < targetDistanceMoved) {
						targetSpeed = magnitude / Time.deltaTime;
					}
				}
				else {
					// Clear velocities and snap rotations if within rotate buffer to prevent jittering
					transform.rotation = Quaternion.Euler(0f, rotateTarget.eulerAngles.y, 0f);

					if (head != null)
						head.rotation = Quaternion.Euler(headRotateTarget.eulerAngles.x, 0f, 0f);

					rotateVelocity = Vector2.zero;
					targetRotateVelocity = Vector2.zero;
				}
			}

			// Recombine deceleration and acceleration
			deceleration = direction * speed;
			rotateVelocity = rotateVelocity + deceleration;

			// Finalize target velocity
			targetRotateVelocity = targetRotateVelocity.normalized * targetSpeed;
		}
		else {
			// Clear velocities and snap rotations if within rotate buffer to prevent jittering
			transform.rotation = Quaternion.Euler(0f, rotateTarget.eulerAngles.y, 0f);

			if (head != null)
				head.rotation = Quaternion.Euler(headRotateTarget.eulerAngles.x, 0f, 0f);

			rotateVelocity = Vector2.zero;
			targetRotateVelocity = Vector2.zero;
		}
	}

	// Move methods

	public void Move(Vector2 direction) {
		Move(direction, moveSpeed);
	}

	public void Move(Vector2 direction, float speed) {
		Move(direction, speed, moveAcceleration);
	}

	/// <summary>
	/// Speed and acceleration are stored and reused by later calls that omit them. Switching to
	/// Normal abandons any waypoint route.
	/// </summary>
	public void Move(Vector2 direction, float speed, float acceleration) {
		targetPlanarVelocity = direction * speed;

		moveSpeed = speed;
		moveAcceleration = acceleration;

		moveState = MoveState.Normal;
	}

	public void Move(Vector3 direction) {
		Move(direction, moveSpeed);
	}

	public void Move(Vector3 direction, float speed) {
		Move(direction, speed, moveAcceleration);
	}

	public void Move(Vector3 direction, float speed, float acceleration) {
		Vector2 planarDirection = new Vector2();
		Vector3 groundRight = groundPlaneRotation * Vector3.right;
		Vector3 groundForward = groundPlaneRotation * Vector3.forward;
		// A world direction is projected onto the ground plane's right and forward axes, so its
		// component along the ground normal is dropped.
		planarDirection.x = Vector3.Dot(direction, groundRight);
		planarDirection.y = Vector3.Dot(direction, groundForward);

		Move(planarDirection, speed, acceleration);
	}

	public void MoveToWaypoint(Transform waypoint) {
		MoveToWaypoint(waypoint, moveSpeed);
	}

	public void MoveToWaypoint(Vector3 waypoint) {
		MoveToWaypoint(waypoint, moveSpeed);
	}

	public void MoveToWaypoint(Transform[] waypoints) {
		MoveToWaypoint(waypoints, moveSpeed);
	}

	public void MoveToWaypoint(Vector3[] waypoints) {
		MoveToWaypoint(waypoints, moveSpeed);
	}

	public void MoveToWaypoint(Transform waypoint, float speed) {
		MoveToWaypoint(waypoint, speed, moveAcceleration);
	}

	public void MoveToWaypoint(Vector3 waypoint, float speed) {
		MoveToWaypoint(waypoint, speed, moveAcceleration);
	}

	public void MoveToWaypoint(Transform[] waypoints, float speed) {
		MoveToWaypoint(waypoints, speed, moveAcceleration);
	}

	public void MoveToWaypoint(Vector3[] waypoints, float speed) {
		MoveToWaypoint(waypoints, speed, moveAcceleration);
	}

	public void MoveToWaypoint(Transform waypoint, float speed, float acceleration) {
		MoveToWaypoint(waypoint.position, speed, acceleration);
	}

	public void MoveToWaypoint(Vector3 waypoint, float speed, float acceleration) {
		Vector3[] path = GetPathToWaypoint(waypoint);
		MoveToMappedWaypoint(path, speed, acceleration);
	}

	public void MoveToWaypoint(Transform[] waypoints, float speed, float acceleration) {
		MoveToWaypoint(waypoints, speed, acceleration, false);
	}

	public void MoveToWaypoint(Vector3[] waypoints, float speed, float acceleration) {
		MoveToWaypoint(waypoints, speed, acceleration, false);
	}

	public void MoveToWaypoint(Transform[] waypoints, float speed, float acceleration, bool useNavMesh) {
		Vector3[] vectorWaypoints = new Vector3[waypoints.Length];

		for (int i = 0; i < vectorWaypoints.Length; i++) {
			vectorWaypoints[i] = waypoints[i].position;
		}

		MoveToWaypoint(vectorWaypoints, speed, acceleration, useNavMesh);
	}

	public void MoveToWaypoint(Vector3[] waypoints, float speed, float acceleration, bool useNavMesh) {
		for (int i = 0; i < waypoints.Length; i++) {
			// Grounded points are written back into the array passed in.
			waypoints[i] = MapWaypointToGround(waypoints[i]);
		}

		if (useNavMesh) {
			List<Vector3> mergedWaypoints = new List<Vector3>();
			Vector3 start = transform.position;

			NavMeshPath path = new NavMeshPath();

			for (int i = 0; i < waypoints.Length; i++) {
				Vector3 end = waypoints[i];
				NavMesh.CalculatePath(start, end, NavMesh.AllAreas, path);

				Vector3[] segment = path.corners;

				// Each segment's first corner is the previous end point, so it is skipped. The
				// next segment starts from the requested waypoint rather than from the last
				// corner. A waypoint with no path to it adds no corner.
				if (segment.Length > 1) {
					// Merge all points except the first, as it has already been added.
					for (int k = 1; k < segment.Length; k++) {
						mergedWaypoints.Add(segment[k]);
					}
				}
				else if (segment.Length == 1) {
					mergedWaypoints.Add(segment[0]);
				}

				start = end;
			}

			waypoints = mergedWaypoints.ToArray();
		}

		MoveToMappedWaypoint(waypoints, speed, acceleration);
	}

	private void MoveToMappedWaypoint(Vector3[] waypoints, float speed, float acceleration) {
		// An empty list leaves the current movement state untouched.
		if (waypoints.Length == 0) {
			return;
		}

		moveSpeed = speed;
		moveAcceleration = acceleration;

		this.waypoints = waypoints;
		this.waypointIndex = 0;

		moveState = MoveState.FollowWaypoints;
	}

	public Vector3[] GetPathToWaypoint(Vector3 waypoint) {
		// Map waypoint to ground
		waypoint = MapWaypointToGround(waypoint);

		// If nav mesh agent exists and moving can be performed, find the path to the waypoint
		if (navMeshAgent != null && navMeshAgent.isOnNavMesh) {
			NavMeshPath path = new NavMeshPath();
			navMeshAgent.CalculatePath(waypoint, path);

			// Partial paths are accepted, so the route may end short of the waypoint. Otherwise
			// only the single grounded point is returned.
			if (path.status == NavMeshPathStatus.PathComplete || path.status == NavMeshPathStatus.PathPartial) {
				// Only return path if a path can be performed
				return path.corners;
			}
		}

		// If no path can be generated, return only the waypoint
		return new Vector3[] { waypoint };
	}

	private Vector3 MapWaypointToGround(Vector3 waypoint) {
		// The ray is cast down from 1.5 above the point, so a surface up to 1.5 above it can be
		// chosen. On a miss the point is kept unchanged and an error is logged.
		Vector3 start = (waypoint + (Vector3.up * waypointOffset));

		RaycastHit hit;
		if (Physics.Raycast(start, Vector3.down, out hit, float.PositiveInfinity, groundLayers)) {
			waypoint = hit.point;
		}
		else {
			Debug.LogError("Actor " + name + " cannot find a suitable position for waypoint originally at position " + waypoint + "!");
		}

		return waypoint;
	}

	// Stop methods

	public void Stop( ) {
		Stop(false);
	}

	public void Stop(bool immediately) {
		StopMoving(immediately);
		StopRotating(immediately);
	}

	public void StopMoving( ) {
		StopMoving(false);
	}

	public void StopMoving(bool immediately) {
		// Set target planar velocity to zero and planar velocity to zero if immediately is true
		targetPlanarVelocity = Vector3.zero;

		if (immediately) {
			planarVelocity = Vector3.zero;
		}

		moveState = MoveState.Normal;
	}

	public void StopRotating( ) {
		StopRotating(false);
	}

	public void StopRotating(bool immediately) {
		// Set target rotate velocity to zero and planar velocity to zero if immediately is true
		targetRotateVelocity = Vector2.zero;

		// orientToVelocity is left as it was.
		if (immediately) {
			rotateVelocity = Vector2.zero;
		}

		// Always set rotation state!
		rotateState = RotateState.Normal;
	}

	// Jump methods

	public void Jump(float velocity) {
		Jump(velocity, gravity);
	}

	public void Jump(float velocity, float gravity) {
		Jump(velocity, gravity, terminalVelocity);
	}

	public void Jump(float velocity, float gravity, float terminalVelocity) {
		verticalVelocity = velocity;

		// These values overwrite the fields and stay in effect after landing.
		this.gravity = gravity;
		this.terminalVelocity = terminalVelocity;

		isGrounded = false;
	}

	// Rotate methods

	public void Rotate(Vector2 direction) {
		Rotate(direction, rotateSpeed);
	}

	public void Rotate(Vector2 direction, float speed) {
		Rotate(direction, speed, rotateAcceleration);
	}

	public void Rotate(Vector2 direction, float speed, float acceleration) {
		rotateSpeed = speed;
		rotateAcceleration = acceleration;

		targetRotateVelocity = direction * speed;

		// Manual rotation turns off orientation to velocity until OrientToVelocity is called
		// again.
		orientToVelocity = false;

		rotateState = RotateState.Normal;
	}

	// Velocity orientation methods

	public void OrientToVelocity( ) {
		OrientToVelocity(0f);
	}

	public void OrientToVelocity(float angle) {
		OrientToVelocity(angle, rotateSpeed);
	}

	public void OrientToVelocity(float angle, float speed) {
		OrientToVelocity(angle, speed, rotateAcceleration);
	}

	public void OrientToVelocity(float angle, float speed, float acceleration) {
		OrientToVelocity(Quaternion.Euler(0f, angle, 0f), speed, acceleration);
	}

	public void OrientToVelocity(Vector3 orientationDirection) {
		OrientToVelocity(orientationDirection, rotateSpeed);
	}

	public void OrientToVelocity(Vector3 orientationDirection, float speed) {
		OrientToVelocity(orientationDirection, speed, rotateAcceleration);
	}

	public void OrientToVelocity(Vector3 orientationDirection, float speed, float acceleration) {
		if (orientationDirection.y != 0f) {
			// Make sure direction is planar
			orientationDirection.y = 0f;
			orientationDirection.Normalize( );
		}

		OrientToVelocity(Quaternion.LookRotation(orientationDirection), speed, acceleration);
	}

	public void OrientToVelocity(Quaternion velocityOrientation) {
		OrientToVelocity(velocityOrientation, rotateSpeed);
	}

	public void OrientToVelocity(Quaternion velocityOrientation, float speed) {
		OrientToVelocity(velocityOrientation, speed, rotateAcceleration);
	}

	public void OrientToVelocity(Quaternion velocityOrientation, float speed, float acceleration) {
		this.velocityOrientation = velocityOrientation;

		rotateSpeed = speed;
		rotateAcceleration = acceleration;

		orientToVelocity = true;

		rotateState = RotateState.Normal;
	}

	// Target rotation methods

	public void RotateToTarget(Vector3 target) {
		RotateToTarget(target, rotateSpeed);
	}

	public void RotateToTarget(Vector3 target, float speed) {
		RotateToTarget(target, speed, rotateAcceleration);
	}

	public void RotateToTarget(Vector3 target, float speed, float acceleration) {
		// The angle is measured from the head when present, so pitch is aimed from head height.
		Vector3 position = ((head != null)) ? head.position : transform.position;
		Vector3 targetEulers = Quaternion.LookRotation(target - position).eulerAngles;
		Quaternion rotation = Quaternion.Euler(targetEulers.x, targetEulers.y, 0f);

		RotateToTarget(rotation, speed, acceleration);
	}

	public void RotateToTarget(Quaternion target) {
		RotateToTarget(target, rotateSpeed);
	}

	public void RotateToTarget(Quaternion target, float speed) {
		RotateToTarget(target, speed, rotateAcceleration);
	}

	public void RotateToTarget(Quaternion target, float speed, float acceleration) {
		rotateSpeed = speed;
		rotateAcceleration = acceleration;

		Vector3 rotationEulers = target.eulerAngles;

		// Separate rotation and head rotation
		rotateTarget = Quaternion.Euler(0f, rotationEulers.y, 0f);

		if (head != null) {
			headRotateTarget = Quaternion.Euler(rotationEulers.x, 0f, 0f);
		}

		rotateState = RotateState.RotateToTarget;
	}

	public void TrackTarget(Transform trackingTarget) {
		TrackTarget(trackingTarget, false);
	}

	public void TrackTarget(Transform trackingTarget, float speed) {
		TrackTarget(trackingTarget, speed, false);
	}

	public void TrackTarget(Transform trackingTarget, bool stopTrackingTargetOnSight) {
		TrackTarget(trackingTarget, rotateSpeed, stopTrackingTargetOnSight);
	}

	public void TrackTarget(Transform trackingTarget, float speed, bool stopTrackingTargetOnSight) {
		this.trackingTarget = trackingTarget;
		rotateSpeed = speed;
		this.stopTrackingTargetOnSight = stopTrackingTargetOnSight;

		rotateState = RotateState.TrackTarget;

		// This fires on every call, including when the same target is tracked again. The overload
		// taking stopTrackingTargetOnSight leaves rotateAcceleration unchanged.
		if (Tracking != null) {
			Tracking(trackingTarget);
		}
	}

	public Vector3 TransformToGroundVector(Vector3 vector) {
		return (groundPlaneRotation * vector);
	}

	/// <summary>
	/// Clamping requires head. The origin is the yaw and head pitch at the moment of the call.
	/// </summary>
	public void ClampRotation(float angle) {
		isClamping = true;

		// head.eulerAngles is used because head.localEulerAngles.x can go up to negative 80 degrees.
		// head.eulerAngles.x constrains angle to 0 to 360 degree range.
		clampOrigin = new Vector2(transform.eulerAngles.y, head.eulerAngles.x);
		clampAngle = angle;
	}

	public void UnclampRotation( ) {
		isClamping = false;

		clampOrigin = Vector2.zero;
		clampAngle = 0f;
	}

	private void OnDrawGizmos( ) {
		Gizmos.color = (isGrounded) ? Color.white : Color.red;
		Gizmos.DrawRay(transform.position + groundCheckOffset, -Vector3.up * groundCheckDistance);

		if (moveState == MoveState.FollowWaypoints && waypoints != null && waypoints.Length > 0) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position, waypoints[waypointIndex]);

			Gizmos.color = Color.green;

			for (int i = 0; i < waypoints.Length; i++) {
				Gizmos.DrawWireSphere(waypoints[i], horizontalWaypointBuffer);
				if (i > 0) {
					Gizmos.DrawLine(waypoints[i - 1], waypoints[i]);
				}
			}
		}
	}
}
