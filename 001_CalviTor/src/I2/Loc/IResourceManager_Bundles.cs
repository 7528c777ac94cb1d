/*
 * Loads a Unity object of the requested Type from a bundle path.
 */
using UnityEngine;
using System;

namespace I2.Loc
{
	public interface IResourceManager_Bundles
	{
		UnityEngine.Object	LoadFromBundle(string path, Type assetType);
	}
}
