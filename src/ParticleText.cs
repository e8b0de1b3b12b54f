/*
 * Pooled pop-up text for combat feedback: Start adds a hidden TextMesh and renderer, SetUp chooses
 * font, red or green font texture and tint, and one coroutine animates it, as a falling number, a
 * rising label or an icon plane. Each coroutine clears Idle at its start and sets it at its end,
 * which is how a pool tells the object is free again.
 */
using UnityEngine;
using System.Collections;

public class ParticleText : MonoBehaviour {

	private MeshRenderer mesh;
	private TextMesh textmesh;
	private Material fontmaterial;
	/// <summary>
	/// Cleared before the first yield of each coroutine, so a caller that starts one sees the
	/// object as busy at once.
	/// </summary>
	public bool Idle = true;

	// Use this for initialization
	void Start () {
		textmesh = gameObject.AddComponent<TextMesh>();
		textmesh.alignment = TextAlignment.Center;
		mesh = gameObject.AddComponent<MeshRenderer>();
		// Both the text and Icon's plane use this unlit cutout shader.
		fontmaterial = new Material(Shader.Find("Transparent/Cutout/Soft Edge Unlit"));
		mesh.material = fontmaterial;
		mesh.renderer.enabled = false;
	
	}
	
	public void SetUp(string FontName,bool Damage = false, bool critic = false)
	{
		mesh.renderer.enabled = true;
		Font Font = Resources.Load("ProjectAssets/Textures/Fonts/"+FontName) as Font;
		textmesh.font = Font;
		// For example, FontName "Action" with Damage true loads "Action_Text_Red" from the Fonts
		// folder.
		mesh.material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/"+FontName+"_Text"+(Damage?"_Red":"_Green")) as Texture2D;
		if (critic)mesh.material.color = Color.magenta;
		else mesh.material.color = Color.white;
	}
	
	/// <summary>
	/// Text must parse as a float, since it also sets the glyph size.
	/// </summary>
	public IEnumerator Fall(string text, float force=1, float speed=1, float timetodead=3)
	{
		transform.localScale = new Vector3(1,1,1);
		Idle = false;
		mesh.renderer.enabled = true;
		textmesh.text = text;
		// With integer arguments this picks a whole tilt from -45 to 44 degrees.
		float randomangle = Random.Range(-45, 45);
		transform.Rotate (transform.forward, randomangle);
		// The direction is taken after the tilt, so the throw is sideways, while the rotation is
		// reset below so the text is drawn upright.
		Vector3 direction = transform.up*force;
		float t = 0;
		// For example, "45" gives 3, "10" gives about 0.67 and is raised to 2, and "150" gives 10
		// and is cut to 5.
		textmesh.characterSize = Mathf.Clamp(float.Parse(text) / 15,2,5);
		while(t < timetodead)
		{
			renderer.material.color = Color.Lerp(Color.white, Color.clear, t/timetodead);
			// The pull grows with elapsed time, so the arc bends down harder the longer it lasts.
			Vector3 gravity = -Vector3.up*t;
			transform.position += (gravity + direction) * speed;
			transform.rotation = Quaternion.LookRotation(Vector3.forward);
			t += Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
		}		
		Idle = true;
	}
	
	public IEnumerator Floating(string text, float force=1, float speed=1, float timetodead=3)
	{
		transform.localScale = new Vector3(1,1,1);
		Idle = false;
		textmesh.text = text;
		float t = 0;
		Vector3 scale = transform.localScale;
		textmesh.characterSize = 3;
		while(t < timetodead)
		{
			// Lerping from the current color, not from white, compounds the fade so it drops off
			// faster than linear.
			renderer.material.color = Color.Lerp(renderer.material.color, Color.clear, t/timetodead);
			transform.localScale = Vector3.Lerp(scale, scale*1.2f, t/timetodead);
			// The upward step grows with elapsed time, so the label speeds up as it rises.
			transform.position += Vector3.up*t * speed;
			t += Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
		}		
		mesh.renderer.enabled = false;
		Idle = true;
	}
	
	public IEnumerator Icon(Texture2D texture, Transform parent, bool OnFinishDestroy=false, float speed=1, float timetodead=1)
	{
		transform.localScale = new Vector3(1,1,1);
		Idle = false;
		textmesh.text = "";
		GameObject plane = Instantiate(Resources.Load("ProjectAssets/3DModels/Plane"), transform.position,parent.transform.rotation) as GameObject;
        plane.transform.parent = parent;
		Sprite sprite = plane.gameObject.AddComponent<Sprite>();
		sprite.renderer.material = new Material(Shader.Find("Transparent/Cutout/Soft Edge Unlit"));
		
		sprite.XmlAnimData = Resources.Load("ProjectAssets/Misc/AnimData/Bobcadillos") as TextAsset;
		sprite.texture =new Texture2D[1];
		sprite.texture[0] = texture;
		sprite.FPS = 8;
		sprite.SetUp();
		sprite.Play("Play");
		
		float t = 0;
		float timeWait = 0.5f;
		// The icon starts at three times the plane's loaded scale, grows to 4.5 times over the
		// half-second fade-in, then eases back.
		Vector3 originalscale = plane.transform.localScale*3;
		while(t < timeWait  && plane != null)
		{
			plane.renderer.material.color = Color.Lerp(Color.clear, Color.white, t/timeWait);
			plane.transform.localScale = Vector3.Lerp(originalscale, originalscale*1.5f, t/timeWait);
			t += Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
		}
		
		t = 0;
		// The fade-in counts against the total; if timetodead is 0.5 or less the shrink loops are
		// skipped.
		timetodead -= timeWait;
		if(OnFinishDestroy)
		{
			while(t < timetodead && plane != null)
			{
				plane.transform.localScale = Vector3.Lerp(plane.transform.localScale, originalscale, t/timetodead);
				t += Time.deltaTime;
				yield return new WaitForSeconds(Time.deltaTime);
			}		
			Destroy(plane.gameObject);
		}else{
			while(t < timetodead  && plane != null)
			{
				plane.transform.localScale = Vector3.Lerp(plane.transform.localScale, originalscale, t/timetodead);
				t += Time.deltaTime;
				yield return new WaitForSeconds(Time.deltaTime);
			}		
		}
		mesh.renderer.enabled = false;
		Idle = true;
	}
}
