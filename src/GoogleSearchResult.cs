namespace RalsaTec
{
	/// <summary>
	/// Declared in RalsaTec, not RalsaTec.Soap; the urn:GoogleSearch namespace ties it to that
	/// service's encoding.
	/// </summary>
	[System.Xml.Serialization.SoapType("GoogleSearchResult","urn:GoogleSearch")]
	public class GoogleSearchResult
	{
		public bool documentFiltering;
		public string searchComments;
		public int estimatedTotalResultsCount;
		public bool estimateIsExact;
		public ResultElement[] resultElements;
		public string searchQuery;
		public int startIndex;
		public int endIndex;
		public string searchTips;
		public DirectoryCategory[] directoryCategories;
		public double searchTime;
	}
} 
