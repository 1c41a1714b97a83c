/*
 * Calls a remote messaging service as a SOAP RPC client built on SoapHttpClientProtocol. Every
 * operation comes in three forms. The blocking method passes its arguments to Invoke in signature
 * order and casts results[0] to the return type. A Begin/End pair starts the same call with
 * BeginInvoke and later collects it with EndInvoke. The endpoint and timeout are taken from Config
 * when an instance is constructed, and MessageData and its subclass MessageKeyData are the
 * SOAP-encoded records that replies are read into.
 */
namespace RalsaTec.Soap {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using ezk=RalsaTec.Soap;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these wrappers. SoapInclude registers
    /// MessageData with the serializer so that SOAP-encoded replies can be read back into it.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IMessagingProxy", Namespace="http://www.themindelectric.com/wsdl/MessagingProxy/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(MessageData))]
    public class MessagingProxy : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Url and Timeout are read from Config once, here, so changing Config later does not
        /// retarget an existing proxy. Timeout is in milliseconds, and a call that runs past it
        /// throws a WebException from Invoke.
        /// </summary>
        public MessagingProxy() {
            this.Url = Config.BackendMessagingProxy;
            this.Timeout = Config.SoapTimeout;
        }
        
        /// <summary>
        /// SoapRpcMethod names the RPC operation and its request and response namespaces. The
        /// return attribute reads the reply value from an element named Result.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("list", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public MessageData[] list() {
            // Invoke looks the operation up by this method name, so the string must stay in step
            // with the method. With no parameters an empty argument array is sent, and the single
            // return value arrives as results[0].
            object[] results = this.Invoke("list", new object[0]);
            return ((MessageData[])(results[0]));
        }
        
        /// <summary>
        /// Starts list without blocking. The IAsyncResult must be handed to Endlist, which is where
        /// the result and any SOAP fault or transport error appear.
        /// </summary>
        public System.IAsyncResult Beginlist(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("list", new object[0], callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke waits if the call has not finished yet, and the cast then turns the return
        /// slot into the typed array.
        /// </summary>
        public MessageData[] Endlist(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MessageData[])(results[0]));
        }
        
        /// <summary>
        /// Void operations ignore Invoke's result array, but a SOAP fault still surfaces as a
        /// SoapException thrown from Invoke.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("set", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void set(string key, string type, string text) {
            // Argument order in this array must match the parameter order of set, because Invoke
            // binds values by position.
            this.Invoke("set", new object[] {
                        key,
                        type,
                        text});
        }
        
        public System.IAsyncResult Beginset(string key, string type, string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("set", new object[] {
                        key,
                        type,
                        text}, callback, asyncState);
        }
        
        /// <summary>
        /// Endset returns nothing but must still be called, since it completes the call and
        /// rethrows any error the async request hit.
        /// </summary>
        public void Endset(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("poll", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public MessageData[] poll(string key) {
            object[] results = this.Invoke("poll", new object[] {
                        key});
            return ((MessageData[])(results[0]));
        }
        
        /// <summary>
        /// The key reference is stored in the argument array when Beginpoll runs, so reassigning
        /// the caller's variable afterwards does not affect the request.
        /// </summary>
        public System.IAsyncResult Beginpoll(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("poll", new object[] {
                        key}, callback, asyncState);
        }
        
        public MessageData[] Endpoll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MessageData[])(results[0]));
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getHost", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public string getHost() {
            // getHost takes no arguments and returns the single string found in the Result
            // element.
            object[] results = this.Invoke("getHost", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetHost(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getHost", new object[0], callback, asyncState);
        }
        
        public string EndgetHost(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("listen", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void listen(string key) {
            this.Invoke("listen", new object[] {
                        key});
        }
        
        public System.IAsyncResult Beginlisten(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("listen", new object[] {
                        key}, callback, asyncState);
        }
        
        public void Endlisten(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Both listen overloads share the wire operation name, so MessageName listen1 gives this
        /// one a distinct name inside the client. Invoke, Beginlisten1 and Endlisten1 must use
        /// listen1, because listen resolves to the one-argument method.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("listen", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        [System.Web.Services.WebMethodAttribute(MessageName="listen1")]
        public void listen(string key, string type, string text) {
            this.Invoke("listen1", new object[] {
                        key,
                        type,
                        text});
        }
        
        /// <summary>
        /// Beginlisten1 and Endlisten1 take the message name rather than the method name, which
        /// keeps them apart from Beginlisten and Endlisten.
        /// </summary>
        public System.IAsyncResult Beginlisten1(string key, string type, string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("listen1", new object[] {
                        key,
                        type,
                        text}, callback, asyncState);
        }
        
        public void Endlisten1(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("unlisten", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void unlisten(string key) {
            this.Invoke("unlisten", new object[] {
                        key});
        }
        
        public System.IAsyncResult Beginunlisten(string key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("unlisten", new object[] {
                        key}, callback, asyncState);
        }
        
        public void Endunlisten(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// status sends key, type and text like set and autoreply, and returns nothing to the
        /// caller.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("status", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void status(string key, string type, string text) {
            this.Invoke("status", new object[] {
                        key,
                        type,
                        text});
        }
        
        public System.IAsyncResult Beginstatus(string key, string type, string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("status", new object[] {
                        key,
                        type,
                        text}, callback, asyncState);
        }
        
        public void Endstatus(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("send", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public string send(string key, string ezid, string type, string text) {
            object[] results = this.Invoke("send", new object[] {
                        key,
                        ezid,
                        type,
                        text});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Beginsend packs the same four positional arguments as send, so both forms must change
        /// together.
        /// </summary>
        public System.IAsyncResult Beginsend(string key, string ezid, string type, string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("send", new object[] {
                        key,
                        ezid,
                        type,
                        text}, callback, asyncState);
        }
        
        public string Endsend(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("broadcast", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public string[] broadcast(string key, string type, string text) {
            object[] results = this.Invoke("broadcast", new object[] {
                        key,
                        type,
                        text});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult Beginbroadcast(string key, string type, string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("broadcast", new object[] {
                        key,
                        type,
                        text}, callback, asyncState);
        }
        
        public string[] Endbroadcast(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("announce", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public bool announce(string text) {
            object[] results = this.Invoke("announce", new object[] {
                        text});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult Beginannounce(string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("announce", new object[] {
                        text}, callback, asyncState);
        }
        
        public bool Endannounce(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("filter", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void filter(string key, bool allowPrivate, bool allowPublic, bool allowAnonymous) {
            this.Invoke("filter", new object[] {
                        key,
                        allowPrivate,
                        allowPublic,
                        allowAnonymous});
        }
        
        public System.IAsyncResult Beginfilter(string key, bool allowPrivate, bool allowPublic, bool allowAnonymous, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("filter", new object[] {
                        key,
                        allowPrivate,
                        allowPublic,
                        allowAnonymous}, callback, asyncState);
        }
        
        public void Endfilter(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("listenList", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void listenList(string[] keyList) {
            this.Invoke("listenList", new object[] {
                        keyList});
        }
        
        public System.IAsyncResult BeginlistenList(string[] keyList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("listenList", new object[] {
                        keyList}, callback, asyncState);
        }
        
        public void EndlistenList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("unlistenList", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void unlistenList(string[] keyList) {
            this.Invoke("unlistenList", new object[] {
                        keyList});
        }
        
        public System.IAsyncResult BeginunlistenList(string[] keyList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("unlistenList", new object[] {
                        keyList}, callback, asyncState);
        }
        
        public void EndunlistenList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("autoreply", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public void autoreply(string key, string type, string text) {
            this.Invoke("autoreply", new object[] {
                        key,
                        type,
                        text});
        }
        
        public System.IAsyncResult Beginautoreply(string key, string type, string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("autoreply", new object[] {
                        key,
                        type,
                        text}, callback, asyncState);
        }
        
        public void Endautoreply(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("sendList", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public string[] sendList(string key, string[] ezidList, string type, string text) {
            object[] results = this.Invoke("sendList", new object[] {
                        key,
                        ezidList,
                        type,
                        text});
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// BeginsendList places the whole ezid array in one argument slot, as the synchronous form
        /// does.
        /// </summary>
        public System.IAsyncResult BeginsendList(string key, string[] ezidList, string type, string text, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendList", new object[] {
                        key,
                        ezidList,
                        type,
                        text}, callback, asyncState);
        }
        
        public string[] EndsendList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("pollReliably", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public MessageData[] pollReliably(string key, long committed) {
            object[] results = this.Invoke("pollReliably", new object[] {
                        key,
                        committed});
            return ((MessageData[])(results[0]));
        }
        
        public System.IAsyncResult BeginpollReliably(string key, long committed, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("pollReliably", new object[] {
                        key,
                        committed}, callback, asyncState);
        }
        
        public MessageData[] EndpollReliably(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MessageData[])(results[0]));
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("pollList", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public MessageKeyData[] pollList(string[] keyList) {
            object[] results = this.Invoke("pollList", new object[] {
                        keyList});
            return ((MessageKeyData[])(results[0]));
        }
        
        public System.IAsyncResult BeginpollList(string[] keyList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("pollList", new object[] {
                        keyList}, callback, asyncState);
        }
        
        public MessageKeyData[] EndpollList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MessageKeyData[])(results[0]));
        }
        
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("pollListReliably", RequestNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.messaging.soap.MessagingProxy")]
        public MessageKeyData[] pollListReliably(string[] keyList, long committed) {
            object[] results = this.Invoke("pollListReliably", new object[] {
                        keyList,
                        committed});
            return ((MessageKeyData[])(results[0]));
        }
        
        public System.IAsyncResult BeginpollListReliably(string[] keyList, long committed, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("pollListReliably", new object[] {
                        keyList,
                        committed}, callback, asyncState);
        }
        
        public MessageKeyData[] EndpollListReliably(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MessageKeyData[])(results[0]));
        }

    }

    /// <summary>
    /// SoapInclude of MessageKeyData lets the serializer read subclass instances where a
    /// MessageData is declared. SoapType fixes the encoded type name and namespace that replies are
    /// matched against.
    /// </summary>
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(MessageKeyData))]
    [System.Xml.Serialization.SoapTypeAttribute("MessageData", "http://www.themindelectric.com/package/org.ralsatec.messaging/")]
    public class MessageData {
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while it reads
        /// replies.
        /// </summary>
        public MessageData() {
        }
        
        /// <summary>
        /// ezid, type and text are the string parts of a message record, matched to the reply's
        /// elements by field name.
        /// </summary>
        public string ezid;
        
        public string type;
        
        public string text;
        
        /// <summary>
        /// created and updated stay plain long values, and nothing here converts them to dates.
        /// </summary>
        public long created;
        
        public long updated;
    }

    [System.Xml.Serialization.SoapTypeAttribute("MessageKeyData", "http://www.themindelectric.com/package/org.ralsatec.messaging/")]
    public class MessageKeyData : ezk.MessageData {
        
        public MessageKeyData() {
        }
        
        public string key;
    }
}
