/*
 * SOAP client proxy for a remote session service, together with the session record types it
 * exchanges. Every remote operation has a blocking method built on Invoke and a Begin/End pair
 * built on BeginInvoke and EndInvoke, and each End method must receive the IAsyncResult returned
 * by its matching Begin. The constructor points the instance at the endpoint and timeout from
 * Config before any call. Returned values are the first element of the response array, cast to the
 * declared type, so a Result of another type throws InvalidCastException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace RalsaTec.Soap {
	/// <summary>
	/// DebuggerStepThrough on the class makes the debugger step over every member, so the methods
	/// here need no attribute of their own.
	/// </summary>
	[DebuggerStepThrough]
	[WebServiceBinding(Name="ISessionProxy", Namespace="http://www.themindelectric.com/wsdl/SessionProxy/")]
	[DesignerCategory("code")]
	public class SessionProxy : SoapHttpClientProtocol {
		/// <summary>
		/// Namespace shared by every RPC request and response message of this proxy.
		/// </summary>
		private const string ns = "http://tempuri.org/org.ralsatec.dbe.soap.SessionProxy";

		public SessionProxy() {
			this.Url = Config.BackendSessionProxy;
			// Timeout is in milliseconds and applies to each synchronous call.
			this.Timeout = Config.SoapTimeout;
		}

		[SoapRpcMethod("get", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public SessionData get(string session) {
			// The session string is the only RPC parameter; results[0] is the Result element,
			// deserialized as SessionData or, through SoapInclude, as SessionKeyData.
			object[] results = Invoke("get", new object[] { session });
			return (SessionData)results[0];
		}

		public IAsyncResult Beginget(string session, AsyncCallback callback, object asyncState) {
			return BeginInvoke("get", new object[] { session }, callback, asyncState);
		}

		public SessionData Endget(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (SessionData)results[0];
		}

		[SoapRpcMethod("create", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public string create(string sysname, string password) {
			// The parameter array order must match the method's signature: system name first, then
			// password.
			object[] results = Invoke("create", new object[] { sysname, password });
			return (string)results[0];
		}

		public IAsyncResult Begincreate(string sysname, string password, AsyncCallback callback, object asyncState) {
			return BeginInvoke("create", new object[] { sysname, password }, callback, asyncState);
		}

		public string Endcreate(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (string)results[0];
		}

		[SoapRpcMethod("query", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public SessionKeyData[] query(string sysname, string password) {
			// Each element of the result carries the key field in addition to the inherited
			// SessionData fields.
			object[] results = Invoke("query", new object[] { sysname, password });
			return (SessionKeyData[])results[0];
		}

		public IAsyncResult Beginquery(string sysname, string password, AsyncCallback callback, object asyncState) {
			return BeginInvoke("query", new object[] { sysname, password }, callback, asyncState);
		}

		public SessionKeyData[] Endquery(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (SessionKeyData[])results[0];
		}

		[SoapRpcMethod("drop", RequestNamespace=ns, ResponseNamespace=ns)]
		public void drop(string session) {
			// drop returns nothing; Invoke is called for its effect and to raise a server fault as
			// an exception.
			Invoke("drop", new object[] { session });
		}

		public IAsyncResult Begindrop(string session, AsyncCallback callback, object asyncState) {
			return BeginInvoke("drop", new object[] { session }, callback, asyncState);
		}

		public void Enddrop(IAsyncResult asyncResult) {
			EndInvoke(asyncResult);
		}

		[SoapRpcMethod("validate", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public string[] validate(string[] sessions) {
			// The whole array travels as one parameter, and a string array comes back as Result.
			object[] results = Invoke("validate", new object[] { sessions });
			return (string[])results[0];
		}

		public IAsyncResult Beginvalidate(string[] sessions, AsyncCallback callback, object asyncState) {
			return BeginInvoke("validate", new object[] { sessions }, callback, asyncState);
		}

		public string[] Endvalidate(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (string[])results[0];
		}

		[SoapRpcMethod("secure", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public string secure(string sysname) {
			object[] results = Invoke("secure", new object[] { sysname });
			return (string)results[0];
		}

		public IAsyncResult Beginsecure(string sysname, AsyncCallback callback, object asyncState) {
			return BeginInvoke("secure", new object[] { sysname }, callback, asyncState);
		}

		public string Endsecure(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (string)results[0];
		}

		[SoapRpcMethod("setData", RequestNamespace=ns, ResponseNamespace=ns)]
		public void setData(string session, string data) {
			// Two ordered parameters: the session first, then the data string.
			Invoke("setData", new object[] { session, data });
		}

		public IAsyncResult BeginsetData(string session, string data, AsyncCallback callback, object asyncState) {
			return BeginInvoke("setData", new object[] { session, data }, callback, asyncState);
		}

		public void EndsetData(IAsyncResult asyncResult) {
			EndInvoke(asyncResult);
		}

		[SoapRpcMethod("getList", RequestNamespace=ns, ResponseNamespace=ns)]
		[return: SoapElement("Result")]
		public SessionData[] getList(string session) {
			object[] results = Invoke("getList", new object[] { session });
			return (SessionData[])results[0];
		}

		public IAsyncResult BegingetList(string session, AsyncCallback callback, object asyncState) {
			return BeginInvoke("getList", new object[] { session }, callback, asyncState);
		}

		public SessionData[] EndgetList(IAsyncResult asyncResult) {
			object[] results = EndInvoke(asyncResult);
			return (SessionData[])results[0];
		}
	}

	/// <summary>
	/// SoapInclude on the base type lets the serializer accept SessionKeyData wherever SessionData
	/// is declared, such as in query results.
	/// </summary>
	[SoapInclude(typeof(SessionKeyData))]
	[SoapType("SessionData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class SessionData {
		public string ezid;
		public long created;
		public string name;
		public string data;
	}

	[SoapType("SessionKeyData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class SessionKeyData : SessionData {
		public string key;
	}
}
