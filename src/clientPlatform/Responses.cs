using System.Collections.Generic;
using System;

namespace clientPlatform
{
	//Gesti贸n de las peticiones al servidor
	public class Responses
	{
		//	Toda respuesta de una peticion a nuestra plataforma hereda de esta, la cual s贸lo contiene errores, en los casos mas triviales, exito
		public class SDKResponse
		{
			//Lista de errores en la peticion, en caso de 茅xito esta vac铆o
			public Error[] errors;
			/// <summary>
			/// Set to false by every constructor that doesn't take it; only the two-argument
			/// constructors can set it to true.
			/// </summary>
			public bool defered;
			
			//Constructor por defecto
			public SDKResponse(){
				// Starts as an empty array, not null, so a default-built response counts as
				// successful in done() and its errors can be iterated without a null check.
				this.errors = new Error[]{};
				this.defered=false;
				
			}
			//Constructor dando valor a las variables
			public SDKResponse (ErrorList errors, bool defered)
			{
				this.defered = defered;
				// Takes the ErrorList's current array reference. If errors is null this throws a
				// NullReferenceException.
				this.errors = errors.lista;
			}
			public SDKResponse (bool defered)
			{
				this.defered = defered;
				this.errors = new Error[]{};
			}
			//Constructor que marca el defered como falso por defecto
			public SDKResponse (ErrorList errors)
			{
				this.defered = false;
				// Same reference capture as the two-argument constructor, so a null ErrorList
				// throws here too.
				this.errors = errors.lista;
			
			}
			/// <summary>
			/// True when there are no errors. A null errors array also counts as success, so a
			/// response whose errors were cleared to null reads as done.
			/// </summary>
			public bool done(){
				if(errors==null) return true;
				return errors.Length==0;
				
			}
			/// <summary>
			/// The base does nothing. Responses that hold a list override this to order it; the
			/// others leave it as a no-op.
			/// </summary>
			public virtual void Sort(){}
			
		}
		//Contenedor de los datos de nombres de leaderboards y sus posiciones
		public class LeaderboardGetNamesResponseItem
		{
		    public String key = String.Empty;
    	    public String name = String.Empty;
    	    public long position = 0;
          public LeaderboardGetNamesResponseItem(String key, String name, long position)
		  {
			  this.key = key;
			  this.name = name;
			  this.position = position;
		  }

          public LeaderboardGetNamesResponseItem()
		  {
		  }
		}
		/// <summary>
		/// Orders leaderboard names by position, ascending. For example positions 3, 1, 2 sort to
		/// 1, 2, 3. Equal positions return 0, and List.Sort is unstable, so ties may come out in
		/// any order.
		/// </summary>
		public class myLeaderNamesComparer : IComparer<LeaderboardGetNamesResponseItem>
    	{
	        /// <summary>
	        /// Throws if either item is null, because it reads position with no null check.
	        /// </summary>
	        public int Compare(LeaderboardGetNamesResponseItem one, LeaderboardGetNamesResponseItem other)
	        {
			  //Si el otro es mayor
			  if(one.position<other.position)
					return -1;
					if(one.position==other.position)
					return 0;
					//Si el otro es menor
			
				return 1;
        	}
		}
		
		//	Respuesta obtenida tras una llamda a leaderboardGetNames. contiene el nombre de las leaderboards concluidas y sus posiciones
		public class LeaderboardGetNamesResponse : SDKResponse
		{
			public List<LeaderboardGetNamesResponseItem> leaderboards = new List<LeaderboardGetNamesResponseItem>();
			public LeaderboardGetNamesResponse (ErrorList errors, bool defered) : base(errors, defered)
			{

			}
			public LeaderboardGetNamesResponse (ErrorList errors) : base(errors, false)
			{
			}
			//Constructor por defecto
			public LeaderboardGetNamesResponse(){
			}
			//Ordena la lista
			public override void Sort ()
			{
				// A fresh comparer each time is fine because it holds no state.
				// Sorts in place. Callers holding this list see the new order.
				leaderboards.Sort(new myLeaderNamesComparer());
			}
			
		}

		//	Respuesta obtenida a la peticion de crear un score para una leaderboard, simplemente informa de los posibles errores, en caso de existir
		//	su key en el server
		public class ScoreCreateResponse : SDKResponse
		{
		    public String key = String.Empty;
		    //Constructor dando valor a las variables
			public ScoreCreateResponse (ErrorList errors, bool defered) : base(errors, defered)
			{
				

			}
			//Constructor que marca el defered como falso por defecto
			public ScoreCreateResponse (ErrorList errors) : base(errors, false)
			{
				
			
			}
			//Constructor por defecto
			public ScoreCreateResponse(){
			
			}
			public override void Sort ()
			{

			}
			
		}
		
		/// <summary>
		/// Orders ranking items by value. When largestFirst is true, larger values come first, so
		/// 50, 80, 20 sorts to 80, 50, 20. When it is false, smaller values come first, giving 20,
		/// 50, 80.
		/// </summary>
		public class myScoreComparer : IComparer<ScoreGetRankingResponseItem>
	    {
			//Distintas variables locales
			bool largestFirst;
  			//Constructor
		    public myScoreComparer (bool largestFirst)
		    {
		        this.largestFirst = largestFirst;
		    }

	        /// <summary>
	        /// Throws on a null item. Equal values return 0 and their order after an unstable sort
	        /// is not kept.
	        /// </summary>
	        public int Compare(ScoreGetRankingResponseItem one, ScoreGetRankingResponseItem other)
	        {
				//Si el otro es mayor dependiendo de si es ascendente o no
				if(largestFirst){
					if(one.value>other.value)
						return -1;
					if(one.value==other.value)
						return 0;
						//Si el otro es menor
					return 1;
						
				}else{
					if(one.value>other.value)
						return 1;
					if(one.value==other.value)
						return 0;
						//Si el otro es menor
					return -1;
					
				}

        		}

    	}

		//	Contenedor de informacion de cada score obtenido en la peticion ScoreGetRankingRequest
		public class ScoreGetRankingResponseItem {
    	    /// <summary>
    	    /// Unlike the other string fields this one has no initial value, so it stays null
    	    /// unless set.
    	    /// </summary>
    	    public String key;
    	    public long value = 0;
    	    /// <summary>
    	    /// new DateTime(0) is DateTime.MinValue and stands in for "not set".
    	    /// </summary>
    	    public DateTime createTime = new DateTime(0);
    	    public String playerKey = String.Empty;
    	    public String userKey = String.Empty;
    	    public String userNick = String.Empty;

    	    public ScoreGetRankingResponseItem() {

    	    }
		}
	//	Respuesta a la peticion score get ranking, informa de posiciones y lista de scores de los jugadores a partir de la peticion
		public class ScoreGetRankingResponse : SDKResponse {
			//Distintas variables locales
    	    public bool ascendent;
    	    public long playerScoreValue = 0;
    	    public String playerScoreKey = String.Empty;
    	    public DateTime playerScoreCreateTime = new DateTime(0);
    	    //Posici贸n relativa del jugador
    	    public double playerRelativePosition = 0.0;
    	    public long rankingSize = 0;
    	    //Lista de scores pertinentes solicitador por el jugador
    	    public List<ScoreGetRankingResponseItem> rankingSlice= new List<ScoreGetRankingResponseItem>();
    	    public   ScoreGetRankingResponse() {

    	    }
    	    public   ScoreGetRankingResponse(ErrorList errors, bool defered) : base(errors, defered)
    	    {

			}
			public  ScoreGetRankingResponse(ErrorList errors) : base(errors, false)
			{
			}
			//Ordena la lista
			public override void Sort(){
				// Takes the current ascendent value, so set it before calling Sort. Sorting again
				// after changing the flag reverses the order.
				// rankingSlice is sorted in place. The player fields above are not touched.
				rankingSlice.Sort(new myScoreComparer(this.ascendent));
			}
    	    
    	}
		
		//	Contenedor para los logros que han sido obtenidos o no por parte del jugador
		public class AchievementGetAllResponseItem {
		    public String key = String.Empty;
		    public String goalKey = String.Empty;
		    public String goalName = String.Empty;
		    public String goalDescription = String.Empty;
		    public Byte[] goalIcon = new Byte[] {};
		    //Distintas posiciones y score del jugador para este logro
		    public long goalPosition = 0;
		    public long goalScore = 0;
		    public bool achieved = false;
		    public DateTime achievementTime = new DateTime(0);

		    public AchievementGetAllResponseItem() {

		    }
		
		}
		
	    /// <summary>
	    /// Orders achievements by goalPosition, ascending, using the same three-way pattern as the
	    /// leaderboard comparer.
	    /// </summary>
	    public class myAchieveComparer : IComparer<AchievementGetAllResponseItem>
	    {
			  
		     //Constructor por defecto
		    public myAchieveComparer ()
		    {
		    }
	        //Metodo para comparar dos logros segun su posicion
	        public int Compare(AchievementGetAllResponseItem  one, AchievementGetAllResponseItem other)
	        {
			  //Si el otro es mayor
			  if(one.goalPosition<other.goalPosition)
					return -1;
					if(one.goalPosition==other.goalPosition)
					return 0;
					//Si el otro es menor
			
				return 1;

       		}
    	}
		
		//	Se contienen todos los logros de una plataforma por parte de un jugador, con sus correspondientes posiciones en caso obtenidos
	    public class AchievementGetAllResponse : SDKResponse
	    {
	    	    public int myAchievements = 0;
				public int total = 0;
				public List<AchievementGetAllResponseItem> achievements = new List<AchievementGetAllResponseItem>();
			    public AchievementGetAllResponse ()
			    {
			    }
				public AchievementGetAllResponse (ErrorList errors, bool defered) : base(errors, defered)
				{
				}
				public AchievementGetAllResponse (ErrorList errors) : base(errors, false)
				{
				}
				//Ordena la lista
			    public override void Sort(){
					// Sorts achievements in place by goalPosition. myAchievements and total are
					// not recalculated.
					achievements.Sort(new myAchieveComparer());
				}
	    	
	    }
		
	//	Respuesta a la creaci贸n de un logro, simplemente informa de si se ha relizado o no con 茅xito
	    public class AchievementCreateResponse : SDKResponse
	    {
		    public String key = String.Empty;
		    public AchievementCreateResponse ()
		    {
		    }

		    public AchievementCreateResponse (ErrorList errors, bool defered) : base(errors, defered)
		    {
			

			}
			public AchievementCreateResponse (ErrorList errors) : base(errors, false)
			{
			
			}
	    	
	    }

    	//	Respuesta a la solicitud de la configuracion del jugador, contiene la configuracion
		//	previamente guardada o esta vacia
    	public class PlayerGetConfigurationResponse : SDKResponse {
            /// <summary>
            /// Stays empty when no configuration was stored, as the class comment says.
            /// </summary>
            public string configuration = string.Empty;
    	    public   PlayerGetConfigurationResponse() {
    	    }
    	    public   PlayerGetConfigurationResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	    
    	}
		//	Respuesta a la petici贸n de guardar la configuraci贸n del jugador, informa de los posibles errores, en caso de existir
    	public class PlayerSetConfigurationResponse : SDKResponse {

    	    public  PlayerSetConfigurationResponse() {

    	    }
    	    public   PlayerSetConfigurationResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	}
		
		//	Respuesta a la petici贸n del estado del jugador, contiene distintos datos personales del jugador en caso de existir
    	public class UserGetResponse : SDKResponse {
        	public String key = String.Empty;
        	public DateTime createTime = new DateTime(0);
        	public DateTime updateTime = new DateTime(0);
        	public String nick = String.Empty;
        	public String country = String.Empty;
        	public String region = String.Empty;
        	public String status = String.Empty;

    	    public UserGetResponse() {
    	    }
    	    public UserGetResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	}
		
		//	Respuesta a la petici贸n de creaci贸n de un nuevo usuario a la plataforma, informa de los posibles errores,
		//	en caso de existir su token asociado para poder acceder a la sesi贸n del mismo en el futuro
    	public class UserCreateResponse : SDKResponse {
        	    /// <summary>
        	    /// Stays null until filled, unlike most string fields here.
        	    /// </summary>
        	    public String loginToken ;
    	    public   UserCreateResponse() {
    	    }
    	    public   UserCreateResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	}

    	//	Respuesta a la petici贸n de actualizaci贸n de datos del usuario, informa de los posibles errores
    	public class UserUpdateResponse : SDKResponse {
			public UserUpdateResponse(ErrorList errors) : base(errors, false)
			{
			}
			public UserUpdateResponse(){
			}
    	    
    	}
		
		//	Respuesta a la petici贸n del estado del juego, informa de los datos de configuraci贸n de la plataforma
		//	y del estado del propio juego
    	public class GameGetResponse : SDKResponse {
        	public String key = String.Empty;
        	public String developerKey = String.Empty;
        	public String name = String.Empty;
        	public String description = String.Empty;
        	public Byte[] icon = new Byte[]{};
        	public String category = String.Empty;
        	//Informaci贸n sobre si es compatible con android o ios
        	public bool isAndroid = false;
        	public bool isIOS = false;
        	//Url de descarga del juego a nivel de android o ios
        	public String getterAndroid = String.Empty;
        	public String getterIOS = String.Empty;
        	//Version actual, m铆nima de ejecuci贸n y configuraci贸n a nivel de servidor
        	public String currentVersion;
        	public String minimalVersion;
        	public String configuration;
        	//Estado del juego para el desarrollador y para la plataforma
        	public String statusDeveloper = String.Empty;
        	public String statusPlatform = String.Empty;

    	    //Constructor por defecto
    	    public GameGetResponse() {
    	    }
    	    public GameGetResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	    
    	}
		
		//	Respuesta a la petici贸n del listado de paises, informa de los posibles errores en caso de 
		//	producirse y la lista de paises
    	public class CountriesResponse : SDKResponse {
        	/// <summary>
        	/// CountriesResponse has only the default constructor, so errors start empty and must
        	/// be assigned afterwards.
        	/// </summary>
        	public String[] countries= new string[]{};

    	    public CountriesResponse() {
    	    }
    	    
    	}
		
		//	Respuesta a la petici贸n de los regiones de un determinado pais,
		//  informa de los posibles errores en caso de 
		//	producirse y la lista de regiones
    	public class RegionsResponse : SDKResponse {
        	/// <summary>
        	/// Like CountriesResponse, this has only the default constructor.
        	/// </summary>
        	public String[] regions = new string[]{};

    	    public  RegionsResponse() {
    	    }
    	    
    	}
		


		//	Respuesta a la peticion de creacion de un
    	//	matchmaking, 
		//	comunica la clave de este  matchmaking a la que el desarrollador 
		//	asignar谩 a un usuario o a un bot
    	public class MatchCreateResponse : SDKResponse {
        	public String key;

    	    public   MatchCreateResponse() {
    	    }
    	    public   MatchCreateResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	    
    	}

    	public class MatchGetResponse : SDKResponse {
        	public String acceptor;
        	public String room;
        	public String status;
        	public long acceptorSkill = 0;

    	    public   MatchGetResponse() {
    	    
    	    }
    	    public   MatchGetResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	    
    	}

    	/// <summary>
    	/// Holds no data. Success or failure shows only through errors.
    	/// </summary>
    	public class MatchUpdateResponse : SDKResponse {

    	    public   MatchUpdateResponse() {

    	    }
  
    	}
		
		public class MatchGetStatsResponse : SDKResponse {
        	public long victories = 0;
        	public long defeats = 0;

    	    public   MatchGetStatsResponse() {
    	    
    	    }
    	    public   MatchGetStatsResponse(ErrorList errors) : base(errors, false)
    	    {
			}
    	    
    	}
		
		public class BotCreateResponse : SDKResponse {
    	    public   BotCreateResponse(ErrorList errors) : base(errors, false)
    	    {
			}

    	    public   BotCreateResponse() {
    	    }
    	    
    	}
		
		public class BotGetResponse : SDKResponse {
        	public String key;
        	public String userKey;
        	public String userNick;
        	public String match;
        	public long skill = 0;

    	    public   BotGetResponse(ErrorList errors, bool defered) : base(errors, defered)
    	    {

			}
			public   BotGetResponse(ErrorList errors) : base(errors, false)
			{

			}

    	    public   BotGetResponse() {

    	    }
    	    
    	}

    	public class AdGetResponse : SDKResponse {
        	public String key;
        	public String gameKey;
        	public String urlAndroid;
        	public String urlIos;
        	public String image;

    	    public   AdGetResponse(ErrorList errors, bool defered) : base(errors, defered)
    	    {
			}
			public   AdGetResponse(ErrorList errors) : base(errors, false)
			{
			}

    	    public   AdGetResponse() {
    	    
    	    }
    	    
    	}
		
		public class AdHitCreateClickResponse : SDKResponse {

    	    public   AdHitCreateClickResponse(ErrorList errors, bool defered) : base(errors, defered)
    	    {

			}
			public   AdHitCreateClickResponse(ErrorList errors) : base(errors, false)
			{
			}

    	    public   AdHitCreateClickResponse() {

    	    }
    	    
    	}
		
		//Tras la creaci贸n de la session de juego este es el  mensaje recibido
		public class LoginResponse : SDKResponse {
    	    public   LoginResponse(ErrorList errors) : base(errors, false)
    	    {
			}

    	    public   LoginResponse() {
    	    
    	    }
    	    
    	}
	}
}
