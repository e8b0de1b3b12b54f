/*
 * A mesh button that reacts to press, drag and release input and shows its state by loading
 * texture names from an atlas through AtlasResources, using the suffixes "_ON", "_OFF" or a
 * disable suffix. ButtonEntered starts a press. ButtonDragged handles movement, and
 * ButtonExitClick or ButtonExitDrag ends the press. Together they move m_buttonState between OFF,
 * STATIONARY and DRAGGING and raise the enter, first-drag and end-drag events. SetActive moves it
 * to DISABLE. While dragging, an optional m_dragObject follows the touch through DragFunction or
 * DragFunction3D and is clamped in local space. A chained button mirrors activation changes and
 * the click animation.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(BoxCollider))]
public class ButtonMesh : MonoBehaviour {

    /// <summary>
    /// The button passes itself, so one handler can serve several buttons.
    /// </summary>
    public delegate void ButtonHandler(ButtonMesh button);

    /// <summary>
    /// DISABLE is set only by SetActive(false). OFF is set by Start, by SetActive(true) and by both
    /// exit methods.
    /// </summary>
    public enum ButtonState {
        OFF,
        STATIONARY,
        DRAGGING,
        DISABLE
    }

    public enum ButtonLayer {
        BASE,
        POP_UP
    }

    public event ButtonHandler FirstDragHandler;
    public event ButtonHandler EnterHandler;
    public event ButtonHandler EndDragHandler;

    public AtlasResources.AtlasType m_atlasType;
    /// <summary>
    /// Start treats this exact text as "no texture" and replaces it with null, so SetTextures then
    /// loads nothing.
    /// </summary>
    public string m_textureName = "write the texture name here";	
	public TextMesh[] m_textMeshArray;
	public bool m_active = true;
	public bool m_reactive = true;
	public bool m_isOn = false;
	public bool m_draggable = false;
    public bool m_dragBattle = false;
    public AudioClip m_sound = null;
	public Vector2 m_hitPoint;
    public int ID;
	public GameObject m_dragObject = null;
	public float m_dragObjectVelocity;
	public Vector2 m_dragObjectMinVector;
	public Vector2 m_dragObjectMaxVector;
	public Vector3 m_lastMousePosition;
    public int m_ID;
	
	private bool m_drag = false;
    protected bool m_firstClick = false;
	
	/// <summary>
	/// Receives this button's activation changes with the "_Disable" suffix and resetTexture forced
	/// to true, and runs its own OnClic when this button is clicked.
	/// </summary>
	public ButtonMesh m_chainButton = null;

    protected ButtonState m_buttonState;

    private Vector3 m_initialTouchPosition;

    public ButtonLayer m_layer;

    /// <summary>
    /// Copies each TextMesh's text in order, so the result has one entry per text mesh.
    /// </summary>
    public string[] GetTextArray()
    {
        string[] result = new string[m_textMeshArray.Length];

        for (int i = 0; i < m_textMeshArray.Length; i++)
        {
            result[i] =m_textMeshArray[i].text;
        }
        return result;
    }

    /// <summary>
    /// Assigns by index. With 3 strings and 2 text meshes, the third string is dropped. With 1
    /// string, the second mesh keeps its text.
    /// </summary>
    public void SetTextArray(string[] stringarray)
    {
        for (int i = 0; i < stringarray.Length; i++)
        {
            if(m_textMeshArray.Length > i)
                m_textMeshArray[i].text = stringarray[i];
        }
    }


    /// <summary>
    /// Inactive buttons ignore the press. Otherwise the "_ON" look is loaded only if the atlas has
    /// it, and the touch position is stored for GetInitialButtonPosition before EnterHandler runs.
    /// </summary>
    public void ButtonEntered(Vector3 touchPosition)
    {
        if (m_active)
        {
            m_buttonState = ButtonState.STATIONARY;
            setFirstClick();
            if (AtlasResources.CheckTextureName(m_textureName+"_ON", m_atlasType))
            {
                AtlasResources.UVLoad(transform, m_textureName + "_ON", m_atlasType);
            }
            m_initialTouchPosition = touchPosition;
            
            if (EnterHandler != null)
            {
                EnterHandler(this);
            }
        }
    }

    /// <summary>
    /// Only the first call after any non-dragging state switches to DRAGGING, turns m_drag on and
    /// raises FirstDragHandler. Later calls only move the drag object.
    /// </summary>
    public virtual void ButtonDragged(Vector3 touchPosition)
    {
        if (m_active)
        {
            if (m_buttonState != ButtonState.DRAGGING)
            {
                m_buttonState = ButtonState.DRAGGING;
                SetDrag(true);
                if (FirstDragHandler != null)
                {
                    FirstDragHandler(this);
                }
            }
            // Checking m_drag lets SetDrag(false) stop the object from following while the state
            // is still DRAGGING.
            if (m_dragObject && m_drag)
            {
                Vector3 finalPoint;
                // Moves the object at its own depth, then clamps its local x and y and sets local
                // z to 0. For example, min (-2,-1), max (2,1) and local (3,0.5,4) give (2,0.5,0).
                if (!m_dragBattle)
                {
                    finalPoint = DragFunction(m_dragObject.transform.position, touchPosition, m_dragObjectVelocity);
                    m_dragObject.transform.position = finalPoint;
                    Vector3 myLocalPosition = m_dragObject.transform.localPosition;
                    myLocalPosition.x = Mathf.Clamp(myLocalPosition.x, m_dragObjectMinVector.x, m_dragObjectMaxVector.x);
                    myLocalPosition.y = Mathf.Clamp(myLocalPosition.y, m_dragObjectMinVector.y, m_dragObjectMaxVector.y);
                    myLocalPosition.z = 0;
                    m_dragObject.transform.localPosition = myLocalPosition;
                }
                else
                {
                    // The screen point is taken from this button's transform, not the dragged
                    // object's, and local z is left as it is after clamping.
                    finalPoint = DragFunction3D(transform, touchPosition, m_dragObjectVelocity);
                    m_dragObject.transform.position = finalPoint;
                    Vector3 myLocalPosition = m_dragObject.transform.localPosition;
                    myLocalPosition.x = Mathf.Clamp(myLocalPosition.x, m_dragObjectMinVector.x, m_dragObjectMaxVector.x);
                    myLocalPosition.y = Mathf.Clamp(myLocalPosition.y, m_dragObjectMinVector.y, m_dragObjectMaxVector.y);
                    m_dragObject.transform.localPosition = myLocalPosition;
                }
            }
            // Replaces the "_ON" look from ButtonEntered during the drag. Unlike the other loads,
            // this one is not preceded by CheckTextureName.
            AtlasResources.UVLoad(transform, m_textureName + "_OFF", m_atlasType);
        }
    }

    /// <summary>
    /// The state resets to OFF even when inactive, but the click animation runs only for an active
    /// button.
    /// </summary>
    public virtual void ButtonExitClick()
    {
        m_buttonState = ButtonState.OFF;
        if (m_active)
        {
            StartCoroutine(OnClic());
        }
    }

    /// <summary>
    /// Turning drag off before EndDragHandler runs means handlers see the button already released.
    /// </summary>
    public virtual void ButtonExitDrag()
    {
        m_buttonState = ButtonState.OFF;
        if (m_active)
        {
            SetDrag(false);
            AtlasResources.UVLoad(transform, m_textureName + "_OFF", m_atlasType);
            if (EndDragHandler != null)
            {
                EndDragHandler(this);
            }
        }
    }

    public ButtonState GetButtonState()
    {
        return m_buttonState;
    }

    public void SetButtonState(ButtonState state)
    {
        m_buttonState = state;
    }

    public Vector3 GetInitialButtonPosition()
    {
        return m_initialTouchPosition;
    }

	// Use this for initialization
	void Start () {
        // Must run before SetTextures, which skips null names.
        if (m_textureName == "write the texture name here")
        {
            m_textureName = null;
        }
        SetTextures(m_textureName);
        m_buttonState = ButtonState.OFF;
	}

    public bool getDrag()
    {
        return m_drag;
    }

	public void SetDrag(bool drag) {
        m_drag = drag;
	}

	public void SetReactive(bool reactive) {
        m_reactive = reactive;
	}

	/// <summary>
	/// The "3D_OBJECT" test reads the stored name, not the argument, so such a button never takes
	/// textures through either overload.
	/// </summary>
	public void SetTextures(string textureName){
        if (textureName != null && m_textureName != "3D_OBJECT")
        {
            SetTextures(textureName, m_atlasType);
        }
	}

    public void SetTextures(string textureName, AtlasResources.AtlasType atlasType, bool overrideAtlas=false)
    {
        if (textureName != null && m_textureName != "3D_OBJECT")
        {
            m_atlasType = atlasType;
            m_textureName = textureName;
            // Keeps the plain name if the atlas has it, otherwise appends "_OFF": "play" becomes
            // "play_OFF" when "play" is missing. m_textureName keeps the base name, so later
            // suffixes build on it.
            textureName += (AtlasResources.CheckTextureName(textureName, atlasType) ? "" : "_OFF");
            AtlasResources.UVLoad(transform, textureName, atlasType, overrideAtlas);
        }
    }

	/// <summary>
	/// Hiding also deactivates the button through SetActive, which turns the collider off and
	/// propagates along the chain. With recursively set, the renderers found include this object's
	/// own.
	/// </summary>
	public void SetVisible(bool visible, bool recursively = true, bool resetTexture = true){
        if (recursively)
        {
            Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
            foreach (Renderer item in renderers)
            {
                item.enabled = visible;
            }
        }
        else renderer.enabled = visible;
        collider.enabled = visible;
		SetActive(visible, "_Disable", resetTexture);
	}

	/// <summary>
	/// Nothing happens unless the value changes, so repeated calls neither reload textures nor
	/// propagate again through the chain.
	/// </summary>
	public void SetActive(bool active, string disableSufix = "_Disable", bool resetTexture=true){
        if (m_active != active)
        {
            m_active = active;
            collider.enabled = active;

            if (m_chainButton)
                m_chainButton.SetActive(active, "_Disable", true);
            // A missing "_OFF" or suffixed texture leaves the current look in place, but the state
            // still changes.
            if (active)
            {
                if (resetTexture && AtlasResources.CheckTextureName(m_textureName + "_OFF", m_atlasType))
                {
                    AtlasResources.UVLoad(transform, m_textureName + "_OFF", m_atlasType);
                }
                m_buttonState = ButtonState.OFF;

            }
            else
            {
                if(resetTexture && AtlasResources.CheckTextureName(m_textureName + disableSufix, m_atlasType))
                {
                    AtlasResources.UVLoad(transform, m_textureName + disableSufix, m_atlasType);
                }
                m_buttonState = ButtonState.DISABLE;
            }
        }
	}

    /// <summary>
    /// The collider stays off for the whole animation, so no new hit can restart it. A reactive
    /// button moves one unit along its forward axis and back again after waiting Time.deltaTime
    /// seconds, about one frame.
    /// </summary>
    public IEnumerator OnClic()
    {
        if (m_active)
        {
            this.collider.enabled = false;
            if (m_chainButton)
                StartCoroutine(m_chainButton.OnClic());
            if (m_reactive)
                transform.position += transform.forward;

            if (AtlasResources.CheckTextureName(m_textureName + "_ON", m_atlasType))
            {
                AtlasResources.UVLoad(transform, m_textureName + "_ON", m_atlasType);
            }
            AudioManager.SetAudioPlay(null, m_sound, 1f, false);

            yield return new WaitForSeconds(Time.deltaTime);

            if (m_reactive)
                transform.position -= transform.forward;

            // With m_isOn set, the "_ON" look stays after the click.
            if (!m_isOn)
            {
                // Falls back to the base name when the atlas has no "_OFF" variant.
                AtlasResources.UVLoad(transform, AtlasResources.CheckTextureName(m_textureName + "_OFF", m_atlasType) ? m_textureName + "_OFF" : m_textureName, m_atlasType);
            }
            this.collider.enabled = true;
        }
    }

    /// <summary>
    /// On mobile, a moving first touch adds its delta and returns at once. Otherwise a GUI
    /// MouseDrag event adds its delta with y negated. Event.current is read, so this belongs in GUI
    /// event handling. For a delta of (3,4) and a multiplier of 2, the mouse path adds (6,-8).
    /// </summary>
    public static Vector2 DragFunction(Vector2 scrollBar, int multiplier = 1)
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.y = Screen.height - mousePosition.y;
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    Vector2 delta = Input.GetTouch(0).deltaPosition;
                    scrollBar = scrollBar + (delta * multiplier);
                    return scrollBar;
                }
            }
        }
        if (Event.current.type == EventType.MouseDrag)
        {
            Vector2 delta = Event.current.delta;
            delta.y *= -1;
            scrollBar = scrollBar + (delta * multiplier);
        }
        return scrollBar;
    }

    /// <summary>
    /// Moves the position's screen point toward the touch by multiplier times the gap. Screen
    /// (100,200), touch (140,220) and multiplier 0.5 give (120,210); a multiplier of 1 jumps
    /// straight to the touch. Without a held button or moving touch, the point is unchanged.
    /// </summary>
    public Vector3 DragFunction(Vector3 position, Vector3 touchPosition, float multiplier)
    {
        Vector3 screenPoint = Camera.mainCamera.WorldToScreenPoint(position);
        Vector3 delta;
        bool touchMoved = false;
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    delta = touchPosition - screenPoint;
                    screenPoint = screenPoint + (delta * multiplier);
                    touchMoved = true;
                }
            }
        }
        if (!touchMoved && Input.GetMouseButton(0))
        {
            delta = touchPosition - screenPoint;
            screenPoint = screenPoint + (delta * multiplier);
        }
        Vector3 final;
        // The result is projected back at the z distance between the main camera and the original
        // position, less the near clip plane.
        float atZ = position.z - Camera.mainCamera.transform.position.z;
        final = Camera.mainCamera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, atZ - Camera.mainCamera.nearClipPlane));
        return final;


    }

    /// <summary>
    /// Same stepping as DragFunction, measured from the given transform, which hides the
    /// component's own transform inside this method. The HUD camera supplies the screen point only
    /// when a duel manager exists and the event mode is not Game. It projects back whenever a duel
    /// manager exists, always at the main camera's near clip plane plus 0.01.
    /// </summary>
    public Vector3 DragFunction3D(Transform transform, Vector3 touchPosition, float multiplier)
    {
        Vector3 delta = new Vector3(0, 0, 0);
        Vector3 screenPoint = Vector3.zero;
        if (DuelManager.GetDuelManager() && DuelManager.s_eventMode != HCMap.EventMode.Game)
        {
            screenPoint = Player.GetPlayer(false).m_playercontroller.m_HUDcamera.WorldToScreenPoint(transform.position);
        }
        else
        {
            screenPoint = Camera.mainCamera.WorldToScreenPoint(transform.position);
        }
        bool touchMoved = false;
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    delta = touchPosition - screenPoint;
                    screenPoint = screenPoint + (delta * multiplier);
                    touchMoved = true;
                }
            }
        }
        if (!touchMoved && Input.GetMouseButton(0))
        {
            delta = touchPosition - screenPoint;
            screenPoint = screenPoint + (delta * multiplier);
        }
        Vector3 final = Vector3.zero;
        if (DuelManager.GetDuelManager())
	    {
	       	final = Player.GetPlayer(false).m_playercontroller.m_HUDcamera.ScreenToWorldPoint(
                new Vector3(screenPoint.x, screenPoint.y, Camera.mainCamera.nearClipPlane + 0.01f));
	    }
        else
        {
            final = Camera.mainCamera.ScreenToWorldPoint(
               new Vector3(screenPoint.x, screenPoint.y, Camera.mainCamera.nearClipPlane + 0.01f));

        }
        return final;
    }

    /// <summary>
    /// Runs at the start of every press from ButtonEntered.
    /// </summary>
    public void setFirstClick()
    {
        m_firstClick = false;
    }
}
