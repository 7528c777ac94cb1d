namespace CalviTor.Patch.Core.Serializing
{
    /// <summary>
    /// A parsed JSON value, as IJsonSerializable names it. Nothing implements that interface yet.
    /// </summary>
    public class JsonNode
    {
    }
}
