/*
 * Encrypts and decrypts byte arrays with AES in CBC mode, optionally zlib-compressing before
 * encryption and decompressing after decryption. A constructor either generates the key or decodes
 * it from Base64, stores it in password, and every later call reuses it. encryptBytes draws a new
 * IV on each call and prepends it to the ciphertext. decryptBytes reads the first 16 bytes back as
 * that IV, so the two agree only while the block size stays at its 16-byte default.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
 
namespace clientPlatform
{
	public class EncrypterAES : EncrypterAbstract
	{		
			//Por defecto el inicializador el vector es de 16, aunq se tb soportan 24 y 32;		
			
			
			//PassworBits de 128, 192 o 256 soportado
			private byte[] password ;
			private RijndaelManaged rijn;

			public EncrypterAES(int passwordBits, bool usesCompression)
			{					
					rijn = new RijndaelManaged();
					rijn.KeySize = passwordBits;  
					rijn.GenerateKey ();

					rijn.Mode = CipherMode.CBC;
					password = rijn.Key;
					
					setUseCompression (usesCompression);
					
			}


			public EncrypterAES (string pass, bool usesCompression)
			{
					setUseCompression (usesCompression);
					rijn = new RijndaelManaged();
					rijn.KeySize = 256;  
					// The Base64 text must decode to 16, 24 or 32 bytes, or setting Key throws.
					rijn.Key = Convert.FromBase64String(pass);
					rijn.Mode = CipherMode.CBC;
					password = rijn.Key;
			}

			

			private static string ByteArrayToStr(byte[] input)
			{
				return Encoding.GetEncoding("Windows-1252").GetString(input);

			}

			private static byte[] StrToByteArray(string str)
			{
					return Encoding.GetEncoding("Windows-1252").GetBytes(str);
			}  						

			public byte[] getPassword()
			{						
						return password;
			}
			
			
			public override byte[] encryptBytes(byte[] input)
			{
					try{		
						
						byte[] inputBuffered = (usesCompression()) ? compress(input) : input;
						

						rijn.GenerateIV();
						byte[] iv = rijn.IV;		
						
						ICryptoTransform icrypt = rijn.CreateEncryptor(password,iv);
						
						MemoryStream memoryStream= new MemoryStream();
						
						CryptoStream cs = new CryptoStream(memoryStream, icrypt, CryptoStreamMode.Write);
						cs.Write(inputBuffered,0,inputBuffered.Length);
						cs.FlushFinalBlock();
						byte[] data = memoryStream.ToArray();
						memoryStream.Close();			
						cs.Close();
						
						// Output is the 16-byte IV followed by PKCS7-padded ciphertext. For
						// example, 20 input bytes without compression give 32 ciphertext bytes, 48
						// in all.
						return concat(iv ,data);
					}catch(Exception)
					{
						// Any failure returns null instead of throwing, so callers must check for
						// null.
						return null;
					}
			}
			
			
			public override byte[] decryptBytes(byte[] dataIn)
			{
					
					// Input shorter than 16 bytes gives a negative length here and throws.
					byte[] iv = new byte[16];
					byte[] data = new byte[dataIn.Length-16];
					
									
					Array.Copy(dataIn,iv ,16);
					Array.Copy(dataIn,16, data,0, dataIn.Length-16);
				
					rijn.Mode = CipherMode.CBC;		
		
					ICryptoTransform icrypt = rijn.CreateDecryptor(password,iv);					
					

					MemoryStream memoryStream= new MemoryStream(data);
					
					CryptoStream cs = new CryptoStream(memoryStream, icrypt, CryptoStreamMode.Read);				
														
					// Plaintext is never longer than the ciphertext, so this buffer is large
					// enough; it is read to the end (one Read may stop short) and trimmed to the
					// bytes read.
					byte[] aux = new byte[data.Length];
					
					int n=cs.ReadAtLeast(aux,aux.Length,false);
					Array.Resize(ref aux, n);
							
					memoryStream.Close();			
					cs.Close();
					
					// Decompression comes after decryption, undoing encryptBytes in reverse order.
					return (usesCompression()) ? decompress(aux) : aux;
						
			}
		
	}	
}
