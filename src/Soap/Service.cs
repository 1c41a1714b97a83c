/*
 * Client-side SOAP proxy that calls remote RPC-encoded test operations over HTTP, plus the record
 * type one of them returns. Each remote operation has a blocking method built on Invoke and a
 * Begin/End pair built on BeginInvoke and EndInvoke, and each End method must receive the
 * IAsyncResult returned by its matching Begin. The constructor sets the endpoint URL and timeout
 * from Config before any call is made. Each returned value is the first element of the response
 * array, cast to the declared return type.
 */
using System;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace RalsaTec.Soap {
	/// <summary>
	/// SoapInclude registers the record type with the SOAP serializer so that arrays of it in
	/// responses can be mapped back to objects.
	/// </summary>
	[SoapInclude(typeof(GlueTestGlueTestString))]
	[WebServiceBinding(Name="GlueTestSoap", Namespace="http://www.themindelectric.com/wsdl/GlueTest/")]
	public class GlueTest : SoapHttpClientProtocol {
		/// <summary>
		/// Request and response namespace shared by every RPC method below; changing it changes the
		/// XML element names sent for all operations.
		/// </summary>
		private const string ns = "http://tempuri.org/org.ralsatec.test.GlueTest";

		[DebuggerStepThrough]
		public GlueTest() {
			this.Url = Config.BackendTestProxy;
			// Timeout is in milliseconds and applies to each synchronous call.
			this.Timeout = Config.SoapTimeout;
		}

		[DebuggerStepThrough]
		[SoapRpcMethod("getNow", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public DateTime getNow() {
			// Invoke finds this method's SOAP attributes by the name given, sends an empty
			// parameter list and returns the response parts; index 0 holds the element named
			// Result.
			object[] results = Invoke("getNow", new object[0]);
			return (DateTime)results[0];
		}

		[DebuggerStepThrough]
		public IAsyncResult BegingetNow(AsyncCallback callback, object asyncState) {
			// Starts the same request without blocking; the callback, if given, runs on
			// completion, and EndgetNow must then be called with the returned IAsyncResult to get
			// the value or have a server fault thrown.
			return BeginInvoke("getNow", new object[0], callback, asyncState);
		}

		[DebuggerStepThrough]
		public DateTime EndgetNow(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (DateTime)results[0];
		}

		[DebuggerStepThrough]
		[SoapRpcMethod("echoDate", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public DateTime echoDate(DateTime date) {
			object[] results = Invoke("echoDate", new object[] { date });
			return (DateTime)results[0];
		}

		[DebuggerStepThrough]
		public IAsyncResult BeginechoDate(DateTime date, AsyncCallback callback, object asyncState) {
			return BeginInvoke("echoDate", new object[] { date }, callback, asyncState);
		}

		[DebuggerStepThrough]
		public DateTime EndechoDate(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (DateTime)results[0];
		}

		[DebuggerStepThrough]
		[SoapRpcMethod("echoArray1", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public GlueTestGlueTestString[] echoArray1(string @string) {
			// The @ prefix lets the keyword string serve as the parameter name, which also becomes
			// the part name in the RPC request.
			object[] results = Invoke("echoArray1", new object[] { @string });
			return (GlueTestGlueTestString[])results[0];
		}

		[DebuggerStepThrough]
		public IAsyncResult BeginechoArray1(string @string, AsyncCallback callback, object asyncState) {
			return BeginInvoke("echoArray1", new object[] { @string }, callback, asyncState);
		}

		[DebuggerStepThrough]
		public GlueTestGlueTestString[] EndechoArray1(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (GlueTestGlueTestString[])results[0];
		}

		[DebuggerStepThrough]
		[SoapRpcMethod("echoArray", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public GlueTestGlueTestString[] echoArray(string[] list) {
			object[] results = Invoke("echoArray", new object[] { list });
			return (GlueTestGlueTestString[])results[0];
		}

		[DebuggerStepThrough]
		public IAsyncResult BeginechoArray(string[] list, AsyncCallback callback, object asyncState) {
			return BeginInvoke("echoArray", new object[] { list }, callback, asyncState);
		}

		[DebuggerStepThrough]
		public GlueTestGlueTestString[] EndechoArray(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (GlueTestGlueTestString[])results[0];
		}

		[DebuggerStepThrough]
		[SoapRpcMethod("debugDate", RequestNamespace=ns, ResponseNamespace=ns)]
		public void debugDate(DateTime date) {
			// No result is read here; Invoke is called for its effect and to raise a server fault
			// as an exception.
			Invoke("debugDate", new object[] { date });
		}

		[DebuggerStepThrough]
		public IAsyncResult BegindebugDate(DateTime date, AsyncCallback callback, object asyncState) {
			return BeginInvoke("debugDate", new object[] { date }, callback, asyncState);
		}

		[DebuggerStepThrough]
		public void EnddebugDate(IAsyncResult asyncResult) {
			EndInvoke(asyncResult);
		}

		[DebuggerStepThrough]
		[SoapRpcMethod("debugClob", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public string debugClob(string s) {
			object[] results = Invoke("debugClob", new object[] { s });
			return (string)results[0];
		}

		[DebuggerStepThrough]
		public IAsyncResult BegindebugClob(string s, AsyncCallback callback, object asyncState) {
			return BeginInvoke("debugClob", new object[] { s }, callback, asyncState);
		}

		[DebuggerStepThrough]
		public string EnddebugClob(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (string)results[0];
		}

		/// <summary>
		/// Second C# overload of debugClob, taking a size: WebMethod gives it the separate message
		/// name debugClob1 so the two overloads can be told apart, while the SoapRpcMethod element
		/// names keep the request on the wire as debugClob and the response as debugClobResponse.
		/// </summary>
		[DebuggerStepThrough]
		[WebMethod(MessageName="debugClob1")]
		[SoapRpcMethod("debugClob", RequestElementName="debugClob", RequestNamespace=ns, ResponseElementName="debugClobResponse", ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public string debugClob(int size) {
			// Invoke is passed the message name debugClob1, not the C# method name, because two
			// methods share the name debugClob.
			object[] results = Invoke("debugClob1", new object[] { size });
			return (string)results[0];
		}

		[DebuggerStepThrough]
		public IAsyncResult BegindebugClob1(int size, AsyncCallback callback, object asyncState) {
			// This Begin/End pair also goes through the debugClob1 message name, so it reaches the
			// size overload.
			return BeginInvoke("debugClob1", new object[] { size }, callback, asyncState);
		}

		[DebuggerStepThrough]
		public string EnddebugClob1(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (string)results[0];
		}
	}

	/// <summary>
	/// Maps the class to a named SOAP-encoded type; the public fields s and i become its child
	/// elements.
	/// </summary>
	[SoapType("GlueTest$GlueTestString", "http://www.themindelectric.com/package/org.ralsatec.test/")]
	public class GlueTestGlueTestString {
		public string s;
		public int i;
	}
}
