/*
 * Shows a loading screen that survives scene loads and slides a marker from its start x toward an
 * end x as loading phases are reported. SetUp places the screen, shows it, picks an ad banner and
 * resets progress. LoadingStatus sets the phase and Update eases the marker toward the matching x.
 * The Loaded coroutine waits out a minimum display time and any ad placement, then hides the
 * screen and puts the marker back.
 */
using UnityEngine;
using System.Collections;

public class Loading : MonoBehaviour
{
	public Sprite peloteja;
	public int actualLoadingPhase;
	public int maxLoadingPhases;
	public bool isVS;
	public bool loaded;

	public Camera m_camera;
	
	float pelotejaStartPos;
	float pelotejaEndPos;
	float pelotejaActualPos;

	public static int s_counterBigAd=0;

	private float m_started_time;
	
	public void Start()
	{
		DontDestroyOnLoad( this );
		m_camera.enabled = false;
		pelotejaStartPos = peloteja.transform.localPosition.x;
		// The end x is the start x doubled on the other side, so a start of 100 gives an end of
		// -200.
		pelotejaEndPos = -peloteja.transform.localPosition.x * 2;
	}

	public static Loading GetLoading()
	{
		return FindSceneObjectsOfType( typeof( Loading ) )[0] as Loading;
	}
	
	public virtual void SetUp( Vector3 position, bool addAdCounter )
	{
		TextBox.createBox = false;
		TextBox.waiting = false;
		
		peloteja.Play( "Walk", false, false, 0 );

		if( Application.loadedLevelName != "Online" )
		{
			// Calls with addAdCounter raise the counter. Once it has reached 10, the next call
			// resets it to 0 and draws the DrawCharBoostBanner banner instead of the Tapjoy ones.
			if( s_counterBigAd >= 10 )
			{
				s_counterBigAd = 0;
				StartCoroutine( PluginManager.DrawCharBoostBanner() );
			}
			else
			{
				if( addAdCounter ) s_counterBigAd += 1;
				PluginManager.iOSDrawTapjoyBanner(false);
				PluginManager.AndroidDrawTapjoyBanner(false);
			}
		}

		m_started_time = Time.time;

		m_camera.enabled = true;
		HUDController.SetActiveRendererRecursively( transform, true );
		isVS = false;
		transform.position = position;
		actualLoadingPhase = 0;
		pelotejaActualPos = pelotejaStartPos;
		maxLoadingPhases = 5;
		Popup.Tip();
		loaded = true;
	}
	
	public virtual void Update()
	{
		if (loaded)
		{
			// With start 100, end -200 and phase 2 of 5, the target is 100 - 300*2/5 = -20.
			// Lerping by deltaTime closes a frame-sized fraction of the gap each frame.
			pelotejaActualPos = pelotejaStartPos-((pelotejaStartPos-pelotejaEndPos)*(actualLoadingPhase)/maxLoadingPhases);
			peloteja.transform.localPosition = new Vector3(Mathf.Lerp( peloteja.transform.localPosition.x, pelotejaActualPos, Time.deltaTime), peloteja.transform.localPosition.y, peloteja.transform.localPosition.z );
		}
	}

	public virtual void RecievePlayerData( GameObject character, int charIndex )
	{

	}

	public virtual void LoadingStatus( int phase ) {
		actualLoadingPhase = phase;
		pelotejaActualPos = pelotejaStartPos-((pelotejaStartPos-pelotejaEndPos)*(actualLoadingPhase)/maxLoadingPhases);
	}
	
	public IEnumerator Loaded()
	{
		if( Application.loadedLevelName != "Online" )
		{
			// Keeps the screen up for at least 3 seconds after SetUp.
			if (Time.time - m_started_time < 3f)
        		yield return new WaitForSeconds(3f - (Time.time - m_started_time));

			while( PluginManager.m_ChartBoost_Placement )
			{
				yield return null;
			}

			PluginManager.removeAdBanner();
		}

		TextBox.createBox = false;
		TextBox.waiting = false;
		Popup.s_showingPopup = false;

		yield return new WaitForSeconds(0.2f);
		
		transform.position = new Vector3(500, 500, 500);
		m_camera.enabled = false;
		loaded = false;
		peloteja.transform.localPosition = new Vector3(pelotejaStartPos, peloteja.transform.localPosition.y, peloteja.transform.localPosition.z);
		peloteja.Stop();
	}
}
