using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Esta clase muestra un panel, con el contenido deseado, generado en el código del juego.
/// Puede mostrar un panel con distintos: texto, botones, imágenes...
/// 
/// Respecto al input que detecta, si se produce un input en el propio panel, este lo ignora.
/// Si el input sucede en la parte de fuera del panel, y el input es capacidad de reacción está activo este saldrá del popUp.
/// 
/// Hay diversos niveles de GUI.depth, el de esta clase es el mas cercano, para evitar superponerse con los gui de fondo.
/// </summary>
public class TextBoxPlatform : MonoBehaviour
{
    //******************
    // VARIABLES
    //******************

    private Rect box;
    private int guiDepth = 0;
    private static GUISkin skin;


    /// <summary>
    /// Animated corner coordinates in pixels as (x1, y1, x2, y2); NewBox sets them and PopUpCreator
    /// moves them towards s_finalBoxCoord.
    /// </summary>
    public static Vector4 s_startBoxCoord;
    private static Vector4 s_finalBoxCoord;
    public static Hashtable layout;
    /// <summary>
    /// Shared with the caller's list from the layout, so toggles edit that list in place.
    /// </summary>
    private static List<bool> valuesList;
    private static Rect s_workArea;

    // Funciones para el control de pulsaciones, y eventos que se producen
    private int estadoPulsaciones = 0;               // Estado de pulsación:
    private static int speed = 5;
    private static float lifetime = 0;
    private static int s_boxId = 0;                  // Número del último popUp abierto.
    public static bool createBox = false;            // Bandera de activación de popUp.
    public static bool endCreatingBox = false;       // Bandera de finalización de creación del popUp.
    public static bool s_waiting = false;            // Bandera de activación de espera entre popUps.
    public static int optionSelected = 0;            // Guarda el índice del botón marcado en el grid.
    public static string previousButtonName = null;  // Nombre del botón anterior para el caso en el que swf de un error y no pueda saber el boton que realizo la llamada.

    private static Vector2 scrollPosition = Vector2.zero;
    private static int globalPosIni = 0;

    //******************
    // EVENT HANDLERS
    //******************

    public static event TextBoxPlatform.ClosedHandler ReturnClosed;
    public static event TextBoxPlatform.ButtonHandler ReturnButton;
    public static event TextBoxPlatform.CheckboxHandler ReturnCheckboxValues;
    public static bool ignoreOutPulsations = false;

    public delegate void ButtonHandler(string value);
    public delegate void CheckboxHandler(List<bool> value);
    public delegate void ClosedHandler(bool value);

    //*******************
    // PRIVATE METHODS
    //*******************


    /// <summary>
    /// Crea la caja con las coordenadas de origen y final.
    /// Los valores de boxRawCoord deben estar en tanto por ciento.
    /// </summary>
    /// <param name="boxRawCoord"></param>
    /// <returns>Vector4 con las coordenadas de la caja ya en pixeles.</returns>
    private static Vector4 CreateBoxCoord(Vector4 boxRawCoord)
    {
        // Input is in percent of the work area, e.g. width 1000 and x 25 gives 250 pixels.
        float x1 = boxRawCoord.x;
        float y1 = boxRawCoord.y;
        float x2 = boxRawCoord.z;
        float y2 = boxRawCoord.w;

        x1 = (s_workArea.width * x1 / 100);
        x2 = (s_workArea.width * x2 / 100);

        y1 = (s_workArea.height * y1 / 100);
        y2 = (s_workArea.height * y2 / 100);

        return new Vector4(x1, y1, x2, y2);
    }

    /// <summary>
    /// Calcula si un punto está dentro de un área dada.
    /// </summary>
    /// <param name="position">Coordenadas x, y en pixeles.</param>
    /// <returns>True si las coordenadas están dentro del area</returns>
    private static bool isOnArea(Vector2 position)
    {
        // Tests against the final box, not the animated one, so clicks during the opening
        // animation are judged by the finished size.
        if ((position.x >= s_finalBoxCoord.x) && (position.x <= s_finalBoxCoord.z) && (position.y >= s_finalBoxCoord.y) && (position.y <= s_finalBoxCoord.w))
        {
            return true;
        }

        return false;
    }

    private void closeTextBox()
    {
        // Listeners get popUpCancelled first, then the checkbox values, before the flags drop.
        returnButton("popUpCancelled");

        //Si es la del checkbox, al cancelar ventana, considera como valor para el el último set de pulsaciones.
        if (layout.ContainsKey("checkboxValues"))
        {
            returnCheckboxValues(valuesList);
        }

        // Clearing s_waiting lets the next queued NewBox continue.
        createBox = false; 
        s_waiting = false;
    }

    //******************
    // MONO METHODS
    //******************
    void OnGUI()
    {
        // skin stays null until a layout supplies GUIskin, leaving the default skin.
        GUI.skin = skin;

        if (createBox)
        {
            GUI.depth = guiDepth;
            //El popUp aparece.
            if (Vector4.Distance(s_startBoxCoord, s_finalBoxCoord) < 0.3f)
            {
                endCreatingBox = true;
            }
            GUI.color = new Color(0.25f, 0.25f, 0.25f, 0.45f);
            // The dimmer texture is loaded on every pass.
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Resources.Load("PlatformResources/Textures/GUI/box_grey") as Texture2D);
            GUI.color = Color.white;

            PopUpCreator();

            //Dependiendo de la pulsacion realizada, y del movimiento de la misma se realizaran distintas acciones.
            //Si estas ocurren dentro de la caja, se ignoran.
            if (layout.ContainsKey("ignore") == false)
            {
                // Mouse handling runs after PopUpCreator so the popup's own controls see the event
                // before it may be used here.
                switch (Event.current.type)
                {
                    case EventType.mouseDown:
                        if (!isOnArea(Event.current.mousePosition))
                        {
                            //Poner en true para no observar el salto de caja en cuskin.
                            if (!ignoreOutPulsations)
                            {
                                estadoPulsaciones = 1;
                            }

                            // Presses outside are always consumed so controls behind the popup do
                            // not react.
                            Event.current.Use();
                        }
                        break;

                    case EventType.mouseUp:
                        if (!isOnArea(Event.current.mousePosition))
                        {
                            // Only a release that followed a press outside closes the popup; a
                            // press inside dragged out does not.
                            if ((estadoPulsaciones == 1) || (estadoPulsaciones == 3))
                            {
                                //Poner en true para no observar el salto de caja en cuskin.
                                if (!ignoreOutPulsations)
                                {
                                    estadoPulsaciones = 0;
                                    closeTextBox();                                    
                                }

                                Event.current.Use();
                            }
                        }
                        break;

                    case EventType.mouseDrag:
                        if ((estadoPulsaciones == 1) || (estadoPulsaciones == 3))
                        {
                            if (!isOnArea(Event.current.mousePosition))
                            {
                                estadoPulsaciones = 3;
                            }
                            else
                            {
                                estadoPulsaciones = 2;
                            }
                        }
                        //Provoca un spam de botones si los deja pulsados.
                        else
                        {
                            estadoPulsaciones = 2;
                            //No se debe hacer un UseEvent si estamos con la barra de scroll arriba del todo y queremos subirla.
                            if ((globalPosIni == 0) && (Event.current.delta.y < 0))
                            {
                                //No hacer nada
                            }
                            else
                            {
                                //Si permite salir con eventos externos detiene la ventana pop-up
                                if (!layout.ContainsKey("reactive"))
                                {
                                    Event.current.Use();
                                }
                                //Si no permite salir con eventos externos detiene la ventana pop-up alegando que el jugador ha cancelado su envio
                                else if ((bool)layout["reactive"])
                                {
                                    returnButton("popUpCancelled");
                                    createBox = false;
                                    s_waiting = false;
                                }
                            }
                        }

                        //No desplazar barra de scroll al desplazarse fuera del área.
                        Event.current.Use();
                        break;
                }
            }
        }
        else
        {
            // Reset so the next popup animates open again.
            endCreatingBox = false;
        }
    }

    /// <summary>
    /// Crea los distintos botones y texto del popUp.
    /// </summary>
    void PopUpCreator()
    {
        if (!endCreatingBox)
        {
            // Each pass moves 0.0375 times speed of the remaining gap, e.g. speed 5 moves 18.75
            // percent per pass.
            s_startBoxCoord = Vector4.Lerp(s_startBoxCoord, s_finalBoxCoord, speed * 0.0375f);
            box = Rect.MinMaxRect(s_startBoxCoord.x, s_startBoxCoord.y, s_startBoxCoord.z, s_startBoxCoord.w);
        }
        else
        {
            box = Rect.MinMaxRect(s_finalBoxCoord.x, s_finalBoxCoord.y, s_finalBoxCoord.z, s_finalBoxCoord.w);
        }

        //Creacion de una imagen de fondo que debe estar en Resources/PlatformResources/Textures
        if (layout.ContainsKey("transparentImage"))
        {
            //Asignamos la textura al popUp
            Texture2D texture = (Texture2D)layout["transparentImage"];
            GUI.DrawTexture(box, texture);
        }

        //Creacion de los distintos elementos depende de los campos del layout. Tiene prioridad la lista, que sobrescribe y elimina el resto.
        if (layout.ContainsKey("listBox"))
        {
            //La cabecera es independiente de la caja.
            if (layout.ContainsKey("header"))
            {
                // The header sits above the box, one tenth of the work area high.
                GUILayout.BeginArea(new Rect(box.x, box.y - 0.1f * s_workArea.height, box.width, 0.1f * s_workArea.height), GUI.skin.FindStyle("Header"));
                //En caso de existir cabecera con texto se escribe en en el area siguiente.
                string header = (string)layout["header"];
                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Label(header, GUI.skin.FindStyle("LabelHeader"));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }

            // Without a header the list area uses the button style as its frame.
            GUILayout.BeginArea(box, layout.ContainsKey("header") ? GUI.skin.box : GUI.skin.button);

            //Parte de scroll y visibilidad de componentes.
            GUILayout.BeginVertical();

            //Se hace más pequeña de tamaño con la cabecera para mostrar sólo los elementos visibles
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, layout.ContainsKey("header") ? GUI.skin.scrollView : GUI.skin.label );
            
            // LangText.DragFunction may replace the scroll offset from a drag over the box.
            scrollPosition = LangText.DragFunction(scrollPosition, box, 1);

            string[] buttonArray = (string[])layout["listBox"];
            // Up to 30 buttons are drawn starting from the row under the scroll offset.
            buttons(buttonArray, true, 0, 30);

            GUILayout.EndScrollView();
            GUILayout.EndVertical();

            GUILayout.EndArea();
        }  
        //Creación de elementos no fijos.
        else
        {
            if (layout.ContainsKey("header"))
            {
                GUILayout.BeginArea(new Rect(box.x, box.y - s_workArea.height * 0.1f, box.width, s_workArea.height * 0.1f), GUI.skin.FindStyle("Header"));
                //En caso de existir cabecera con texto se escribe en en el area siguiente.
                string header = (string)layout["header"];
                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Label(header, GUI.skin.FindStyle("LabelHeader"));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }

            GUILayout.BeginArea(box, GUI.skin.box);
            GUILayout.BeginHorizontal();
            //Creación de una imagen a la izquierda del texto que debe estar en Resources/PlatformResources/Textures
            if (layout.ContainsKey("leftImage"))
            {
                Texture2D texture = (Texture2D)layout["leftImage"];
                GUILayout.Box(texture, GUILayout.ExpandWidth(false));
            }

            // Contents appear only after the opening animation; until then a blank label holds the
            // layout.
            if (endCreatingBox)
            {
                GUILayout.BeginVertical();

				//Creacion de boton para volver o salir del menu generico
				if (layout.ContainsKey("buttonsMenu"))
				{
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					GUILayout.BeginVertical();
					GUILayout.FlexibleSpace();

					string[] buttonArray = (string[])layout["buttonsMenu"];						
					buttonsMenu(buttonArray, GUI.skin.button, box);

					GUILayout.FlexibleSpace();
					GUILayout.EndVertical();
					GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
				}

                //Si existe un campo de texto principal debemos crearlo.
                if (layout.ContainsKey("mainText"))
                {
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					GUILayout.BeginVertical();
					GUILayout.FlexibleSpace();

                    string mainText = (string)layout["mainText"];
                    LangText.LongText(mainText, box);

					GUILayout.FlexibleSpace();
					GUILayout.EndVertical();
					GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
                }

                //Si existe un link hacia página web o a otro sitio, etc..
                if (layout.ContainsKey("linkText"))
                {
                    GUILayout.FlexibleSpace();

                    //Leemos del layout el texto de link que se ha creado, y lo asignamos al link.
                    string linkText = (string)layout["linkText"];

                    if (GUILayout.Button(linkText, GUI.skin.FindStyle("LinkWeb")))
                    {
                        returnButton(linkText);
                    }

                    GUILayout.FlexibleSpace();
                }

                //Si existe un vector de checkboxes se deben generar tantos como sea necesario.
                if (layout.ContainsKey("checkboxes"))
                {
                    // Checkbox labels are indexed by valuesList, so checkboxes must have at least
                    // as many names as checkboxValues has values.
                    List<string> checkboxList = (List<string>)layout["checkboxes"];
                    checkBoxes(valuesList, checkboxList);
                }

                //Condicion de botones.
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                if (layout.ContainsKey("buttons"))
                {
                    string[] buttonArray = (string[])layout["buttons"];
                    buttons(buttonArray);
                }
                GUILayout.EndHorizontal();

                GUILayout.EndVertical();
            }
            else
            {
                GUILayout.Label(" ");
            }

            //Creación de una imagen a la derecha del texto que debe estar en Resources/PlatformResources/Textures
            if (layout.ContainsKey("rightImage"))
            {
                Texture2D texture = (Texture2D)layout["rightImage"];
                GUILayout.Box(texture, GUILayout.ExpandWidth(false));
            }

            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }        
    }

    /// <summary>
    /// Creación de la caja.
    /// </summary>
    /// <param name="layoutTable">
    ///  Tabla con los elementos del popUp: "finalSize" y "startSize" (coordenadas en tanto por ciento), "header", "mainText",
    ///  "linkText", "buttons", "buttonsMenu", "listBox", "listBoxStart", "checkboxes", "checkboxValues", imágenes, "speed", "lifetime"...
    /// </param>
    public static IEnumerator NewBox(Hashtable layoutTable)
    {
        // Read before waiting, so a popup queued behind another uses the work area from when it
        // was requested.
        s_workArea = Platform.GetPlatform().GetWorkArea();

        //Control para esperar a que se cierre el anterior popUp.
        while (s_waiting)
        {
            // Waits one frame at a time while another popup is open.
            yield return null;
        }
        layout = layoutTable;
        lifetime = 0;        
        speed = 5;

        //Comprobamos que existan la imagenes inicial y final del popUp.
        Vector4 startSize = (Vector4)layout["finalSize"];
        Vector4 finalSize = (Vector4)layout["finalSize"];

        if (layout.ContainsKey("GUIskin"))
        {
            skin = (GUISkin)layout["GUIskin"];
        }

        //Si existe, la imagen de inicio será la que nos han entregado
        if (layout.ContainsKey("startSize"))
        {
            startSize = (Vector4)layout["startSize"];
        }

        //Guardamos el nombre de la pregunta para el caso de que no sea capaz de devolver error.
        if (layout.ContainsKey("previousButtonName"))
        {
            previousButtonName = (string)layout["previousButtonName"];
        }

        //Ignorar pulsaciones fuera del duelo
        if (layout.ContainsKey("ignoreOutPulsations"))
        {
            ignoreOutPulsations = (bool)layout["ignoreOutPulsations"];
        }
        else
        {
            ignoreOutPulsations = false;
        }

        s_startBoxCoord = CreateBoxCoord(startSize);
        s_finalBoxCoord = CreateBoxCoord(finalSize);

        if (layout.ContainsKey("speed"))
        {            
            // The speed value must be a boxed int and lifetime a boxed float, or the unboxing cast
            // throws.
            speed = (int)layout["speed"];
        }

        if (layout.ContainsKey("checkboxValues"))
        {
            valuesList = (List<bool>)layout["checkboxValues"];
        }


        //Si estamos ante un Popup que contenga GridButtons, habría que posicionar el scroll sobre el botón que queramos marcar.
        if (layout.ContainsKey("listBox"))
        {
            //Debido al reúso de la clase, se debe recalcular para el caso de reaparición de nuevo.
            scrollPosition = Vector2.zero;


            //Si la clase envía un indicador para marcar un botón de partida, debemos bajar el scroll hacia abajo un número dado de botones.
            if (layout.ContainsKey("listBoxStart"))
            {
                string[] buttonArray = (string[])layout["listBox"];
                
                float index = 0;
                for (int i = 0; i < buttonArray.Length; i++)
                {
                    // The last matching entry wins; with no match index stays 0.
                    if (buttonArray[i] == (string)layout["listBoxStart"])
                    {
                        index = i;
                    }
                }

                // Scrolls so the target sits two rows below the top, e.g. index 5 with 40 pixel
                // rows gives 120; for the first two rows the value is negative.
                scrollPosition = new Vector2(0, s_workArea.height * 0.1f * (index - 2));
                Debug.LogWarning(scrollPosition);
            }
        }        

        // From here the popup is shown and later NewBox calls wait.
        int id = ++s_boxId;
        s_waiting = true;
        createBox = true;



        //Creando popUp de tiempo.
        if (layout.ContainsKey("lifetime"))
        {
            lifetime = (float)layout["lifetime"];
            // A timed popup closes itself after lifetime seconds and reports popUpClosed, even if
            // a button already closed it, unless a newer popup has opened since.
            yield return new WaitForSeconds(lifetime);
            if (id != s_boxId)
            {
                yield break;
            }
            s_waiting = false;
            createBox = false;

            returnButton("popUpClosed");
        }


        // Without lifetime s_waiting is cleared at once, so the next queued popup can replace this
        // one before any button is pressed.
        s_waiting = false;
    }

    //***********************
    // RETURN METHODS
    //***********************

    private static void returnClosed(bool closedState)
    {
        //Chequea que el evento no sea null
        if (ReturnClosed != null)
        {
            ReturnClosed(closedState);
        }
    }

    private static void returnButton(string buttonName)
    {
        //Chequea que el evento no sea null
        if (ReturnButton != null)
        {
            ReturnButton(buttonName);
        }
    }

    private static void returnCheckboxValues(List<bool> checkboxValues)
    {
        //Chequea que el evento no sea null
        if (ReturnCheckboxValues != null)
        {
            ReturnCheckboxValues(checkboxValues);
        }
    }

    //***************************
    // CREACION DE ELEMENTOS
    //***************************

	/// <summary>
	/// Creacion de uno o varios botones.
	/// </summary>
	/// <param name="buttonArray">Lista de nobmres de botones a mostrar.</param>
	/// <param name="listBox">Indicador de creacion de lista, en la que los botones se situan horizontalmente en vez de verticalmente como GridButtons</param>
	/// <param name="posIni">Posición a utilizar </param>
	/// <param name="len">Cantidad de botones a mostrar.</param>
	private static void buttons(string[] buttonArray, bool listBox = false, int posIni = 0, int len = 8)
    {
        int i;

        //Necesitamos saber la altura total del botón para crear los areas invisibles.
        // Each row is drawn a tenth of the work area high.
        float buttonHeightSize = s_workArea.height * 0.1f;

        //Si estamos en Listbox, debemos recalcular la posición inicial.
        if (listBox)
        {
            //En esta opción puede que cojan botones que no estén en el freno de pantalla (no está limitado por len)
            posIni = (int)(scrollPosition.y / buttonHeightSize);
        }
        //Comprobación de salida del intervalo
        if (posIni < 0)
        {
            posIni = 0;
        }

        globalPosIni = posIni;


        int posFin = posIni + len;
        if (posFin > buttonArray.Length)
        {
            posFin = buttonArray.Length;
        }

        //Primero hacemos el espacio invisible en el scrollbar.
        //Si no lo ponemos para evitar crear invisibles falsos.
        if (posIni > 0)
        {
            // Filler buttons above and below stand in for the rows not drawn so the scroll view
            // keeps its full height.
            GUILayout.Button("", GUILayout.Height(buttonHeightSize * posIni));
        }

        for (i = posIni; i < posFin; i++)
        {
            if (listBox)
            {
                // Make the first button. Fixed height val.
                if (GUILayout.Button((string)buttonArray[i], GUILayout.Height((s_workArea.height * 0.1f))))
                {
                    returnButton((string)buttonArray[i]);
                    if (layout.ContainsKey("checkboxValues"))
                    {
                        returnCheckboxValues(valuesList);
                    }

                    //Hemos realizado una acción, en True elimina el popUp y pone el siguiente.
                    createBox = false;
                    // Any button ends the popup and lets the next queued one open.
                    s_waiting = false;
                }

            }
            else
            {
                // Make the first button. Fixed height val.
                if (GUILayout.Button((string)buttonArray[i], GUILayout.Height((s_workArea.height * 0.1f))))
                {
                    returnButton((string)buttonArray[i]);
                    if (layout.ContainsKey("checkboxValues"))
                    {
                        returnCheckboxValues(valuesList);
                    }

                    //Hemos realizado una acción, en True elimina el popUp y pone el siguiente.
                    createBox = false;
                    s_waiting = false;
                }
            }
        }

        //Hacemos  colocamos el resto  de la bara en la parte de debajo.
        if (posFin != buttonArray.Length)
        {
            GUILayout.Button("", GUILayout.Height((buttonHeightSize) * (buttonArray.Length - posFin)));
        }
    }

	/// <summary>
	/// Botones para volver o salir del popup.
	/// </summary>
	/// <param name="buttonArray">Lista de nombres de botones a mostrar.</param>
	/// <param name="skin">Variable del skin a utilizar.</param>
	/// <param name="box">Coordenadas del popup.</param>
	private static void buttonsMenu(string[] buttonArray, GUIStyle skin, Rect box)
	{
		for (int i = 0; i < buttonArray.Length; i++)
		{
			// Menu buttons are 70 percent of the box width and one twentieth of the work area
			// high.
			if (GUILayout.Button((string)buttonArray[i], skin, GUILayout.Width(box.width * 0.7f), GUILayout.Height((s_workArea.height * 0.05f))))
			{
				returnButton((string)buttonArray[i]);
				if (layout.ContainsKey("checkboxValues"))
				{
					returnCheckboxValues(valuesList);
				}

				//Hemos realizado una acción, en True elimina el popUp y pone el siguiente.
				createBox = false;
				s_waiting = false;
			}
		}				
	}

	/// <summary>
	/// Funcion para la creacion de los checkboxes.
	/// </summary>
	/// <param name="valuesList">Valores de las checkboxes</param>
	/// <param name="checkboxList">Nombres de las checkboxes</param>
	private static void checkBoxes(List<bool> valuesList, List<string> checkboxList)
	{
		// Iterates the values, so valuesList must be set by checkboxValues whenever checkboxes are
		// present.
		for (int i = 0; i < valuesList.Count; i++)
		{
			valuesList[i] = GUILayout.Toggle(valuesList[i], checkboxList[i]);
		}
	}
}
