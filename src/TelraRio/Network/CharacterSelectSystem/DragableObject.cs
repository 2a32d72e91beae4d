/*
 * Spins a Rigidbody on the same object about its y axis while the mouse is held on its collider,
 * turning each frame's pointer movement into torque.
 */
using UnityEngine;

namespace TelraRio.Network.CharacterSelectSystem
{
	public class DragableObject : MonoBehaviour
	{
		public float Sensitivity = 0.4f;

		private Vector3 mouseReference;

		private Vector3 mouseOffset;

		private Vector3 rotation;

		private bool isRotating;

		private Rigidbody mainRigidbody;

		private void Awake()
		{
			mainRigidbody = GetComponent<Rigidbody>();
		}

		private void Update()
		{
			if (isRotating)
			{
				mouseOffset = Input.mousePosition - mouseReference;
				// Both axes add together, so moving 10 px right at sensitivity 0.4 gives y torque
				// -4, and x and z stay 0.
				rotation.y = -(mouseOffset.x + mouseOffset.y) * Sensitivity;
				mainRigidbody.AddTorque(rotation);
				// Resetting the reference makes the offset a per-frame delta.
				mouseReference = Input.mousePosition;
			}
		}

		private void OnMouseDown()
		{
			isRotating = true;
			mouseReference = Input.mousePosition;
		}

		private void OnMouseUp()
		{
			isRotating = false;
		}
	}
}
