using UnityEngine;

/// <summary>
/// Added to a thrown projectile: notes the latest collision the engine reports, so Secondary can
/// tell when the throw has landed and what it hit.
/// </summary>
public class CollisionDetector : MonoBehaviour
{
    public bool collision_detected = false;
    public Collision collision = null;

    void OnCollisionEnter(Collision other)
    {
        collision_detected = true;
        collision = other;
    }
}
