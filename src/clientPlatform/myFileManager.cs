using System;
using System.IO;
using System.Text;
using JsonFx.Json;
using UnityEngine;

/*
	
	Para uso en PC. 
	Clase que permite almacenar información sobre si mismo que pretende evitar copias multi-dispositivo
	del fichero innecesariamente.
*/
namespace clientPlatform
{
	/// <summary>
	/// Stores one string in an AES-encrypted file tagged with this device's ID, so the file is
	/// rejected when read on another device.
	/// </summary>
	public class myFileManager
	{
		private string path;
		private string otherPath;
		private bool usePath;
		private string fileName;
		private EncrypterAES encAES;
		private string deviceUUID;		
		private FileStream file;
		

		/// <summary>
		/// Prefers pathToCommon; falls back to pathToPrivate when the common directory is null or
		/// cannot be created.
		/// </summary>
		public myFileManager (string pathToCommon, string pathToPrivate, string fileName, string aesPass)
		{	
				if (pathToCommon != null)
						this.path = addIfBarIfNotHave (pathToCommon);
				if (pathToPrivate != null)
						this.otherPath = addIfBarIfNotHave (pathToPrivate);
				
				this.fileName = fileName;
				
				deviceUUID = SystemInfo.deviceUniqueIdentifier;
				
				// Compression is always on, so files must be read with the same setting.
				encAES = new EncrypterAES (aesPass, true);
			
			if (path != null) {
					if (!Directory.Exists (path)) {

							try {
									Directory.CreateDirectory (path);
									usePath = true;
							} catch (Exception) {

									// Directory.Exists returns false for a null otherPath, and
									// CreateDirectory's exception is swallowed.
									if (!Directory.Exists (otherPath)) {
											try {
													Directory.CreateDirectory (otherPath);
											} catch (Exception) {
											}
									} 
								
									usePath = false;
							}
					} else {
							usePath = true;
					}
			} else {

					if (!Directory.Exists (otherPath)) {
							try {
									Directory.CreateDirectory (otherPath);
							} catch (Exception) {
							}
					}

					usePath = false;
			}
		}

		//Por si solo existe uno de los dos paths...
		private string addIfBarIfNotHave (string input)
		{
				if (!input.EndsWith ("/"))
						return input + "/";
				else
						return input;
		}

		public   bool save (string input)
		{
			

					// The device ID goes inside the encrypted payload so load can refuse files
					// copied from elsewhere.
					FileData aux = new FileData (deviceUUID, input);
					string  serializedOutput = JsonWriter.Serialize (aux);
					serializedOutput = encAES.encryptString (serializedOutput);
					
					// Recreated here in case the directory was removed after construction; this
					// call is outside the try and can throw.
					if (!Directory.Exists ((usePath) ? path : otherPath)) {
							Directory.CreateDirectory ((usePath) ? path : otherPath);
					}
					
					try {
							file = new FileStream (((usePath) ? path : otherPath) + fileName, FileMode.Create, FileAccess.Write);																
							
							byte[] data = new UTF8Encoding ().GetBytes (serializedOutput);
							
							
							file.Write (data, 0, data.Length);							
							
							file.Close ();		
							
							return true;												
					} catch (Exception ) {							
							return false;
					}
				
			
	}
	
		///return null si no hay nada.
		public    string load ()
		{
				

				
				// A missing file returns null, the same as corrupt or foreign data.
				if (!File.Exists (((usePath) ? path : otherPath) + fileName)) {
						return null;
				}

				byte[] data = null;
				try {
						 file = new FileStream (((usePath) ? path : otherPath) + fileName, FileMode.Open, FileAccess.Read);							

						int size = (int)file.Length;							
						data = new byte [size];											 
						
						int numBytes;
						int bytesRead = 0;
						// Read can return fewer bytes than asked, so it loops until the whole file
						// is in.
						while ((numBytes = file.Read (data, bytesRead, size - bytesRead)) > 0)
								bytesRead += numBytes;												
						
				} catch (Exception) {						
						return null;
						//No touch, habrá que solicitar datos
				} finally {
						
						// If the FileStream constructor throws, file still holds an earlier stream
						// or null.
						file.Close ();

						
				}
				
				
				string serializedInput = null;
				
				try {
						serializedInput = new UTF8Encoding ().GetString (data);
				} catch (ArgumentNullException ) {
						return null;
				} catch (ArgumentOutOfRangeException ) {
						return null;						
				}
				
				try {
						serializedInput = encAES.decryptString (serializedInput);
				} catch (Exception ) {	
						return null;
				}	
				
				FileData auxFin;
				try {
						auxFin = JsonReader.Deserialize<FileData> (serializedInput);
				} catch (JsonDeserializationException ) {
						return null;
				}
				
				// Data written on a different device is treated as absent.
				if (!auxFin.deviceUUID.Equals (deviceUUID))
						return null;	
					
				return auxFin.data;
						
				 
			
	}

		
		/// <summary>
		/// Serialized by JsonFx; the parameterless constructor is required for deserialization.
		/// </summary>
		public class FileData 
		{
				public string deviceUUID;
				public string data;
				
				public FileData(string deviceUUID, string data)
				{
					this.deviceUUID = deviceUUID;
					this.data = data;
				}
				
				public FileData()
				{					
				}
		}
		
		
		
	}

}
