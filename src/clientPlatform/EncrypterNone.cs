/*
 * Performs no encryption. encryptBytes and decryptBytes only apply or undo zlib compression when
 * it is on, and otherwise return the very array passed in.
 */
using UnityEngine;
 
namespace clientPlatform
{
	public class EncrypterNone : EncrypterAbstract 
	{		
		public EncrypterNone(bool usesCompression)
		{	
				setUseCompression (usesCompression);
				
		}
			
			
			public override byte[] encryptBytes(byte[] input)
			{
					return ((usesCompression ()) ? compress (input) : input);
			}			
			
			
			public override byte[] decryptBytes(byte[] dataIn)
			{				
					
					return ((usesCompression ()) ? decompress (dataIn) : dataIn);						
			}
		
	}	
}
