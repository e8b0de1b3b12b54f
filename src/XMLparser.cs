using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// Turns an XML document into nested tables. The result maps the root element's name to a
/// Dictionary keyed by occurrence (0 for the root). In each node, an attribute maps to its string
/// value and each child element name maps to a Dictionary of its occurrences, so a missing child
/// reads as null.
/// </summary>
public static class XMLparser
{
    public static Hashtable ConvertToHashtable(byte[] xml)
    {
        XmlDocument document = new XmlDocument();
        using (MemoryStream stream = new MemoryStream(xml))
        {
            document.Load(stream);
        }
        Hashtable result = new Hashtable();
        AddElement(result, document.DocumentElement);
        return result;
    }

    private static void AddElement(Hashtable parent, XmlElement element)
    {
        Dictionary<int, Hashtable> occurrences = parent[element.Name] as Dictionary<int, Hashtable>;
        if (occurrences == null)
        {
            occurrences = new Dictionary<int, Hashtable>();
            parent[element.Name] = occurrences;
        }
        Hashtable node = new Hashtable();
        foreach (XmlAttribute attribute in element.Attributes)
        {
            node[attribute.Name] = attribute.Value;
        }
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child is XmlElement)
            {
                AddElement(node, (XmlElement)child);
            }
        }
        occurrences.Add(occurrences.Count, node);
    }
}
