/*
 * Builds a fresh empty JSON object node, falling back to a new JsonObject if parsing returns null.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Mddso.Common.Helpers;

public static class JsonNodeHelper
{
    // create empty json node
    public static JsonNode GetEmptyJsonNode()
    {
        JsonNode? jsonObject = JsonNode.Parse("{}");
        return jsonObject ?? new JsonObject();
    }
}
