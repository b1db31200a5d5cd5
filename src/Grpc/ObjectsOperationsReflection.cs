/*
 * Builds once, in the static constructor, the Protocol Buffers file descriptor that describes the
 * download request and response messages, and exposes it through a read-only static property. The
 * descriptor is decoded from embedded bytes and linked to the models descriptor it imports, so
 * that descriptor is resolved first.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace mddso.common.grpc {

public static partial class ObjectsOperationsReflection {
  #region Descriptor
  /// <summary>File descriptor for Grpc/Protos/objects_operations.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// The runtime runs this before Descriptor is first read, so the getter returns the built value.
  /// </summary>
  static ObjectsOperationsReflection() {
    // The descriptor bytes are split across several string literals and joined before they are
    // decoded.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "CiRHcnBjL1Byb3Rvcy9vYmplY3RzX29wZXJhdGlvbnMucHJvdG8aGEdycGMv",
          "UHJvdG9zL21vZGVscy5wcm90byJSChBEb3dubG9hZFJlc3BvbnNlEhIKCmJ5",
          "dGVCdWZmZXIYASABKAwSFAoMaXNTdWNjZXNzZnVsGAIgASgIEhQKDGVycm9y",
          "TWVzc2FnZRgDIAEoCSI8Cg9Eb3dubG9hZFJlcXVlc3QSEgoKb2JqZWN0UGF0",
          "aBgBIAEoCRIVCgVzaGFyZRgCIAEoCzIGLlNoYXJlMkcKEE9iamVjdE9wZXJh",
          "dGlvbnMSMwoIRG93bmxvYWQSEC5Eb3dubG9hZFJlcXVlc3QaES5Eb3dubG9h",
          "ZFJlc3BvbnNlIgAwAUIUqgIRbWRkc28uY29tbW9uLmdycGNiBnByb3RvMw=="));
    // Pairs each message class with its parser and property names so that reflection can map
    // descriptor fields to C# properties.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::mddso.common.grpc.ModelsReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.DownloadResponse), global::mddso.common.grpc.DownloadResponse.Parser, new[]{ "ByteBuffer", "IsSuccessful", "ErrorMessage" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.DownloadRequest), global::mddso.common.grpc.DownloadRequest.Parser, new[]{ "ObjectPath", "Share" }, null, null, null, null)
        }));
  }
  #endregion

}

}
#endregion Designer generated code
