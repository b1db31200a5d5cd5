/*
 * Names the gRPC servers: ObjectOperations, which is zero, and InternalFileTransfer.
 */
namespace Mddso.Common.Extensions;

public enum GrpcServers
{
    ObjectOperations,
    InternalFileTransfer
}
