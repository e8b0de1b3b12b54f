/*
 * Predicts the path of a thrown Secondary by stepping its launch force under gravity and bouncing
 * off colliders found by raycasts. The path is shown through a LineRenderer and a pool of marker
 * objects. SetStart must run before SimulatePath or DrawPath: it fetches the LineRenderer and, on
 * its first call only, gets the Secondary and creates one hidden marker per segment. While
 * showPath is on, FixedUpdate re-simulates every physics step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParabolicMovement : MonoBehaviour
{
	/// <summary>
	/// Keep this fixed after the first SetStart, because the marker pool and the line's vertex
	/// count are sized only then.
	/// </summary>
	public int segmentCount = 30;
	public float segmentScale = 3f;
	
	public LineRenderer sightLine;
	
	private GameObject objectToLaunch;
	
	public GameObject pointObject;
	
	private List<GameObject> pointList;
	
	/// <summary>
	/// Collider hit by the last bounce in the most recent simulation, or null if the path hit
	/// nothing.
	/// </summary>
	private Collider _hitObject;
	
	public bool showPath;
	
	private Secondary secondaryScript;
	
	private bool m_initialized;
	
	public Vector3[] pathSegments;
	
	public Collider hitObject
	{
		get
		{
			return _hitObject;
		}
	}
	
	public void SetStart ()
	{
		sightLine = base.gameObject.GetComponent<LineRenderer>();
		if (sightLine)
		{
			pathSegments = new Vector3[segmentCount];
			if (!m_initialized)
			{
				m_initialized = true;
				secondaryScript = base.gameObject.GetComponent<Secondary>();
				Color startColor = Color.cyan;
				Color endColor = Color.red;
				startColor.a = 1f;
				endColor.a = 0f;
				sightLine.SetColors(startColor, endColor);
				sightLine.SetVertexCount(segmentCount);
				pointList = new List<GameObject>();
				for (int i = 0; i < segmentCount; i++)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(pointObject) as GameObject;
					gameObject.transform.renderer.enabled = false;
					pointList.Add(gameObject);
				}
			}
		}
	}
	
	private void FixedUpdate ()
	{
		if (showPath)
		{
			SimulatePath();
		}
	}
	
	public void SimulatePath ()
	{
		pathSegments = new Vector3[segmentCount];
		pathSegments[0] = secondaryScript.startposition;
		Vector3 velocity = secondaryScript.force;
		_hitObject = null;
		// Each step lasts segmentScale / speed, so every segment is about segmentScale long.
		// Example: speed 15 and scale 3 give a step of 0.2. With zero velocity the step is 0 and
		// every point stays at the start.
		for (int i = 1; i < segmentCount; i++)
		{
			float maxDistanceDelta = (velocity.sqrMagnitude != 0f) ? (segmentScale / velocity.magnitude) : 0f;
			velocity += Physics.gravity * maxDistanceDelta;
			RaycastHit raycastHit;
			// Casts one segment ahead. On a hit, the point stops at the hit distance, the gravity
			// added for the unused part of the segment is taken back off, and the velocity is
			// reflected about the surface normal.
			if (Physics.Raycast(pathSegments[i - 1], velocity, out raycastHit, segmentScale))
			{
				_hitObject = raycastHit.collider;
				pathSegments[i] = pathSegments[i - 1] + velocity.normalized * raycastHit.distance;
				velocity -= Physics.gravity * (segmentScale - raycastHit.distance) / velocity.magnitude;
				velocity = Vector3.Reflect(velocity, raycastHit.normal);
			}
			else
			{
				pathSegments[i] = pathSegments[i - 1] + velocity * maxDistanceDelta;
			}
		}
		for (int j = 0; j < segmentCount; j++)
		{
			sightLine.SetPosition(j, pathSegments[j]);
			pointList[j].transform.position = pathSegments[j];
			// Turns each marker to face the main camera.
			pointList[j].transform.forward = -Camera.mainCamera.transform.forward;
		}
	}
	
	/// <summary>
	/// Turns the line, the markers and the per-step simulation on or off together.
	/// </summary>
	public void DrawPath (bool status)
	{
		sightLine.enabled = status;
		showPath = status;
		foreach (GameObject point in pointList)
		{
			point.transform.renderer.enabled = status;
		}
	}
}
