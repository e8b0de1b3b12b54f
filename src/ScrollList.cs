/*
 * Shows a list of Hashtable entries through a few copies of a slot button, as a carousel that
 * wraps around. Each entry supplies Strings, TextureName and ButtonID, and may add AtlasType,
 * ChildTextureName, ChildAtlasType, SecondChildTextureName and ProgressBar. Dragging or
 * AutoScrollThroughList calls ScrollThroughList, which moves every slot and refades it by distance
 * from the list centre. A slot that fades below 0.1 alpha becomes inactive; it then jumps to the
 * other end and takes the next entry, so the slots cover any number of entries. Releasing a drag
 * snaps the slot nearest the centre onto it over 0.2 seconds. SetUp must run first, since
 * scrolling reads the first slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScrollList : ButtonMesh {

    public enum Alignment
    {
        UP, 
        CENTER, 
        DOWN,
        DEFAULT
    };

    public enum Direction
    {
        VERTICAL,
        HORIZONTAL,
        DEFAULT
    };

    /// <summary>
    /// Scales the mouse position change per drag event into the scroll velocity given to
    /// ScrollThroughList.
    /// </summary>
    public float m_PCMultiplier = 8;

    /// <summary>
    /// Scales the touch delta per drag event; Start replaces the inspector value with 9.
    /// </summary>
    public float m_TouchMultiplier = 4;

    public ButtonMesh parentObject;

    public ButtonMesh[] m_arrows;

    public List<Hashtable> m_buttonListArray = new List<Hashtable>();
    public int m_index;

    public Collider m_viewArea;

    public Direction m_currentDirection;
    public bool m_perspective = true;
    public float m_distanceBetweenObjects;
    public Vector2 m_maxScale;
    public Vector2 m_minScale;

    public bool m_autoscrolling = false;

    /// <summary>
    /// TextureName of the slot last snapped by a call other than a drag release; while m_isOn,
    /// slots showing that entry use its "_ON" texture.
    /// </summary>
    private string m_currentTextureNameButtonOn = null;
    /// <summary>
    /// True only inside ScrollThroughList; GetSelectedElement returns null while it is set.
    /// </summary>
    private bool m_isScrolling;
    /// <summary>
    /// Slots that fit the view, always odd; m_actualViewElements is this or the entry count,
    /// whichever is smaller.
    /// </summary>
    private int m_viewElements;
    private int m_actualViewElements;
    private float m_indexDivider;
    private List<ButtonMesh> m_actualButtonList = new List<ButtonMesh>();
    public Alignment m_currentAlignment = Alignment.CENTER;
    /// <summary>
    /// Direction sign for vertical steps; with 1 each later slot sits one spacing lower.
    /// </summary>
    private int m_multiplier = 1;
    /// <summary>
    /// Point the selected slot is snapped to and from which fading is measured; set by
    /// RecalculateCenter.
    /// </summary>
    private Vector3 m_listCenter;

    public void Start()
    {
        m_TouchMultiplier = 9;
    }
    public virtual void SetActive(bool _value)
    {
        // Changes the collider and m_active only when the state actually flips; ScrollThroughList
        // does nothing while inactive.
        if (m_active && !_value)
        {
            collider.enabled = false;
            m_active = false;             
        }
        else if (!m_active && _value)
        {
            collider.enabled = true;
            m_active = true;
        }  
    }

    /// <summary>
    /// Scrolls at the given speeds, in units per second, until the slot nearest the centre has
    /// buttonID, then snaps it. buttonID must belong to some entry and a speed must be nonzero, or
    /// the loop never exits.
    /// </summary>
    public IEnumerator AutoScrollThroughList(int buttonID, float speedX = 0, float speedY = 0)
    {
        bool finded = false;
        m_autoscrolling = true;
        List<ButtonMesh> list = m_actualButtonList;

        while (!finded)
        {
            ScrollThroughList(new Vector2(speedX, speedY));

            list = m_actualButtonList;

            // Waiting about one frame lets the move settle before the selected slot is read.
            yield return new WaitForSeconds(Time.deltaTime);  

            ButtonMesh button = GetSelectedElement();
            if (button.m_ID == buttonID)
            {
                SnapList(button);
                finded = true;
            }
        }
        m_autoscrolling = false;
    }

    /// <summary>
    /// Returns the slot nearest m_listCenter among those with an enabled renderer, starting from
    /// slot 0 whatever its state; null while scrolling or when there are no slots.
    /// </summary>
    public ButtonMesh GetSelectedElement()
    {
        ButtonMesh elementToReturn = null;
        if(!m_isScrolling && m_actualButtonList != null && m_actualButtonList.Count > 0)
        {
            elementToReturn = m_actualButtonList[0];
            float smallestDistance = Vector3.Distance(m_actualButtonList[0].transform.position, m_listCenter);

            for (int i = 0; i < m_actualButtonList.Count; i++)
            {
                ButtonMesh actualButton = m_actualButtonList[i];
                if (Vector3.Distance(actualButton.transform.position, m_listCenter) < smallestDistance && !m_isScrolling && actualButton.renderer.enabled)
                {
                    smallestDistance = Vector3.Distance(actualButton.transform.position, m_listCenter);
                    elementToReturn = actualButton;
                }
            }
        }
        
       return elementToReturn;
            
    }

    /// <summary>
    /// Shows a new list. The visible slots are copies of parentObject, the list's own slot button,
    /// laid out along the direction from the list centre, with the entry at index centred. A list
    /// as long as the view or longer gets one slot per view element, which ScrollThroughList
    /// recycles; a shorter one gets one slot per entry, in order, and does not scroll.
    /// </summary>
    public void SetUp(List<Hashtable> buttonList, Direction direction = Direction.DEFAULT, Alignment alignment = Alignment.DEFAULT, int index = 0)
    {
        ClearList();
        m_buttonListArray = buttonList;
        if (direction != Direction.DEFAULT)
        {
            m_currentDirection = direction;
        }
        if (alignment != Alignment.DEFAULT)
        {
            m_currentAlignment = alignment;
        }
        // Clamps the start entry into range; an empty list gives 0.
        m_index = Mathf.Clamp(index, 0, Mathf.Max(0, buttonList.Count - 1));

        float viewLength = (m_currentDirection == Direction.HORIZONTAL) ? m_viewArea.bounds.size.x : m_viewArea.bounds.size.y;
        // Slots fit in the view by truncation: a view 10 long with a spacing of 3 gives 3; a
        // spacing of 0 or less gives 1.
        m_viewElements = (m_distanceBetweenObjects > 0) ? (int)(viewLength / m_distanceBetweenObjects) : 1;
        // An odd count keeps one slot on the centre.
        m_viewElements = Mathf.Max(1, m_viewElements) | 1;
        m_actualViewElements = Mathf.Min(buttonList.Count, m_viewElements);
        // The centre must be known before slots are placed; the second call at the end fades the
        // new slots.
        RecalculateCenter();

        // The template is hidden so only its copies show; each copy is activated below.
        parentObject.gameObject.SetActive(false);
        int slots = m_actualViewElements;
        // A CENTER list shorter than the view is centred on its middle entry.
        if (slots < m_viewElements && m_currentAlignment == Alignment.CENTER)
        {
            m_index = slots / 2;
        }
        // Slots run downward for VERTICAL and rightward for HORIZONTAL, one spacing apart.
        Vector3 step = ((m_currentDirection == Direction.VERTICAL) ? -Vector3.up * m_multiplier : Vector3.right) * m_distanceBetweenObjects;
        for (int i = 0; i < slots; i++)
        {
            // A full list spreads slots symmetrically, so 5 slots get offsets -2 to 2; a short
            // non-CENTER list places entry m_index at the centre and the others relative to it.
            int offset = (slots < m_viewElements && m_currentAlignment != Alignment.CENTER) ? i - m_index : i - slots / 2;
            // Wraps the entry index in both directions: with 10 entries, m_index 0 and offset -2,
            // this gives 8.
            int entryIndex = ((m_index + offset) % buttonList.Count + buttonList.Count) % buttonList.Count;
            Hashtable entry = buttonList[entryIndex];

            ButtonMesh slot = (ButtonMesh)Instantiate(parentObject);
            slot.name = parentObject.name;
            // Copies share the template's parent, so they move and scale with the same object.
            slot.transform.parent = parentObject.transform.parent;
            slot.transform.position = m_listCenter + step * offset;
            slot.gameObject.SetActive(true);
            slot.SetTextArray((string[])entry["Strings"]);
            string textureName = (string)entry["TextureName"];
            if (m_isOn && textureName.Equals(m_currentTextureNameButtonOn))
            {
                textureName += "_ON";
            }
            if (entry.Contains("AtlasType"))
            {
                slot.SetTextures(textureName, (AtlasResources.AtlasType)entry["AtlasType"]);
            }
            else
            {
                slot.SetTextures(textureName);
            }
            slot.m_ID = (int)entry["ButtonID"];
            if (entry.Contains("ChildTextureName"))
            {
                // An entry with ChildTextureName requires the slot to have a child named Icon
                // carrying a ButtonMesh.
                ButtonMesh icon = slot.transform.FindChild("Icon").GetComponent<ButtonMesh>();
                if (entry.Contains("ChildAtlasType"))
                {
                    icon.SetTextures((string)entry["ChildTextureName"], (AtlasResources.AtlasType)entry["ChildAtlasType"]);
                }
                else
                {
                    icon.SetTextures((string)entry["ChildTextureName"]);
                }
            }
            if (entry.Contains("SecondChildTextureName"))
            {
                slot.transform.FindChild("Icon2").GetComponent<ButtonMesh>().SetTextures((string)entry["SecondChildTextureName"]);
            }
            m_actualButtonList.Add(slot);
            if (entry.Contains("ProgressBar"))
            {
                UpdateProgressBar(entryIndex, slot);
            }
        }
        RecalculateCenter();
    }

    public List<ButtonMesh> GetVisibleButtons()
    {
        return m_actualButtonList;
    }


    public override void ButtonDragged(Vector3 touchPosition)
    {
        if(m_active)
        {
            // A list shorter than the view has a slot for every entry and no spare to recycle, so
            // drags are ignored.
            if(m_actualViewElements < m_viewElements ) {
	            
	            return;
	        }
            if (m_buttonState != ButtonState.DRAGGING)
            {
                m_buttonState = ButtonState.DRAGGING;
                SetDrag(true);

                SetStateButtonList(ButtonState.DRAGGING);
            }

            // The first event of a drag only records the position, so its mouse delta is zero.
            if (!m_firstClick)
            {
                m_firstClick = true;
                m_lastMousePosition = touchPosition;
            }

            // Touch input uses the finger's frame delta; mouse input uses the position change
            // since the last event, each with its own multiplier.
            Vector3 delta =  (Input.touchCount > 0) ? (Vector3)Input.GetTouch(0).deltaPosition * m_TouchMultiplier : ((touchPosition - m_lastMousePosition)* m_PCMultiplier);

            // Each axis is capped at a quarter of the screen, in integer division: a height of 800
            // caps delta.y at ±200.
            if(delta.y > Screen.height/4)
            {
                delta.y = Screen.height/4;
            }
            else if(delta.y < -Screen.height/4)
            {
                delta.y = -Screen.height/4;
            }

            if(delta.x > Screen.width/4)
            {
                delta.x = Screen.width/4;
            }
            else if(delta.x < -Screen.width/4)
            {
                delta.x = -Screen.width/4;
            }

            // Only the axis of the list's direction is passed; ScrollThroughList treats it as a
            // velocity and multiplies by Time.deltaTime.
            ScrollThroughList((m_currentDirection == Direction.VERTICAL) ? new Vector3(0, delta.y) : new Vector3(delta.x, 0));

            m_lastMousePosition = touchPosition;
        }
    }

    public override void ButtonExitDrag()
    {
        base.ButtonExitDrag();

        SetStateButtonList(ButtonState.OFF);
        // Slots return to OFF before the nearest one is snapped to the centre.
        SnapScrollList();
    }

    public void RecalculateCenter()
    {
        if (m_currentAlignment != Alignment.CENTER)
        {
            // Any alignment other than CENTER moves the centre from the view bounds along the view
            // area's up or right axis by half the slot count times the spacing: 5 slots two apart
            // move it 4 units.
            m_listCenter = m_viewArea.bounds.center + (m_multiplier * ((m_currentDirection == Direction.VERTICAL) ? m_viewArea.transform.up : m_viewArea.transform.right) * (m_viewElements / 2) * m_distanceBetweenObjects);
        }
        else
        {
            m_listCenter = m_viewArea.transform.position;
        }
        SetAlpha();

    }

    private void SetStateButtonList(ButtonState state)
    {
        for (int i = 0; i < m_actualButtonList.Count; i++)
        {
            m_actualButtonList[i].SetButtonState(state);
        }
    }

    public void SnapList(ButtonMesh button, bool isScroll = false)
    {

        // Only the offset along the scroll axis is kept below, so snapping never moves the list
        // sideways.
        Vector2 distance = new Vector2(m_listCenter.x - button.transform.position.x, m_listCenter.y - button.transform.position.y);
	    if(!isScroll) {
	       // Drag-release snaps pass isScroll and leave the recorded on-texture unchanged.
	       m_currentTextureNameButtonOn = button.m_textureName;
	    }
        if (m_currentDirection == Direction.HORIZONTAL)
        {
            distance.y = 0;
        }
        else
        {
            distance.x = 0;
        }

         StartCoroutine(SnapScrollListTime(distance));

    }

    private void SnapScrollList()
    {
        ButtonMesh button = GetSelectedElement();
        SnapList(button, true);
    }

    private IEnumerator SnapScrollListTime(Vector2 distance)
    {
        float time = 0.2f;
        float counterTime = 0;
        Vector2 actualDistance = Vector2.zero;
        Vector2 remainingDistance = distance;
        while (counterTime < time)
        {
            counterTime += Time.deltaTime;
            // Each frame covers the fraction counterTime/0.2 of what is left: with 0.05 s frames
            // and a distance of 1, that is 0.25, then 0.375, then 0.28125, then the last 0.09375.
            Vector2 deltaTimeDistance = new Vector2(Mathf.Lerp(0, remainingDistance.x, counterTime * (1 / time)), Mathf.Lerp(0, remainingDistance.y, counterTime * (1 / time)));
            // Dividing by Time.deltaTime cancels the multiplication inside ScrollThroughList, so
            // the slots move exactly deltaTimeDistance.
            ScrollThroughList(deltaTimeDistance / Time.deltaTime);
            actualDistance += deltaTimeDistance;
            remainingDistance -= deltaTimeDistance;
            yield return new WaitForSeconds(Time.deltaTime);
        }
        // Whatever the loop left over, usually only rounding, is applied in one last step.
        distance -= actualDistance;
        ScrollThroughList(distance / Time.deltaTime);
        HUDController.SetAlphaChildRecursively(GetSelectedElement().transform, 1, "_TintColor");
    }

    private void ScrollThroughList(Vector2 delta)
    {
        if(m_active)
        {
	        // When arrows exist there must be at least two: index 1 is used for positive motion
	        // and index 0 otherwise.
	        if(m_arrows.Length != 0) {
	        	float deltaAux = (m_currentDirection == Direction.VERTICAL) ? delta.y : delta.x;
	            ButtonMesh arrow = (deltaAux > 0) ? m_arrows[1] : m_arrows[0];
	            StartCoroutine(SetArrowState(arrow));
	        }
            // Callers pass per-second velocities; this turns them into this frame's distance.
            delta *= Time.deltaTime;
            m_isScrolling = true;
            for(int i = 0; i < m_actualButtonList.Count; i++)
            {
                ButtonMesh element = m_actualButtonList[i];
                element.transform.position += new Vector3(delta.x, delta.y, 0);
                SetAlpha(element);
            }

            // m_index is the entry on the centre slot. A slot that SetAlpha made inactive at the
            // front moves behind the last one and takes the entry half the slot count ahead. At
            // most one slot is recycled per call.
            if(!m_actualButtonList[0].m_active)
            {
                // Moving it by the slot count times the spacing puts it one spacing past the
                // current last slot.
                m_actualButtonList[0].transform.position += ((m_currentDirection == Direction.VERTICAL) ? -Vector3.up*m_multiplier : Vector3.right)*m_actualButtonList.Count * m_distanceBetweenObjects;
                m_actualButtonList.Add(m_actualButtonList[0]);
                m_actualButtonList.RemoveRange(0,1);

                m_index ++;
                if(m_index > m_buttonListArray.Count - 1)
                {
                    m_index = 0; 
                }
                
               // Picks the entry half the button count ahead of m_index, wrapping past the end.
               // For example, 10 entries, 5 buttons and m_index 9 give 11, then 1.
               int parcialIndex = (m_index + m_actualButtonList.Count/2) % m_buttonListArray.Count;

                m_actualButtonList[m_actualButtonList.Count - 1].SetTextArray((string[])m_buttonListArray[parcialIndex]["Strings"]);
                if(m_isOn && ((string)m_buttonListArray[parcialIndex]["TextureName"]).Equals(m_currentTextureNameButtonOn)) {
                    m_actualButtonList[m_actualButtonList.Count - 1].SetTextures((string)m_buttonListArray[parcialIndex]["TextureName"]+"_ON");
                } else {
                    m_actualButtonList[m_actualButtonList.Count - 1].SetTextures((string)m_buttonListArray[parcialIndex]["TextureName"]);
                }
                m_actualButtonList[m_actualButtonList.Count - 1].m_ID = (int)m_buttonListArray[parcialIndex]["ButtonID"];    
                
                if(m_buttonListArray[parcialIndex].Contains("ChildTextureName"))
                {
                   string childTextureName = (string)m_buttonListArray[parcialIndex]["ChildTextureName"];
                   m_actualButtonList[m_actualButtonList.Count - 1].transform.FindChild("Icon").GetComponent<ButtonMesh>().SetTextures(childTextureName);
                }

                if(m_buttonListArray[parcialIndex].Contains("SecondChildTextureName"))
                {
                    string childTextureName = (string)m_buttonListArray[parcialIndex]["SecondChildTextureName"];
                    m_actualButtonList[m_actualButtonList.Count - 1].transform.FindChild("Icon2").GetComponent<ButtonMesh>().SetTextures(childTextureName);
                }   
                
                if(m_buttonListArray[parcialIndex].Contains("ProgressBar"))
                {
                   UpdateProgressBar(parcialIndex, m_actualButtonList[m_actualButtonList.Count - 1]);
                }

                // Plays the scroll sound at half volume with random pitch; with no object given,
                // AudioManager places it at the main camera.
                AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Scrolling") as AudioClip, 0.5f, false, 1, false, true);
            }
            else if(!m_actualButtonList[m_actualButtonList.Count - 1].m_active)
            {
                // Mirror case: an inactive last slot moves one spacing before the first and takes
                // the entry half the slot count behind m_index.
                m_actualButtonList[m_actualButtonList.Count - 1].transform.position -= ((m_currentDirection == Direction.VERTICAL) ? -Vector3.up*m_multiplier : Vector3.right) *m_actualButtonList.Count * m_distanceBetweenObjects;
                m_actualButtonList.Insert(0, m_actualButtonList[m_actualButtonList.Count - 1]);
                m_actualButtonList.RemoveRange(m_actualButtonList.Count -1,1);

                m_index --;
                if(m_index < 0)
                {
                    m_index = m_buttonListArray.Count - 1; 
                }
                
               // Picks the entry half the button count behind m_index, wrapping past the start.
               // For example, 10 entries, 5 buttons and m_index 1 give -1, then 9.
               int parcialIndex = ((m_index - m_actualButtonList.Count/2) % m_buttonListArray.Count + m_buttonListArray.Count) % m_buttonListArray.Count;
                m_actualButtonList[0].SetTextArray((string[])m_buttonListArray[parcialIndex]["Strings"]);
                if(m_isOn && ((string)m_buttonListArray[parcialIndex]["TextureName"]).Equals(m_currentTextureNameButtonOn)) {
                    m_actualButtonList[0].SetTextures((string)m_buttonListArray[parcialIndex]["TextureName"]+"_ON");
                } else {
                    m_actualButtonList[0].SetTextures((string)m_buttonListArray[parcialIndex]["TextureName"]);
                }
                m_actualButtonList[0].m_ID = (int)m_buttonListArray[parcialIndex]["ButtonID"];
                
                if(m_buttonListArray[parcialIndex].Contains("ChildTextureName"))
                {
                   string childTextureName = (string)m_buttonListArray[parcialIndex]["ChildTextureName"];
                   m_actualButtonList[0].transform.FindChild("Icon").GetComponent<ButtonMesh>().SetTextures(childTextureName);
                }

                if(m_buttonListArray[parcialIndex].Contains("SecondChildTextureName"))
                {
                    string childTextureName = (string)m_buttonListArray[parcialIndex]["SecondChildTextureName"];
                    m_actualButtonList[0].transform.FindChild("Icon2").GetComponent<ButtonMesh>().SetTextures(childTextureName);
                }    

                if(m_buttonListArray[parcialIndex].Contains("ProgressBar"))
                {
                   UpdateProgressBar(parcialIndex, m_actualButtonList[0]);
                }
            }
            // Resets the slots to DRAGGING after SetAlpha changed their active state.
            SetStateButtonList(ButtonState.DRAGGING);
            m_isScrolling = false;
        }
       
    }

    private void ClearList()
    {
        // Destroys the slot objects from the last SetUp; the list is emptied right away so no old
        // slot is scrolled again.
        foreach(ButtonMesh button in m_actualButtonList)
        {
            Destroy(button.gameObject);
        }
        m_actualButtonList.Clear();
    }

    private void UpdateProgressBar(int index, ButtonMesh button)
    {
        // The ProgressBar value pairs a percentage with the bar texture; the slot needs a child
        // ProgressBarParent holding ProgressBar.
        KeyValuePair<float, Texture2D> pair = ((KeyValuePair<float, Texture2D>)(m_buttonListArray[index]["ProgressBar"]));
        Texture2D progressTex = pair.Value;
        Transform progressBar = button.transform.FindChild("ProgressBarParent").FindChild("ProgressBar");
        progressBar.localPosition = Vector3.zero;
        progressBar.localScale = Vector3.one;
        progressBar.GetComponent<MeshRenderer>().material.mainTexture = progressTex;
        float positionX = progressBar.position.x;
        float localPosZ = progressBar.localPosition.z;

        // Left edge of the full-width bar, measured after the reset to unit scale.
        float initialX = positionX - progressBar.collider.bounds.size.x/2f;

        float initialScale = pair.Key/100f;

        // Lerp clamps the fraction, so 150% fills the bar and a negative value empties it.
        float endScale = Mathf.Lerp(0, 1, initialScale);

        progressBar.localScale = new Vector3(endScale, progressBar.localScale.y, progressBar.localScale.z);

        // Centres the shrunk bar half its new width right of the old left edge, keeping it
        // anchored left: at 40% on a bar 2 wide, the centre moves from x to x - 0.6.
        float finalX = initialX + progressBar.collider.bounds.size.x/2f;
        progressBar.position = new Vector3(finalX, progressBar.position.y, progressBar.position.z);

        // Restores the local depth read after the reset, which setting the world position could
        // have changed.
        Vector3 pos = progressBar.localPosition;
        pos.z = localPosZ;
        progressBar.localPosition = pos;
    }

    private void SetAlpha(ButtonMesh button)
    {
        float alpha = 0;
        float maxArchRight = 2;
        // The fade length depends on side and alignment: UP fades slots below or left of the
        // centre over 4.5 and the others over 0.5, DOWN the reverse; other alignments use 2.
        if(((m_currentDirection == Direction.VERTICAL) && (button.transform.position.y < m_listCenter.y)) || (m_currentDirection == Direction.HORIZONTAL && button.transform.position.x < m_listCenter.x))
        {
	        switch (m_currentAlignment) {
	        	case Alignment.UP:
	        		maxArchRight = 4.5f;
	        		break;
		        case Alignment.DOWN:
		        	maxArchRight = 0.5f;
		        	break;
	        }
        } else {
	        switch (m_currentAlignment) {
	        	case Alignment.UP:
		        	maxArchRight = 0.5f;
		        	break;
	        	case Alignment.DOWN:
	        		maxArchRight = 4.5f;
	        		break;
	        }
        }

        // The small addition keeps the division below finite when a slot sits exactly on the
        // centre.
        float distance = Vector3.Distance(m_listCenter, button.transform.position) + 0.001f;
        float baseDistance = m_distanceBetweenObjects * m_viewElements * maxArchRight;
        float multiplier = Mathf.Sqrt(baseDistance/distance);

        multiplier = Mathf.Clamp(multiplier, 0, multiplier);
        // Alpha falls from near 1 at the centre to 0 at a quarter of baseDistance and below 0
        // beyond. With a spacing of 2, 5 slots and a factor of 2, baseDistance is 20: a distance
        // of 1.25 gives 0.5, and 5 gives 0.
        alpha = 1 - 2/(multiplier);

        if(m_perspective)
        {
        if(m_currentDirection == Direction.VERTICAL)
            {
            // In the vertical case the slot is pushed back in local depth by alpha times its
            // collider height.
            float nextPosition = alpha*((m_currentDirection == Direction.VERTICAL)? button.GetComponent<BoxCollider>().size.y :button.GetComponent<BoxCollider>().size.x);
            button.transform.localPosition = new Vector3(button.transform.localPosition.x, button.transform.localPosition.y, nextPosition);
            }
            else
       
                {

                // Horizontal slots scale between m_minScale and m_maxScale by alpha, clamped, so
                // faded slots get the minimum scale.
                float currentScaleX = Mathf.Lerp(m_minScale.x, m_maxScale.x, alpha);



                float currentScaleY = Mathf.Lerp(m_minScale.y, m_maxScale.y, alpha);
                button.transform.localScale = new Vector3(currentScaleX, currentScaleY, button.transform.localScale.z);
            }
        }
        HUDController.SetAlphaChildRecursively(button.transform, alpha, "_TintColor");
        // Alpha of 0.1 or more needs a distance up to about 0.2 of baseDistance, 4.05 in the
        // example above; slots farther out become hidden and inactive, which lets
        // ScrollThroughList recycle them.
        bool active = (alpha < 0.1f) ? false : true;
        button.SetVisible(active, true, true);
        button.SetActive(active, "_Disable", true);
    }

    private void SetAlpha()
    {
        for(int i = 0; i < m_actualButtonList.Count; i++)
        {
            SetAlpha(m_actualButtonList[i]);
        }
       ButtonMesh selectedElement = GetSelectedElement();
        if(selectedElement != null)
        {
            // The selected slot is shown fully opaque whatever its distance.
            HUDController.SetAlphaChildRecursively(selectedElement.transform, 1, "_TintColor");
        }

    }

    private IEnumerator SetArrowState(ButtonMesh arrow)
    {
        // Waits until the current scroll step has finished, then half a second more.
        while(m_isScrolling)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f); 

    }
}
