/*
 * Exposes a delta's expected hash and hash algorithm; Apply replays it through a byte-data
 * callback and a two-long copy callback.
 */
using System;

namespace CalviTor.Patch.Core.Octodiff
{
    internal interface IDeltaReader
    {
        byte[] ExpectedHash { get; }
        IHashAlgorithm HashAlgorithm { get; }

        void Apply(Action<byte[]> writeData, Action<long, long> copy);
    }
}
