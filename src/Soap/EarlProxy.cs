/*
 * Calls the remote EarlProxy SOAP service over HTTP with RPC encoding. The constructor takes the
 * endpoint and the timeout from Config. Each remote operation has a blocking method built on
 * Invoke and a Begin/End pair built on BeginInvoke and EndInvoke. Every call sends the session
 * string first, and each result is the first element of the reply array, cast to the expected
 * type.
 */
using System;

namespace RalsaTec.Soap
{
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="IEarlProxy", Namespace="http://www.themindelectric.com/wsdl/EarlProxy/")]
	public class EarlProxy: System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		public EarlProxy() {
			// Url and Timeout are copied when the proxy is built, so later changes to Config reach
			// only proxies created after them.
			this.Url = Config.BackendEarlProxy;
			this.Timeout = Config.SoapTimeout;
		}
		
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("get", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy")]
		[return: System.Xml.Serialization.SoapElement("Result")]
		public EarlData get(string session, string earl) {
			// Invoke sends these values by position, so their order must match the service's
			// parameters.
			object[] results = this.Invoke("get", new object[] {
				session, 
				earl});
			// A reply of any other type makes this cast throw InvalidCastException.
			return ((EarlData)(results[0]));
		}
		
		public System.IAsyncResult Beginget(string session, string earl, System.AsyncCallback callback, object asyncState) {
			// Returns at once. The reply can be read only by passing the returned IAsyncResult to
			// Endget, either after the call or inside callback.
			return this.BeginInvoke("get", new object[] {
				session, 
				earl}, callback, asyncState);
		}
		
		public EarlData Endget(System.IAsyncResult asyncResult) {
			// EndInvoke waits for the call to finish and rethrows any SOAP fault that it raised.
			object[] results = this.EndInvoke(asyncResult);
			return ((EarlData)(results[0]));
		}
		
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("list", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy")]
		[return: System.Xml.Serialization.SoapElement("Result")]
		public EarlData[] list(string session) {
			object[] results = this.Invoke("list", new object[] {
				session});
			return ((EarlData[])(results[0]));
		}
		
		public System.IAsyncResult Beginlist(string session, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("list", new object[] {
				session}, callback, asyncState);
		}
		
		public EarlData[] Endlist(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((EarlData[])(results[0]));
		}
		
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("create", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy")]
		[return: System.Xml.Serialization.SoapElement("Result")]
		public string create(string session, string url, string key) {
			// Sends url and key, and returns the service's string reply as it comes.
			object[] results = this.Invoke("create", new object[] {
				session, 
				url, 
				key});
			return ((string)(results[0]));
		}
		
		public System.IAsyncResult Begincreate(string session, string url, string key, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("create", new object[] {
				session, 
				url, 
				key}, callback, asyncState);
		}
		
		public string Endcreate(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("drop", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.EarlProxy")]
		[return: System.Xml.Serialization.SoapElement("Result")]
		public string drop(string session, string earl) {
			// Like create, it hands back the service's string reply without checking it.
			object[] results = this.Invoke("drop", new object[] {
				session, 
				earl});
			return ((string)(results[0]));
		}
		
		public System.IAsyncResult Begindrop(string session, string earl, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("drop", new object[] {
				session, 
				earl}, callback, asyncState);
		}
		
		public string Enddrop(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
	}	
} 
