/*
 * Carries one directory category from urn:GoogleSearch SOAP results as two string fields.
 */
namespace RalsaTec
{
	[System.Xml.Serialization.SoapType("DirectoryCategory","urn:GoogleSearch")]
	public class DirectoryCategory
	{
		public string fullViewableName;
		public string specialEncoding;
	}
} 
