/*
 * Round-trip JSON contract: produce text or a JsonNode, and load from a JsonNode.
 */
namespace CalviTor.Patch.Core.Serializing
{
    public interface IJsonSerializable
    {
        string ToJson();
        JsonNode ToJsonNode();

        void FromJson(JsonNode node);
    }
}
