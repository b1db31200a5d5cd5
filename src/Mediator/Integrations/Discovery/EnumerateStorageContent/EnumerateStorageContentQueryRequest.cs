/*
 * Declares the MediatR request that pairs a content enumeration event with a storage message. It
 * also declares the response, which extends the shared handler result with optional JSON content.
 */
using MediatR;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using jalridex.mdcs.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.Mediator.Integrations.Discovery.EnumerateStorageContent
{
    public sealed class EnumerateStorageContentQueryRequest : IRequest<EnumerateStorageContentQueryResponse>
    {
        public required EnumerateStorageContentEvent EnumerateStorageContentEvent { get; set; }
        public required StorageMessage StorageMessage { get; set; }
    }

    public sealed class EnumerateStorageContentQueryResponse : HandlerResponse
    {
        public JsonObject? Content { get; init; }
    }
}
