/*
 * Scrolls the main texture offset each frame while play is set, by Xspeed and Yspeed hundredths of
 * a UV unit per second, snapping either axis back to 0 once it leaves the range -1 to 1.
 */
using UnityEngine;

public class TileAnimator : MonoBehaviour 
{
	public float Xspeed;
	public float Yspeed;
	public bool play =false;

	void Update () 
	{
if(play==true)
{
		renderer.material.SetTextureOffset ("_MainTex", renderer.material.GetTextureOffset("_MainTex") + new Vector2(Xspeed * Time.deltaTime*.01f, Yspeed * Time.deltaTime*.01f));
		// Trace: with Yspeed 50 the offset grows 0.5 per second, passes 1 after about two seconds
		// and returns to 0.
		if (renderer.material.GetTextureOffset ("_MainTex").y < -1 || renderer.material.GetTextureOffset ("_MainTex").y >1) {
			renderer.material.SetTextureOffset ("_MainTex", new Vector2 (renderer.material.GetTextureOffset ("_MainTex").x, 0));
		}
		if (renderer.material.GetTextureOffset ("_MainTex").x < -1 || renderer.material.GetTextureOffset ("_MainTex").x >1) {
			renderer.material.SetTextureOffset ("_MainTex", new Vector2 (0, renderer.material.GetTextureOffset ("_MainTex").y));
		}

}
	}
}
