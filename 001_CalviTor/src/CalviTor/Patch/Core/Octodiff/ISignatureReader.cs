/*
 * Single-method contract that returns a Signature from ReadSignature.
 */
namespace CalviTor.Patch.Core.Octodiff
{
    internal interface ISignatureReader
    {
        Signature ReadSignature();
    }
}
