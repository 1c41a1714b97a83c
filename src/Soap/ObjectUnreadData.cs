/*
 * Pairs an ezid with a count in the backend data package's SOAP encoding.
 */
namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("ObjectUnreadData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class ObjectUnreadData
	{
		public string ezid;
		public int count;
	}
} 
