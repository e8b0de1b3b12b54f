/*
 * Sets shared runtime state for a scene. Start stores the screen-size-to-DPI ratio, loads atlas
 * data, prepares the AES encrypter once, and creates the Popup, AudioManager, Settings and
 * PluginManager objects if the scene lacks them. It also sets the main camera's transparency
 * sorting by scene.
 */
using UnityEngine;

[RequireComponent(typeof(BMManager))]
public class UniversalManager : Photon.MonoBehaviour
{
    public static Vector2 s_dpiRatio;    
    GUIDebug m_guiDebug;

    public virtual void Start()
    {
        // The static ratio is recalculated on each Start, so a later manager overwrites it.
        s_dpiRatio = CalculateDPIRatio();

        AtlasReader.SetUp( "AtlasInfo" );
        AtlasResources.SetUp();
            
        if ( DataBase.s_encrypterAES == null )
        {
            DataBase.SetEncrypterAES();
        }

        // Each helper is created only when none exists in the scene, so several managers across
        // scenes do not duplicate it.
        if ( FindSceneObjectsOfType( typeof( Popup ) ).Length == 0 )
        {
            new GameObject( "PopUp" ).AddComponent<Popup>();
        }

        if ( FindSceneObjectsOfType( typeof( AudioManager ) ).Length == 0 )
        {
            new GameObject( "AudioManager" ).AddComponent<AudioManager>();
        }

        if ( FindSceneObjectsOfType( typeof( Settings ) ).Length == 0 )
        {
            new GameObject( "Settings" ).AddComponent<Settings>();
        }
        
        if ( FindSceneObjectsOfType( typeof( PluginManager ) ).Length == 0 )
        {
            new GameObject( "PluginManager" ).AddComponent<PluginManager>();
        }

        // The Battle and Online scenes sort transparency by perspective distance, and every other
        // scene sorts orthographically.
        if ( Application.loadedLevelName == "Battle" || Application.loadedLevelName == "Online" )
        {
            if ( Camera.mainCamera != null && Camera.mainCamera.transparencySortMode != TransparencySortMode.Perspective )
            {
                Camera.mainCamera.transparencySortMode = TransparencySortMode.Perspective;
            }
        }
        else
        {
            if ( Camera.mainCamera != null && Camera.mainCamera.transparencySortMode != TransparencySortMode.Orthographic )
            {
                Camera.mainCamera.transparencySortMode = TransparencySortMode.Orthographic;
            }  
        }
    }

    public static Vector2 CalculateDPIRatio()
    {
        float dpi = Screen.dpi;
        // Screen.dpi is 0 when unknown; 30 is used then, as UniversalGUI does.
        if ( dpi == 0 )
        {
            dpi = 30f;
        }
        Vector2 screenResolution = new Vector2( Screen.width, Screen.height);
        // The screen size in pixels is divided by DPI, giving the size in inches. For example,
        // 1920x1080 at 320 dpi gives (6, 3.375), and with the fallback of 30 it gives (64, 36).
        return screenResolution / dpi;
    }
}
