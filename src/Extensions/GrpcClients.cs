/*
 * Lists gRPC client kinds; InternalFileTransfer is the only member and the default zero value.
 */
namespace Mddso.Common.Extensions;

public enum GrpcClients
{
    InternalFileTransfer
}
