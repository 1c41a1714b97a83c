// Stand-in for the backend server that cannot be had here (see Program.cs). This file is the
// generic RPC/encoded SOAP dispatcher: it reads the wire contract from the client proxy classes
// (their SoapRpcMethod attributes and parameter lists) and calls the service method of the same
// name and parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Backend
{
	public class SoapOperation
	{
		public string Name;
		public string[] ParamNames;
		public XmlSerializer Request;
		public XmlSerializer Response;
		public object Service;
		public MethodInfo Impl;		// null: not implemented by the stand-in
		public string[] Keys;		// request namespace + " " + wrapper element name(s)
	}

	public static class SoapDispatcher
	{
		const string EnvNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string EncNs = "http://schemas.xmlsoap.org/soap/encoding/";

		/// <summary>Operations by request namespace + " " + wrapper element name.</summary>
		static Dictionary<string, List<SoapOperation>> operations = new Dictionary<string, List<SoapOperation>>();
		// One importer and one FromMappings for all proxies: much faster to start under Mono.
		static SoapReflectionImporter importer = new SoapReflectionImporter();
		static List<SoapOperation> ops = new List<SoapOperation>();
		static List<XmlMapping> mappings = new List<XmlMapping>();

		/// <summary>Answers the SOAP methods of a client proxy type with the methods of service
		/// (once Build has run).</summary>
		public static void Register(Type proxy, object service)
		{
			importer.IncludeTypes(proxy);
			foreach (MethodInfo m in proxy.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				SoapRpcMethodAttribute rpc = (SoapRpcMethodAttribute)Attribute.GetCustomAttribute(m, typeof(SoapRpcMethodAttribute));
				if (rpc == null)
					continue;
				importer.IncludeTypes(m);

				ParameterInfo[] ps = m.GetParameters();
				XmlReflectionMember[] inMembers = new XmlReflectionMember[ps.Length];
				Type[] types = new Type[ps.Length];
				SoapOperation op = new SoapOperation();
				op.Name = m.Name;
				op.ParamNames = new string[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					inMembers[i] = new XmlReflectionMember();
					inMembers[i].MemberName = ps[i].Name;
					inMembers[i].MemberType = ps[i].ParameterType;
					inMembers[i].SoapAttributes = new SoapAttributes(ps[i]);
					op.ParamNames[i] = ps[i].Name;
					types[i] = ps[i].ParameterType;
				}
				XmlReflectionMember[] outMembers = new XmlReflectionMember[0];
				if (m.ReturnType != typeof(void))
				{
					XmlReflectionMember r = new XmlReflectionMember();
					r.SoapAttributes = new SoapAttributes(m.ReturnTypeCustomAttributes);
					r.MemberName = r.SoapAttributes.SoapElement != null && r.SoapAttributes.SoapElement.ElementName != ""
						? r.SoapAttributes.SoapElement.ElementName : "Result";
					r.MemberType = m.ReturnType;
					outMembers = new XmlReflectionMember[] { r };
				}
				XmlMembersMapping inMap = importer.ImportMembersMapping(m.Name, rpc.RequestNamespace, inMembers, true, true);
				XmlMembersMapping outMap = importer.ImportMembersMapping(m.Name + "Response", rpc.ResponseNamespace, outMembers, true, true);
				inMap.SetKey("in" + ops.Count);
				outMap.SetKey("out" + ops.Count);
				mappings.Add(inMap);
				mappings.Add(outMap);

				op.Service = service;
				op.Impl = service.GetType().GetMethod(m.Name, types);
				// Overloads are told apart by MessageName inside the proxy; answer that name too.
				WebMethodAttribute wm = (WebMethodAttribute)Attribute.GetCustomAttribute(m, typeof(WebMethodAttribute));
				if (wm != null && wm.MessageName != "")
					op.Keys = new string[] { rpc.RequestNamespace + " " + m.Name, rpc.RequestNamespace + " " + wm.MessageName };
				else
					op.Keys = new string[] { rpc.RequestNamespace + " " + m.Name };
				ops.Add(op);
			}
		}

		/// <summary>Makes the serializers of all registered operations.</summary>
		public static void Build()
		{
			XmlSerializer[] serializers = XmlSerializer.FromMappings(mappings.ToArray());
			for (int i = 0; i < ops.Count; i++)
			{
				ops[i].Request = serializers[2 * i];
				ops[i].Response = serializers[2 * i + 1];
				foreach (string key in ops[i].Keys)
				{
					if (!operations.ContainsKey(key))
						operations[key] = new List<SoapOperation>();
					operations[key].Add(ops[i]);
				}
			}
		}

		/// <summary>Answers one SOAP request; status is 200, or 500 for a fault.</summary>
		public static byte[] Handle(byte[] request, out int status)
		{
			status = 500;
			SoapOperation op;
			object[] args;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(new MemoryStream(request));
				XmlElement body = null;
				foreach (XmlNode n in doc.DocumentElement.ChildNodes)
					if (n is XmlElement && n.LocalName == "Body" && n.NamespaceURI == EnvNs)
						body = (XmlElement)n;
				XmlElement call = null;
				foreach (XmlNode n in body.ChildNodes)
					if (call == null && n is XmlElement)
						call = (XmlElement)n;
				op = Choose(call);
				if (op == null)
					return WriteFault("soap:Client", "unknown method " + call.NamespaceURI + " " + call.LocalName);

				XmlTextReader reader = new XmlTextReader(new MemoryStream(request));
				reader.MoveToContent();
				reader.ReadStartElement("Envelope", EnvNs);
				reader.MoveToContent();
				if (reader.LocalName == "Header" && reader.NamespaceURI == EnvNs)
				{
					reader.Skip();
					reader.MoveToContent();
				}
				reader.ReadStartElement("Body", EnvNs);
				reader.MoveToContent();
				args = (object[])op.Request.Deserialize(reader, EncNs);
			}
			catch (Exception e)
			{
				return WriteFault("soap:Client", "bad request: " + e.Message);
			}
			if (op.Impl == null)
				return WriteFault("soap:Server", "not implemented: " + op.Name);

			object result;
			try
			{
				lock (Store.Lock)
				{
					result = op.Impl.Invoke(op.Service, args);
				}
			}
			catch (TargetInvocationException e)
			{
				if (e.InnerException is Fault)
					return WriteFault("soap:Client", e.InnerException.Message);
				Console.WriteLine("{0} failed: {1}", op.Name, e.InnerException);
				return WriteFault("soap:Server", e.InnerException.Message);
			}

			status = 200;
			return Write(delegate(XmlWriter w)
			{
				op.Response.Serialize(w, op.Impl.ReturnType == typeof(void) ? new object[0] : new object[] { result }, null, EncNs);
			});
		}

		/// <summary>The operation for the wrapper element; among overloads, the one whose parameter
		/// names are the child elements.</summary>
		static SoapOperation Choose(XmlElement call)
		{
			List<SoapOperation> ops;
			if (!operations.TryGetValue(call.NamespaceURI + " " + call.LocalName, out ops))
				return null;
			if (ops.Count == 1)
				return ops[0];
			List<string> children = new List<string>();
			foreach (XmlNode n in call.ChildNodes)
				if (n is XmlElement)
					children.Add(n.LocalName);
			foreach (SoapOperation op in ops)
				if (string.Join(" ", op.ParamNames) == string.Join(" ", children.ToArray()))
					return op;
			return ops[0];
		}

		delegate void BodyWriter(XmlWriter w);

		/// <summary>An envelope whose body the writer fills, built in memory.</summary>
		static byte[] Write(BodyWriter content)
		{
			MemoryStream ms = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			settings.NewLineHandling = NewLineHandling.Entitize;
			using (XmlWriter w = XmlWriter.Create(ms, settings))
			{
				w.WriteStartDocument();
				w.WriteStartElement("soap", "Envelope", EnvNs);
				w.WriteAttributeString("xmlns", "soapenc", null, EncNs);
				w.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
				w.WriteAttributeString("xmlns", "xsd", null, XmlSchema.Namespace);
				w.WriteStartElement("soap", "Body", EnvNs);
				w.WriteAttributeString("soap", "encodingStyle", EnvNs, EncNs);
				content(w);
				w.WriteEndElement();
				w.WriteEndElement();
				w.WriteEndDocument();
			}
			return ms.ToArray();
		}

		static byte[] WriteFault(string code, string message)
		{
			return Write(delegate(XmlWriter w)
			{
				w.WriteStartElement("soap", "Fault", EnvNs);
				w.WriteElementString("faultcode", "", code);
				w.WriteElementString("faultstring", "", message);
				w.WriteStartElement("detail", "");
				w.WriteEndElement();
				w.WriteEndElement();
			});
		}
	}
}
