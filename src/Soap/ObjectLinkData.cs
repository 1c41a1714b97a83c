/*
 * Carries a link entry in SOAP encoding: an ezid, a 16-bit type and permission, a sort value and a
 * 64-bit created value.
 */
using System;

namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("ObjectLinkData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class ObjectLinkData
	{
		public string ezid;
		public Int16 type;
		public int sort;
		public Int16 permission;
		public Int64 created;
	}
} 
