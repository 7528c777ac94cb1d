/*
 * Serializable patch operation codes; explicit values 0–4 keep stored numbers stable if members
 * are reordered.
 */
using System;
using UnityEngine;

namespace CalviTor.Patch.Core
{
    [Serializable] 
    public enum PatchOperation
    {
        Unchanged = 0,
        Deleted = 1,
        Updated = 2,
        ChangedAttributes = 3,
        Added = 4
    }
}
