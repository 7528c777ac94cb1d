using CalviTor.Patch.Core.Serializing;

namespace CalviTor.Patch.Utilities.Serializing
{
    /// <summary>
    /// ISerializer on Newtonsoft.Json; property names match JSON keys regardless of case.
    /// </summary>
    public class JsonSerializer : ISerializer
    {
        public T Deserialize<T>(string text)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(text);
        }
    }
}
