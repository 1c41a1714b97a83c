/*
 * Pairs an ezid with a string value in the backend data package's SOAP encoding.
 */
namespace RalsaTec.Soap
{
	[System.Xml.Serialization.SoapType("PropertyObjectData","http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class PropertyObjectData
	{
		public string ezid;
		public string value;
	}
} 
