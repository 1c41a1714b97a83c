/*
 * Carries a subset of ObjectData's fields in SOAP encoding: ezid, type, name and one 16-bit
 * permission field.
 */
using System;

namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("SimpleObjectData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class SimpleObjectData
	{
		public string ezid;
		public int type;
		public string name;
		public Int16 permission1;
	}
} 
