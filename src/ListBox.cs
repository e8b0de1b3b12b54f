/*
 * Draws an immediate-mode drop-down: List must be called on every GUI event, and the fields carry
 * the open state, scroll offset and selection between calls. A click on the button opens a
 * one-column list below it. A later mouse release closes the list on the next call, and the
 * selected entry's text is returned every time.
 */
using UnityEngine;

public class ListBox {

    //***********************************
    // VARIABLES
    //**********************************

    private bool done = false;
    private Vector2 scrollPosition = Vector2.zero;
    private bool openList = false;

    private Rect listRect;
    /// <summary>
    /// Starts at 0, so the first entry's text is returned before any pick.
    /// </summary>
    private int selectedOption;
    private GUIStyle listStyle;
    private GUIContent[] listContent;

    //**********************************
    // PUBLIC METHODS
    //**********************************

    public string List(Rect rect, string buttonTitle, GUIContent[] listContent2, GUIStyle listStyle2, int listID)
    {
        listStyle = listStyle2;
        listContent = listContent2;

        if (GUI.Button(rect, buttonTitle))
        {
            int controlID = GUIUtility.GetControlID(FocusType.Passive);
            Debug.Log(GUIUtility.hotControl + " " + controlID + " " + listID);
            // Rows are one listStyle line high; with 20-pixel rows and five entries, the list
            // starts 20 below the button's top and is 100 high. listContent must have at least one
            // entry.
            listRect = new Rect(rect.x, rect.y + listStyle.CalcHeight(listContent[0], 1.0f), rect.width, listStyle.CalcHeight(listContent[0], 1.0f) * listContent.Length);
            openList = true;           
        }

        if(done)
        {
            openList = false;
            done = false;
        }

        if (openList)
        {         
            if (Event.current.type == EventType.MouseUp)
            {
                if (!done)
                {
                    done = true;
                }
                else
                {
                    Event.current.Use();
                }
            }

            // A blank button-styled box sits under the list area; a blank button placed after the
            // list catches clicks there instead of letting them reach controls behind it.
            GUI.Box(new Rect(listRect.x, listRect.y, listRect.width, listStyle.CalcHeight(listContent[0], 1.0f) * 4), string.Empty, GUI.skin.button);

            // Only four rows are visible whatever the entry count, and longer lists scroll.
            GUILayout.BeginArea(new Rect(listRect.x, listRect.y, listRect.width, listStyle.CalcHeight(listContent[0], 1.0f) * 4));
            scrollPosition = GUILayout.BeginScrollView(scrollPosition);
            int newOption = GUILayout.SelectionGrid(selectedOption, listContent, 1, listStyle);
            if (newOption != selectedOption)
            {
                selectedOption = newOption;
            }

            GUILayout.EndScrollView();
            GUILayout.EndArea();

            // Skipped during Repaint, so the blank button is not drawn over the list but still
            // receives input.
            if (Event.current.type != EventType.Repaint)
            {
                GUI.Button(new Rect(listRect.x, listRect.y, listRect.width, listStyle.CalcHeight(listContent[0], 1.0f) * 4), string.Empty);
            }
        }

        return listContent[selectedOption].text;
    }
}
