/*
 * Holds the version list read from a JSON file with JsonUtility. It finds the newest entry by
 * sorting that list in place by System.Version order, or finds an entry by its exact version
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class VersionIndex
{
    public List<VersionEntry> versions;

    public void SortAscending()
    {
        versions.Sort(delegate(VersionEntry a, VersionEntry b)
        {
            return VersionComparer(a.version, b.version);
        });
    }

    private int VersionComparer(string xVersion, string yVersion)
    {
        // Parsing follows System.Version, so "1.10" sorts after "1.9", and a string that is not
        // dotted numbers throws.
        Version x = new Version(xVersion);
        Version y = new Version(yVersion);
        return x.CompareTo(y);
    }

    public VersionEntry GetLatestVersion()
    {
        if (versions == null || versions.Count == 0)
        {
            return null;
        }

        // Sorting reorders the stored list itself, so it stays in ascending order after this call.
        SortAscending();

        return versions[versions.Count - 1];
    }

    public VersionEntry GetVersion(string version)
    {
        if (versions == null || versions.Count == 0)
        {
            return null;
        }

        // Matching is exact string equality, so "1.0" does not find "1.0.0", and Find returns null
        // when nothing matches.
        return versions.Find(x => x.version == version);
    }

    public static VersionIndex LoadFromFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                return JsonUtility.FromJson<VersionIndex>(File.ReadAllText(path));
            }

            return null;
        }
        catch (Exception ex)
        {
            Debug.LogError("Could not read index file");
        }

        return null;
    }
}

[Serializable]
public class VersionEntry
{
    public string fileName;
    public string version;
    public string hash;
    public string size;
    public string date;
}
