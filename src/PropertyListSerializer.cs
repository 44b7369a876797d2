using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Collections.Generic;

///<summary>
///Property List reader and writer (Editor) for Unity
///</summary>
///<remarks>
///The reader does not verify the type of all plist values, e.g.: the real and integer type may contain wrong (yet parseable) contents.
///The writer does not perform type checking at all so user-errors may arise if the values types are not supported by plist format.
///</remarks>
public class PropertyListSerializer : MonoBehaviour
{
    #region Public Methods

    ///<remarks>
    ///<param name="xmlFile">Loads xml only</param>
    ///</remarks>
    ///<exception cref="NullReferenceException">On null plist</exception>
    ///<exception cref="FileNotFoundException">If the file was not found at the specified path</exception>
    public static void LoadPlist(string xmlFile, Dictionary<string, object> plist)
    {
        if (!File.Exists(xmlFile))
            throw new FileNotFoundException("File doesn't exist: " + xmlFile);

        FileStream fileStream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read);
        LoadPlist(fileStream, plist);
        fileStream.Close();
    }
	
	public static void LoadPlist(Stream stream, Dictionary<string, object> plist)
	{
		if(plist == null)
			throw new NullReferenceException();
		
		StreamReader sr = new StreamReader(stream);
		string str = sr.ReadToEnd ();
		// Closing the reader also closes the given stream, so callers cannot reuse it.
		sr.Close();
		LoadPlistFromString(str, plist);
	}
	
	/// <summary>
	/// Loads a plist from the given string and stores it to the dictionary
	/// </summary>
	/// <param name='str'>
	/// String. The string to read the plist from
	/// </param>
	/// <param name='plist'>
	/// Plist.
	/// </param>
	/// <exception cref='WrongVersionException'>If the plist version is not 1.0</exception>
	/// <exception cref='InvalidPropertyListException'>The plist contents (or the dict) are invalid</exception>
	public static void LoadPlistFromString(string str, Dictionary<string, object> plist) {
        if (plist == null)
            throw new NullReferenceException();

        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, the document does not fetch external DTDs or entities.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(str);

        // LastChild is used because the XML declaration and DOCTYPE come before the plist element.
        XmlNode rootPlistNode = xmlDoc.LastChild;
        if (rootPlistNode.Name != "plist")
            throw new InvalidPropertyListException();

        // The root must carry version="1.0" exactly.
        string version = rootPlistNode.Attributes["version"].Value;
        string supportedVersion = "1.0";
        if (version != supportedVersion)
            throw new WrongVersionException("plist version: " + version + ", supported version" + supportedVersion);

        // Only the first child is read, and it must be the root dict.
        XmlNode rootDictNode = rootPlistNode.FirstChild;
        if (rootDictNode.Name != "dict")
            throw new InvalidPropertyListException();

        LoadDictFromPlistNode(rootDictNode, plist);
    }

    ///<summary>
    ///Saves a plist to the specified file path.
    ///If the xmlFile does not exist, it is created.
    ///</summary>
    ///<remarks>
    ///The plist version used will always be version 1.0
    ///</remarks>
    ///<exception cref="NullReferenceException">On null plist</exception>
    public static void SavePlistToFile(string xmlFile, Dictionary<string, object> plist)
    {
        if (plist == null)
            throw new NullReferenceException();

        XmlDocument xmlDoc = new XmlDocument();

        XmlDeclaration xmlDecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDoc.PrependChild(xmlDecl);

        XmlNode rootPlistNode = xmlDoc.CreateNode(XmlNodeType.Element, "plist", null);
        XmlAttribute versionAttribute = xmlDoc.CreateAttribute("version");
        versionAttribute.Value = "1.0";
        rootPlistNode.Attributes.Append(versionAttribute);

        xmlDoc.AppendChild(rootPlistNode);

        // Writes the dict under <plist version="1.0">. No DOCTYPE is written.
        SaveDictToPlistNode(rootPlistNode, plist);

        // Overwrites any existing file. Encoding.UTF8 writes a byte order mark.
        StreamWriter streamWriter = new StreamWriter(xmlFile, false, Encoding.UTF8);
        xmlDoc.Save(streamWriter);
        streamWriter.Close();

    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Children are read as pairs: each even index must be a &lt;key&gt; and the next node is its
    /// value. A trailing unpaired node is ignored.
    /// </summary>
    private static void LoadDictFromPlistNode(XmlNode node, Dictionary<string, object> dict)
    {
        if (node == null)
            throw new NullReferenceException("Attempted to load a null plist dict node.");

        if (node.Name != "dict")
            throw new InvalidPropertyListException("Attempted to load an dict from a non-array node type: " + node + ", " + node.Name);

        if (dict == null)
            dict = new Dictionary<string, object>();


        int nodeChildCount = node.ChildNodes.Count;

        for (int childId = 0; childId + 1 < nodeChildCount; childId += 2)
        {
            XmlNode keyNode = node.ChildNodes.Item(childId);
            XmlNode valueNode = node.ChildNodes.Item(childId + 1);
            if (keyNode.Name == "key")
            {
                string key = keyNode.InnerText;
                ValueObject valueObj = new ValueObject();
                LoadValueFromPlistNode(valueNode, valueObj);
                AddKeyValueToDict(dict, key, valueObj);
            }
            else
            {
                throw new InvalidPropertyListException("The plist being loaded may be corrupt.");
            }
        }
    }
    private static void LoadValueFromPlistNode(XmlNode node, ValueObject value)
    {
        if (node == null)
            throw new NullReferenceException();

        if (node.Name == "string")
            value.val = node.InnerText;
        else if (node.Name == "integer")
        {
            // An int where it fits, else a long, such as one this class saved.
            long integer = Int64.Parse(node.InnerText);
            value.val = (integer >= Int32.MinValue && integer <= Int32.MaxValue) ? (object)(int)integer : integer;
        }
        else if (node.Name == "real")
            value.val = float.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
        else if (node.Name == "date")
            value.val = DateTime.Parse(node.InnerText);
        else if (node.Name == "data")
            value.val = node.InnerText;
        else if (node.Name == "true")
            value.val = true;
        else if (node.Name == "false")
            value.val = false;
        else if (node.Name == "dict")
        {
            value.val = new Dictionary<string, object>();
            LoadDictFromPlistNode(node, (Dictionary<string, object>)value.val);
        }
        else if (node.Name == "array")
        {
            value.val = new List<object>();
            LoadArrayFromPlistNode(node, (List<object>)value.val);
        }
        else
        {
            throw new InvalidPropertyListException("Attempted to load a value from a non value type node: " + node + ", " + node.Name);
        }
    }

    private static void LoadArrayFromPlistNode(XmlNode node, List<object> array)
    {
        if (node == null)
            throw new NullReferenceException();

        if (node.Name != "array")
            throw new System.ArgumentException("Attempted to load an array from a non-array node type: " + node + ", " + node.Name);
        if (array == null)
            array = new List<object>();

        int nodeChildCount = node.ChildNodes.Count;
        for (int childId = 0; childId < nodeChildCount; ++childId)
        {
            XmlNode child = node.ChildNodes.Item(childId);
            ValueObject value = new ValueObject();
            LoadValueFromPlistNode(child, value);
            array.Add(value.val);
        }
    }

    /// <summary>
    /// For a key seen again, a different value type replaces the old value, nested dicts merge
    /// recursively, arrays are appended, and any other value is overwritten by the later one.
    /// </summary>
    private static void AddKeyValueToDict(Dictionary<string, object> dict, string key, ValueObject value)
    {
        if (dict == null)
            throw new NullReferenceException();

        // Empty keys are rejected, so a plist containing <key></key> fails to load.
        if (key == null || key == string.Empty || value == null)
            throw new ArgumentException("Invalid arguments");

        if (!dict.ContainsKey(key))
            dict.Add(key, value.val);
        else if (value.val.GetType() != dict[key].GetType())  //If the value types mismatch and the key already exists, warn and replace with the new value
        {
            Debug.LogWarning("Value type mismatch for overlapping key (will replace old value with new one): " + value.val + ", " + dict[key] + ", " + key);
            dict[key] = value.val;
        }
        else if (value.val is Dictionary<string, object>) //Dictionaries may be duplicated?, merge them
        {
            Dictionary<string, object> valueDict = (Dictionary<string, object>)value.val;

            foreach (string innerKey in valueDict.Keys)
                AddKeyValueToDict((Dictionary<string, object>)dict[key], innerKey, new ValueObject(valueDict[innerKey]));
        }
        else if (value.val is List<object>)
        {
            List<object> valueArray = (List<object>)value.val;
            foreach (object arrayMember in valueArray)
            {
                ((List<object>)dict[key]).Add(arrayMember);
            }
        }
        else
        {
            dict[key] = value.val;
        }
    }

    private static void SaveDictToPlistNode(XmlNode node, Dictionary<string, object> dict)
    {
        if (node == null)
            throw new NullReferenceException();

        XmlNode dictNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, "dict", null);
        node.AppendChild(dictNode);

        if (dict == null)
            throw new NullReferenceException();

        // Keys are written in the dictionary's enumeration order.
        foreach (string key in dict.Keys)
        {
            XmlElement keyElem = node.OwnerDocument.CreateElement("key");
            keyElem.InnerText = key;
            dictNode.AppendChild(keyElem);
            // Each value is appended to dictNode right after its key, giving the key/value pairing
            // the reader expects.
            SaveValueToPlistNode(dictNode, dict[key]);
        }
    }

    private static void SaveValueToPlistNode(XmlNode node, object value)
    {
        XmlNode valueNode;
        if (value is string)
        {
            valueNode = node.OwnerDocument.CreateElement("string");
        }
        else if (IsInteger(value))
        {
            valueNode = node.OwnerDocument.CreateElement("integer");
        }
        else if (IsDecimal(value))
        {
            valueNode = node.OwnerDocument.CreateElement("real");
        }
        else if (value is DateTime)
        {
            valueNode = node.OwnerDocument.CreateElement("date"); //E.g. 2010-03-13T19:15:14Z
            // Converted to UTC and written in round-trip format, e.g.
            // 2010-03-13T19:15:14.0000000Z.
            valueNode.InnerText = ((DateTime)value).ToUniversalTime().ToString("o");
            node.AppendChild(valueNode);
            return;
        }
        else if (value is bool)
        {
            if ((bool)value == true)
                valueNode = node.OwnerDocument.CreateElement("true");
            else
                valueNode = node.OwnerDocument.CreateElement("false");
            node.AppendChild(valueNode);
            return;
        }
        else if (value is Dictionary<string, object>)
        {
            // A nested dict appends its own <dict> element to the current node.
            SaveDictToPlistNode(node, (Dictionary<string, object>)value);
            return;
        }
        else if (value is List<object>)
        {
            SaveArrayToPlistNode(node, (List<object>)value);
            return;
        }
        else
        {
            //Unknown type, fail silenty?
            valueNode = node.OwnerDocument.CreateElement("data");
        }

        // Strings, integers, reals and unknown types are all written through ToString, in the invariant culture.
        valueNode.InnerText = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        node.AppendChild(valueNode);
    }

    private static void SaveArrayToPlistNode(XmlNode node, List<object> array)
    {
        XmlNode arrayNode = node.OwnerDocument.CreateElement("array");
        node.AppendChild(arrayNode);
        foreach (object value in array)
        {
            SaveValueToPlistNode(arrayNode, value);
        }
    }

    private static bool IsDecimal(object num)
    {
        return num is float || num is double || num is decimal;
    }

    private static bool IsInteger(object num)
    {
        // Only short, int and long count. Types such as byte, uint or ulong fall through to
        // <data>.
        return num is short || num is int || num is long;
    }

    #endregion Private Methods

    #region Nested Types
	
	/// <summary>
	/// Thrown when the root version is anything other than "1.0".
	/// </summary>
	public class WrongVersionException : Exception
	{
		public WrongVersionException() : base () {}
		
		public WrongVersionException(string message) : base(message) {}
	}
	
	public class InvalidPropertyListException : Exception
	{
		public InvalidPropertyListException() : base () {}
		
		public InvalidPropertyListException(string message) : base(message) {}
	}
	
	///<summary>
	///For storing values without boxing the value obtained by reference (May box a ValueObject on function call but that is a smaller cost)
	///</summary>
    private class ValueObject
    {
        public object val;
        public ValueObject(object aVal)
        {
            val = aVal;
        }
        public ValueObject()
        {

        }
    }

    #endregion Nested Types
}
