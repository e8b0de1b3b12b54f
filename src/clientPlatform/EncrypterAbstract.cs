/*
 * Base class for the encrypters. Subclasses supply encryptBytes and decryptBytes, and this class
 * holds the compression flag plus the zlib and byte-copy helpers they share. It also adds string
 * wrappers that turn text into UTF-8 bytes before encryption and the result into Base64, and back
 * again.
 */
using UnityEngine;
using System;
using System.Text;
using Ionic.Zlib;
 
namespace clientPlatform
{
	public abstract class EncrypterAbstract 
	{		
			protected bool useCompression;	
			
			protected EncrypterAbstract()
			{					
					
			}
			
			
			public bool usesCompression()
			{
					return useCompression;
			}
			
			public void setUseCompression(bool use)
			{
					this.useCompression = use;
			}
			
			public string encryptByteToString(byte[] clearBytes)
			{	
					return Convert.ToBase64String(encryptBytes(clearBytes));
			}
			
						
			public string encryptString(string input)
			{
					UTF8Encoding enc = new UTF8Encoding();
					byte [] clearBytes = enc.GetBytes(input);				
					return Convert.ToBase64String(encryptBytes (clearBytes));		
			}
			
			 

			
			/// <summary>
			/// Expects Base64 as produced by encryptString, and decodes the decrypted bytes as
			/// UTF-8.
			/// </summary>
			public string decryptString(string input)
			{
					UTF8Encoding enc = new UTF8Encoding();
						
					byte[] bytes = Convert.FromBase64String(input);	
					return enc.GetString(decryptBytes(bytes)); 
					
			}
			
			
			/// <summary>
			/// Example: one = [1,2] and other = [3] give [1,2,3].
			/// </summary>
			protected static byte[] concat(byte[] one, byte[] other)
			{					
					byte[] rv = new byte[one.Length + other.Length];					
					for (int i=0;i<rv.Length;++i)
						rv[i] = (i<one.Length) ? one[i] : other[i-one.Length];
					
					return rv;
			}
			
			/// <summary>
			/// Copies from start to the end of the array; a start equal to the length gives an
			/// empty array.
			/// </summary>
			protected static byte[] subsequence(byte[] bytes, int start)
			{
					byte[] rv = new byte[bytes.Length  - start];					
					
					for (int i=0;i<rv.Length;++i)
						rv[i] = bytes[i + start];
										
										
					return rv;
			}
			
			/// <summary>
			/// end is exclusive: [a,b,c,d] with start 1 and end 3 gives [b,c]. An end below start
			/// throws.
			/// </summary>
			protected static byte[] subsequence(byte[] bytes, int start, int end)
			{
					byte[] rv = new byte[end - start];
					
					for (int i=0;i<rv.Length;++i)
						rv[i] = bytes[i+start];
					
					return rv;
			}

			
			
			protected static byte[] compress(byte[] input)
			{
				
					return ZlibStream.CompressBuffer(input);		
					

			}
			
			
			protected static byte[] decompress (byte[] input)
			{
					return ZlibStream.UncompressBuffer(input);
			}
			
			

			public abstract byte[] encryptBytes(byte[] input);			
			public abstract byte[] decryptBytes(byte[] input);
		
	}	
}
