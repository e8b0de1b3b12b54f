/*
 * Unity component that exposes the game service as coroutines. Awake adds an AccountManager and a
 * Batch to the same GameObject and keeps it across scene loads, and every request method then goes
 * through that AccountManager. Methods with a required key, type or payload first collect
 * validation errors; if there are any, they hand the callback an error response and stop without
 * building a request. Otherwise each method builds a Requests object and yields doRequest with its
 * endpoint and the request's canBeBufered answer. Results reach the caller only through the
 * callback, and country and region lookups are passed through to CountriesLoader.
 */
using System;
using System.Collections;
using UnityEngine;


/// 
/// To get as Dll for not include de classes in being edited
/// 
namespace clientPlatform{
	/// <summary>
	/// Must sit on a GameObject so Awake runs and StartCoroutine can drive the nested requests.
	/// Each request method returns an IEnumerator that does nothing until a caller starts it as a
	/// coroutine.
	/// </summary>
	public class apiBELLAVO : MonoBehaviour
	{
		//LLamar solo bajo pedido
		private AccountManager accountManager;
		
		//Modificar acorde al build final
		public bool debug = true;
		
		
		void UnityDebug (string input, object aux)
		{			
			if (debug) {
			}
		}

		void UnityDebug (string input)
		{			
			if (debug) {
			}
		}



		
		void Awake ()
		{
			
			
			// accountManager is set only here, so the request methods must not run before Awake.
			accountManager = gameObject.AddComponent<AccountManager> ();			 
			// The offline queue reads the AccountManager beside it in its Awake.
			gameObject.AddComponent<Batch> ();
			
			// Passing the component keeps its whole GameObject, with the AccountManager and Batch
			// on it, alive across scene loads. Unity requires that object to be a root.
			DontDestroyOnLoad (this);
			
			
			//Para comprobar si el codigo esta ofuscado
			if ("beltetor".Equals(null)) {				
				
				//NO crear porque rara vez si esta desactivado el objeto seguira el curso de secuestre la escena				
				Destroy (this, 0);
			
			}
			

		}
		


		/*
		Key must be de un setting
		*/
		public IEnumerator getBot(string type, long skill, bool acceptOwn, Action <Responses.BotGetResponse> action)
		{
			// Errors are gathered in an ErrorList so several failed checks can be reported in one
			// response.
			ErrorList lista_errores = new ErrorList ();
			lista_errores.rejectIfEmpty (type, new Error ("BOT_TYPE_REQUIRED", string.Empty));	

			// Any recorded error ends the coroutine after one callback with an error response, so
			// no request is built or sent. The callback runs during the coroutine's first step,
			// before any frame passes.
			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.BotGetResponse (lista_errores));
					yield break;
			}
			
		
			// skill and acceptOwn are not checked and go into the request as given.
			Requests.BotGetRequest request = new Requests.BotGetRequest(type, skill,acceptOwn);	

			
			// The outer coroutine finishes when doRequest does, and the last argument passes this
			// request's canBeBufered answer on to doRequest. The nested coroutine is started on
			// this component, so it stops if this object is destroyed or deactivated.
			yield return StartCoroutine (accountManager.doRequest <Responses.BotGetResponse>(action, request, "https://api.example/api/v1/getBot",  request.canBeBufered ()));
		}
		
		
		/*
		Key must be de un setting
		*/
		public IEnumerator setBot(string type, long skill, string match, Action <Responses.BotCreateResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();
			lista_errores.rejectIfEmpty (type, new Error ("BOT_TYPE_REQUIRED", string.Empty));	
			// Both checks run before the length test, so an empty type and an empty match are
			// reported together.
			lista_errores.rejectIfEmpty (match, new Error ("BOT_MATCH_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.BotCreateResponse (lista_errores));
					yield break;
			}
			
		
			// Built only after both strings pass; skill is not checked.
			Requests.BotCreateRequest request = new Requests.BotCreateRequest(type, skill, match);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.BotCreateResponse>(action, request, "https://api.example/api/v1/createBot",  request.canBeBufered ()));		
		
		}
		
		
		
		
		
		/*
		Obtiene todos los logros del juego
		Lamar cada vez que se quiera comprobar si alguno se ha alcanzado
		solo Lanza el request, y devuelve las consecuencias. Antes de esto se debe
		haber mostrado lo sucedido en la partida (puntuacion o lo que sea);
		
		*/
		public IEnumerator getAchievements(Action <Responses.AchievementGetAllResponse> action)
		{
			
			
			
			// With nothing to validate, the request is built and sent straight away.
			Requests.AchievementGetAllRequest request = new Requests.AchievementGetAllRequest();
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.AchievementGetAllResponse>(action, request, "https://api.example/api/v1/getAllAchievements",  request.canBeBufered ()));
		}
		
		
		
		public IEnumerator setAchievements(string goalKey, Action <Responses.AchievementCreateResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			// goalKey is the only argument and the only check; the error response carries the list
			// back through the callback.
			lista_errores.rejectIfEmpty (goalKey, new Error ("GOAL_KEY_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.AchievementCreateResponse (lista_errores));
					yield break;
			}
			
		
			Requests.AchievementCreateRequest request = new Requests.AchievementCreateRequest(goalKey);			
			
			yield return StartCoroutine (accountManager.doRequest <Responses.AchievementCreateResponse>(action, request, "https://api.example/api/v1/createAchievement",  request.canBeBufered ()));
		}
		
		
		/*
		Obtiene todos los datos de un juego
		*/		
		public IEnumerator getGame(Action <Responses.GameGetResponse> action)
		{
			
			// Takes no arguments, so there is no validation step.
			Requests.GameGetRequest request = new Requests.GameGetRequest();
		
			
			yield return StartCoroutine (accountManager.doRequest <Responses.GameGetResponse>(action, request, "https://api.example/api/v1/getGame",  request.canBeBufered ()));
		}
		
		

		
		
		/*
		obtiene los nombres de todas las clasificaciones de un juego
		*/
		public IEnumerator getNamesLeaderboard(Action <Responses.LeaderboardGetNamesResponse> action)
		{
			
			// Same unvalidated path as getGame.
			Requests.LeaderboardGetNamesRequest request = new Requests.LeaderboardGetNamesRequest();
			
			
			yield return StartCoroutine (accountManager.doRequest <Responses.LeaderboardGetNamesResponse>(action, request, "https://api.example/api/v1/getLeaderboardsNames",  request.canBeBufered ()));
		}
		
		
		
		/*
		Obeten la configuracion del jugador en el juego
		*/
		public IEnumerator getConfigPlayer(Action <Responses.PlayerGetConfigurationResponse> action)
		{
			
			// No arguments; sent without a validation step.
			Requests.PlayerGetConfigurationRequest request = new Requests.PlayerGetConfigurationRequest();
			
			
			
			yield return StartCoroutine (accountManager.doRequest <Responses.PlayerGetConfigurationResponse>(action, request, "https://api.example/api/v1/getPlayerConfiguration",  request.canBeBufered ()));
		}
		
		
		
		/*
		Actualiza la configuracion del jugador
		*/
		public IEnumerator setConfigPlayer(byte [] config, Action <Responses.PlayerSetConfigurationResponse> action)
		{
			
			ErrorList lista_errores = new ErrorList ();
			
			
			// A null or zero-length array is rejected here by hand; any array of one byte or more
			// passes.
			if (config == null || config.Length == 0)				
					lista_errores.addError (new Error("PLAYER_CONFIGURATION_REQUIRED", string.Empty));	 

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.PlayerSetConfigurationResponse (lista_errores));
					yield break;
			}			
			
			Requests.PlayerSetConfigurationRequest request = new Requests.PlayerSetConfigurationRequest(config);			
			
			yield return StartCoroutine (accountManager.doRequest <Responses.PlayerSetConfigurationResponse>(action, request, "https://api.example/api/v1/setPlayerConfiguration",  request.canBeBufered ()));			
			
		}
		
		
		/*
		Crea una puntuación
		*/
		public IEnumerator setScore(string leaderboardKey, long valor, Action <Responses.ScoreCreateResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			lista_errores.rejectIfEmpty (leaderboardKey, new Error ("LEADERBOARD_KEY_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.ScoreCreateResponse (lista_errores));
					yield break;
			}
			
		
			// valor is not checked, so zero or negative scores are sent unchanged.
			Requests.ScoreCreateRequest request = new Requests.ScoreCreateRequest(leaderboardKey,valor);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.ScoreCreateResponse>(action, request, "https://api.example/api/v1/createScore",  request.canBeBufered ()));
		}
		
		
		/*Obtiene una listado de punutaciones globales de una clasificación
		*/
		public IEnumerator getGlobalHistoricalRanking(string leaderboardKey, string start, int count, bool reversed, Action <Responses.ScoreGetRankingResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			lista_errores.rejectIfEmpty (leaderboardKey, new Error ("LEADERBOARD_KEY_REQUIRED", string.Empty));	


			
			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.ScoreGetRankingResponse (lista_errores));
					yield break;
			}
			
		
			// The six ranking methods differ only in this first scope string and all share one
			// endpoint. start, count and reversed are passed unchecked, so a zero or negative
			// count reaches doRequest as given.
			Requests.ScoreGetRankingRequest request = new Requests.ScoreGetRankingRequest("historical_global", leaderboardKey, start, count, reversed);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.ScoreGetRankingResponse>(action, request, "https://api.example/api/v1/getScoreRankingSlice",  request.canBeBufered ()));
		}



		public IEnumerator getGlobalWeeklyRanking(string leaderboardKey, string start, int count, bool reversed, Action <Responses.ScoreGetRankingResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			lista_errores.rejectIfEmpty (leaderboardKey, new Error ("LEADERBOARD_KEY_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.ScoreGetRankingResponse (lista_errores));
					yield break;
			}
			
		
			// Scope weekly_global, with the same check and endpoint as the historical global
			// ranking.
			Requests.ScoreGetRankingRequest request = new Requests.ScoreGetRankingRequest("weekly_global", leaderboardKey, start, count, reversed);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.ScoreGetRankingResponse>(action, request, "https://api.example/api/v1/getScoreRankingSlice",  request.canBeBufered ()));
		}




		public IEnumerator getNationalHistoricalRanking(string leaderboardKey, string start, int count, bool reversed, Action <Responses.ScoreGetRankingResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			lista_errores.rejectIfEmpty (leaderboardKey, new Error ("LEADERBOARD_KEY_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.ScoreGetRankingResponse (lista_errores));
					yield break;
			}
			
		
			// Scope historical_national; only leaderboardKey is validated.
			Requests.ScoreGetRankingRequest request = new Requests.ScoreGetRankingRequest("historical_national", leaderboardKey, start, count, reversed);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.ScoreGetRankingResponse>(action, request, "https://api.example/api/v1/getScoreRankingSlice",  request.canBeBufered ()));
		}



		public IEnumerator getNationalWeeklyRanking(string leaderboardKey, string start, int count, bool reversed, Action <Responses.ScoreGetRankingResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			lista_errores.rejectIfEmpty (leaderboardKey, new Error ("LEADERBOARD_KEY_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.ScoreGetRankingResponse (lista_errores));
					yield break;
			}
			
			// Scope weekly_national; otherwise identical to the other ranking calls.
			Requests.ScoreGetRankingRequest request = new Requests.ScoreGetRankingRequest("weekly_national", leaderboardKey, start, count, reversed);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.ScoreGetRankingResponse>(action, request, "https://api.example/api/v1/getScoreRankingSlice",  request.canBeBufered ()));
		}



		public IEnumerator getLocalHistoricalRanking(string leaderboardKey, string start, int count, bool reversed, Action <Responses.ScoreGetRankingResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			lista_errores.rejectIfEmpty (leaderboardKey, new Error ("LEADERBOARD_KEY_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.ScoreGetRankingResponse (lista_errores));
					yield break;
			}
			
		
			// Scope historical_local, with the same endpoint and check.
			Requests.ScoreGetRankingRequest request = new Requests.ScoreGetRankingRequest("historical_local", leaderboardKey, start, count, reversed);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.ScoreGetRankingResponse>(action, request, "https://api.example/api/v1/getScoreRankingSlice",  request.canBeBufered ()));
		}



		public IEnumerator getLocalWeeklyRanking(string leaderboardKey, string start, int count, bool reversed, Action <Responses.ScoreGetRankingResponse> action)
		{
			ErrorList lista_errores = new ErrorList ();

			lista_errores.rejectIfEmpty (leaderboardKey, new Error ("LEADERBOARD_KEY_REQUIRED", string.Empty));	

			if (lista_errores.Length() > 0) {				
					action.Invoke (new Responses.ScoreGetRankingResponse (lista_errores));
					yield break;
			}
			
		
			// Scope weekly_local, the last of the six ranking variants.
			Requests.ScoreGetRankingRequest request = new Requests.ScoreGetRankingRequest("weekly_local", leaderboardKey, start, count, reversed);
			
			yield return StartCoroutine (accountManager.doRequest <Responses.ScoreGetRankingResponse>(action, request, "https://api.example/api/v1/getScoreRankingSlice",  request.canBeBufered ()));
		}





		/*
		solo se crea si no existe una cuenta como esa
		*/
		public IEnumerator createMatch(string type, long skill, Action <Responses.MatchCreateResponse> action)
		{
			
			
			
			// Unlike getBot, type is not checked here, so a null or empty type is put into the
			// request.
			Requests.MatchCreateRequest request = new Requests.MatchCreateRequest(type, skill);
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.MatchCreateResponse>(action, request, "https://api.example/api/v1/createMatch",  request.canBeBufered ()));
		}




		/*
		Solo devuelve si el creador es el
		*/
		public IEnumerator getMatch(string key, Action <Responses.MatchGetResponse> action)
		{
			
			
			
			// key is not validated before the request is sent.
			Requests.MatchGetRequest request = new Requests.MatchGetRequest(key);
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.MatchGetResponse>(action, request, "https://api.example/api/v1/getMatch",  request.canBeBufered ()));
		}
		

		public IEnumerator updateMatch(string key, bool wins,  Action <Responses.MatchUpdateResponse> action)
		{
			
			
			
			// key and the wins flag go into the request unchecked.
			Requests.MatchUpdateRequest request = new Requests.MatchUpdateRequest(key, wins);
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.MatchUpdateResponse>(action, request, "https://api.example/api/v1/updateMatch",  request.canBeBufered ()));
		}
		
		
		public IEnumerator getMatchStat(string type, Action <Responses.MatchGetStatsResponse> action)
		{
			
			
			
			// type is passed unchecked.
			Requests.MatchGetStatsRequest request = new Requests.MatchGetStatsRequest(type);
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.MatchGetStatsResponse>(action, request, "https://api.example/api/v1/getMatchStats",  request.canBeBufered ()));
		}
		
		
		public IEnumerator getInfoUser(Action <Responses.UserGetResponse> action)
		{
			
			
			
			// No arguments; the request is sent directly.
			Requests.UserGetRequest request = new Requests.UserGetRequest();
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.UserGetResponse>(action, request, "https://api.example/api/v1/getUser",  request.canBeBufered ()));
		}
		
		
		public IEnumerator updateUser(string nick, string country, string region, Action <Responses.UserUpdateResponse> action )
		{
			
			// nick, country and region are put into the request as given; no field is checked
			// here.
			Requests.UserUpdateRequest request = new Requests.UserUpdateRequest(nick, country, region);
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.UserUpdateResponse>(action, request, "https://api.example/api/v1/updateUser",  request.canBeBufered ()));
		}
		
		
		private bool validateCountryRegion(string country, string region)
		{
			
			if(!CountriesLoader.getRegions().ContainsKey(country))
				return false;
			
			string [] regionsForCountry = CountriesLoader.getRegions()[country];
			
			for(int i = 0 ; i < regionsForCountry.Length; ++i){
				if(regionsForCountry[i].Equals(region))	
					return true;	
			};
			
			return false;
			
		}
		
		
		public string [] getCountries()
		{
			// Returns the loader's own static array, so a change made by one caller is seen by
			// every later caller. Slots past the last country in the XML are null.
			return CountriesLoader.getCountries();
		}
		
		
		public string [] getRegions(string country)
		{
			// A null country makes ContainsKey throw ArgumentNullException; an unknown country
			// returns null. A known country returns the stored array itself.
			if(CountriesLoader.getRegions().ContainsKey(country))
				return CountriesLoader.getRegions()[country];
			
			return null;
			
		}






		public IEnumerator getAd(string type, Action <Responses.AdGetResponse> action)
		{
			// type is sent unchecked, and the response arrives only through the callback.
			Requests.AdGetRequest request = new Requests.AdGetRequest(type);
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.AdGetResponse>(action, request, "https://api.example/api/v1/getAdvertise",  request.canBeBufered ()));
		}





		public IEnumerator clickAd(string key, Action <Responses.AdHitCreateClickResponse> action)
		{
			// key is passed unchecked into the click request.
			Requests.AdHitCreateClickRequest request = new Requests.AdHitCreateClickRequest(key);
			

			
			yield return StartCoroutine (accountManager.doRequest <Responses.AdHitCreateClickResponse>(action, request, "https://api.example/api/v1/createAdvertiseHit",  request.canBeBufered ()));
		}



	}
}
