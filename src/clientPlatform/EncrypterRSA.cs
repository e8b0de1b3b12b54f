using UnityEngine;
using System;
using System.Security.Cryptography;
 
namespace clientPlatform
{
	/// <summary>
	/// RSA with OAEP padding, so one call only handles a payload smaller than the key size minus
	/// padding overhead.
	/// </summary>
	public class EncrypterRSA : EncrypterAbstract 
	{
	
		//Trabajamos en binario de 2048
		//Este set es el mínimo
		private int passwordBits = 2048;
		
		private byte[] defaultPublicExponent;
		private RSACryptoServiceProvider kpg;
		
		private RSAParameters parameters = new RSAParameters();		

		public EncrypterRSA (bool usesCompression)
		{
			try {	
				
				// The key generated here is immediately replaced by the XML key below.
				kpg = new RSACryptoServiceProvider(passwordBits);
				
				kpg.FromXmlString("RSA_PRIVATE_KEY_XML_PLACEHOLDER");
				parameters = kpg.ExportParameters(true);
				
				

				useCompression = usesCompression;
										
			}
			catch (Exception e) {
				throw e;
			}
			
			
		}
		

		/// <summary>
		/// Generates a fresh key pair that exists only in this instance, so its data can be
		/// decrypted only by the same object.
		/// </summary>
		public EncrypterRSA (int passwordBits, bool usesCompression)
		{
				try {						
					kpg = new RSACryptoServiceProvider(passwordBits);
					parameters = kpg.ExportParameters(true);										
					useCompression = usesCompression;
												
				}
				catch (Exception e) {
					throw e;
				}
			
				
		}
		
		

		public override byte[] encryptBytes(byte[] input)
		{
				try{						
						// Compression happens before the size limit applies, so it can let larger
						// inputs fit.
						byte[] dataIn = ((useCompression) ? compress (input) : input);						
						byte[] encryptedData  = kpg.Encrypt(dataIn, true);	
					
						return encryptedData;													
				}
				catch(Exception e)
				{	
						throw e;
				}
		}
		
		
		 
		
		public override byte[] decryptBytes(byte[] input)
		{				
				try {	
						byte[] c = kpg.Decrypt(input,true);
						return (usesCompression()) ? decompress (c) : c;										
				}
				catch (Exception e) {
					throw e;
				}
					
		}
		
	}	
}
