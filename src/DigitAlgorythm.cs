/*
 * Splits a positive integer into decimal digits, stored right to left from index length down in a
 * ten-slot array.
 */
using UnityEngine;

public class DigitAlgorythm : MonoBehaviour {
	
	public static int[] Calculate (int originalNumber, int length){
		int tempNumber = originalNumber;
		int tempLength = length;
		int[] returnedArray = new int[10];
		while (tempNumber > 0) {
			returnedArray[tempLength--] = tempNumber % 10;
			tempNumber = tempNumber/10;
		}
		return returnedArray;
	}
}
