/*
 * Exposes a remote document service as ordinary C# methods: each operation turns its arguments
 * into an RPC-style SOAP request over HTTP and casts the reply back to a typed value. Every
 * operation comes in three forms. The synchronous method blocks on Invoke. The Begin method starts
 * the same request through BeginInvoke and returns at once. The End method takes the IAsyncResult
 * from that Begin call and returns the reply. The service address and timeout are set once per
 * instance in the constructor. Every call passes a session string first, and the arguments go out
 * in the order the synchronous method declares them.
 */
namespace RalsaTec.Soap {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these wrappers instead of into them, and
    /// DesignerCategory("code") makes the IDE open the file as code rather than in a designer.
    /// WebServiceBinding names the binding the methods belong to. Each SoapInclude registers a type
    /// the XML serializer must know in advance, because these types can appear in encoded requests
    /// or replies as elements of arrays or nested values. A data type added to a signature later
    /// needs its own SoapInclude here, or serialization fails.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IDocumentProxy", Namespace="http://www.themindelectric.com/wsdl/DocumentProxy/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(StringArray))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(DocumentObjectData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(DocumentData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ParagraphData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(YPropertyData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(PropertyData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(FeedbackData))]
    public class DocumentProxy : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// A new proxy is ready to call as soon as it is built: no separate setup step exists, and
        /// all operations share the address and timeout set here.
        /// </summary>
        public DocumentProxy() {
            // Config.BackendDocumentProxy is read once, at construction, so a later change to it
            // only affects proxies created afterwards. An existing instance can still be pointed
            // elsewhere by assigning Url before the next call.
            this.Url = Config.BackendDocumentProxy;
            // SoapHttpClientProtocol.Timeout is in milliseconds and applies to each synchronous
            // Invoke, so a configured value of 30000 lets a call wait 30 seconds before a
            // WebException is thrown.
            this.Timeout = Config.SoapTimeout;
        }

        /// <summary>
        /// SoapRpcMethod marks the call as RPC style and gives the action name and the namespaces
        /// of the request and reply wrappers. The method returns nothing, so the only sign of
        /// success is that no exception is thrown. An error response from the service surfaces as a
        /// SoapException, and a transport failure or timeout surfaces as a WebException.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setProperty", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public void setProperty(string session, int document, string property, string value) {
            // Invoke finds the method's metadata by the name passed here, so the string must match
            // this C# method name exactly. The array must list the arguments in the same order as
            // the parameter list, because the serializer maps them by position. Renaming the
            // method or reordering the array breaks the call.
            this.Invoke("setProperty", new object[] {
                        session,
                        document,
                        property,
                        value});
        }
        
        /// <summary>
        /// Starts the same request without blocking. When the call completes, the callback receives
        /// the returned IAsyncResult, and asyncState is handed back unchanged in its AsyncState.
        /// The caller must later pass that IAsyncResult to EndsetProperty.
        /// </summary>
        public System.IAsyncResult BeginsetProperty(string session, int document, string property, string value, System.AsyncCallback callback, object asyncState) {
            // BeginInvoke uses the name "setProperty" to look up the attributes of the synchronous
            // method, so this variant only works while setProperty exists with the same parameters
            // in the same order.
            return this.BeginInvoke("setProperty", new object[] {
                        session,
                        document,
                        property,
                        value}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the request started by BeginsetProperty finishes, and rethrows any
        /// exception the call raised. The IAsyncResult must come from BeginsetProperty. Skipping
        /// this call hides failures.
        /// </summary>
        public void EndsetProperty(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// [return: SoapElement("Result")] makes the serializer read the return value from the
        /// reply element named Result. Without it, the reply would not be mapped to results[0].
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("get", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentBundle get(string session, int document) {
            // Invoke returns an object array that holds the deserialized return value first,
            // followed by any out values. This method declares none, so only index 0 matters.
            object[] results = this.Invoke("get", new object[] {
                        session,
                        document});
            // The cast only succeeds if the serializer produced a DocumentBundle. Any other type
            // in results[0] throws InvalidCastException here rather than being passed on to the
            // caller.
            return ((DocumentBundle)(results[0]));
        }
        
        /// <summary>
        /// Same arguments as get, plus the callback and state object. The request is built from
        /// get's metadata because the name "get" is passed to BeginInvoke.
        /// </summary>
        public System.IAsyncResult Beginget(string session, int document, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("get", new object[] {
                        session,
                        document}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke returns the same array shape as Invoke, so index 0 is the reply, cast as in
        /// the synchronous get. Calling this before the request completes blocks the thread.
        /// </summary>
        public DocumentBundle Endget(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentBundle)(results[0]));
        }

        /// <summary>
        /// Sends fourteen values in a fixed order: text filters, then the created and updated pairs
        /// as four separate longs, then order, limit and offset. The reply is a single string that
        /// is returned as is, without parsing. query takes the same filters without limit and
        /// offset, and returns QueryData instead.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("find", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public string find(string session, short type, string subject, int thread, string creator, string parentcreator, string content, long created0, long created1, long updated0, long updated1, short order, int limit, int offset) {
            // Swapping created0 and created1, or the two updated values, would not change the
            // types, so the compiler cannot catch it, but the service would receive different
            // values. The positions below must follow the parameter list exactly.
            object[] results = this.Invoke("find", new object[] {
                        session,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        created0,
                        created1,
                        updated0,
                        updated1,
                        order,
                        limit,
                        offset});
            // The string cast accepts null, so an empty reply element reaches the caller as null
            // rather than raising an error here.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The order of the fourteen request values is the same as in find, with callback and
        /// asyncState appended. Those two stay on the client and are not sent.
        /// </summary>
        public System.IAsyncResult Beginfind(string session, short type, string subject, int thread, string creator, string parentcreator, string content, long created0, long created1, long updated0, long updated1, short order, int limit, int offset, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("find", new object[] {
                        session,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        created0,
                        created1,
                        updated0,
                        updated1,
                        order,
                        limit,
                        offset}, callback, asyncState);
        }
        
        /// <summary>
        /// Pairs only with Beginfind. The string is returned just as find returns it.
        /// </summary>
        public string Endfind(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Creates a record from a type, a subject, a parent number, an array of paragraphs and two
        /// string arrays, and returns the int the service replies with. The arrays travel as
        /// SOAP-encoded arrays, which is why ParagraphData is registered with SoapInclude on the
        /// class.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("create", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int create(string session, short type, string subject, int parent, ParagraphData[] paragraphs, string[] to, string[] cc) {
            object[] results = this.Invoke("create", new object[] {
                        session,
                        type,
                        subject,
                        parent,
                        paragraphs,
                        to,
                        cc});
            // Unboxing results[0] to int requires the reply to hold a boxed int. A reply of any
            // other type throws here.
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of create. Its arrays are referenced by the request array until
        /// the call is serialized, so changing them before the request goes out can change what is
        /// sent.
        /// </summary>
        public System.IAsyncResult Begincreate(string session, short type, string subject, int parent, ParagraphData[] paragraphs, string[] to, string[] cc, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("create", new object[] {
                        session,
                        type,
                        subject,
                        parent,
                        paragraphs,
                        to,
                        cc}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the int from the reply started by Begincreate, unboxed exactly as in create.
        /// </summary>
        public int Endcreate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Takes the same twelve filter values as find, in the same order, but has no limit or
        /// offset. The reply is deserialized into a QueryData object rather than a string.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("query", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public QueryData query(string session, short type, string subject, int thread, string creator, string parentcreator, string content, long created0, long created1, long updated0, long updated1, short order) {
            // The order here must match the parameter list, and it also matches the first twelve
            // values of find. Code that moves between the two methods can keep the same arguments.
            object[] results = this.Invoke("query", new object[] {
                        session,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        created0,
                        created1,
                        updated0,
                        updated1,
                        order});
            // QueryData is not among the SoapInclude types on the class. The serializer still
            // knows it because it is the declared return type of this method.
            return ((QueryData)(results[0]));
        }
        
        /// <summary>
        /// Sends the twelve query values followed by the callback and state object. The request is
        /// again looked up by the name "query".
        /// </summary>
        public System.IAsyncResult Beginquery(string session, short type, string subject, int thread, string creator, string parentcreator, string content, long created0, long created1, long updated0, long updated1, short order, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("query", new object[] {
                        session,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        created0,
                        created1,
                        updated0,
                        updated1,
                        order}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes a Beginquery call and returns the QueryData from results[0].
        /// </summary>
        public QueryData Endquery(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((QueryData)(results[0]));
        }
        
        /// <summary>
        /// Sends a session and a document number and expects no return value. As with setProperty,
        /// success means only that Invoke returned without throwing.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("drop", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public void drop(string session, int document) {
            this.Invoke("drop", new object[] {
                        session,
                        document});
        }
        
        /// <summary>
        /// Starts drop asynchronously. Enddrop must still be called to learn whether it failed.
        /// </summary>
        public System.IAsyncResult Begindrop(string session, int document, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("drop", new object[] {
                        session,
                        document}, callback, asyncState);
        }
        
        /// <summary>
        /// Without this call, an exception raised by the drop request is never seen by the caller.
        /// </summary>
        public void Enddrop(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Sends a document number together with a string array of objects and three shorts: type,
        /// tag and depth. It returns an int reply. unlink takes the same values except tag.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("link", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int link(string session, int document, string[] objects, short type, short tag, short depth) {
            // The objects array goes out as one encoded array parameter in second position after
            // document. A null array is handed to the serializer as it is.
            object[] results = this.Invoke("link", new object[] {
                        session,
                        document,
                        objects,
                        type,
                        tag,
                        depth});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of link, with the same six values in the same order.
        /// </summary>
        public System.IAsyncResult Beginlink(string session, int document, string[] objects, short type, short tag, short depth, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("link", new object[] {
                        session,
                        document,
                        objects,
                        type,
                        tag,
                        depth}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the int from the link reply, unboxed from results[0].
        /// </summary>
        public int Endlink(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Mirrors link but sends only type and depth, with no tag, so the request carries five
        /// values. Passing a tag would require a different signature.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("unlink", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int unlink(string session, int document, string[] objects, short type, short depth) {
            // The order is session, document, objects, type, depth, and it must stay aligned with
            // the parameter list.
            object[] results = this.Invoke("unlink", new object[] {
                        session,
                        document,
                        objects,
                        type,
                        depth});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of unlink.
        /// </summary>
        public System.IAsyncResult Beginunlink(string session, int document, string[] objects, short type, short depth, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("unlink", new object[] {
                        session,
                        document,
                        objects,
                        type,
                        depth}, callback, asyncState);
        }
        
        /// <summary>
        /// Unboxes the int reply of an unlink started through Beginunlink.
        /// </summary>
        public int Endunlink(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        /// <summary>
        /// Searches by an object string and a link type in addition to the filters find uses. It
        /// sends a created pair but no updated pair, so its fourteen values differ in position from
        /// find's after content. It returns a string like find does.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("findByObject", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public string findByObject(string session, string @object, short linktype, short type, string subject, int thread, string creator, string parentcreator, string content, long created0, long created1, short order, int limit, int offset) {
            // The parameter is written @object because object is a C# keyword. The @ is not part
            // of the name, so the parameter is still serialized as object.
            object[] results = this.Invoke("findByObject", new object[] {
                        session,
                        @object,
                        linktype,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        created0,
                        created1,
                        order,
                        limit,
                        offset});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The same fourteen values as findByObject, in the same order.
        /// </summary>
        public System.IAsyncResult BeginfindByObject(string session, string @object, short linktype, short type, string subject, int thread, string creator, string parentcreator, string content, long created0, long created1, short order, int limit, int offset, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("findByObject", new object[] {
                        session,
                        @object,
                        linktype,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        created0,
                        created1,
                        order,
                        limit,
                        offset}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string reply of findByObject unchanged.
        /// </summary>
        public string EndfindByObject(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// Returns the links of one document, filtered by a short type, as an array of
        /// DocumentObjectData. That type is registered with SoapInclude on the class.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentObjectData[] getLinkList(string session, int document, short type) {
            object[] results = this.Invoke("getLinkList", new object[] {
                        session,
                        document,
                        type});
            // The cast needs the reply to be deserialized as a DocumentObjectData array. A null
            // reply passes through as null.
            return ((DocumentObjectData[])(results[0]));
        }
        
        /// <summary>
        /// Starts getLinkList. Its reply is read in EndgetLinkList.
        /// </summary>
        public System.IAsyncResult BegingetLinkList(string session, int document, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getLinkList", new object[] {
                        session,
                        document,
                        type}, callback, asyncState);
        }
        
        public DocumentObjectData[] EndgetLinkList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentObjectData[])(results[0]));
        }

        /// <summary>
        /// Unlike get, this takes the documents as one string rather than an int or an array, and
        /// it returns an array of DocumentData.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentData[] getList(string session, string documents) {
            object[] results = this.Invoke("getList", new object[] {
                        session,
                        documents});
            return ((DocumentData[])(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of getList.
        /// </summary>
        public System.IAsyncResult BegingetList(string session, string documents, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getList", new object[] {
                        session,
                        documents}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the DocumentData array from a BegingetList call.
        /// </summary>
        public DocumentData[] EndgetList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentData[])(results[0]));
        }
        
        /// <summary>
        /// Has the same signature and return type as get but calls a separate operation named
        /// getHeader. The two differ only in what the service puts into the DocumentBundle.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getHeader", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentBundle getHeader(string session, int document) {
            object[] results = this.Invoke("getHeader", new object[] {
                        session,
                        document});
            return ((DocumentBundle)(results[0]));
        }
        
        /// <summary>
        /// Starts getHeader asynchronously.
        /// </summary>
        public System.IAsyncResult BegingetHeader(string session, int document, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getHeader", new object[] {
                        session,
                        document}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the DocumentBundle from the getHeader reply.
        /// </summary>
        public DocumentBundle EndgetHeader(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentBundle)(results[0]));
        }

        /// <summary>
        /// Has the same shape as create except that the fourth value is a string called inReplyTo
        /// instead of an int parent. Both return an int.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("createReplyTo", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int createReplyTo(string session, short type, string subject, string inReplyTo, ParagraphData[] paragraphs, string[] to, string[] cc) {
            object[] results = this.Invoke("createReplyTo", new object[] {
                        session,
                        type,
                        subject,
                        inReplyTo,
                        paragraphs,
                        to,
                        cc});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of createReplyTo.
        /// </summary>
        public System.IAsyncResult BegincreateReplyTo(string session, short type, string subject, string inReplyTo, ParagraphData[] paragraphs, string[] to, string[] cc, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("createReplyTo", new object[] {
                        session,
                        type,
                        subject,
                        inReplyTo,
                        paragraphs,
                        to,
                        cc}, callback, asyncState);
        }
        
        /// <summary>
        /// Unboxes the int reply of createReplyTo.
        /// </summary>
        public int EndcreateReplyTo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Takes both an int parent and a string inReplyTo, followed by paragraphs, an array of
        /// links and an array of properties, and so sends eight values. The C# name, the action and
        /// the string passed to Invoke are all "create1", and they must stay identical.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("create1", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int create1(string session, short type, string subject, int parent, string inReplyTo, ParagraphData[] paragraphs, DocumentObjectData[] links, YPropertyData[] properties) {
            // The links and properties use DocumentObjectData and YPropertyData, both registered
            // with SoapInclude so the encoded arrays can be written.
            object[] results = this.Invoke("create1", new object[] {
                        session,
                        type,
                        subject,
                        parent,
                        inReplyTo,
                        paragraphs,
                        links,
                        properties});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of create1, with the same eight values in order.
        /// </summary>
        public System.IAsyncResult Begincreate1(string session, short type, string subject, int parent, string inReplyTo, ParagraphData[] paragraphs, DocumentObjectData[] links, YPropertyData[] properties, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("create1", new object[] {
                        session,
                        type,
                        subject,
                        parent,
                        inReplyTo,
                        paragraphs,
                        links,
                        properties}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the int reply of create1.
        /// </summary>
        public int Endcreate1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        /// <summary>
        /// Has the same signature as get and returns a DocumentBundle, but sends a separate
        /// operation named getAsRead.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getAsRead", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentBundle getAsRead(string session, int document) {
            object[] results = this.Invoke("getAsRead", new object[] {
                        session,
                        document});
            return ((DocumentBundle)(results[0]));
        }
        
        /// <summary>
        /// Starts getAsRead asynchronously.
        /// </summary>
        public System.IAsyncResult BegingetAsRead(string session, int document, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAsRead", new object[] {
                        session,
                        document}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the DocumentBundle from the getAsRead reply.
        /// </summary>
        public DocumentBundle EndgetAsRead(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentBundle)(results[0]));
        }
        
        /// <summary>
        /// Takes two ints, document and document1, and sends them in that order after the session.
        /// Swapping them compiles without complaint.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getAndRead", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentBundle getAndRead(string session, int document, int document1) {
            object[] results = this.Invoke("getAndRead", new object[] {
                        session,
                        document,
                        document1});
            return ((DocumentBundle)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of getAndRead.
        /// </summary>
        public System.IAsyncResult BegingetAndRead(string session, int document, int document1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAndRead", new object[] {
                        session,
                        document,
                        document1}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the DocumentBundle from the getAndRead reply.
        /// </summary>
        public DocumentBundle EndgetAndRead(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentBundle)(results[0]));
        }

        /// <summary>
        /// Returns a plain string array for one document. A string array needs no SoapInclude
        /// because it is a built-in type.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getURLList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public string[] getURLList(string session, int document) {
            object[] results = this.Invoke("getURLList", new object[] {
                        session,
                        document});
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Starts getURLList asynchronously.
        /// </summary>
        public System.IAsyncResult BegingetURLList(string session, int document, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getURLList", new object[] {
                        session,
                        document}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string array from the getURLList reply.
        /// </summary>
        public string[] EndgetURLList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }

        /// <summary>
        /// Sends several YPropertyData values in one request, whereas setProperty sends a single
        /// name and value pair. It returns nothing.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setPropertyList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public void setPropertyList(string session, int document, YPropertyData[] properties) {
            this.Invoke("setPropertyList", new object[] {
                        session,
                        document,
                        properties});
        }
        
        /// <summary>
        /// Starts setPropertyList. Its outcome is only known through EndsetPropertyList.
        /// </summary>
        public System.IAsyncResult BeginsetPropertyList(string session, int document, YPropertyData[] properties, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setPropertyList", new object[] {
                        session,
                        document,
                        properties}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure of the setPropertyList request.
        /// </summary>
        public void EndsetPropertyList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends an array of DocumentObjectData and receives an array of the same type. The reply
        /// is a new deserialized array, separate from the one passed in.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("validateLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentObjectData[] validateLinkList(string session, DocumentObjectData[] links) {
            object[] results = this.Invoke("validateLinkList", new object[] {
                        session,
                        links});
            return ((DocumentObjectData[])(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of validateLinkList.
        /// </summary>
        public System.IAsyncResult BeginvalidateLinkList(string session, DocumentObjectData[] links, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("validateLinkList", new object[] {
                        session,
                        links}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the DocumentObjectData array from the validateLinkList reply.
        /// </summary>
        public DocumentObjectData[] EndvalidateLinkList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentObjectData[])(results[0]));
        }

        /// <summary>
        /// Like getList, this takes documents as a single string. It pairs them with one object
        /// string, a link type and a tag, and returns an int.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("linkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int linkList(string session, string documents, string @object, short linktype, short tag) {
            // The order is session, documents, object, linktype, tag.
            object[] results = this.Invoke("linkList", new object[] {
                        session,
                        documents,
                        @object,
                        linktype,
                        tag});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of linkList.
        /// </summary>
        public System.IAsyncResult BeginlinkList(string session, string documents, string @object, short linktype, short tag, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("linkList", new object[] {
                        session,
                        documents,
                        @object,
                        linktype,
                        tag}, callback, asyncState);
        }
        
        /// <summary>
        /// Unboxes the int reply of linkList.
        /// </summary>
        public int EndlinkList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        /// <summary>
        /// Sends two object, linktype and tag triples, one after the other, followed by a bool
        /// named copy. The two triples share types, so mixing them up compiles, but the service
        /// receives them in the opposite roles.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("relink", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int relink(string session, string @object, short linktype, short tag, string object1, short linktype1, short tag1, bool copy) {
            // The bool goes last, and its position must match the parameter list like every other
            // value.
            object[] results = this.Invoke("relink", new object[] {
                        session,
                        @object,
                        linktype,
                        tag,
                        object1,
                        linktype1,
                        tag1,
                        copy});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of relink, with the same eight values.
        /// </summary>
        public System.IAsyncResult Beginrelink(string session, string @object, short linktype, short tag, string object1, short linktype1, short tag1, bool copy, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("relink", new object[] {
                        session,
                        @object,
                        linktype,
                        tag,
                        object1,
                        linktype1,
                        tag1,
                        copy}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the int from the relink reply.
        /// </summary>
        public int Endrelink(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        /// <summary>
        /// The counterpart of linkList without a tag: documents string, object and linktype.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("unlinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public int unlinkList(string session, string documents, string @object, short linktype) {
            object[] results = this.Invoke("unlinkList", new object[] {
                        session,
                        documents,
                        @object,
                        linktype});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of unlinkList.
        /// </summary>
        public System.IAsyncResult BeginunlinkList(string session, string documents, string @object, short linktype, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("unlinkList", new object[] {
                        session,
                        documents,
                        @object,
                        linktype}, callback, asyncState);
        }
        
        /// <summary>
        /// Unboxes the int reply of unlinkList.
        /// </summary>
        public int EndunlinkList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        /// <summary>
        /// Takes a short feedback type, a created pair of longs and an int limit, and returns an
        /// array of FeedbackData. Unlike almost every other call, it sends no document or object
        /// value.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getFeedbackList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public FeedbackData[] getFeedbackList(string session, short feedbacktype, long created0, long created1, int limit) {
            object[] results = this.Invoke("getFeedbackList", new object[] {
                        session,
                        feedbacktype,
                        created0,
                        created1,
                        limit});
            return ((FeedbackData[])(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of getFeedbackList.
        /// </summary>
        public System.IAsyncResult BegingetFeedbackList(string session, short feedbacktype, long created0, long created1, int limit, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getFeedbackList", new object[] {
                        session,
                        feedbacktype,
                        created0,
                        created1,
                        limit}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the FeedbackData array from the getFeedbackList reply.
        /// </summary>
        public FeedbackData[] EndgetFeedbackList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((FeedbackData[])(results[0]));
        }

        /// <summary>
        /// Sends a string array of votes for one document and returns nothing.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("addVoteList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public void addVoteList(string session, int document, string[] votes) {
            this.Invoke("addVoteList", new object[] {
                        session,
                        document,
                        votes});
        }
        
        /// <summary>
        /// Starts addVoteList. EndaddVoteList must be called to observe failures.
        /// </summary>
        public System.IAsyncResult BeginaddVoteList(string session, int document, string[] votes, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("addVoteList", new object[] {
                        session,
                        document,
                        votes}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes addVoteList and rethrows any error from it.
        /// </summary>
        public void EndaddVoteList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Returns an array of StringArray, a nested array type. It is registered with SoapInclude
        /// on the class so the serializer can read these nested values.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getVoteLists", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public StringArray[] getVoteLists(string session, int document) {
            object[] results = this.Invoke("getVoteLists", new object[] {
                        session,
                        document});
            return ((StringArray[])(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of getVoteLists.
        /// </summary>
        public System.IAsyncResult BegingetVoteLists(string session, int document, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getVoteLists", new object[] {
                        session,
                        document}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the StringArray array from the getVoteLists reply.
        /// </summary>
        public StringArray[] EndgetVoteLists(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((StringArray[])(results[0]));
        }
        
        /// <summary>
        /// Returns a bool for one document. The reply must contain a boxed bool for the unboxing
        /// cast to succeed.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("hasVoted", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public bool hasVoted(string session, int document) {
            object[] results = this.Invoke("hasVoted", new object[] {
                        session,
                        document});
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of hasVoted.
        /// </summary>
        public System.IAsyncResult BeginhasVoted(string session, int document, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hasVoted", new object[] {
                        session,
                        document}, callback, asyncState);
        }
        
        /// <summary>
        /// Unboxes the bool from the hasVoted reply.
        /// </summary>
        public bool EndhasVoted(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Extends findByObject's filters with a due pair of longs placed before the created pair,
        /// but has no limit or offset. It returns QueryData like query does. Both pairs are longs,
        /// so their positions are easy to mix up.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("queryByObject", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public QueryData queryByObject(string session, string @object, short linktype, short type, string subject, int thread, string creator, string parentcreator, string content, long due0, long due1, long created0, long created1, short order) {
            // The order is due0, due1, then created0, created1, which is the opposite of how the
            // names might suggest grouping them.
            object[] results = this.Invoke("queryByObject", new object[] {
                        session,
                        @object,
                        linktype,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        due0,
                        due1,
                        created0,
                        created1,
                        order});
            return ((QueryData)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of queryByObject, with the same fourteen values in the same order.
        /// </summary>
        public System.IAsyncResult BeginqueryByObject(string session, string @object, short linktype, short type, string subject, int thread, string creator, string parentcreator, string content, long due0, long due1, long created0, long created1, short order, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("queryByObject", new object[] {
                        session,
                        @object,
                        linktype,
                        type,
                        subject,
                        thread,
                        creator,
                        parentcreator,
                        content,
                        due0,
                        due1,
                        created0,
                        created1,
                        order}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the QueryData from the queryByObject reply.
        /// </summary>
        public QueryData EndqueryByObject(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((QueryData)(results[0]));
        }
        
        /// <summary>
        /// Sends only a session and an int limit and returns the reply as a string. fetchData takes
        /// the same two values but returns DocumentData objects.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("fetch", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public string fetch(string session, int limit) {
            object[] results = this.Invoke("fetch", new object[] {
                        session,
                        limit});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of fetch.
        /// </summary>
        public System.IAsyncResult Beginfetch(string session, int limit, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("fetch", new object[] {
                        session,
                        limit}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string reply of fetch.
        /// </summary>
        public string Endfetch(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Uses the same inputs as fetch but deserializes the reply as an array of DocumentData
        /// instead of a string.
        /// </summary>
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("fetchData", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.DocumentProxy")]
        public DocumentData[] fetchData(string session, int limit) {
            object[] results = this.Invoke("fetchData", new object[] {
                        session,
                        limit});
            return ((DocumentData[])(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form of fetchData, looked up by the name "fetchData".
        /// </summary>
        public System.IAsyncResult BeginfetchData(string session, int limit, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("fetchData", new object[] {
                        session,
                        limit}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginfetchData and returns its DocumentData array. Like every End method here,
        /// it blocks until the reply arrives and rethrows any error from the request.
        /// </summary>
        public DocumentData[] EndfetchData(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DocumentData[])(results[0]));
        }
    }
}
