using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


namespace clientPlatform
{
    /// <summary>
    /// Posts each request's JSON to the platform and hands the raw answer text to the callback
    /// given by AccountManager. When no answer comes at all, the callback gets a CONNECTION_FAILED
    /// error in the SDKResponse form, and a buffered request is kept in the Batch queue of this
    /// GameObject to be sent again once a request goes through.
    /// </summary>
    public class httpHandler : MonoBehaviour
    {
        //Cabeceras con las que el servidor reconoce al juego y a la cuenta de usuario.
        public const string GAME_TOKEN_HEADER = "X-Game-Token";
        public const string LOGIN_TOKEN_HEADER = "X-Login-Token";

        private const string connectionFailed = "{\"errors\":[{\"code\":\"CONNECTION_FAILED\",\"description\":\"\"}],\"defered\":false}";

        private bool isProcessingBatch;

        //Envía la petición y, al terminar, llama a cb con los parámetros recibidos y el texto de la respuesta.
        public IEnumerator doRequest<T>(Action<object[], string> cb, string json, string url, string gameToken, string loginToken, bool buffered, object[] parameters)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add(GAME_TOKEN_HEADER, gameToken);
            // createUser goes without a login token, because no account exists yet.
            if (loginToken != null)
                headers.Add(LOGIN_TOKEN_HEADER, loginToken);

            WWW www = new WWW(url, Encoding.UTF8.GetBytes(json), headers);
            yield return www;

            string respuesta;
            Batch batch = GetComponent<Batch>();
            if (www.error != null && !hasAnswer(www))
            {
                //No hubo respuesta del servidor: sin red. Si se puede, la petición queda en cola.
                if (buffered && batch != null)
                    batch.add(url, json);

                respuesta = connectionFailed;
            }
            else
            {
                // An HTTP error status still carries the server's JSON, so the body goes on as it
                // is and AccountManager reads the errors in it.
                respuesta = www.text;

                //Vuelve a haber red: se envían las peticiones que quedaron en cola.
                if (batch != null && !isProcessingBatch && batch.getRequests().Length > 0)
                    StartCoroutine(processBatch(batch));
            }

            if (cb != null)
                cb(parameters, respuesta);
        }

        /// <summary>
        /// Runs Batch.process as a coroutine. The flag keeps a second pass from starting while one
        /// runs, since every answer that arrives during the pass would start another.
        /// </summary>
        private IEnumerator processBatch(Batch batch)
        {
            isProcessingBatch = true;
            yield return StartCoroutine(batch.process());
            isProcessingBatch = false;
        }

        //Hubo respuesta HTTP si el servidor devolvió una línea de estado.
        private bool hasAnswer(WWW www)
        {
            return www.responseHeaders != null && www.responseHeaders.ContainsKey("STATUS");
        }
    }
}
