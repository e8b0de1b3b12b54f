namespace clientPlatform
{
    
    public static class Constants
    {
        //CONSTANTES DEBIDO A TEMAS DE DEBIDO Y SEGURIDAD
        public const string pathG4m3World = "G4M3World";
        //	 AES KEY COMPONENT 1
        private const string aes1 = "PldQKpcm2On";

        //	 BASE KEY COMPONENT 1
        private const string bes1 = "<BASE_KEY_PART_1>";

        //	 BASE KEY COMPONENT 2
        private const string bes4 = "<BASE_KEY_PART_4>";

        //	 AES KEY COMPONENT 2
        private const string aes2 = "AWMOGNdhuSN";

        //	 BASE KEY COMPONENT 3
        private const string bes2 = "<BASE_KEY_PART_2>";

        //	 BASE KEY COMPONENT 4
        private const string bes5 = "<BASE_KEY_PART_5>";

        //	 BASE KEY COMPONENT 5
        private const string bes6 = "<BASE_KEY_PART_6>";

        //	 AES KEY COMPONENT 3
        private const string aes3 = "uT2vVMCmKkC";

        //	 BASE KEY COMPONENT 6
        private const string bes7 = "<BASE_KEY_PART_7>";

        //	 BASE KEY COMPONENT 7
        private const string bes3 = "<BASE_KEY_PART_3>";

        //	 AES KEY COMPONENT 4
        private const string aes4 = "V+6gkGGYbU=";

        //	 BASE KEY COMPONENT 8
        private const string bes8 = "<BASE_KEY_PART_8>";
		
		
		public const string appName = "oddland";
		/// <summary>
		/// Sent with every request, including createUser, where no login token exists yet.
		/// </summary>
		public const string gameToken = "<GAME_TOKEN>";
		public const string version = "0.1";

		/// <summary>
		/// The password is the concatenation of aes1 through aes4 in this order. Changing any part
		/// or the order changes the key, and files saved earlier can no longer be read.
		/// </summary>
		public static string globalG4M3AESPASS { get {return aes1+aes2+aes3+aes4;}}
		
    }
}
