// Stand-in for Unity's Rigidbody and its enums; Physics.Simulate moves it.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        /// <summary>
        /// Unity also has FreezeRotationX, Y, Z (16, 32, 64) and FreezePosition (14), which are not
        /// declared here; FreezeRotation and FreezeAll are their sums.
        /// </summary>
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotation = 112, FreezeAll = 126
    }

    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    public class Rigidbody : Component
    {
        internal Vector3 pendingVelocity, pendingAcceleration;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / mass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: pendingVelocity += force / mass; break;
                default: pendingVelocity += force; break;
            }
        }
    }
}
