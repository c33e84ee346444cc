/*
 * Caches the required Motor during Awake and exposes it along with its head transform.
 */
using UnityEngine;

[RequireComponent(typeof(Motor))]
public class Actor : MonoBehaviour {

	Motor motor;

	public Actor () {}

	public Transform Head {
		get {
			// Reading this before Awake runs throws, because motor is still null.
			return motor.head;
		}
	}

	public Motor Motor {
		get {
			return motor;
		}
	}

	protected virtual void Awake () {
		motor = GetComponent<Motor>();
	}

}
