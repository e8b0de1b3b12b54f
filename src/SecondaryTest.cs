/*
 * Test harness that repositions a rigidbody at the player and launches it once. SetUp clears
 * m_isLaunched and computes the impulse from m_launchScalar and m_launchAngle. The forward and up
 * parts are set by the local CalculateSpeed, which also logs its result.
 */
using UnityEngine;

public class SecondaryTest : MonoBehaviour 
{
	public Transform m_secondaryWeapon;
	public float m_launchScalar = 10;
	public float m_launchAngle = 30;
	public bool m_isLaunched;

	private Vector3 m_initialSpeed;

	public void Launch()
	{
		if(!m_isLaunched)
		{
			m_secondaryWeapon.rigidbody.AddForce(m_initialSpeed,ForceMode.Impulse);
			m_isLaunched = true;
		}
	}

	public void SetUp()
	{
		m_isLaunched = false;
		Player player = Player.GetPlayer(false);
		// With the defaults 10 and 30, the impulse is about 8.66 forward plus 5 up.
		m_initialSpeed = player.transform.forward*(CalculateSpeed(m_launchScalar, m_launchAngle).x)+player.transform.up*(CalculateSpeed(m_launchScalar, m_launchAngle).y);
		m_secondaryWeapon.position = player.transform.position;
		m_secondaryWeapon.rigidbody.velocity = Vector3.zero;
		Launch();
	}

	public static Vector2 CalculateSpeed(float speed, float angle)
	{
		angle*=Mathf.Deg2Rad;
		Vector2 result = new Vector2();
		
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		
		result = new Vector2(cos,sin);
		result *=speed;
		
        Debug.Log(result);
		return result;
	}
}
