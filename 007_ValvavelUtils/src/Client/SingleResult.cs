/*
 * Maps an OData single-item response: its @odata.context string and one value.
 */
using Newtonsoft.Json;

namespace Valvavel.Utils.Client {
    class SingleResult<T>
    {
        [JsonProperty(PropertyName = "@odata.context")]
        public string context;
        public T value;
    }
}
