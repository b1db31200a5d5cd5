/*
 * Abstract base record: each derived message carries a credentials type, fixed when it is created.
 */
namespace Mddso.Common.Services.Interfaces.ServiceSpecific
{
    public abstract record CredentialsMessage(CredentialsType CredentialsType);
}
