/*
 * Moves a trail along its forward axis by m_speed units every frame rather than per second, and
 * hides its renderers after m_lifetime seconds. SetUp re-places it and restarts the timer, so the
 * same object can run again.
 */
using UnityEngine;

public class Trail : MonoBehaviour {

	private float m_elapsedTime ;
	public float m_lifetime = 1;
	public float m_speed = 5;
	private bool m_isMoving;

	public void SetUp(Vector3 startPosition,Quaternion rotation) {
		m_isMoving = false;
		HUDController.SetActiveRendererRecursively(transform,false);
		transform.position = startPosition;
		transform.rotation = rotation;

		HUDController.SetActiveRendererRecursively(transform,true);
		
		m_isMoving = true;
		m_elapsedTime = 0;
	}

	void Update () {
		if (m_isMoving){
			transform.position += transform.forward * m_speed;
			m_elapsedTime+= Time.deltaTime;
			if (m_elapsedTime>m_lifetime){

				m_isMoving = false;
				HUDController.SetActiveRendererRecursively(transform,false);
			}
		}
	}
}
