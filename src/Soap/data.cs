/*
 * Declares the data shapes exchanged with the document backend over SOAP. They are plain classes
 * with public fields and no behaviour. Each SoapType attribute maps its class to a named type in a
 * given XML namespace for SOAP-encoded serialization. Field names become the element names on the
 * wire, so renaming a field changes the message format.
 */
namespace RalsaTec.Soap
{
	/// <summary>
	/// SoapInclude makes the serializer recognise DocumentBundle wherever a DocumentData is
	/// declared, so a bundle can travel in a DocumentData slot.
	/// </summary>
	[System.Xml.Serialization.SoapType("DocumentData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	[System.Xml.Serialization.SoapInclude(typeof(DocumentBundle))]
	public class DocumentData
	{
		public int id;
		public short type;
		public string subject;
		public int thread;
		public int parent;
		public string parentcreator;
		public string creator;
		public long created;
		public long updated;
		/// <summary>
		/// The @ prefix lets the C# keyword object serve as a field name; the element itself is
		/// still named object.
		/// </summary>
		public string @object;
		public int unread;
	}

	[System.Xml.Serialization.SoapType("DocumentBundle", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class DocumentBundle : DocumentData
	{
		public PropertyData[] properties;
		public DocumentObjectData[] links;
		/// <summary>
		/// Children are typed as DocumentData, and through the SoapInclude on DocumentData each
		/// child may also be a full DocumentBundle.
		/// </summary>
		public DocumentData[] children;

		public ParagraphData[] paragraphs;
		public DocumentFeedbackData feedback;
	}

	[System.Xml.Serialization.SoapType("PropertyData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class PropertyData
	{
		public string sysname;
		public string value;
	}

	/// <summary>
	/// Wraps a string array so that it gets its own named SOAP type in the soap namespace rather
	/// than the data one.
	/// </summary>
	[System.Xml.Serialization.SoapType("StringArray", "http://www.themindelectric.com/package/org.ralsatec.dbe.soap/")]
	public class StringArray
	{
		public string[] strings;
	}

	[System.Xml.Serialization.SoapType("FeedbackData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class FeedbackData
	{
		public int id;
		public string ezid;
		public int positive;
		public int negative;
		public int count;
		public int distinct;
	}

	/// <summary>
	/// Has the same fields as PropertyData but is registered as a different type in the soap
	/// namespace, so the two are not interchangeable on the wire.
	/// </summary>
	[System.Xml.Serialization.SoapType("YPropertyData", "http://www.themindelectric.com/package/org.ralsatec.dbe.soap/")]
	public class YPropertyData
	{
		public string sysname;
		public string value;
	}

	[System.Xml.Serialization.SoapType("QueryData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class QueryData
	{
		public string querystring;
		public int hitcount;
	}

	[System.Xml.Serialization.SoapType("DocumentFeedbackData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class DocumentFeedbackData
	{
		public int positive;
		public int negative;
	}

	[System.Xml.Serialization.SoapType("ParagraphData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class ParagraphData
	{
		public short type;
		public string content;
		public string alt;
		public string @ref;
		public long created;
	}

	[System.Xml.Serialization.SoapType("DocumentObjectData", "http://www.themindelectric.com/package/org.ralsatec.dbe.data/")]
	public class DocumentObjectData
	{
		public string ezid;
		public string object1;
		public short type;
		public short tag;
		public int sort;
		public long due;
		public long created;
		public int unread;
	}
}
