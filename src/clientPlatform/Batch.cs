using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using static clientPlatform.Requests;
using static clientPlatform.Responses;

using UnityEngine;

namespace clientPlatform
{
    /** 
	* Clase que se encarga de llevar el control de las peticiones enviadas cuando no tuvimos red. 
	 */ 
	
	public class Batch : MonoBehaviour
	
	{
		/// <summary>
		/// Stored through myFileManager with the same AES password as the accounts file.
		/// </summary>
		private const string BATCH_FILE = "batch.xml";
		
		
		private myFileManager fileManager;
		private AccountManager accountManager;

		
		
		/// <summary>
		/// The queue is written to the file after every change made in this class, so the file
		/// matches memory except when load fails.
		/// </summary>
		public Queue<URLRequest> lista = new Queue<URLRequest>();

		
		//Variable para enviar logs a consola.
		public bool debug = true;
		
		//Método que muestra los mensajes recibidos por parámetros si debug está activado. 
		private void UnityDebug(string input)
		{
			if (debug) Debug.Log(input);
		}

		 //Método que se llama al crear un objeto del tipo Batch.
			 
		public void Awake()
		{

	
			accountManager = gameObject.GetComponent<AccountManager>();
			//Siempre debemos mantener este objeto
		
			
			
			DontDestroyOnLoad(this);


			// Si no estamos en el editor
			if (!Application.isEditor) {
				fileManager = new myFileManager("/sdcard/G4M3World/oddland/", Application.persistentDataPath, BATCH_FILE,Constants.globalG4M3AESPASS);
				
			}
			else{
				// editor en OS X
				if(Application.platform == RuntimePlatform.OSXEditor){
					fileManager = new myFileManager(Application.dataPath + "/sdcard/G4M3World/oddland/", null, BATCH_FILE,Constants.globalG4M3AESPASS);
				}
				// editor en windows
				else{
					if(Application.platform ==  RuntimePlatform.WindowsEditor){
						fileManager = new myFileManager("C:/sdcard/G4M3World/oddland/",Application.persistentDataPath, BATCH_FILE,Constants.globalG4M3AESPASS);						
					}
				}
				
			}
			
			
			
		}

		/// <summary>
		/// The output uses braces, not the array brackets that save() writes, so it cannot be read
		/// back by load(). Example: two items give "{json1,json2}" and an empty queue gives "{}".
		/// </summary>
		public override string ToString()
		{
			//Pasamos la cola a string, con cada petición en formato json
			URLRequest[] objetoAString = lista.ToArray();
			string salida = "{";
			for (int i = 0; i < objetoAString.Length - 1; i++)
			{
				salida = salida + JsonWriter.Serialize(objetoAString[i]) + ",";
			}
			if (lista.Count > 0)
			{
				salida += JsonWriter.Serialize(objetoAString[objetoAString.Length - 1]);
			}
		
			return salida + "}";
		}

		/// <summary>
		/// This runs in Start, not Awake, so fileManager has already been created in Awake.
		/// </summary>
		public void Start()
		{
			//Cargamos los elementos que quedaban dentro de la cola
			load();
		}

		private void load()
		{

			string serializedQueue = fileManager.load();
		
			
			
			if (serializedQueue != null)
			{
				try{
					// This expects the JSON array written by save(). Unreadable content resets the
					// queue to empty, and the saved items are lost.
					URLRequest[] inList = JsonReader.Deserialize<URLRequest[]>(serializedQueue);

					lista = new Queue<URLRequest>(inList);
				}
				catch(JsonDeserializationException e){
					
					Debug.Log("invalid cast exception" + e.Message);
					lista = new Queue<URLRequest>();
				}
				
			}
			else
			{
				lista = new Queue<URLRequest>();
			}
		}

		private void save()
		{

			URLRequest[] inList = lista.ToArray();
			string serializedQueue = JsonWriter.Serialize(inList);

			
			fileManager.save(serializedQueue);
		}
	
		public void add(string url, string request)
		{
			URLRequest req = new URLRequest(url, request);
			
			lista.Enqueue(req);
			
			save();
		}

		public URLRequest[] getRequests()
		{
			return lista.ToArray();
		}
		
		/// <summary>
		/// The count is taken once at the start, so items added to the queue during the pass wait
		/// for a later call.
		/// </summary>
		public IEnumerator process()
		{
			int size = lista.Count;
			int i = 0;
			
			//Cuando se acabe el contador se termina el proceso.
			while (i < size) {
			
				if (lista.Count > 0)
				{
					
					//Cogemos el objeto y guardamos la cola en disco
					URLRequest item = lista.Dequeue();

					// The item is removed from the file before it is sent. If the app stops
					// mid-send, it is no longer in the file.
					save();
					// Items whose URL matches none of the four branches are dequeued and dropped.
					if (item.url.Equals("https://api.example/api/v1/createScore"))
					{
						ScoreCreateRequest request = JsonReader.Deserialize<ScoreCreateRequest>(item.request);

						// This waits only for AccountManager.doRequest, which starts the HTTP
						// coroutine without waiting for it. The next item can be sent before this
						// one gets its response.
						yield return StartCoroutine(accountManager.doRequest<ScoreCreateResponse>(null, request, item.url, true));
						
					}
					else if (item.url.Equals("https://api.example/api/v1/createAchievement"))
					{
						AchievementCreateRequest request = JsonReader.Deserialize<AchievementCreateRequest>(item.request);
						yield return StartCoroutine(accountManager.doRequest<AchievementCreateResponse>(null, request, item.url, true));
					}
					else if (item.url.Equals("https://api.example/api/v1/setPlayerConfiguration"))
					{
						PlayerSetConfigurationRequest request = JsonReader.Deserialize<PlayerSetConfigurationRequest>(item.request);
						yield return StartCoroutine(accountManager.doRequest<PlayerSetConfigurationResponse>(null, request, item.url, true));
					}
					else if (item.url.Equals("https://api.example/api/v1/createBot"))
					{
                        BotCreateRequest request = JsonReader.Deserialize<BotCreateRequest>(item.request);
                        yield return StartCoroutine(accountManager.doRequest<BotCreateResponse>(null, request, item.url, true));
					}
				}
				
				i++;
			}
			
			yield break;
		}
	}

	//Clase que encapsula información acerca de las peticiones.
	public class URLRequest
	{
		public string url;
		public string request;

		/// <summary>
		/// The parameterless constructor below lets JsonReader build instances when load() runs.
		/// </summary>
		public URLRequest(string url, string request)
		{
			this.url = url;
			this.request = request;
		}

		//Constructor por defecto.
		public URLRequest()
		{}

	}


	
	
}
