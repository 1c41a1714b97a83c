namespace RalsaTec.Soap {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IObjectProxy", Namespace="http://www.themindelectric.com/wsdl/ObjectProxy/")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(FilterData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ObjectDocumentData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ObjectLinkData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ObjectUnreadData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(PropertyObjectData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(SimpleObjectData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(XPropertyData))]
    public class ObjectProxy : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public ObjectProxy() {
            this.Url = Config.BackendObjectProxy;
            this.Timeout = Config.SoapTimeout;
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setFilter", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public int setFilter(string session, string @object, short type, string object1, string subject, int thread, string creator, string parentcreator) {
            object[] results = this.Invoke("setFilter", new object[] {
                        session,
                        @object,
                        type,
                        object1,
                        subject,
                        thread,
                        creator,
                        parentcreator});
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginsetFilter(string session, string @object, short type, string object1, string subject, int thread, string creator, string parentcreator, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setFilter", new object[] {
                        session,
                        @object,
                        type,
                        object1,
                        subject,
                        thread,
                        creator,
                        parentcreator}, callback, asyncState);
        }
        
        public int EndsetFilter(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("removeFilter", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void removeFilter(string session, string @object, int filter) {
            this.Invoke("removeFilter", new object[] {
                        session,
                        @object,
                        filter});
        }
        
        public System.IAsyncResult BeginremoveFilter(string session, string @object, int filter, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("removeFilter", new object[] {
                        session,
                        @object,
                        filter}, callback, asyncState);
        }
        
        public void EndremoveFilter(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getObjectFilterList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public FilterData[] getObjectFilterList(string session, string @object) {
            object[] results = this.Invoke("getObjectFilterList", new object[] {
                        session,
                        @object});
            return ((FilterData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetObjectFilterList(string session, string @object, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getObjectFilterList", new object[] {
                        session,
                        @object}, callback, asyncState);
        }
        
        public FilterData[] EndgetObjectFilterList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((FilterData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setProperty", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setProperty(string session, string @object, string property, string value) {
            this.Invoke("setProperty", new object[] {
                        session,
                        @object,
                        property,
                        value});
        }
        
        public System.IAsyncResult BeginsetProperty(string session, string @object, string property, string value, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setProperty", new object[] {
                        session,
                        @object,
                        property,
                        value}, callback, asyncState);
        }
        
        public void EndsetProperty(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getProperty", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string getProperty(string session, string @object, string property) {
            object[] results = this.Invoke("getProperty", new object[] {
                        session,
                        @object,
                        property});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetProperty(string session, string @object, string property, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getProperty", new object[] {
                        session,
                        @object,
                        property}, callback, asyncState);
        }
        
        public string EndgetProperty(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("get", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectData get(string session, string @object) {
            object[] results = this.Invoke("get", new object[] {
                        session,
                        @object});
            return ((ObjectData)(results[0]));
        }
        
        public System.IAsyncResult Beginget(string session, string @object, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("get", new object[] {
                        session,
                        @object}, callback, asyncState);
        }
        
        public ObjectData Endget(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectData)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("find", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string[] find(string session, short type, string name, string sysname, string parent, string creator, long created0, long created1, long updated0, long updated1) {
            object[] results = this.Invoke("find", new object[] {
                        session,
                        type,
                        name,
                        sysname,
                        parent,
                        creator,
                        created0,
                        created1,
                        updated0,
                        updated1});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult Beginfind(string session, short type, string name, string sysname, string parent, string creator, long created0, long created1, long updated0, long updated1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("find", new object[] {
                        session,
                        type,
                        name,
                        sysname,
                        parent,
                        creator,
                        created0,
                        created1,
                        updated0,
                        updated1}, callback, asyncState);
        }
        
        public string[] Endfind(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setName", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setName(string session, string @object, string name) {
            this.Invoke("setName", new object[] {
                        session,
                        @object,
                        name});
        }
        
        public System.IAsyncResult BeginsetName(string session, string @object, string name, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setName", new object[] {
                        session,
                        @object,
                        name}, callback, asyncState);
        }
        
        public void EndsetName(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setParent", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setParent(string session, string @object, string parent) {
            this.Invoke("setParent", new object[] {
                        session,
                        @object,
                        parent});
        }
        
        public System.IAsyncResult BeginsetParent(string session, string @object, string parent, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setParent", new object[] {
                        session,
                        @object,
                        parent}, callback, asyncState);
        }
        
        public void EndsetParent(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("create", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string create(string session, short type, string name, string sysname, string password, short permission, string parent) {
            object[] results = this.Invoke("create", new object[] {
                        session,
                        type,
                        name,
                        sysname,
                        password,
                        permission,
                        parent});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult Begincreate(string session, short type, string name, string sysname, string password, short permission, string parent, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("create", new object[] {
                        session,
                        type,
                        name,
                        sysname,
                        password,
                        permission,
                        parent}, callback, asyncState);
        }
        
        public string Endcreate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("query", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string query(string sysname, string password) {
            object[] results = this.Invoke("query", new object[] {
                        sysname,
                        password});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult Beginquery(string sysname, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("query", new object[] {
                        sysname,
                        password}, callback, asyncState);
        }
        
        public string Endquery(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("drop", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void drop(string session, string @object) {
            this.Invoke("drop", new object[] {
                        session,
                        @object});
        }
        
        public System.IAsyncResult Begindrop(string session, string @object, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("drop", new object[] {
                        session,
                        @object}, callback, asyncState);
        }
        
        public void Enddrop(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("link", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void link(string session, string parent, string child, short type, short permission) {
            this.Invoke("link", new object[] {
                        session,
                        parent,
                        child,
                        type,
                        permission});
        }
        
        public System.IAsyncResult Beginlink(string session, string parent, string child, short type, short permission, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("link", new object[] {
                        session,
                        parent,
                        child,
                        type,
                        permission}, callback, asyncState);
        }
        
        public void Endlink(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("unlink", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void unlink(string session, string parent, string child, short type) {
            this.Invoke("unlink", new object[] {
                        session,
                        parent,
                        child,
                        type});
        }
        
        public System.IAsyncResult Beginunlink(string session, string parent, string child, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("unlink", new object[] {
                        session,
                        parent,
                        child,
                        type}, callback, asyncState);
        }
        
        public void Endunlink(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getUnreadObjectDocumentList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string getUnreadObjectDocumentList(string session, string @object, int limit) {
            object[] results = this.Invoke("getUnreadObjectDocumentList", new object[] {
                        session,
                        @object,
                        limit});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetUnreadObjectDocumentList(string session, string @object, int limit, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getUnreadObjectDocumentList", new object[] {
                        session,
                        @object,
                        limit}, callback, asyncState);
        }
        
        public string EndgetUnreadObjectDocumentList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectData[] getList(string session, string[] objects) {
            object[] results = this.Invoke("getList", new object[] {
                        session,
                        objects});
            return ((ObjectData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetList(string session, string[] objects, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getList", new object[] {
                        session,
                        objects}, callback, asyncState);
        }
        
        public ObjectData[] EndgetList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getRoot", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectData getRoot(string session) {
            object[] results = this.Invoke("getRoot", new object[] {
                        session});
            return ((ObjectData)(results[0]));
        }
        
        public System.IAsyncResult BegingetRoot(string session, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRoot", new object[] {
                        session}, callback, asyncState);
        }
        
        public ObjectData EndgetRoot(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectData)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setPassword", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setPassword(string session, string @object, string password, string old) {
            this.Invoke("setPassword", new object[] {
                        session,
                        @object,
                        password,
                        old});
        }
        
        public System.IAsyncResult BeginsetPassword(string session, string @object, string password, string old, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setPassword", new object[] {
                        session,
                        @object,
                        password,
                        old}, callback, asyncState);
        }
        
        public void EndsetPassword(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setPermission", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setPermission(string session, string @object, short permission) {
            this.Invoke("setPermission", new object[] {
                        session,
                        @object,
                        permission});
        }
        
        public System.IAsyncResult BeginsetPermission(string session, string @object, short permission, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setPermission", new object[] {
                        session,
                        @object,
                        permission}, callback, asyncState);
        }
        
        public void EndsetPermission(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getByType", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectData[] getByType(string session, short type) {
            object[] results = this.Invoke("getByType", new object[] {
                        session,
                        type});
            return ((ObjectData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetByType(string session, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getByType", new object[] {
                        session,
                        type}, callback, asyncState);
        }
        
        public ObjectData[] EndgetByType(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getChildList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectData[] getChildList(string session, string @object) {
            object[] results = this.Invoke("getChildList", new object[] {
                        session,
                        @object});
            return ((ObjectData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetChildList(string session, string @object, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getChildList", new object[] {
                        session,
                        @object}, callback, asyncState);
        }
        
        public ObjectData[] EndgetChildList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getPropertyList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public XPropertyData[] getPropertyList(string session, string @object) {
            object[] results = this.Invoke("getPropertyList", new object[] {
                        session,
                        @object});
            return ((XPropertyData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetPropertyList(string session, string @object, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getPropertyList", new object[] {
                        session,
                        @object}, callback, asyncState);
        }
        
        public XPropertyData[] EndgetPropertyList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((XPropertyData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getPropertyObjectList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public PropertyObjectData[] getPropertyObjectList(string session, short type, string sysname) {
            object[] results = this.Invoke("getPropertyObjectList", new object[] {
                        session,
                        type,
                        sysname});
            return ((PropertyObjectData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetPropertyObjectList(string session, short type, string sysname, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getPropertyObjectList", new object[] {
                        session,
                        type,
                        sysname}, callback, asyncState);
        }
        
        public PropertyObjectData[] EndgetPropertyObjectList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PropertyObjectData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getChildLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectLinkData[] getChildLinkList(string session, string @object, short type) {
            object[] results = this.Invoke("getChildLinkList", new object[] {
                        session,
                        @object,
                        type});
            return ((ObjectLinkData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetChildLinkList(string session, string @object, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getChildLinkList", new object[] {
                        session,
                        @object,
                        type}, callback, asyncState);
        }
        
        public ObjectLinkData[] EndgetChildLinkList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectLinkData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getParentLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectLinkData[] getParentLinkList(string session, string @object, short type) {
            object[] results = this.Invoke("getParentLinkList", new object[] {
                        session,
                        @object,
                        type});
            return ((ObjectLinkData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetParentLinkList(string session, string @object, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getParentLinkList", new object[] {
                        session,
                        @object,
                        type}, callback, asyncState);
        }
        
        public ObjectLinkData[] EndgetParentLinkList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectLinkData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setChildLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setChildLinkList(string session, string parent, string[] children, short type, short permission) {
            this.Invoke("setChildLinkList", new object[] {
                        session,
                        parent,
                        children,
                        type,
                        permission});
        }
        
        public System.IAsyncResult BeginsetChildLinkList(string session, string parent, string[] children, short type, short permission, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setChildLinkList", new object[] {
                        session,
                        parent,
                        children,
                        type,
                        permission}, callback, asyncState);
        }
        
        public void EndsetChildLinkList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("removeChildLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void removeChildLinkList(string session, string parent, string[] children, short type) {
            this.Invoke("removeChildLinkList", new object[] {
                        session,
                        parent,
                        children,
                        type});
        }
        
        public System.IAsyncResult BeginremoveChildLinkList(string session, string parent, string[] children, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("removeChildLinkList", new object[] {
                        session,
                        parent,
                        children,
                        type}, callback, asyncState);
        }
        
        public void EndremoveChildLinkList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getDocumentLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectDocumentData[] getDocumentLinkList(string session, string @object, short type) {
            object[] results = this.Invoke("getDocumentLinkList", new object[] {
                        session,
                        @object,
                        type});
            return ((ObjectDocumentData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetDocumentLinkList(string session, string @object, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getDocumentLinkList", new object[] {
                        session,
                        @object,
                        type}, callback, asyncState);
        }
        
        public ObjectDocumentData[] EndgetDocumentLinkList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectDocumentData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getDocumentList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public string getDocumentList(string session, string @object, short type) {
            object[] results = this.Invoke("getDocumentList", new object[] {
                        session,
                        @object,
                        type});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetDocumentList(string session, string @object, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getDocumentList", new object[] {
                        session,
                        @object,
                        type}, callback, asyncState);
        }
        
        public string EndgetDocumentList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getObjectUnreadList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public ObjectUnreadData[] getObjectUnreadList(string session, string @object) {
            object[] results = this.Invoke("getObjectUnreadList", new object[] {
                        session,
                        @object});
            return ((ObjectUnreadData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetObjectUnreadList(string session, string @object, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getObjectUnreadList", new object[] {
                        session,
                        @object}, callback, asyncState);
        }
        
        public ObjectUnreadData[] EndgetObjectUnreadList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ObjectUnreadData[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getObjectUnreadCount", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public int getObjectUnreadCount(string session, string @object, string object1) {
            object[] results = this.Invoke("getObjectUnreadCount", new object[] {
                        session,
                        @object,
                        object1});
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BegingetObjectUnreadCount(string session, string @object, string object1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getObjectUnreadCount", new object[] {
                        session,
                        @object,
                        object1}, callback, asyncState);
        }
        
        public int EndgetObjectUnreadCount(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setUnreadDocument", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public int setUnreadDocument(string session, long updated, int limit) {
            object[] results = this.Invoke("setUnreadDocument", new object[] {
                        session,
                        updated,
                        limit});
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginsetUnreadDocument(string session, long updated, int limit, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setUnreadDocument", new object[] {
                        session,
                        updated,
                        limit}, callback, asyncState);
        }
        
        public int EndsetUnreadDocument(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setUnreadObjectDocument", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public int setUnreadObjectDocument(string session, string @object, long created, int limit) {
            object[] results = this.Invoke("setUnreadObjectDocument", new object[] {
                        session,
                        @object,
                        created,
                        limit});
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginsetUnreadObjectDocument(string session, string @object, long created, int limit, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setUnreadObjectDocument", new object[] {
                        session,
                        @object,
                        created,
                        limit}, callback, asyncState);
        }
        
        public int EndsetUnreadObjectDocument(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setDocumentLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setDocumentLinkList(string session, string @object, string documents, short type, short tag) {
            this.Invoke("setDocumentLinkList", new object[] {
                        session,
                        @object,
                        documents,
                        type,
                        tag});
        }
        
        public System.IAsyncResult BeginsetDocumentLinkList(string session, string @object, string documents, short type, short tag, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setDocumentLinkList", new object[] {
                        session,
                        @object,
                        documents,
                        type,
                        tag}, callback, asyncState);
        }
        
        public void EndsetDocumentLinkList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("removeDocumentLinkList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void removeDocumentLinkList(string session, string @object, string documents, short type) {
            this.Invoke("removeDocumentLinkList", new object[] {
                        session,
                        @object,
                        documents,
                        type});
        }
        
        public System.IAsyncResult BeginremoveDocumentLinkList(string session, string @object, string documents, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("removeDocumentLinkList", new object[] {
                        session,
                        @object,
                        documents,
                        type}, callback, asyncState);
        }
        
        public void EndremoveDocumentLinkList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("setPropertyList", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        public void setPropertyList(string session, string @object, XPropertyData[] properties) {
            this.Invoke("setPropertyList", new object[] {
                        session,
                        @object,
                        properties});
        }
        
        public System.IAsyncResult BeginsetPropertyList(string session, string @object, XPropertyData[] properties, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setPropertyList", new object[] {
                        session,
                        @object,
                        properties}, callback, asyncState);
        }
        
        public void EndsetPropertyList(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("getSimpleByType", RequestNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy", ResponseNamespace="http://tempuri.org/org.ralsatec.dbe.soap.ObjectProxy")]
        [return: System.Xml.Serialization.SoapElementAttribute("Result")]
        public SimpleObjectData[] getSimpleByType(string session, short type) {
            object[] results = this.Invoke("getSimpleByType", new object[] {
                        session,
                        type});
            return ((SimpleObjectData[])(results[0]));
        }
        
        public System.IAsyncResult BegingetSimpleByType(string session, short type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getSimpleByType", new object[] {
                        session,
                        type}, callback, asyncState);
        }
        
        public SimpleObjectData[] EndgetSimpleByType(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SimpleObjectData[])(results[0]));
        }
    }
}
