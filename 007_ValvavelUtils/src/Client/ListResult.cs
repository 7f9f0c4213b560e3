/*
 * Maps an OData collection response: its @odata.context string and the list of items under value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valvavel.Utils.Client {
    class ListResult<T>
    {
        [JsonProperty(PropertyName = "@odata.context")]
        public string context;
        public List<T> value;
    }
}
