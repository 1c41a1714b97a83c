/*
 * Carries a document entry in SOAP encoding: an id, a 16-bit type and tag, a sort value, and
 * 64-bit due and created values.
 */
using System;

namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("ObjectDocumentData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class ObjectDocumentData
	{
		public int id;
		public Int16 type;
		public Int16 tag;
		public int sort;
		public Int64 due;
		public Int64 created;
	}
} 
