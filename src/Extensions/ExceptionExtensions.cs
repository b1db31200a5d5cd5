/*
 * Converts any exception into a RemediationError by passing it to that type's constructor.
 */
using Mddso.Common.Events.MdssRemediations;

namespace Mddso.Common.Extensions;

public static class ExceptionExtensions
{
    public static RemediationError ToRemediationError(this Exception exception)
    {
        return new RemediationError(exception);
    }
}
