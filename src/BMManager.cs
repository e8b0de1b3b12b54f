using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Delivers the touches (or the mouse, where there are none) to the ButtonMesh under them. A press
/// enters the button, a move drags a draggable one, and a release ends the drag or clicks the button
/// and hands it to every ReturnButton subscriber. A release that began on no button hands on null.
/// </summary>
public class BMManager : MonoBehaviour
{
    public delegate void ButtonHandler(ButtonMesh button);

    public static event ButtonHandler ReturnButton;

    // While false, no input reaches any button.
    public static bool s_active = true;
    // Only buttons on this layer take presses, so an open popup shields the screen behind it.
    public static ButtonMesh.ButtonLayer s_actualLayer = ButtonMesh.ButtonLayer.BASE;

    private static ButtonMesh s_lastButtonClic;
    private static bool s_multitouch = false;
    private static bool s_mouse = true;

    private const int MOUSE_ID = -1;

    // The button each finger pressed, by finger id; null when the press fell on no button.
    private Dictionary<int, ButtonMesh> m_pressedButtons = new Dictionary<int, ButtonMesh>();

    public static void SetLastButtonClic(ButtonMesh button)
    {
        s_lastButtonClic = button;
    }

    public static void AllowMultitouch(bool multitouch, bool mouse)
    {
        s_multitouch = multitouch;
        s_mouse = mouse;
    }

    void Update()
    {
        if (!s_active)
        {
            m_pressedButtons.Clear();
            return;
        }

        if (Input.touchCount > 0)
        {
            int count = s_multitouch ? Input.touchCount : 1;
            for (int i = 0; i < count; i++)
            {
                Touch touch = Input.GetTouch(i);
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        Press(touch.fingerId, touch.position);
                        break;
                    case TouchPhase.Moved:
                        Drag(touch.fingerId, touch.position);
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        Release(touch.fingerId);
                        break;
                }
            }
        }
        else if (s_mouse)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Press(MOUSE_ID, Input.mousePosition);
            }
            else if (Input.GetMouseButton(0))
            {
                Drag(MOUSE_ID, Input.mousePosition);
            }
            else if (m_pressedButtons.ContainsKey(MOUSE_ID))
            {
                Release(MOUSE_ID);
            }
        }
    }

    /// <summary>
    /// The nearest button on the active layer under the screen point, with the world point hit.
    /// </summary>
    private ButtonMesh FindButton(Vector3 screenPosition, out Vector3 hitPoint)
    {
        hitPoint = Vector3.zero;
        Camera cam = Camera.main;
        if (cam == null)
        {
            return null;
        }
        RaycastHit[] hits = Physics.RaycastAll(cam.ScreenPointToRay(screenPosition));
        ButtonMesh found = null;
        float distance = float.MaxValue;
        foreach (RaycastHit hit in hits)
        {
            ButtonMesh button = hit.collider.GetComponent<ButtonMesh>();
            if (button != null && button.m_layer == s_actualLayer && hit.distance < distance)
            {
                found = button;
                distance = hit.distance;
                hitPoint = hit.point;
            }
        }
        return found;
    }

    private void Press(int id, Vector3 screenPosition)
    {
        Vector3 hitPoint;
        ButtonMesh button = FindButton(screenPosition, out hitPoint);
        m_pressedButtons[id] = button;
        if (button != null)
        {
            button.m_hitPoint = hitPoint;
            button.ButtonEntered(screenPosition);
        }
    }

    private void Drag(int id, Vector3 screenPosition)
    {
        ButtonMesh button;
        if (!m_pressedButtons.TryGetValue(id, out button) || button == null || !button.m_draggable)
        {
            return;
        }
        Vector3 hitPoint;
        if (FindButton(screenPosition, out hitPoint) == button)
        {
            button.m_hitPoint = hitPoint;
        }
        button.ButtonDragged(screenPosition);
    }

    private void Release(int id)
    {
        ButtonMesh button;
        if (!m_pressedButtons.TryGetValue(id, out button))
        {
            return;
        }
        m_pressedButtons.Remove(id);
        if (button != null && button.GetButtonState() == ButtonMesh.ButtonState.DRAGGING)
        {
            button.ButtonExitDrag();
            return;
        }
        if (button != null)
        {
            button.ButtonExitClick();
            s_lastButtonClic = button;
        }
        if (ReturnButton != null)
        {
            ReturnButton(button);
        }
    }
}
