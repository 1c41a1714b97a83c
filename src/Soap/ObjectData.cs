/*
 * Carries one object record in the backend data package's SOAP encoding: naming, two 16-bit
 * permission fields, parent, creator, counters, and 64-bit created and updated values.
 */
using System;

namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("ObjectData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class ObjectData
	{
		public string ezid;
		public int type;
		public string name;
		public string sysname;
		public Int16 permission;
		public int counter;
		public string parent;
		public string creator;
		public Int64 created;
		public Int64 updated;
		public int childcount;
		public Int16 permission1;
	}
} 
