/*
 * Chooses how an API key is queried: by id, by user id or by value.
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ApiKey;

public enum ApiKeyQueryType
{
    QueryById,
    QueryByUserId,
    QueryByValue
}
