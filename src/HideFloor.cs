/*
 * Sets the player's controller hidden flag while a collider carrying an Obstacle component
 * overlaps this box trigger, and clears it when that collider leaves.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class HideFloor : MonoBehaviour {

    public Player player;

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<Obstacle>())
        {
            player.m_playercontroller.m_isHidden = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<Obstacle>())
        {
            player.m_playercontroller.m_isHidden = false;
        }
    }
}
