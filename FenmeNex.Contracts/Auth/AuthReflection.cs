/*
 * Builds and exposes the protobuf FileDescriptor for the auth contract. The static constructor
 * decodes a base64 string into serialized descriptor bytes. It passes those bytes, together with a
 * CLR type map for eighteen request and response message types, to
 * FileDescriptor.FromGeneratedCode. The result is stored in a private static field and read
 * through the Descriptor property. The disabled warnings cover missing XML docs on public members,
 * use of obsolete members, CLS-compliance attributes and lowercase-only type names.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbi = global::Google.Protobuf.Reflection.GeneratedClrTypeInfo;

namespace FenmeNex.Contracts.Auth {

  /// <summary>Holder for reflection information generated from auth.proto</summary>
  public static class AuthReflection {
    #region Descriptor
    /// <summary>
    /// Returns the descriptor built by the static constructor. The runtime runs that constructor
    /// before the first access, so a successful read never yields null. If the constructor threw,
    /// every access raises TypeInitializationException instead.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Written only once, inside the static constructor. The runtime runs static constructors
    /// exactly once and blocks other threads until they finish, so reads through Descriptor need no
    /// locking.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs lazily on first use of the class. A malformed base64 string would make
    /// Convert.FromBase64String throw FormatException. A mismatch between the bytes and the type
    /// map would make FromGeneratedCode throw. Either way the class becomes unusable for the life
    /// of the process.
    /// </summary>
    static AuthReflection() {
      // The string pieces are joined in order and decoded as one base64 payload. Altering,
      // reordering or dropping any piece changes the descriptor bytes, which must stay consistent
      // with the message classes and the type map passed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgphdXRoLnByb3RvEg5mMXZlbG9jaXMuYXV0aCJECg9SZWdpc3RlclJlcXVl",
            "c3QSDQoFZW1haWwYASABKAkSEAoIcGFzc3dvcmQYAiABKAkSEAoIdXNlcm5h",
            "bWUYAyABKAkibgoQUmVnaXN0ZXJSZXNwb25zZRIPCgdzdWNjZXNzGAEgASgI",
            "Eg8KB21lc3NhZ2UYAiABKAkSFwoPdmVyaWZpY2F0aW9uX2lkGAMgASgJEh8K",
            "F3BlbmRpbmdfdmVyaWZpY2F0aW9uX2lkGAQgASgJIjsKElZlcmlmeUVtYWls",
            "UmVxdWVzdBIXCg92ZXJpZmljYXRpb25faWQYASABKAkSDAoEY29kZRgCIAEo",
            "CSI3ChNWZXJpZnlFbWFpbFJlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgSDwoH",
            "bWVzc2FnZRgCIAEoCSJLChlSZXNlbmRWZXJpZmljYXRpb25SZXF1ZXN0Eg0K",
            "BWVtYWlsGAEgASgJEh8KF3BlbmRpbmdfdmVyaWZpY2F0aW9uX2lkGAIgASgJ",
            "IlcKGlJlc2VuZFZlcmlmaWNhdGlvblJlc3BvbnNlEg8KB3N1Y2Nlc3MYASAB",
            "KAgSDwoHbWVzc2FnZRgCIAEoCRIXCg92ZXJpZmljYXRpb25faWQYAyABKAki",
            "YAoMTG9naW5SZXF1ZXN0Eg0KBWVtYWlsGAEgASgJEhAKCHBhc3N3b3JkGAIg",
            "ASgJEhQKDGRldmljZV9sYWJlbBgDIAEoCRIZChF2ZXJpZmljYXRpb25fb25s",
            "eRgEIAEoCCLGAQoNTG9naW5SZXNwb25zZRIPCgdzdWNjZXNzGAEgASgIEg8K",
            "B21lc3NhZ2UYAiABKAkSFAoMYWNjZXNzX3Rva2VuGAMgASgJEhUKDXJlZnJl",
            "c2hfdG9rZW4YBCABKAkSJAocYWNjZXNzX3Rva2VuX2V4cGlyZXNfYXRfdW5p",
            "eBgFIAEoAxIQCgh1c2VybmFtZRgGIAEoCRINCgVlbWFpbBgHIAEoCRIfChdw",
            "ZW5kaW5nX3ZlcmlmaWNhdGlvbl9pZBgIIAEoCSJxChlNYW5hZ2VWZXJpZmlj",
            "YXRpb25SZXF1ZXN0Eh8KF3BlbmRpbmdfdmVyaWZpY2F0aW9uX2lkGAEgASgJ",
            "Eg4KBnJlc2VuZBgCIAEoCBIRCgluZXdfZW1haWwYAyABKAkSEAoIcGFzc3dv",
            "cmQYBCABKAki2gEKG1BlbmRpbmdWZXJpZmljYXRpb25SZXNwb25zZRIPCgdz",
            "dWNjZXNzGAEgASgIEg8KB21lc3NhZ2UYAiABKAkSFwoPdmVyaWZpY2F0aW9u",
            "X2lkGAMgASgJEg0KBWVtYWlsGAQgASgJEhcKD3NlcnZlcl9ub3dfdW5peBgF",
            "IAEoAxIZChFuZXh0X3NlbmRfYXRfdW5peBgGIAEoAxIZChFyZXNlbmRzX3Jl",
            "bWFpbmluZxgHIAEoBRIRCgljb21wbGV0ZWQYCCABKAgSDwoHbWlzc2luZxgJ",
            "IAEoCCJCChNSZWZyZXNoVG9rZW5SZXF1ZXN0EhUKDXJlZnJlc2hfdG9rZW4Y",
            "ASABKAkSFAoMb3BlcmF0aW9uX2lkGAIgASgJIpsBChRSZWZyZXNoVG9rZW5S",
            "ZXNwb25zZRIPCgdzdWNjZXNzGAEgASgIEhQKDGFjY2Vzc190b2tlbhgCIAEo",
            "CRIVCg1yZWZyZXNoX3Rva2VuGAMgASgJEiQKHGFjY2Vzc190b2tlbl9leHBp",
            "cmVzX2F0X3VuaXgYBCABKAMSEAoIdXNlcm5hbWUYBSABKAkSDQoFZW1haWwY",
            "BiABKAkiJgoNTG9nb3V0UmVxdWVzdBIVCg1yZWZyZXNoX3Rva2VuGAEgASgJ",
            "IiEKDkxvZ291dFJlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgiJQoUUGFzc3dv",
            "cmRSZXNldFJlcXVlc3QSDQoFZW1haWwYASABKAkiOQoVUGFzc3dvcmRSZXNl",
            "dFJlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgSDwoHbWVzc2FnZRgCIAEoCSJC",
            "ChtDb25maXJtUGFzc3dvcmRSZXNldFJlcXVlc3QSDQoFdG9rZW4YASABKAkS",
            "FAoMbmV3X3Bhc3N3b3JkGAIgASgJIkAKHENvbmZpcm1QYXNzd29yZFJlc2V0",
            "UmVzcG9uc2USDwoHc3VjY2VzcxgBIAEoCBIPCgdtZXNzYWdlGAIgASgJMtYG",
            "CgtBdXRoU2VydmljZRJNCghSZWdpc3RlchIfLmYxdmVsb2Npcy5hdXRoLlJl",
            "Z2lzdGVyUmVxdWVzdBogLmYxdmVsb2Npcy5hdXRoLlJlZ2lzdGVyUmVzcG9u",
            "c2USVgoLVmVyaWZ5RW1haWwSIi5mMXZlbG9jaXMuYXV0aC5WZXJpZnlFbWFp",
            "bFJlcXVlc3QaIy5mMXZlbG9jaXMuYXV0aC5WZXJpZnlFbWFpbFJlc3BvbnNl",
            "EnAKF1Jlc2VuZFZlcmlmaWNhdGlvbkVtYWlsEikuZjF2ZWxvY2lzLmF1dGgu",
            "UmVzZW5kVmVyaWZpY2F0aW9uUmVxdWVzdBoqLmYxdmVsb2Npcy5hdXRoLlJl",
            "c2VuZFZlcmlmaWNhdGlvblJlc3BvbnNlEmwKEk1hbmFnZVZlcmlmaWNhdGlv",
            "bhIpLmYxdmVsb2Npcy5hdXRoLk1hbmFnZVZlcmlmaWNhdGlvblJlcXVlc3Qa",
            "Ky5mMXZlbG9jaXMuYXV0aC5QZW5kaW5nVmVyaWZpY2F0aW9uUmVzcG9uc2US",
            "RAoFTG9naW4SHC5mMXZlbG9jaXMuYXV0aC5Mb2dpblJlcXVlc3QaHS5mMXZl",
            "bG9jaXMuYXV0aC5Mb2dpblJlc3BvbnNlElkKDFJlZnJlc2hUb2tlbhIjLmYx",
            "dmVsb2Npcy5hdXRoLlJlZnJlc2hUb2tlblJlcXVlc3QaJC5mMXZlbG9jaXMu",
            "YXV0aC5SZWZyZXNoVG9rZW5SZXNwb25zZRJHCgZMb2dvdXQSHS5mMXZlbG9j",
            "aXMuYXV0aC5Mb2dvdXRSZXF1ZXN0Gh4uZjF2ZWxvY2lzLmF1dGguTG9nb3V0",
            "UmVzcG9uc2USYwoUUmVxdWVzdFBhc3N3b3JkUmVzZXQSJC5mMXZlbG9jaXMu",
            "YXV0aC5QYXNzd29yZFJlc2V0UmVxdWVzdBolLmYxdmVsb2Npcy5hdXRoLlBh",
            "c3N3b3JkUmVzZXRSZXNwb25zZRJxChRDb25maXJtUGFzc3dvcmRSZXNldBIr",
            "LmYxdmVsb2Npcy5hdXRoLkNvbmZpcm1QYXNzd29yZFJlc2V0UmVxdWVzdBos",
            "LmYxdmVsb2Npcy5hdXRoLkNvbmZpcm1QYXNzd29yZFJlc2V0UmVzcG9uc2VC",
            "G6oCGEYxVmVsb2Npcy5Db250cmFjdHMuQXV0aGIGcHJvdG8z"));
      // The empty FileDescriptor array declares that this descriptor depends on no other
      // descriptor files. The outer GeneratedClrTypeInfo passes null for file-level enums and
      // extensions, and its array lists one entry per message type. That array is matched by
      // position to the messages in the decoded descriptor, so its order must follow theirs. In
      // each entry, the property-name array is matched by position to that message's fields. For
      // example, LoginResponse lists eight names, so its fifth field binds to
      // AccessTokenExpiresAtUnix and its eighth to PendingVerificationId. The trailing nulls in
      // each entry state that the message has no oneofs, nested enums, extensions or nested
      // messages. Each entry also supplies the type's static Parser, which reflection-based
      // parsing uses to build instances.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.RegisterRequest), global::FenmeNex.Contracts.Auth.RegisterRequest.Parser, new[]{ "Email", "Password", "Username" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.RegisterResponse), global::FenmeNex.Contracts.Auth.RegisterResponse.Parser, new[]{ "Success", "Message", "VerificationId", "PendingVerificationId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.VerifyEmailRequest), global::FenmeNex.Contracts.Auth.VerifyEmailRequest.Parser, new[]{ "VerificationId", "Code" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.VerifyEmailResponse), global::FenmeNex.Contracts.Auth.VerifyEmailResponse.Parser, new[]{ "Success", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.ResendVerificationRequest), global::FenmeNex.Contracts.Auth.ResendVerificationRequest.Parser, new[]{ "Email", "PendingVerificationId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.ResendVerificationResponse), global::FenmeNex.Contracts.Auth.ResendVerificationResponse.Parser, new[]{ "Success", "Message", "VerificationId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.LoginRequest), global::FenmeNex.Contracts.Auth.LoginRequest.Parser, new[]{ "Email", "Password", "DeviceLabel", "VerificationOnly" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.LoginResponse), global::FenmeNex.Contracts.Auth.LoginResponse.Parser, new[]{ "Success", "Message", "AccessToken", "RefreshToken", "AccessTokenExpiresAtUnix", "Username", "Email", "PendingVerificationId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.ManageVerificationRequest), global::FenmeNex.Contracts.Auth.ManageVerificationRequest.Parser, new[]{ "PendingVerificationId", "Resend", "NewEmail", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.PendingVerificationResponse), global::FenmeNex.Contracts.Auth.PendingVerificationResponse.Parser, new[]{ "Success", "Message", "VerificationId", "Email", "ServerNowUnix", "NextSendAtUnix", "ResendsRemaining", "Completed", "Missing" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.RefreshTokenRequest), global::FenmeNex.Contracts.Auth.RefreshTokenRequest.Parser, new[]{ "RefreshToken", "OperationId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.RefreshTokenResponse), global::FenmeNex.Contracts.Auth.RefreshTokenResponse.Parser, new[]{ "Success", "AccessToken", "RefreshToken", "AccessTokenExpiresAtUnix", "Username", "Email" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.LogoutRequest), global::FenmeNex.Contracts.Auth.LogoutRequest.Parser, new[]{ "RefreshToken" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.LogoutResponse), global::FenmeNex.Contracts.Auth.LogoutResponse.Parser, new[]{ "Success" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.PasswordResetRequest), global::FenmeNex.Contracts.Auth.PasswordResetRequest.Parser, new[]{ "Email" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.PasswordResetResponse), global::FenmeNex.Contracts.Auth.PasswordResetResponse.Parser, new[]{ "Success", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.ConfirmPasswordResetRequest), global::FenmeNex.Contracts.Auth.ConfirmPasswordResetRequest.Parser, new[]{ "Token", "NewPassword" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Auth.ConfirmPasswordResetResponse), global::FenmeNex.Contracts.Auth.ConfirmPasswordResetResponse.Parser, new[]{ "Success", "Message" }, null, null, null, null)
          }));
    }
    #endregion
  }
}
#endregion Designer generated code
