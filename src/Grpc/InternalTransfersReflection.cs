/*
 * Builds the Protobuf file descriptor that the generated message classes in mddso.common.grpc use
 * for reflection. The static constructor decodes an embedded Base64 descriptor and hands it to
 * FromGeneratedCode with a table of eight CLR message types, their parsers, property names and
 * oneof names. Callers read the result through Descriptor, and the static constructor runs before
 * that first read.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace mddso.common.grpc {

  /// <summary>Holder for reflection information generated from Grpc/Protos/internal_transfers.proto</summary>
  public static class InternalTransfersReflection {
    #region Descriptor
    /// <summary>File descriptor for Grpc/Protos/internal_transfers.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // No lazy logic is needed here, because the runtime runs the static constructor before any
      // static member of the class is first accessed, so the field is already set when this getter
      // runs.
      get { return descriptor; }
    }
    /// <summary>
    /// The static constructor assigns this once, and nothing else in this class writes it.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once per application domain, before first use. If it throws, every
    /// later access to the class fails with TypeInitializationException.
    /// </summary>
    static InternalTransfersReflection() {
      // The pieces are joined by string.Concat and then decoded from Base64 into the bytes of a
      // serialized descriptor, which FromGeneratedCode parses below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiRHcnBjL1Byb3Rvcy9pbnRlcm5hbF90cmFuc2ZlcnMucHJvdG8isgEKCEZp",
            "bGVJbmZvEhAKCGZpbGVOYW1lGAEgASgJEhAKCGZpbGVTaXplGAIgASgDEhIK",
            "CmNodW5rQ291bnQYAyABKAMSEQoJY2h1bmtTaXplGAQgASgFEkkKHnJlcG9z",
            "aXRvcnlCdW5kbGVBZGRpdGlvbmFsSW5mbxgFIAEoCzIfLlJlcG9zaXRvcnlC",
            "dW5kbGVBZGRpdGlvbmFsSW5mb0gAQhAKDmFkZGl0aW9uYWxJbmZvIooBCh5S",
            "ZXBvc2l0b3J5QnVuZGxlQWRkaXRpb25hbEluZm8SEQoJc2VydmljZUlkGAEg",
            "ASgJEhQKDHJlcG9zaXRvcnlJZBgCIAEoCRIRCglyZWZlcmVuY2UYAyABKAkS",
            "FAoMb3JnYW5pemF0aW9uGAQgASgJEhYKDnJlcG9zaXRvcnlOYW1lGAUgASgJ",
            "IkUKDURvd25sb2FkQ2h1bmsSEgoKYnl0ZUJ1ZmZlchgBIAEoDBIOCgZvZmZz",
            "ZXQYAiABKAMSEAoIc2VxdWVuY2UYAyABKAUiJAoMRXJyb3JQYXlsb2FkEhQK",
            "DGVycm9yTWVzc2FnZRgBIAEoCSK2AQofUmVwb3NpdG9yeUJ1bmRsZURvd25s",
            "b2FkUmVxdWVzdBIUCgxwcm90b2NvbFR5cGUYASABKAUSEQoJc2VydmljZUlk",
            "GAIgASgJEhMKC2NyZWRlbnRpYWxzGAMgASgJEhQKDHJlcG9zaXRvcnlJZBgE",
            "IAEoCRIRCglyZWZlcmVuY2UYBSABKAkSFAoMb3JnYW5pemF0aW9uGAYgASgJ",
            "EhYKDnRyYW5zbWlzc2lvbklkGAcgASgJIhwKGlBkZkRvY3VtZW50RG93bmxv",
            "YWRSZXF1ZXN0IsoBChNGaWxlRG93bmxvYWRSZXF1ZXN0EksKH3JlcG9zaXRv",
            "cnlCdW5kbGVEb3dubG9hZFJlcXVlc3QYASABKAsyIC5SZXBvc2l0b3J5QnVu",
            "ZGxlRG93bmxvYWRSZXF1ZXN0SAASQQoacGRmRG9jdW1lbnREb3dubG9hZFJl",
            "cXVlc3QYAiABKAsyGy5QZGZEb2N1bWVudERvd25sb2FkUmVxdWVzdEgAEhgK",
            "DnRyYW5zbWlzc2lvbklkGAMgASgJSABCCQoHcmVxdWVzdCKBAQoURmlsZURv",
            "d25sb2FkUmVzcG9uc2USHQoIZmlsZUluZm8YASABKAsyCS5GaWxlSW5mb0gA",
            "Eh8KBWNodW5rGAIgASgLMg4uRG93bmxvYWRDaHVua0gAEh4KBWVycm9yGAMg",
            "ASgLMg0uRXJyb3JQYXlsb2FkSABCCQoHcGF5bG9hZDJTChRJbnRlcm5hbEZp",
            "bGVUcmFuc2ZlchI7CghEb3dubG9hZBIULkZpbGVEb3dubG9hZFJlcXVlc3Qa",
            "FS5GaWxlRG93bmxvYWRSZXNwb25zZSIAMAFCFKoCEW1kZHNvLmNvbW1vbi5n",
            "cnBjYgZwcm90bzM="));
      // The empty dependency array means the descriptor is resolved without other proto files.
      // Entries in the type table must follow the order of messages in the descriptor. Property
      // names must follow field order, because reflection pairs them by position. A null name
      // list, as for PdfDocumentDownloadRequest, declares no fields. The second name list holds
      // oneof names; for example, FileDownloadResponse has one oneof exposed as Payload, and
      // FileDownloadRequest has one exposed as Request.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.FileInfo), global::mddso.common.grpc.FileInfo.Parser, new[]{ "FileName", "FileSize", "ChunkCount", "ChunkSize", "RepositoryBundleAdditionalInfo" }, new[]{ "AdditionalInfo" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.RepositoryBundleAdditionalInfo), global::mddso.common.grpc.RepositoryBundleAdditionalInfo.Parser, new[]{ "ServiceId", "RepositoryId", "Reference", "Organization", "RepositoryName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.DownloadChunk), global::mddso.common.grpc.DownloadChunk.Parser, new[]{ "ByteBuffer", "Offset", "Sequence" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.ErrorPayload), global::mddso.common.grpc.ErrorPayload.Parser, new[]{ "ErrorMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.RepositoryBundleDownloadRequest), global::mddso.common.grpc.RepositoryBundleDownloadRequest.Parser, new[]{ "ProtocolType", "ServiceId", "Credentials", "RepositoryId", "Reference", "Organization", "TransmissionId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.PdfDocumentDownloadRequest), global::mddso.common.grpc.PdfDocumentDownloadRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.FileDownloadRequest), global::mddso.common.grpc.FileDownloadRequest.Parser, new[]{ "RepositoryBundleDownloadRequest", "PdfDocumentDownloadRequest", "TransmissionId" }, new[]{ "Request" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::mddso.common.grpc.FileDownloadResponse), global::mddso.common.grpc.FileDownloadResponse.Parser, new[]{ "FileInfo", "Chunk", "Error" }, new[]{ "Payload" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
