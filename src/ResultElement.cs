/*
 * Carries one search hit from the urn:GoogleSearch SOAP encoding as public fields, with a nested
 * DirectoryCategory for its directory placement.
 */
namespace RalsaTec
{
	[System.Xml.Serialization.SoapType("ResultElement","urn:GoogleSearch")]
	public class ResultElement
	{
		public string summary;
		public string URL;
		public string snippet;
		public string title;
		public string cachedSize;
		public bool relatedInformationPresent;
		public string hostName;
		public DirectoryCategory directoryCategory;
		public string directoryTitle;
	}
} 
