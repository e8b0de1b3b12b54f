/*
 * Defines Error, a pair of a code and a free-text description, along with the set of code strings
 * that Error.code can hold. Every constant's value is the same as its name, so code is compared
 * with them by ordinary string equality. The codes are grouped by area: login, user registration,
 * achievements, configuration, ranking, matchmaking, bots, countries, ads, and finally server and
 * connection failures. Errors are gathered in ErrorList and carried in SDKResponse.errors.
 */
using System;

namespace clientPlatform
{
	public class Error
	{
    	//C贸digos localizados en las respuestas de fallos de la plataforma
		//Errores de conexi贸n, petici贸n o input
	    public   const String FATAL_EXCEPTION = "FATAL_EXCEPTION";
	    public   const String PARSING_FAILED = "PARSING_FAILED";
	    public const String GAME_LOGIN_TOKEN_REQUIRED = "GAME_LOGIN_TOKEN_REQUIRED";
	    public const String GAME_LOGIN_FAILED = "GAME_LOGIN_FAILED";
	    public const String USER_LOGIN_TOKEN_REQUIRED = "USER_LOGIN_TOKEN_REQUIRED";

	    //Errores de registro y conexi贸n de usuario
	    public   const String USER_NICK_REPEATED = "USER_NICK_REPEATED";
	    public   const String USER_NICK_REQUIRED = "USER_NICK_REQUIRED";
	    public   const String USER_LOGIN_FAILED = "USER_LOGIN_FAILED";
	    public   const String USER_COUNTRY_INVALID = "USER_COUNTRY_INVALID";
	    public   const String USER_REGION_INVALID = "USER_REGION_INVALID";
	    public   const String USER_DEVICE_UUID_REQUIRED = "USER_DEVICE_UUID_REQUIRED";

	    //Errores relativos a logros
	    public   const String GOAL_KEY_REQUIRED = "GOAL_KEY_REQUIRED";
	    public   const String GOAL_NOT_FOUND = "GOAL_NOT_FOUND";
	    public   const String GOAL_NOT_OWNED = "GOAL_NOT_OWNED";
	    public   const String GOAL_ALREADY_ACHIEVED = "GOAL_ALREADY_ACHIEVED";

	    //Erroes relativos a la configuraci贸n
	    public   const String PLAYER_CONFIGURATION_REQUIRED = "PLAYER_CONFIGURATION_REQUIRED";

	    //Errores relativos al ranking
	    public   const String LEADERBOARD_KEY_REQUIRED = "LEADERBOARD_KEY_REQUIRED";
	    public   const String LEADERBOARD_NOT_FOUND = "LEADERBOARD_NOT_FOUND";
	    public   const String LEADERBOARD_NOT_OWNED = "LEADERBOARD_NOT_OWNED";
	    public   const String SCORE_VALUE_REQUIRED = "SCORE_VALUE_REQUIRED";
	    public   const String RANKING_START_NOT_FOUND = "RANKING_START_NOT_FOUND";
	    public   const String RANKING_COUNT_REQUIRED = "RANKING_COUNT_REQUIRED";
	    public   const String RANKING_COUNT_INVALID = "RANKING_COUNT_INVALID";
	    public   const String RANKING_TYPE_INVALID = "RANKING_TYPE_INVALID";
	    public   const String RANKING_REVERSED_REQUIRED = "RANKING_REVERSED_REQUIRED";

	    //Errores para el
	    //	matchmaking 
	    public   const String MATCH_KEY_REQUIRED = "MATCH_KEY_REQUIRED";
	    public   const String MATCH_TYPE_REQUIRED = "MATCH_TYPE_REQUIRED";
	    public   const String MATCH_SKILL_REQUIRED = "MATCH_SKILL_REQUIRED";
	    public   const String MATCH_NOT_FOUND = "MATCH_NOT_FOUND";
	    public   const String MATCH_NOT_OWNED = "MATCH_NOT_OWNED";

	    //Errores relativos a los bots
	    public   const String BOT_TYPE_REQUIRED = "BOT_TYPE_REQUIRED";
	    public   const String BOT_KEY_REQUIRED = "BOT_KEY_REQUIRED";
	    public   const String BOT_SKILL_REQUIRED = "BOT_SKILL_REQUIRED";
	    public   const String BOT_SKILL_INVALID = "BOT_SKILL_INVALID";
	    public   const String BOT_MATCH_REQUIRED = "BOT_MATCH_REQUIRED";
	    public   const String BOT_ACCEPT_OWN_REQUIRED = "BOT_ACCEPT_OWN_REQUIRED";
	    public   const String BOT_GAP_SIZE_INVALID = "BOT_GAP_SIZE_INVALID";
	    public   const String BOT_NOT_FOUND = "BOT_NOT_FOUND";
	    public   const String BOT_NOT_OWNED = "BOT_NOT_OWNED";

	    //Informaci贸n sobre paises y regiones
	    public   const String COUNTRY_REQUIRED = "COUNTRY_REQUIRED";

	    //Errores relativos a los anuncios simples
	    public   const String ADVERTISE_TYPE_INVALID = "ADVERTISE_TYPE_INVALID";
	    public   const String ADVERTISE_NOT_FOUND = "ADVERTISE_NOT_FOUND";
	    public   const String ADVERTISE_KEY_REQUIRED = "ADVERTISE_KEY_REQUIRED";

	    //Errores de servidor y conexi贸n
	    public   const String SERVER_FAILED = "SERVER_FAILED";
	    public   const String CONNECTION_FAILED = "CONNECTION_FAILED";
		
		/// <summary>
		/// Both fields are public and are the same values returned by getCode and getDescription,
		/// so they can be set directly.
		/// </summary>
		public String code;
		public String description;

		/// <summary>
		/// Leaves code and description null. Code that reads code or description must handle the
		/// null case.
		/// </summary>
		public Error(){

		}

		/// <summary>
		/// Stores both strings as given, without checking them. The code does not have to be one of
		/// the constants above.
		/// </summary>
		public Error(String code,String description){
			this.code = code;
			this.description = description;

		}

		/// <summary>
		/// These accessors add no logic; they only return the public fields.
		/// </summary>
		public String getCode(){
			return code;
		}
		public String getDescription(){
			return description;
		}
	}
}
