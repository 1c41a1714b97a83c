/*
 * Carries one EarlProxy record: an earl string, its url, an access count, and 64-bit created and
 * accessed values.
 */
using System;

namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("EarlData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]	
	public class EarlData
	{
		public Int64 accessed;
		public int accesses;
		public Int64 created;
		public string earl;
		public string url;
	}
} 
