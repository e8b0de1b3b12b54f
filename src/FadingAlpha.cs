/*
 * Fades the alpha of a renderer's material colour in or out over time, and also updates child
 * renderers and, on fade out, grandchildren. SetFade reuses or adds one FadingAlpha component per
 * object, and Launch stops any running fade before starting the new one, so only the latest
 * request runs. Alpha is read from and written to the named colour property.
 */
using UnityEngine;
using System.Collections;

public class FadingAlpha : MonoBehaviour 
{	
	public enum m_FadingType
	{
		IN,
		OUT
	}
	
	public static void SetFade(GameObject go, m_FadingType ft, float speed, float LimitMin = 0, float LimitMax = 1, string property = "_TintColor")
	{
		FadingAlpha fade;
		
		if (go.GetComponent<FadingAlpha>())
			fade = go.GetComponent<FadingAlpha>();
		else
			fade = go.AddComponent<FadingAlpha>();
		
		fade.Launch(go, ft, speed, LimitMin, LimitMax, property);
	}
	
	private void Launch(GameObject go, m_FadingType ft, float speed, float LimitMin = 0, float LimitMax = 1, string property = "_TintColor")
	{
		StopAllCoroutines();
		StartCoroutine( Fade(go, ft, speed, LimitMin, LimitMax, property) );
	}
	
    IEnumerator Fade(GameObject go, m_FadingType ft, float speed, float LimitMin = 0, float LimitMax = 1, string property = "_TintColor") 
    {
		float timeCounter = 0;
		
		if (ft == m_FadingType.IN)
		{
        	timeCounter = 0;
        	while(go.renderer.material.GetColor(property).a < LimitMax)
        	{
	            timeCounter += Time.deltaTime;
	         	// Each step lerps from the current alpha toward LimitMax with t = timeCounter *
	         	// speed, so the step grows over time. Once timeCounter * speed reaches 1, the
	         	// alpha equals LimitMax and the loop ends; for example, speed 2 finishes after
	         	// about half a second.
	         	UpdateAlpha( go, Mathf.Lerp(go.renderer.material.GetColor(property).a, LimitMax, timeCounter * speed), property);
				
				// Check childs
				if (go.transform.GetChildCount() > 0){
					for (int i = 0; i < go.transform.GetChildCount(); i++){
						// Children are lerped from LimitMin rather than from their own alpha, and
						// grandchildren are not touched when fading in.
						if (go.transform.GetChild(i).renderer)
							UpdateAlpha( go.transform.GetChild(i).gameObject, Mathf.Lerp(LimitMin, LimitMax, timeCounter * speed), property);
					}
				}
				
	            yield return new WaitForSeconds(Time.deltaTime);
        	}
		}
		else if (ft == m_FadingType.OUT)
		{
			timeCounter = 0;
        	while(go.renderer.material.GetColor(property).a > LimitMin)
       		{
	            timeCounter += Time.deltaTime;
	            UpdateAlpha( go, Mathf.Lerp(go.renderer.material.GetColor(property).a, LimitMin, timeCounter * speed), property);
				
				// Check childs
				if (go.transform.GetChildCount() > 0){
					for (int i = 0; i < go.transform.GetChildCount(); i++){
						if (go.transform.GetChild(i).renderer)
							UpdateAlpha( go.transform.GetChild(i).gameObject, Mathf.Lerp(go.renderer.material.GetColor(property).a, LimitMin, timeCounter * speed), property);
						
						if (go.transform.GetChild(i).childCount > 0){
							for (int x = 0; x < go.transform.GetChild(i).GetChildCount(); x++){
								// Grandchildren lerp from their parent child's alpha, or from the
								// root's alpha when that child has no renderer.
								if (go.transform.GetChild(i).GetChild(x).renderer)
									UpdateAlpha( go.transform.GetChild(i).GetChild(x).gameObject, Mathf.Lerp((go.transform.GetChild(i).renderer ? go.transform.GetChild(i).renderer : go.renderer).material.GetColor(property).a, LimitMin, timeCounter * speed), property);
							}
						}
					}
				}
	            yield return new WaitForSeconds(Time.deltaTime); 
        	}
		}
		StopAllCoroutines();
    }
	
	private void UpdateAlpha(GameObject go, float alpha, string property)
	{
		Color currentMatColor = go.renderer.material.GetColor(property);
		go.renderer.material.SetColor( property,  new Color(currentMatColor.r, currentMatColor.g, currentMatColor.b, alpha));
	}
}
