/*
 * Carries one filter record in the backend data package's SOAP encoding; type is a 16-bit value
 * and created a 64-bit one.
 */
using System;

namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("FilterData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class FilterData
	{
		public int id;
		public string ezid;
		public Int16 type;
		public string object1;
		public string subject;
		public int thread;
		public string creator;
		public string parentcreator;
		public Int64 created;
	}
} 
