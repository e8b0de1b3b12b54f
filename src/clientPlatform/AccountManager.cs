using UnityEngine;
using System;
using System.Collections;
using JsonFx.Json;
using static clientPlatform.Requests;
using static clientPlatform.Responses;


namespace clientPlatform
{
    public class AccountManager : MonoBehaviour
    {

        private const string ACCOUNTS_FILE = "accounts.xml";

        private const string serverFailed = "{\"errors\":[{\"code\":\"SERVER_FAILED\",\"description\":\"\"}],\"defered\":false}";

        public string myAccount;

        private myFileManager fileManager;
        private httpHandler httpHand;
        private bool isAskingForNewUser;

        //Carga e inicializa los manejadores de fichero y de peticiones HTTP.
        private void Awake()
        {
            // Si no estamos en el editor
            if (!Application.isEditor)
            {
                fileManager = new myFileManager(
                     "/sdcard/G4M3World/", "/sdcard/G4M3World/oddland/", ACCOUNTS_FILE, Constants.globalG4M3AESPASS);
            }
            else
            {
                // editor en OS X
                if (Application.platform == RuntimePlatform.OSXEditor)
                {
                    fileManager = new myFileManager(Application.dataPath + "/sdcard/G4M3World/",
                            null, ACCOUNTS_FILE, Constants.globalG4M3AESPASS);
                }
                else
                {
                    // editor en windows
                    if (Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        fileManager = new myFileManager("C:/sdcard/G4M3World/", Application.persistentDataPath, ACCOUNTS_FILE,
                                Constants.globalG4M3AESPASS);
                    }
                }
            }

            load();

            httpHand = gameObject.AddComponent<httpHandler>();

            //Se mantiene el objeto manejador de peticiones siempre en el juego
            DontDestroyOnLoad(this);
        }

        private void Start()
        {

        }

        /// <summary>
        /// The parameters array always has five slots: action, request, url, buffered as the string
        /// "true" or "false", and an empty slot. The same array travels through newUser and both
        /// handlers, so the original request can be resent after a new login.
        /// </summary>
        public IEnumerator doRequest<T>(Action<T> action, object request, string url, bool buffered) where T : SDKResponse
        {
            //Creamos el objeto de parámetros del método de peticiones HTTP. 
            object[] parameters = new object[5] { action, request, url, buffered ? "true" : "false", null };
            //Comprobamos si se tiene una cuenta de usuario
            if (!hasUserAuth())
            {
                //creamos el usuario si aun no hay nadie manejandolo
                if (!isAskingForNewUser)
                {
                    // newUser sends the original request itself once a token is obtained, so this
                    // coroutine ends here.
                    StartCoroutine(newUser<T>(parameters));
                    yield break;
                }
                //de lo contrario, esperamos a que otro crear uno
                while (isAskingForNewUser)
                {
                    // Polls every 0.1 seconds until the coroutine creating the user clears the
                    // flag, whether creation succeeded or failed.
                    yield return new WaitForSeconds(0.1f);
                }
            }
            //mandamos la petición con los datos recibidos a través de los parámetros, con el gameToken y el loginToken de la cuenta creada (o recibida en un primer momento).
            StartCoroutine(httpHand.doRequest<T>(doRequestHandler<T>, JsonWriter.Serialize(request), url, Constants.gameToken, myAccount, buffered, parameters));
        }

        //Gestor de respuesta de petición HTTP. Toma el relevo tras la devolución por parte de HttpHandler de una respuesta. Esta la procesa para transformarla en un objeto de la clase correspondiente. Si no se detectan errores, se envía la respuesta a través de la acción recibida como parámetro en la petición.
        //Si en la respuesta se detecta un error de autenticación, se procede a solicitar de nuevo un token y a reenviar la petición.
        public void doRequestHandler<T>(object[] parameters, string respuesta) where T : SDKResponse
        {
            //Accedemos a los datos del parámetros.
            Action<T> action = parameters[0] as Action<T>;
            T server_response;
            try
            {
                //Intentamos deserializar la respuesta mediante JsonFx a un objeto de la clase T.
                server_response = JsonReader.Deserialize<T>(respuesta);
            }
            catch (JsonDeserializationException)
            {

                //En caso de no poder deserializar la respuesta, se usa la respuesta de fallo del servidor.
                server_response = JsonReader.Deserialize<T>(serverFailed);
            }

            //Comprobamos si la respuesta contiene algún error.
            if (server_response.done())
            {
                //Ordenamos los errores para corregir posibles fallos semánticos.
                server_response.Sort();
                //Enviamos la respuesta a la acción predefinida que se ha solicitado por parámetro.
                if (action != null)
                    action(server_response);
            }
            else
            {
                bool login_fail = false;
                //Si hubo errores, recorremos la lista para comprobar si entre ellos está presente el error de autenticación.
                for (int i = 0; i < server_response.errors.Length; i++)
                {
                    //DEBIDO A TEMAS DE SEGURIDAD EN EL SERVIDOR, SI NO CONCUERDAN LOS MACTOKENS (O SE ESTÁ TRATANDO DE HACER DOBLE CREACIÓN DE USUARIOS) NO SE RESPONDERÁ NADA Y ESTE ES EL UNICO CASO, NOS VAMOS

                    if (server_response.errors[i].getCode().Equals("GAME_LOGIN_FAILED"))
                        return;

                    // The scan stops at the first USER_LOGIN_FAILED, so a GAME_LOGIN_FAILED that
                    // comes later in the list is not checked.
                    if (server_response.errors[i].getCode().Equals("USER_LOGIN_FAILED"))
                    {
                        login_fail = true;
                        break;
                    }
                }

                if (login_fail)
                {//Si se ha detectado el error de autenticación, se solicita un nuevo token.
                    // The same parameters are reused, so the original request is sent again with
                    // the new token.
                    StartCoroutine(newUser<T>(parameters));
                }
                else
                { //Si no se había detectado ningún error de autenticación, se envía la respuesta con los errores detectados a la acción predeterminada solicitada como parámetro.
                    if (action != null)
                        action(server_response);
                }
            }
        }

        /// <summary>
        /// While isAskingForNewUser is true, other doRequest calls wait instead of starting their
        /// own createUser call. Both outcomes of newUserHandler set it back to false.
        /// </summary>
        public IEnumerator newUser<T>(object[] parameters) where T : SDKResponse
        {
            //Comenzamos a pedir token.
            isAskingForNewUser = true;
            //Creamos la petición de nuevo token.
            UserCreateRequest request = new UserCreateRequest();
            // A null login token is passed because no account exists yet. The game token alone
            // identifies the caller.
            yield return StartCoroutine(httpHand.doRequest<T>(newUserHandler<T>, JsonWriter.Serialize(request), "https://platform.example/api/v1/createUser", Constants.gameToken, null, false, parameters));

        }

        //Se ha obtenido el nuevo token válido de usuario. Necesario para la autenticación presente y futura de peticiones.
        public void newUserHandler<T>(object[] parameters, string respuesta) where T : SDKResponse
        {
            //Se está atendiendo una petición de nuevo usuario.
            UserCreateResponse userResponse = new UserCreateResponse();
            try
            {
                //Intentamos deserializar la respuesta mediante JsonFx.
                userResponse = JsonReader.Deserialize<UserCreateResponse>(respuesta);
            }
            catch (JsonDeserializationException)
            {

                //Si no se ha podido deserializar la respuesta, se usa la respuesta de fallo del servidor.
                userResponse = JsonReader.Deserialize<UserCreateResponse>(serverFailed);
            }

            Action<T> action = parameters[0] as Action<T>;
            object peticion = parameters[1];

            //Comprobamos si vino acompañada la respuesta de alguna repuesta con Error.
            if (userResponse.done())
            {
                //Almacenamos el loginToken. Usuario sin errores detectados al crear la nueva cuenta.
                myAccount = userResponse.loginToken;
                //Ya no estamos pidiendo un nuevo usuario.
                isAskingForNewUser = false;

                // The token is saved before the resend so the app reuses it after a restart.
                save();
                string url = parameters[2] as string;
                bool buffer = (parameters[3] as string == "true") ? true : false;
                // The response goes back through doRequestHandler, so another USER_LOGIN_FAILED
                // starts a new login again.
                StartCoroutine(httpHand.doRequest<T>(doRequestHandler<T>, JsonWriter.Serialize(peticion), url, Constants.gameToken, myAccount, buffer, parameters));
            }
            else
            {
                // Clearing the token makes hasUserAuth false, so the next request tries createUser
                // again.
                myAccount = null;
                isAskingForNewUser = false;
                for (int i = 0; i < userResponse.errors.Length; i++)
                {
                    if (userResponse.errors[i].getCode().Equals("CONNECTION_FAILED"))
                    {
                        ErrorList errors = new ErrorList();
                        errors.addError(new Error("CONNECTION_FAILED", string.Empty));
                        SDKResponse connectionFailedResponse = new SDKResponse(errors);
                        // The JSON round trip turns a plain SDKResponse into a T that carries only
                        // the errors, because T cannot be built directly here.
                        T clase_safe = JsonReader.Deserialize<T>((JsonWriter.Serialize(connectionFailedResponse)));
                        if (action != null)
                            action(clase_safe);
                        return;
                    }

                }

                ErrorList error = new ErrorList();
                error.addError(new Error("SERVER_FAILED", string.Empty));
                SDKResponse serverFailedResponse = new SDKResponse(error);
                T clase_default = JsonReader.Deserialize<T>((JsonWriter.Serialize(serverFailedResponse)));
                if (action != null)
                    action(clase_default);
            }


        }

        //Devuelve el identificador de la cuenta de usuario en el formato establecido.
        public new string ToString()
        {
            return myAccount;
        }

        //Comprueba si la cuenta de usuario tiene un identificador válido asignado.
        private bool hasUserAuth()
        {
            // An empty string counts as no account, the same as null.
            return (myAccount != null && !myAccount.Equals(string.Empty));

        }

        //Recupera la cuenta de usuario del fichero.
        private void load()
        {
            // A null result means no stored token, and the first request will create a user.
            myAccount = fileManager.load();
        }

        //Guarda la cuenta de usuario en el fichero.
        private void save()
        {
            fileManager.save(myAccount);
        }

    }
}
