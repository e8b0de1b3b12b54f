/*
 * Encrypts and decrypts with RSA using OAEP padding, optionally zlib-compressing first. One
 * constructor loads a key from an XML string, and the other generates a new pair of the given
 * size.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
 
namespace clientPlatform
{
	public class EncrypterRSA : EncrypterAbstract 
	{
	
		//Trabajamos en binario de 2048
		//Este set es el mínimo
		private int passwordBits = 2048;
		
		private byte[] defaultPublicExponent;
		private RSACryptoServiceProvider rsa;
		
		private RSAParameters parameters = new RSAParameters();		

		public EncrypterRSA (bool usesCompression)
		{
			try {	
				
				rsa = new RSACryptoServiceProvider(passwordBits);
				
				rsa.FromXmlString("RSA_PRIVATE_KEY_XML_PLACEHOLDER");
				parameters = rsa.ExportParameters(true);
				
				

				useCompression = usesCompression;
										
			}
			catch (Exception e) {
				throw e;
			}
			
			
		}
		

		public EncrypterRSA (int passwordBits, bool usesCompression)
		{
				try {						
					rsa = new RSACryptoServiceProvider(passwordBits);
					parameters = rsa.ExportParameters(true);										
					useCompression = usesCompression;
												
				}
				catch (Exception e) {
					throw e;
				}
			
				
		}
		
		

		public override byte[] encryptBytes(byte[] input)
		{
				try{						
						byte[] dataIn = ((useCompression) ? compress (input) : input);						
						// With OAEP (SHA-1), one call takes at most the key size in bytes minus
						// 42, which is 214 bytes for a 2048-bit key. Compression runs before this
						// limit applies.
						return rsa.Encrypt(dataIn, true);													
				}
				catch(Exception e)
				{	
						throw e;
				}
		}
		
		
		 
		
		public override byte[] decryptBytes(byte[] input)
		{				
				try {	
						// Decryption needs the private key to be present in rsa.
						byte[] c = rsa.Decrypt(input,true);
						return (usesCompression()) ? decompress (c) : c;										
				}
				catch (Exception e) {
					throw e;
				}
					
		}
		
	}	
}
