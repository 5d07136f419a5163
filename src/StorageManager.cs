using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Reads and writes XML files in the application's persistent data folder. Reading a file that
/// does not exist throws, so callers fall back to their defaults.
/// </summary>
public static class StorageManager
{
	public static string PersistentDataPath
	{
		get { return Application.persistentDataPath; }
	}

	public static object ReadXml(string name, Type type)
	{
		return ReadXmlFromLocation(Path.Combine(PersistentDataPath, name), type);
	}

	public static object ReadXmlFromLocation(string path, Type type)
	{
		using (var stream = File.OpenRead(path))
		{
			return new XmlSerializer(type).Deserialize(stream);
		}
	}

	public static void WriteXml(string name, object obj)
	{
		Directory.CreateDirectory(PersistentDataPath);
		using (var stream = File.Create(Path.Combine(PersistentDataPath, name)))
		{
			new XmlSerializer(obj.GetType()).Serialize(stream, obj);
		}
	}
}
