/*	A simple class to keep track of the comments read by a user.
	Bitfield implementation.
*/

using System;
using System.Collections;

namespace RalsaTec
{
	public class ReadMap_NOT_USED_ANYMORE
	{
		private BitArray bitmap;
		public ReadMap_NOT_USED_ANYMORE()
		{
			bitmap = new BitArray(4096);
		}

		/// <summary>
		/// Doubles the bit count and copies the existing bits; 4096 becomes 8192.
		/// </summary>
		private void Grow()
		{
			int c = bitmap.Count;
			int c2 = c * 2;
			BitArray ba = new BitArray(c2);
			for(int i=0; i < c; i++)
			{
				ba[i] = bitmap[i];
			}
			bitmap = ba;
		}

		/// <summary>
		/// Grows at most once per call: with 4096 bits, n = 5000 grows and is set, while n = 9000
		/// is ignored. Bit 0 is never set.
		/// </summary>
		public void SetBit(int n)
		{
			// check if we should grow
			if (n >= bitmap.Count && n < (bitmap.Count * 2))
				Grow();
			// growing should have given enough space for n
			if (n > 0 && n < bitmap.Count)
				bitmap.Set(n,true);
		}

		public void ClearBit(int n)
		{
			if (n > 0 && n < bitmap.Count)
				bitmap.Set(n,false);
		}

		public bool GetBit(int n)
		{
			return ((n > 0) && (n < bitmap.Count) && bitmap.Get(n));
		}
	
		public int Capacity()
		{
			return bitmap.Length; // Note: length on a BitArray returns the number of bits
		}
	}
}
