// Stand-in for the Easy Save 3 asset (ES3, ES3Settings): keyed objects kept in a JSON file under
// Application.persistentDataPath or Application.dataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ES3Settings
{
    public static ES3Settings defaultSettings = new ES3Settings();
    public ES3.Directory directory = ES3.Directory.PersistentDataPath;
}

public static class ES3
{
    public enum Directory
    {
        PersistentDataPath,
        DataPath
    }

    public static bool FileExists(string filePath)
    {
        return File.Exists(FullPath(filePath));
    }

    public static void Save<T>(string key, T value, string filePath)
    {
        string path = FullPath(filePath);
        JObject root = new JObject();
        if (File.Exists(path))
        {
            try
            {
                root = JObject.Parse(File.ReadAllText(path));
            }
            catch (JsonException)
            {
                // An unreadable file is replaced by the new one.
            }
        }
        root[key] = JToken.FromObject(value);
        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, root.ToString());
    }

    // Throws when the file or key is missing or the file is not valid JSON.
    public static T Load<T>(string key, string filePath)
    {
        string path = FullPath(filePath);
        JToken token = JObject.Parse(File.ReadAllText(path))[key];
        if (token == null)
        {
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in " + path);
        }
        return token.ToObject<T>();
    }

    static string FullPath(string filePath)
    {
        string folder = ES3Settings.defaultSettings.directory == Directory.DataPath
            ? Application.dataPath
            : Application.persistentDataPath;
        return Path.Combine(folder, filePath);
    }
}
