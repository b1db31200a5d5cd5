/*
 * Deserializes JSON metadata through JsonParser and throws FailedToCreateMessagesException
 * whenever a result is null, so callers get either non-null messages or an exception. The pair
 * variant parses both strings before checking, so a null result from either one fails the whole
 * call.
 */
using jalridex.mdcs.common;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Exceptions;

namespace Mddso.Common.Helpers;

public static class DeserializerDataHelper
{
    public static (T1 Message1, T2 Message2) DeserializeMessages<T1, T2>(string objectMetadata, string scanMetadata)
        where T1 : class where T2 : class
    {
        var objectMsg = JsonParser<T1>.Deserialize(objectMetadata, null);
        var scanOptionsMsg = JsonParser<T2>.Deserialize(scanMetadata, null);
        if (objectMsg is null || scanOptionsMsg is null)
        {
            throw new FailedToCreateMessagesException();
        }

        return (objectMsg, scanOptionsMsg);
    }

    public static T DeserializeMessage<T>(string metadata) where T : class
    {
        var msg = JsonParser<T>.Deserialize(metadata, null);
        if (msg is null)
        {
            throw new FailedToCreateMessagesException();
        }

        return msg;
    }
}
