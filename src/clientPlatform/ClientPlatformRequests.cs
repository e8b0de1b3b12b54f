/*
 * Holds the endpoint URLs of the platform's REST API and one request class per operation, all
 * nested inside Requests. Each request class derives from SDKRequest and answers four queries: a
 * cache key or null, whether it may be buffered, whether a logged-in user is required, and a
 * '#'-delimited text form built by toString. Request objects only hold data: the argument
 * constructors copy values into public fields, and the parameterless constructors leave those
 * fields at their defaults so they can be filled in afterwards. isIp checks the host constant by
 * cutting it apart as a string.
 */
using System;
using UnityEngine;
namespace clientPlatform
{
	//Gestiona todos los servicios rest disponibles en el servidor para los desarrolladores
	public class Requests
	{
		//URL's de comunicaci贸n: Host, Creaci贸n de session, Peticiones batch,
		//comunicaciones previas al loggin
		private const String host = "https://platform.example/api/v1/";
	    /// <summary>
	    /// These page URLs are written out in full instead of being built from host, so editing
	    /// host does not change them and they must be updated separately.
	    /// </summary>
	    public const String pageConexion="https://platform.example/api/v1/execute/login";

	    public const String pageSessionPlayer="https://platform.example/api/v1/execute/logged/player";
	    public const String pageSessionGame="https://platform.example/api/v1/execute/logged/game";
	    public const String pageBatch="https://platform.example/api/v1/execute/batch";
	    public const String pageStatic="https://platform.example/api/v1/execute/unlogged";
	    
	    //Peticiones est谩ndar: Leaderboard, puntuaciones, logros y configuraci贸n
    	public   const String LEADERBOARD_GET_NAMES_URL = host + "getLeaderboardsNames";
	    /// <summary>
	    /// Each endpoint is host plus an operation name. Concatenating two constants is folded at
	    /// compile time, so every one of these stays a const, and changing host moves all of them
	    /// together.
	    /// </summary>
	    public   const String SCORE_CREATE_URL = host + "createScore";
	    public   const String SCORE_GET_FRECUENCIES_URL = host + "getScoreFrequencies";
	    public   const String SCORE_GET_RANKING_URL = host + "getScoreRankingSlice";

	    public   const String ACHIEVEMENT_GET_ALL_URL = host + "getAllAchievements";
	    public   const String ACHIEVEMENT_CREATE_URL = host + "createAchievement";

	    public   const String PLAYER_SET_CONFIGURATION_URL = host + "setPlayerConfiguration";
	    public   const String PLAYER_GET_CONFIGURATION_URL = host + "getPlayerConfiguration";

    	//Peticiones de estado de juego
    	public   const String GAME_GET_URL = host + "getGame";

    	//Peticione de usuario: crear, actualizar y mostrar
    	public   const String USER_GET_URL = host+ "getUser";
    	public   const String USER_UPDATE_URL = host+ "updateUser";
    	public   const String USER_CREATE_URL = host+ "createUser";

    	//Informaci贸n de paises y regiones
    	public   const String COUNTRIES_GET_ALL_URL = host+ "getCountries";
    	public   const String REGION_BY_COUNTRY_URL = host+ "getRegions";
    	
    	//Peticiones de matchmaking: creaci贸n, actualizacion, y estadisticas
    	public   const String MATCH_CREATE_URL = host+ "createMatch";
    	public   const String MATCH_UPDATE_URL = host+ "updateMatch";
    	public   const String MATCH_GET_URL = host+ "getMatch";
    	public   const String MATCH_GET_STATS_URL = host+ "getMatchStats";
    	
    	//Peticiones de bots: creacion y obtencion
    	public   const String BOT_CREATE_URL = host+ "createBot";
    	public   const String BOT_GET_URL = host+ "getBot";

    	//Peticiones de publicidad: obtencion y generacion de hit
    	public   const String AD_GET_URL = host+ "getAdvertise";
    	public   const String AD_HIT_CREATE_CLICK_URL = host+ "createAdvertiseHit";

    	//Peticion de vida de sesion
    	public   const String KEEPALIVE_URL = host +"keepalive";
		
		/// <summary>
		/// Everything in Requests is const, static or a nested type, so an instance of it carries
		/// no state of its own.
		/// </summary>
		public Requests(){

		}
		
		//Comprueba si el host del servidor es una ip
		public static bool isIp(){
			Debug.Log("executing isIp()");
		    int hostStart = host.IndexOf("/") + 2;
		    String afterScheme = host.Substring(hostStart, host.Length - hostStart);
		    int slashIndex = afterScheme.IndexOf("/");
		    // The host must have a '/' after the scheme and a '.' in its name. Otherwise IndexOf
		    // returns -1 and Substring throws ArgumentOutOfRangeException.
		    String hostName = afterScheme.Substring(0,slashIndex);
		    int dotIndex = hostName.IndexOf(".");
		    String primero = hostName.Substring(0, dotIndex);
		    int num = 0;
		    // Only the first dotted label is tested. A host whose first label is a number from 0
		    // to 255 counts as an IP even if the remaining labels are not numbers.
		    if(Int32.TryParse(primero,out num)){
		    	if(num>=0&&num<=255){
		        	return true;
		    	}else{
		        	return false;
		   	 	}
		    }else{
		        return false;
		    }
		}

    	public static String parseDateTime(DateTime input) {
    	    return "hhmmssddmmyyyy";
    	}

    	public static String parseDateTime(DateTime? input) {
    	    return "hhmmssddmmyyyy";
    	}

    	/// <summary>
    	/// Every subclass implements all four members with constant answers or with its own fields.
    	/// getCacheKey returns null in the classes that create, update, or fetch per-user or
    	/// per-match data, and returns a key in the lookups. canBeBufered is true only for
    	/// ScoreCreate, AchievementCreate, PlayerSetConfiguration and BotCreate. needUserAuth is
    	/// false only for LeaderboardGetNames, UserCreate, GameGet, CountriesGet and RegionsGet.
    	/// </summary>
    	public abstract class SDKRequest {

		    public abstract String getCacheKey ();

		    public abstract bool canBeBufered ();

		    public abstract bool needUserAuth ();

		    /// <summary>
		    /// This lowercase toString is a separate abstract method and does not override
		    /// object.ToString. String concatenation and Debug.Log still use ToString, which prints
		    /// the type name unless it is called explicitly.
		    /// </summary>
		    public abstract String toString () ;
		}
		
		/// <summary>
		/// Has no parameters, so the cache key is a fixed string and every instance shares it. It
		/// needs no user authentication.
		/// </summary>
		public class LeaderboardGetNamesRequest : SDKRequest {
			
			public LeaderboardGetNamesRequest() {

			}

			public override String toString() {
				
				return "#LeaderboardGetNamesRequest#";
			}

			public override String getCacheKey() {
				return "LeaderboardGetNamesRequest";
			}

			public override bool canBeBufered() {
				return false;
			}

			public override bool needUserAuth() {
				return false;
			}

		}
		
		//	Peticion de crear las puntuaiones de un jugador para un leaderboard
		public class ScoreCreateRequest : SDKRequest {
    	    /// <summary>
    	    /// The leaderboard key and score value are set either by the two-argument constructor
    	    /// or by assigning them after the default constructor.
    	    /// </summary>
    	    public String leaderboardKey;
    	    public long value;

    	    //Constructor dando las variables
    	    public ScoreCreateRequest(String leaderboardKey, long value) {
    	        this.leaderboardKey = leaderboardKey;
    	        this.value = value;
    	    }
    	    //Constructor por defecto
    	    public ScoreCreateRequest() {

    	    }

    	    public override String toString() {
    	        // For example, leaderboardKey "lb1" with value 500 gives
    	        // "#ScoreCreateRequest#lb1#500#". A null key becomes an empty segment, because
    	        // concatenating null in C# adds nothing.
    	        return "#ScoreCreateRequest#" + leaderboardKey + "#" + value + "#";
    	    }

    	    public override String getCacheKey() {
    	        return null;
    	    }

    	    public override bool canBeBufered() {
    	        return true;
    	    }

    	    public override bool needUserAuth() {
    	        return true;
    	    }

		}
		
		//	Peticion de obtener los rankings de un jugador para un leaderboard
		public class ScoreGetRankingRequest : SDKRequest {
             /// <summary>
             /// These six values are the accepted choices for rankingType: historical or weekly,
             /// each at global, national or local scope.
             /// </summary>
             public const String  HISTORICAL_GLOBAL = "historical_global";
             public const String  HISTORICAL_NATIONAL = "historical_national";
             public const String  HISTORICAL_LOCAL = "historical_local";
             public const String  WEEKLY_GLOBAL = "weekly_global";
             public const String  WEEKLY_NATIONAL = "weekly_national";
             public const String  WEEKLY_LOCAL = "weekly_local";
    	public String rankingType;
    	public String leaderboardKey;
    	public String start;
    	public int count;
    	public bool reversed;

            //Constructor dando las variables
        	public ScoreGetRankingRequest(String rankingType, String leaderboardKey, String start, int count, bool reversed) {
            this.rankingType = rankingType;
            this.leaderboardKey = leaderboardKey;
            this.start = start;
            this.count = count;
            this.reversed = reversed;
        	}
        	public ScoreGetRankingRequest() {

    	    }
        public override String toString() {

            // reversed is written as "true" or "false" explicitly, because bool.ToString would
            // give "True" or "False".
            return "#ScoreGetRankingRequest#" + rankingType
                    + "#" + leaderboardKey
                    + "#" + start
                    + "#" + count
                    + "#" + (reversed ? "true" : "false")
                    + "#";
        }

        public override String getCacheKey() {
            // The cache key is built from exactly the same fields as toString. For example,
            // WEEKLY_GLOBAL, "lb1", start "s", count 10, reversed false gives
            // "#ScoreGetRankingRequest#weekly_global#lb1#s#10#false#", and any request with the
            // same five values produces the same key.
            return "#ScoreGetRankingRequest#" + rankingType
                    + "#" + leaderboardKey
                    + "#" + start
                    + "#" + count
                    + "#" + (reversed ? "true" : "false")
                    + "#";
        }

        public override bool canBeBufered() {
            return false;
        }

        public override bool needUserAuth() {
            return true;
        }
}

   	/// <summary>
   	/// Takes no parameters, so it uses a fixed cache key. Unlike LeaderboardGetNamesRequest, it
   	/// requires an authenticated user.
   	/// </summary>
   	public class AchievementGetAllRequest : SDKRequest {

			public AchievementGetAllRequest() {

			}

			public override String toString() {
				
				return "#AchievementGetAllRequest#";
			}

			public override String getCacheKey() {
				return "AchievementGetAllRequest";
			}

			public override bool canBeBufered() {
				return false;
			}

			public override bool needUserAuth() {
				return true;
			}

		}

  	/// <summary>
  	/// Carries only goalKey, and this class is one of the four request types that allow buffering.
  	/// </summary>
  	public class AchievementCreateRequest : SDKRequest {
        	public String goalKey;

        public AchievementCreateRequest() {
        }

        public AchievementCreateRequest(String goalKey)
        {
            this.goalKey = goalKey;
        }


        public override String toString() {

            return "#AchievementCreateRequest#" + goalKey + "#";
        }

        public override String getCacheKey() {
            return null;
        }

        public override bool canBeBufered() {
            return true;
        }

        public override bool needUserAuth() {
            return true;
        }

}

	/// <summary>
	/// Takes no parameters, but unlike the other parameterless lookups it returns a null cache key.
	/// </summary>
	public class PlayerGetConfigurationRequest : SDKRequest {
        public PlayerGetConfigurationRequest() {

        }


        public override String toString() {

            return "#PlayerGetConfigurationRequest#";
        }

        public override String getCacheKey() {
            return null;
        }

        public override bool canBeBufered() {
            return false;
        }

        public override bool needUserAuth() {
            return true;
        }
}

	public class PlayerSetConfigurationRequest : SDKRequest {
        	/// <summary>
        	/// The array reference is stored as given, not copied. Changing the caller's array
        	/// afterwards changes what this request holds.
        	/// </summary>
        	public  Byte[] configuration;

        	public PlayerSetConfigurationRequest(Byte[] config) {
            configuration = config;
        	}

        	public PlayerSetConfigurationRequest() {
        	}

        public override String toString() {

            // Calling ToString on a byte array yields its type name, not its contents, so this
            // text is the same for any configuration. configuration must be non-null here, which
            // the default constructor does not ensure.
            return "#PlayerSetConfigurationRequest#" + configuration.ToString() + "#";
        }

        public override String getCacheKey() {
            return null;
        }

        public override bool canBeBufered() {
            return true;
        }

        public override bool needUserAuth() {
            return true;
        }
	}

	public class UserGetRequest : SDKRequest {

			public UserGetRequest() {

			}

			public override String toString() {
				
				return "#UserGetRequest#";
			}

			public override String getCacheKey() {
				return "UserGetRequest";
			}

			public override bool canBeBufered() {
				return false;
			}

			public override bool needUserAuth() {
				return true;
			}

		}
		
		/// <summary>
		/// Builds the data for creating a user, so it neither needs user authentication nor allows
		/// buffering.
		/// </summary>
		public class UserCreateRequest : SDKRequest {
        	public string deviceUUID;

        	public UserCreateRequest() {
            	// The device identifier is read from Unity's SystemInfo once, at construction. It
            	// does not appear in toString.
            	deviceUUID = SystemInfo.deviceUniqueIdentifier;
        	}

        	public override String toString() {

            	return "#UserCreateRequest#";
        	}

        	public override String getCacheKey() {
            	return null;
        	}

        	public override bool canBeBufered() {
            	return false;
        	}

        	public override bool needUserAuth() {
            	return false;
        	}
		}
		
		/// <summary>
		/// All three fields are copied as given, and any of them may be null when the default
		/// constructor is used.
		/// </summary>
		public class UserUpdateRequest : SDKRequest {
       		public String nick;
        	public String country;
                public String region;

        	public UserUpdateRequest(String nick, String country,
                                        String region)
            {
            	this.nick = nick;
            	this.country = country;
            	this.region = region;
        	}

        	public UserUpdateRequest() {

        	}

        	public override String toString() {

            	return "#UserUpdateRequest#" + nick + "#" + country + "#" + region + "#";
        	}

        	public override String getCacheKey() {
            	return null;
        	}

        	public override bool canBeBufered() {
            	return false;
        	}

        	public override bool needUserAuth() {
            	return true;
        	}

    	}
		
		
		/// <summary>
		/// Like CountriesGetRequest, it has a fixed cache key and needs no user authentication.
		/// </summary>
		public class GameGetRequest : SDKRequest {

			public GameGetRequest() {

			}

			public override String toString() {
				
				return "#GameGetRequest#";
			}

			public override String getCacheKey() {
				return "GameGetRequest";
			}

			public override bool canBeBufered() {
				return false;
			}

			public override bool needUserAuth() {
				return false;
			}

		}
		
		public class CountriesGetRequest : SDKRequest {

			public CountriesGetRequest() {

			}

			public override String toString() {
				
				return "#CountriesGetRequest#";
			}

			public override String getCacheKey() {
				return "CountriesGetRequest";
			}

			public override bool canBeBufered() {
				return false;
			}

			public override bool needUserAuth() {
				return false;
			}

		}

		/// <summary>
		/// country is part of the cache key but not of toString.
		/// </summary>
		public class RegionsGetRequest : SDKRequest {

    	    public String country;

    	    public RegionsGetRequest() {
    	    }

    	    public   RegionsGetRequest(String country) {
    	        this.country = country;
    	    }

    	    public override String toString() {

    	        return "#RegionsGetRequest#"  ;
    	    }

    	    public override String getCacheKey() {
    	        // For example, country "ES" gives the key "RegionsGetRequestES". A null country
    	        // gives "RegionsGetRequest", so it shares its key with an empty country.
    	        return "RegionsGetRequest" + country;
    	    }

    	    public override bool canBeBufered() {
    	        return false;
    	    }

    	    public override bool needUserAuth() {
    	        return false;
    	    }

    	    

		}
		
		
		public class MatchCreateRequest : SDKRequest {
    	public  String type;

    	/// <summary>
    	/// skill defaults to 0 when the parameterless constructor is used.
    	/// </summary>
    	public  long skill = 0;

    	public   MatchCreateRequest(String type, long skill) {
        	this.type = type;
	        this.skill = skill;
    	    }

    	    public   MatchCreateRequest() {

    	    }

    	    public override String toString() {

    	        return "#MatchCreateRequest#" + type + "#" + skill + "#";
    	    }

    	    public override String getCacheKey() {
    	        return null;
    	    }

    	    public override bool canBeBufered() {
    	        return false;
    	    }

    	    public override bool needUserAuth() {
    	        return true;
    	    }

		}

    	/// <summary>
    	/// Looks up one match by key, yet its cache key is null.
    	/// </summary>
    	public class   MatchGetRequest : SDKRequest {
    	    public   String key;

    	    public   MatchGetRequest(String key) {
    	        this.key = key;
    	    }

    	    public   MatchGetRequest() {
    	    
    	    }

    	    public override String toString() {

    	        return "#MatchGetRequest#" + key + "#";
    	    }

    	    public override String getCacheKey() {
    	        return null;
    	    }

    	    public override bool canBeBufered() {
    	        return false;
    	    }

    	    public override bool needUserAuth() {
    	        return true;
    	    }

		}

    	public class   MatchUpdateRequest : SDKRequest {
   		public   String key;
    	public   bool wins= false;

        	public   MatchUpdateRequest(String key, bool wins) {
            	this.key = key;
            	this.wins = wins;
        	}

        	public   MatchUpdateRequest() {
        	}

        	public override String toString() {

            // wins is written as "true" or "false" explicitly instead of through bool.ToString.
            return "#MatchUpdateRequest#" + key + "#" + (wins ? "true":"false") + "#";
        	}

        	public override String getCacheKey() {
            	return null;
        	}

        	public override bool canBeBufered() {
            		return false;
        	}

        		public override bool needUserAuth() {
            		return true;
        	}

		}

    	public class   MatchGetStatsRequest : SDKRequest {
    	public   String type;

    	    public   MatchGetStatsRequest(String type) {
    	        this.type = type;
    	    }

    	    public   MatchGetStatsRequest() {

    	    }

    	    public override String toString() {

    	        return "#MatchGetStatsRequest#" + type + "#";
    	    }

    	    public override String getCacheKey() {
    	        return null;
    	    }

    	    public override bool canBeBufered() {
    	        return false;
    	    }

    	    public override bool needUserAuth() {
    	        return true;
    	    }

		}

    	/// <summary>
    	/// The only matchmaking request that allows buffering. Its text form covers type, skill and
    	/// match.
    	/// </summary>
    	public class   BotCreateRequest : SDKRequest {
    	public   String type;
    	public   long skill = 0;
    	public   String match;

        	public   BotCreateRequest(String type, long skill, String match) {
            	this.type = type;
            	this.skill = skill;
            	this.match = match;
        	}

        	public   BotCreateRequest() {
        	}

        	public override String getCacheKey() {
            	return null;
        	}

        	public override bool canBeBufered() {
            	return true;
        	}

        	public override String toString() {
        	    return "#BotCreateRequest#" + type + "#" + skill + "#" + match + "#";
    		}

        	public override bool needUserAuth() {
            	return true;
        	}

		}

		public class BotGetRequest : SDKRequest {
        	public String type;
        	public long skill = 0;
        	public bool acceptOwn = false;
        	public int gapSize = 0;

        	/// <summary>
        	/// This constructor takes gapSize directly, so any value, including 0 or a negative
        	/// number, is passed through.
        	/// </summary>
        	public BotGetRequest(String type, long skill, bool acceptOwn, int gapsize)
            {
            	this.type = type;
            	this.skill = skill;
            	this.acceptOwn  = acceptOwn;
            	this.gapSize = gapsize;
        	}

        	public BotGetRequest(String type, long skill,
                                bool acceptOwn)
            {
            	this.type = type;
            	this.skill = skill;
            	this.acceptOwn = acceptOwn;
            	// The three-argument form sets gapSize to 100. The parameterless constructor
            	// leaves it at 0.
            	this.gapSize = 100;
        	}

        	public BotGetRequest() {

        	}

        	public override String getCacheKey() {
            	// Only type and skill go into the key. For example, type "duel" with skill 1200
            	// gives "BotGetRequestduel1200", so requests that differ only in acceptOwn or
            	// gapSize share one key.
            	return "BotGetRequest" + type + skill;
        	}

        	public override bool canBeBufered() {
            	return false;
        	}

        	public override String toString() {
            	// acceptOwn and gapSize are also left out of this text form.
            	return "#BotGetRequest#" + type + "#" + skill + "#";
        	}

        	public override bool needUserAuth() {
            	return true;
        	}
    	}
		
		/// <summary>
		/// Carries only the ad type. It is never cached or buffered.
		/// </summary>
		public class AdGetRequest : SDKRequest {
        	public String type;

        	public AdGetRequest(String type) {
            	this.type = type;
        	}

        	public AdGetRequest() {

        	}

        	public override String getCacheKey() {
            	return null;
        	}

        	public override bool canBeBufered() {
            	return false;
        	}

        	public override String toString() {
            	return "#AdGetRequest#" + type + "#";
        	}

        	public override bool needUserAuth() {
            	return true;
        	}

		}

    	/// <summary>
    	/// Carries the key of the ad that was clicked. Like AdGetRequest, it is neither cached nor
    	/// buffered.
    	/// </summary>
    	public class AdHitCreateClickRequest : SDKRequest {

    	    public String adKey;

    	    public   AdHitCreateClickRequest(String adKey) {
    	        this.adKey = adKey;
    	    }

    	    public   AdHitCreateClickRequest() {

    	    }

    	    public override String getCacheKey() {
    	        return null;
    	    }

    	    public override bool canBeBufered() {
    	        return false;
    	    }

    	    public override String toString() {
    	        return "#AdHitCreateClickRequest#" + adKey + "#";
    	    }

    	    public override bool needUserAuth() {
    	        return true;
    	    }

    	    

    	}

	}
}
