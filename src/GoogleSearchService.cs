/*
 * Calls a remote search service over RPC-encoded SOAP. The constructor fixes the endpoint, timeout
 * and optional proxy before any call. Each method packs its arguments in declared order for Invoke
 * and casts the first returned value.
 */
namespace RalsaTec
{
	/// <summary>
	/// RPC-encoded SOAP client for the web search service that cmdGoogle asks; requests go through
	/// Config.HTTPProxy when the ini names one.
	/// </summary>
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="GoogleSearchBinding", Namespace="urn:GoogleSearch")]
	public class GoogleSearchService : System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		public GoogleSearchService()
		{
			this.Url = "http://api.google.com/search/beta2";
			// SoapHttpClientProtocol.Timeout counts milliseconds, so Config.SoapTimeout is read in
			// milliseconds.
			this.Timeout = Config.SoapTimeout;
			if (Config.HTTPProxy != null)
				this.Proxy = Config.HTTPProxy;
		}

		[System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:GoogleSearchAction", RequestNamespace="urn:GoogleSearch", ResponseNamespace="urn:GoogleSearch")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public GoogleSearchResult doGoogleSearch(string key, string q, int start, int maxResults, bool filter, string restrict, bool safeSearch, string lr, string ie, string oe)
		{
			// Invoke serializes the array by position against this method's parameters, so the
			// order must match the signature.
			object[] results = this.Invoke("doGoogleSearch", new object[] {
				key, q, start, maxResults, filter, restrict, safeSearch, lr, ie, oe});
			// The "return" element arrives as results[0].
			return ((GoogleSearchResult)(results[0]));
		}

		[System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:GoogleSearchAction", RequestNamespace="urn:GoogleSearch", ResponseNamespace="urn:GoogleSearch")]
		[return: System.Xml.Serialization.SoapElementAttribute("return")]
		public string doSpellingSuggestion(string key, string phrase)
		{
			// Same positional packing as doGoogleSearch, with two arguments.
			object[] results = this.Invoke("doSpellingSuggestion", new object[] {
				key, phrase});
			return ((string)(results[0]));
		}
	}
}
