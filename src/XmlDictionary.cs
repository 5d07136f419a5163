/*
 * Writes each entry as an item element holding a "key" then a "value" element, and reads the same
 * layout back. The wrapping element is written by the caller.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// A dictionary that XmlSerializer can write and read, as a list of item elements each holding
/// a key and a value element.
/// </summary>
public class XmlDictionary<K, V> : Dictionary<K, V>, IXmlSerializable {
	/// <summary>
	/// Static fields of a generic class are kept per closed type, so each K, V pair builds its
	/// serializers once and reuses them.
	/// </summary>
	static XmlSerializer _keySerializer;
	static XmlSerializer _valueSerializer;

	static XmlSerializer keySerializer { get { return _keySerializer ?? (_keySerializer = new XmlSerializer(typeof(K), new XmlRootAttribute("key"))); } }
	static XmlSerializer valueSerializer { get { return _valueSerializer ?? (_valueSerializer = new XmlSerializer(typeof(V), new XmlRootAttribute("value"))); } }

	public XmlSchema GetSchema() {
		return null;
	}

	public void ReadXml(XmlReader reader) {
		// This must be read before ReadStartElement moves past the element. An empty wrapper then
		// ends reading with the dictionary unchanged.
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		if (empty) {
			return;
		}
		reader.MoveToContent();
		while (reader.NodeType != XmlNodeType.EndElement) {
			reader.ReadStartElement("item");
			reader.MoveToContent();
			K key = (K)keySerializer.Deserialize(reader);
			reader.MoveToContent();
			V value = (V)valueSerializer.Deserialize(reader);
			reader.MoveToContent();
			reader.ReadEndElement();
			// Assigning through the indexer means a repeated key keeps its last value instead of
			// throwing.
			this[key] = value;
			reader.MoveToContent();
		}
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer) {
		var ns = new XmlSerializerNamespaces();
		// An empty prefix mapping stops each key and value element from carrying its own namespace
		// declarations.
		ns.Add(string.Empty, string.Empty);
		foreach (var pair in this) {
			writer.WriteStartElement("item");
			keySerializer.Serialize(writer, pair.Key, ns);
			valueSerializer.Serialize(writer, pair.Value, ns);
			writer.WriteEndElement();
		}
	}
}
