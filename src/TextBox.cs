/*
 * Shows one animated popup at a time on the immediate-mode GUI, driven entirely by static state.
 * NewBox runs as a coroutine with a Hashtable of layout options. It waits until no box is pending,
 * converts percentage sizes to pixels, raises createBox and can close the box again after a
 * lifetime. Each OnGUI call grows the rectangle toward its final corners through PopUpCreator,
 * draws the content the Hashtable asks for and handles mouse input. Button presses report their
 * label through the static events and clear createBox and waiting, so the next queued NewBox can
 * proceed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Textbox used on Logo intro ONLY.
/// </summary>
public class TextBox : UniversalGUI {

    #region declarations

    // variables
    private const int MARGIN = 1;//not being used at the moment
    /// <summary>
    /// Step fraction multiplied by speed in PopUpCreator; with the default speed of 5 each GUI call
    /// covers 0.1875 of the remaining distance.
    /// </summary>
    public const float DELTA_TIME_GUI = 0.0375f;
    /// <summary>
    /// NewBox sets this to 5 unless the layout supplies "speed"; from 27 upward the factor reaches
    /// 1 (27 * 0.0375 = 1.0125), so the box jumps straight to its final size.
    /// </summary>
    internal static int speed = 0;
    internal Rect box;
    internal int guiDepth;

    internal static GUISkin skin;

    internal static float lifetime;
    private Texture2D shadow;

    //booleans
    public static bool createBox;
    /// <summary>
    /// Set in OnGUI when the animated corners come within 0.3 of the target, and reset at the end
    /// of that same call, so it only affects the PopUpCreator call made in between.
    /// </summary>
    public static bool endCreatingBox;
    /// <summary>
    /// True from the moment a box is shown until it is closed; NewBox spins while it is set, which
    /// queues later boxes behind the current one.
    /// </summary>
    public static bool waiting;
    public static int optionSelected;
    /// <summary>
    /// Current animated corners (left, top, right, bottom in pixels), overwritten on every
    /// PopUpCreator call while the box grows.
    /// </summary>
    [HideInInspector]
    public static Vector4 startBoxCoord;
    internal static Vector4 finalBoxCoord;

    /// <summary>
    /// Options for the current box, keyed by strings such as "finalSize", "header" or "buttons";
    /// values are cast to fixed types when read, so an entry of the wrong type throws
    /// InvalidCastException.
    /// </summary>
    public static Hashtable layout;

    internal static List<bool> valuesList;

    /// <summary>
    /// Counter that tags each box so a lifetime timer only closes the box that started it.
    /// </summary>
    private static int boxId;

    #endregion

    #region delegates & events
    //Manage returned actions from the user
    public delegate void ClosedHandler(bool value);
    public static event ClosedHandler ReturnClosed;

    public delegate void ButtonHandler(string value);
    public static event ButtonHandler ReturnButton;

    public delegate void CheckboxHandler(List<bool> value);
    public static event CheckboxHandler ReturnCheckboxValues;

    #endregion

    public override void Start() {
        base.Start();
        // A 1x1 black pixel at 60% alpha, stretched over the whole screen when the layout has
        // "shadowedBackground"; before Start runs it is null and no shadow is drawn.
        shadow = new Texture2D(1, 1);
        shadow.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.6f));
        shadow.Apply();
    }

    /// <summary>
    /// Turns a rectangle given in percent of the screen into pixel corners. On a 1281-pixel-wide
    /// screen, x1 = 50 gives (1280 * 50) / 100 = 640; the int casts drop fractional percentages and
    /// the division truncates.
    /// </summary>
    internal static Vector4 CreateBoxCoord(Vector4 boxRawCoord) {
        int x1 = (int)boxRawCoord.x;
        int y1 = (int)boxRawCoord.y;
        int x2 = (int)boxRawCoord.z;
        int y2 = (int)boxRawCoord.w;
        x1 = ((Screen.width - 1) * x1) / 100;
        x2 = ((Screen.width - 1) * x2) / 100;
        y1 = ((Screen.height - 1) * y1) / 100;
        y2 = ((Screen.height - 1) * y2) / 100;

        return new Vector4(x1, y1, x2, y2);
    }

    public override void OnGUI() {
        base.OnGUI();
        if (createBox) {
            GUI.depth = guiDepth;
            // Distance over all four corners at once; below 0.3 the animation counts as finished
            // and PopUpCreator uses the exact final rectangle.
            if (Vector4.Distance(startBoxCoord, finalBoxCoord) < 0.3f) {
                endCreatingBox = true;
            }

            PopUpCreator();
            // Runs after PopUpCreator, so the popup's own buttons have already seen the event. A
            // "reactive" entry set to true closes the box as "popUpCancelled", one set to false
            // lets the event pass on, and no entry consumes it so widgets beneath the popup do not
            // react.
            switch (Event.current.type) {
            case EventType.MouseDown:
            case EventType.MouseUp:
            case EventType.MouseDrag:
                if (layout.ContainsKey("reactive")) {
                    if ((bool)layout["reactive"]) {
                        returnButton("popUpCancelled");
                        createBox = false;
                        waiting = false;
                    }
                }
                else {
                    Event.current.Use();
                }
                break;
            }
        }
        // Cleared on every call so the convergence test is repeated for each GUI event.
        endCreatingBox = false;
    }

    #region Construct Popup
    internal void PopUpCreator() {
        if (!endCreatingBox) {
            // Lerp writes back into startBoxCoord, so each call closes a fixed share of the
            // remaining gap and the box never quite arrives, which is why OnGUI snaps it once
            // within 0.3. OnGUI runs for several events per frame, so the growth follows the
            // number of GUI events, not elapsed time.
            startBoxCoord = Vector4.Lerp(startBoxCoord, finalBoxCoord, speed * DELTA_TIME_GUI);
            box = Rect.MinMaxRect(startBoxCoord.x, startBoxCoord.y, startBoxCoord.z, startBoxCoord.w);
        }
        else {
            box = Rect.MinMaxRect(finalBoxCoord.x, finalBoxCoord.y, finalBoxCoord.z, finalBoxCoord.w);
        }

        if (layout.ContainsKey("shadowedBackground")) {
            if (shadow != null) {
                GUI.DrawTexture(
                    new Rect(0, 0, Screen.width, Screen.height),
                    shadow);
            }
        }


        // A "transparentImage" entry replaces all other content: only that image is drawn into the
        // box, with no header, text, buttons or share buttons.
        if (layout.ContainsKey("transparentImage")) {
            Texture2D backgroundImage = (Texture2D)layout["transparentImage"];
            if (backgroundImage != null) {
                GUI.DrawTexture(
                    box,
                    backgroundImage);
            }
        }
        else {
            GUILayout.BeginArea(box);
            GUILayout.BeginHorizontal();

            //left image
            //should be used only with 50/50 size boxes of option low height
            if (layout.ContainsKey("leftImage")) {
                if (layout.ContainsKey("imageareaStyle"))
                    GUILayout.BeginVertical((GUIStyle)layout["imageareaStyle"]);
                else GUILayout.BeginVertical();

                Texture2D imageLeft = (Texture2D)layout["leftImage"];
                // An empty label sized box.height by box.height reserves a square slot, and
                // GetLastRect then gives its rectangle so the texture can be drawn over it.
                GUILayout.Label(string.Empty, layout.ContainsKey("imageLabelStyle") ? (GUIStyle)layout["imageLabelStyle"] : null,
                    GUILayout.Width(box.height), GUILayout.Height(box.height));
                if (imageLeft != null) {
                    GUI.DrawTexture(
                        GUILayoutUtility.GetLastRect(),
                        imageLeft);
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndVertical();
            }

            //right side
            GUILayout.BeginVertical(layout.ContainsKey("areaStyle") ? (GUIStyle)layout["areaStyle"] : GUI.skin.box);

            //header
            if (layout.ContainsKey("header")) {
                GUILayout.BeginHorizontal();
                GUILayout.Space(box.width * 0.025f);
                GUILayout.FlexibleSpace();
                string header = (string)layout["header"];
                GUILayout.Label(header, layout.ContainsKey("headerLabelStyle") ? (GUIStyle)layout["headerLabelStyle"] : GUI.skin.label);
                GUILayout.FlexibleSpace();
                GUILayout.Space(box.width * 0.025f);
                GUILayout.EndHorizontal();
            }

            //Text
            if (layout.ContainsKey("Text")) {
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                // The label height is fixed at 10% of the screen height whatever the text length.
                string Text = (string)layout["Text"];
                GUILayout.Label(Text, layout.ContainsKey("textLabelStyle") ? (GUIStyle)layout["textLabelStyle"] : null,
                    GUILayout.Height(Screen.height * 0.1f));//Twitter and facebook buttons position relies here, margin height 
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }


            //mainText
            if (layout.ContainsKey("mainText")) {
                string mainText = (string)layout["mainText"];
                LangText.LongText(mainText, box, layout.ContainsKey("textLabelStyle") ? (GUIStyle)layout["textLabelStyle"] : null);
            }

            //buttons, paste in box options
            if (layout.ContainsKey("buttons")) {
                string[] buttons = (string[])layout["buttons"];
                TextBox.buttons(buttons, layout.ContainsKey("buttonStyle") ? (GUIStyle)layout["buttonStyle"] : null);
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
            GUILayout.EndArea();
            //share buttons
            if (layout.ContainsKey("share")) {
                // Column of share buttons pinned to the box's top-right corner, outside the layout
                // area; its height of 0.16 screen heights holds two 0.07 buttons plus the 0.02 gap
                // between them.
                var socialRect = new Rect(
                    box.x + box.width - Screen.height * 0.09f,
                    box.y + Screen.height * 0.02f,
                    Screen.height * 0.09f,
                    Screen.height * 0.16f);
                GUILayout.BeginArea(socialRect);
                GUILayout.BeginVertical();
                if (GUILayout.Button(
                        string.Empty,
                        FindStyle("FacebookButton"),
                        GUILayout.Width(Screen.height * 0.07f),
                        GUILayout.Height(Screen.height * 0.07f))) {
                    returnButton("Facebook");
                    // These lines close the box even when nobody listens, unlike returnButton,
                    // which clears waiting only when a listener exists.
                    waiting = false;
                    createBox = false;
                }
                GUILayout.Space(Screen.height * 0.02f);
                if (GUILayout.Button(
                        string.Empty,
                        FindStyle("TwitterButton"),
                        GUILayout.Width(Screen.height * 0.07f),
                        GUILayout.Height(Screen.height * 0.07f))) {
                    returnButton("Twitter");
                    waiting = false;
                    createBox = false;
                }
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
        }
    }
    #endregion
    #region Construct Popup
    /// <summary>
    /// Must be started as a coroutine. "finalSize" must be a Vector4, since unboxing a missing
    /// entry throws; "speed" must be a boxed int and "lifetime" a boxed float.
    /// </summary>
    public static IEnumerator NewBox(Hashtable layoutTable) {
        while (waiting)
            yield return null;

        layout = layoutTable;

        lifetime = 0;
        speed = 5;
        Vector4 finalSize = (Vector4)layout["finalSize"];

        // Without "startSize" the start equals the final size, so the box appears at full size
        // with no animation.
        Vector4 startSize = (Vector4)layout["finalSize"];

        if (layout.ContainsKey("GUIskin"))
            skin = (GUISkin)layout["GUIskin"];

        if (layout.ContainsKey("startSize"))
            startSize = (Vector4)layout["startSize"];
        startBoxCoord = CreateBoxCoord(startSize);
        finalBoxCoord = CreateBoxCoord(finalSize);

        if (layout.ContainsKey("speed"))
            speed = (int)layout["speed"];

        if (layout.ContainsKey("checkboxValues"))
            valuesList = (List<bool>)layout["checkboxValues"];

        // If the user closes box 1 after 2 s of a 5 s lifetime and box 2 opens, boxId is 2 when
        // box 1's timer ends, so the check below leaves box 2 open.
        int id = ++boxId;
        waiting = true;
        createBox = true;

        if (layout.ContainsKey("lifetime")) {
            lifetime = (float)layout["lifetime"];
            yield return new WaitForSeconds(lifetime);
            if (id == boxId) {
                waiting = false;
                createBox = false;
            }
        }
    }
    #endregion

    #region Textbox buttons and events
    //Cache some actions from the textbox
    private static void returnClosed(bool closedState) {
        //only enter in the if when there are listening objects testing for these values
        if (ReturnClosed != null)
            ReturnClosed(closedState);
    }

    /// <summary>
    /// Stores the name in Popup.returnedButton whether or not anyone listens, then raises
    /// ReturnButton; waiting is cleared here only when a listener exists.
    /// </summary>
    private static void returnButton(string buttonName) {
        Popup.returnedButton = buttonName;
        if (ReturnButton != null) {
            ReturnButton(buttonName);
            waiting = false;
        }

    }

    private static void returnCheckboxValues(List<bool> checkboxValues) {
        //only enter in the if when there are listening objects testing for these values
        if (ReturnCheckboxValues != null)
            ReturnCheckboxValues(checkboxValues);
    }

    /// <summary>
    /// Creates a choice button OPTIONAL!!!
    /// </summary>
    /// <param name="buttonArray">
    /// Possible Button OPTIONS.
    /// </param>

    internal static void buttons(string[] buttonArray, GUIStyle Button = null) {
        // Lays the options out in one centred row; each button is 0.24 by 0.06 screen heights on
        // mobile and 0.4 by 0.1 otherwise, e.g. 259.2 by 64.8 pixels on a 1080-pixel-high phone.
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // The loop goes on after a click, so the remaining buttons are still drawn in this call.
        for (int a = 0; a < buttonArray.Length; a++) {
            if (GUILayout.Button(
                buttonArray[a],
                Button != null ? Button : GUI.skin.button,
                GetDeviceType() == TypeDevice.MOBILE ? GUILayout.Width(Screen.height * 0.24f) : GUILayout.Width(Screen.height * 0.4f),
                GetDeviceType() == TypeDevice.MOBILE ? GUILayout.Height(Screen.height * 0.06f) : GUILayout.Height(Screen.height * 0.1f))) {
                returnButton(buttonArray[a]);
                // Reads the shared layout, so this must run while a box's layout is set; checkbox
                // values follow the button name only when the layout supplied "checkboxValues".
                if (layout.ContainsKey("checkboxValues")) {
                    returnCheckboxValues(valuesList);
                }
                createBox = false;
                waiting = false;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Writes each toggle result back into valuesList in place, so when it is the list given as
    /// "checkboxValues" it holds the user's choices when a button reports it; checkboxList needs at
    /// least as many labels as there are values, or indexing throws.
    /// </summary>
    internal static void checkBoxes(List<bool> valuesList, List<string> checkboxList) {
        for (int a = 0; a < valuesList.Count; a++) {
            valuesList[a] = GUILayout.Toggle(valuesList[a], checkboxList[a]);
        }
    }

    /// <summary>
    /// Returns the first TextBox found in the scene; with none present, indexing the empty array
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static TextBox GetTextbox() {
        var boxes = FindSceneObjectsOfType(typeof(TextBox));
        return boxes[0] as TextBox;
    }
    #endregion
}
