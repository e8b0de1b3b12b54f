/*
 * Shows a dimmed full-screen overlay with a spinning image while loading is set. init must be
 * called first to load the image and fix the rotation pivot at the screen centre as it is at that
 * moment.
 */
using UnityEngine;

public class LoadingPlatform : MonoBehaviour {

    //*******************************
    // VARIABLES
    //*******************************

    private float rotAngle = 0;
    private Vector2 pivotPoint;
    private float rotateSpeed = 1.5f;    

	public bool loading = false;
    public Texture2D loadingImage;

    //Distintificador de inicialización
    private bool inited = false;

    //*******************************
    // PUBLIC METHODS
    //*******************************
	
	// Use this for initialization
	void Start () {
	
	}

    public void init()
    {
        loadingImage = Resources.Load("PlatformResources/Textures/GUI/loading") as Texture2D;
        pivotPoint = new Vector2(Screen.width/2, Screen.height/2);
        inited = true;        
    }
	
	void OnGUI () {
        
        GUI.depth = 0;

		if(loading && inited)
		{
            GUI.color = new Color(0.25f, 0.25f, 0.25f, 0.25f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Resources.Load("PlatformResources/Textures/GUI/box_grey") as Texture2D);
            GUI.color = Color.white;
            // The rotation applies to everything drawn after it in this call, and the angle grows
            // by 1.5 degrees on every OnGUI call.
            GUIUtility.RotateAroundPivot(rotAngle, pivotPoint);
            // A square a tenth of the screen width on each side, centred: on 1920x1080 it is 192
            // pixels at (864, 444).
            GUI.DrawTexture(new Rect(Screen.width / 2 - Screen.width * 0.05f, Screen.height / 2 - Screen.width * 0.05f, Screen.width * 0.1f, Screen.width * 0.1f), loadingImage, ScaleMode.ScaleToFit);
            rotAngle += rotateSpeed;
		}
	}

    public void setLoading (bool show)
    {
        loading = show;
    }

    public bool isLoading()
    {
        return loading;
    }
}
