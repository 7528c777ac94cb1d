/*
 * A parameterless exception type with no message or data; only its type carries meaning.
 */
using System;

namespace CalviTor.Patch.Core.Client.Exceptions
{
    public class NoAvailableBuildsException : Exception
    {
        public NoAvailableBuildsException() { }
    }
}
