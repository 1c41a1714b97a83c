/*
 * Pairs a sysname with a value, encoded under the soap package namespace rather than the data
 * package one.
 */
namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("XPropertyData","http://www.themindelectric.com/package/org.ralsatec.dbe.soap/")]
	public class XPropertyData
	{
		public string sysname;
		public string value;
	}
} 
