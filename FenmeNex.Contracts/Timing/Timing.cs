/*
 * Turns off warnings for missing XML documentation, use of obsolete members, CLS-compliance
 * attributes and all-lowercase type names. Nothing later in the file turns them back on, so the
 * suppression covers every declaration below it.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenmeNex.Contracts.Timing {

  #region Reflection
  /// <summary>Holder for reflection information generated from timing.proto</summary>
  public static class TimingReflection {

    #region Descriptor
    /// <summary>File descriptor for timing.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the descriptor that the static constructor built. The runtime runs that
      // constructor before the first read of this property, so callers never see the field unset.
      // If building the descriptor failed, every read throws a TypeInitializationException
      // instead.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned exactly once, inside the static constructor, and never written again. It therefore
    /// holds the same FileDescriptor instance for every reader in the process, and the message
    /// types listed below can share it for their reflection data.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once per application domain, before the first use of any static member. It decodes the
    /// embedded descriptor bytes and links them to the Session descriptor this file depends on. It
    /// then binds the decoded message and enum definitions to the CLR types named below. An
    /// exception here leaves the class permanently unusable: every later access rethrows a
    /// TypeInitializationException wrapping the original error.
    /// </summary>
    static TimingReflection() {
      // The literal pieces are joined into a single Base64 text before decoding, so the split
      // points between pieces carry no meaning. Convert.FromBase64String throws FormatException on
      // malformed input, so a stray or missing character in any piece breaks the whole static
      // constructor. The decoded bytes are the serialized file definition that FromGeneratedCode
      // parses next, so every piece must stay exactly as written.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cgx0aW1pbmcucHJvdG8SEGYxdmVsb2Npcy50aW1pbmcaDXNlc3Npb24ucHJv",
            "dG8ixQQKDFRpbWluZ1VwZGF0ZRIVCg1kcml2ZXJfbnVtYmVyGAEgASgFEhAK",
            "CHBvc2l0aW9uGAIgASgFEhUKDWdhcF90b19sZWFkZXIYAyABKAkSEAoIaW50",
            "ZXJ2YWwYBCABKAkSFQoNbGFzdF9sYXBfdGltZRgFIAEoCRIVCg1iZXN0X2xh",
            "cF90aW1lGAYgASgJEjUKDXR5cmVfY29tcG91bmQYByABKA4yHi5mMXZlbG9j",
            "aXMudGltaW5nLlR5cmVDb21wb3VuZBIVCg10eXJlX2FnZV9sYXBzGAggASgF",
            "EhMKC2N1cnJlbnRfbGFwGAkgASgFEhQKDHRpbWVzdGFtcF9tcxgKIAEoAxI3",
            "CgtyYWNlX3N0YXR1cxgLIAEoDjIiLmYxdmVsb2Npcy50aW1pbmcuRHJpdmVy",
            "UmFjZVN0YXR1cxIVCg1zZWN0b3JfMV90aW1lGAwgASgJEhUKDXNlY3Rvcl8y",
            "X3RpbWUYDSABKAkSFQoNc2VjdG9yXzNfdGltZRgOIAEoCRI+Cg9zZWN0b3Jf",
            "MV9zdGF0dXMYDyABKA4yJS5mMXZlbG9jaXMudGltaW5nLlRpbWluZ1NlZ21l",
            "bnRTdGF0dXMSPgoPc2VjdG9yXzJfc3RhdHVzGBAgASgOMiUuZjF2ZWxvY2lz",
            "LnRpbWluZy5UaW1pbmdTZWdtZW50U3RhdHVzEj4KD3NlY3Rvcl8zX3N0YXR1",
            "cxgRIAEoDjIlLmYxdmVsb2Npcy50aW1pbmcuVGltaW5nU2VnbWVudFN0YXR1",
            "cyKgAQoOUG9zaXRpb25VcGRhdGUSFQoNZHJpdmVyX251bWJlchgBIAEoBRIJ",
            "CgF4GAIgASgCEgkKAXkYAyABKAISFAoMdGltZXN0YW1wX21zGAQgASgDEjgK",
            "DHZlaGljbGVfdHlwZRgFIAEoDjIiLmYxdmVsb2Npcy50aW1pbmcuVHJhY2tW",
            "ZWhpY2xlVHlwZRIRCglpc19hY3RpdmUYBiABKAgipQIKDFBpdFN0b3BFdmVu",
            "dBIVCg1kcml2ZXJfbnVtYmVyGAEgASgFEhIKCmxhcF9udW1iZXIYAiABKAUS",
            "HQoVc3RvcF9kdXJhdGlvbl9zZWNvbmRzGAMgASgBEhQKDGlzX2Zhc3Rfc3Rv",
            "cBgEIAEoCBIUCgx0aW1lc3RhbXBfbXMYBSABKAMSMwoLdHlyZV9iZWZvcmUY",
            "BiABKA4yHi5mMXZlbG9jaXMudGltaW5nLlR5cmVDb21wb3VuZBIyCgp0eXJl",
            "X2FmdGVyGAcgASgOMh4uZjF2ZWxvY2lzLnRpbWluZy5UeXJlQ29tcG91bmQS",
            "EwoLc3RvcF9udW1iZXIYCCABKAUSIQoZcGl0X2xhbmVfZHVyYXRpb25fc2Vj",
            "b25kcxgJIAEoASK1AQoVRHJpdmVyVGVsZW1ldHJ5VXBkYXRlEhUKDWRyaXZl",
            "cl9udW1iZXIYASABKAUSEQoJc3BlZWRfa3BoGAIgASgBEgwKBGdlYXIYAyAB",
            "KAUSGAoQdGhyb3R0bGVfcGVyY2VudBgEIAEoARIVCg1icmFrZV9wZXJjZW50",
            "GAUgASgBEgsKA3JwbRgGIAEoBRIQCghkcnNfb3BlbhgHIAEoCBIUCgx0aW1l",
            "c3RhbXBfbXMYCCABKAMiZgoSUmFjZUNvbnRyb2xNZXNzYWdlEikKBGZsYWcY",
            "ASABKA4yGy5mMXZlbG9jaXMudGltaW5nLlRyYWNrRmxhZxIPCgdtZXNzYWdl",
            "GAIgASgJEhQKDHRpbWVzdGFtcF9tcxgDIAEoAyK+AgoTUmFjZUNvbnRyb2xG",
            "ZWVkSXRlbRIQCghldmVudF9pZBgBIAEoCRIzCgR0eXBlGAIgASgOMiUuZjF2",
            "ZWxvY2lzLnRpbWluZy5SYWNlQ29udHJvbEZlZWRUeXBlEjcKCHNldmVyaXR5",
            "GAMgASgOMiUuZjF2ZWxvY2lzLnRpbWluZy5SYWNlQ29udHJvbFNldmVyaXR5",
            "EhQKDHRpbWVzdGFtcF9tcxgEIAEoAxISCgpsYXBfbnVtYmVyGAUgASgFEhUK",
            "DWRyaXZlcl9udW1iZXIYBiABKAUSDQoFdGl0bGUYByABKAkSDwoHbWVzc2Fn",
            "ZRgIIAEoCRIUCgxzdGF0dXNfbGFiZWwYCSABKAkSFQoNcmFkaW9fY2xpcF9p",
            "ZBgKIAEoCRIZChFyYWRpb19kdXJhdGlvbl9tcxgLIAEoBSIjChBSYWRpb0Ns",
            "aXBSZXF1ZXN0Eg8KB2NsaXBfaWQYASABKAkiPQoRUmFkaW9DbGlwUmVzcG9u",
            "c2USEgoKYXVkaW9fZGF0YRgBIAEoDBIUCgxjb250ZW50X3R5cGUYAiABKAkq",
            "qgEKDFR5cmVDb21wb3VuZBIZChVUWVJFX0NPTVBPVU5EX1VOS05PV04QABIW",
            "ChJUWVJFX0NPTVBPVU5EX1NPRlQQARIYChRUWVJFX0NPTVBPVU5EX01FRElV",
            "TRACEhYKElRZUkVfQ09NUE9VTkRfSEFSRBADEh4KGlRZUkVfQ09NUE9VTkRf",
            "SU5URVJNRURJQVRFEAQSFQoRVFlSRV9DT01QT1VORF9XRVQQBSrHAQoQRHJp",
            "dmVyUmFjZVN0YXR1cxIeChpEUklWRVJfUkFDRV9TVEFUVVNfVU5LTk9XThAA",
            "Eh4KGkRSSVZFUl9SQUNFX1NUQVRVU19SVU5OSU5HEAESGgoWRFJJVkVSX1JB",
            "Q0VfU1RBVFVTX0RORhACEhoKFkRSSVZFUl9SQUNFX1NUQVRVU19ETlMQAxIa",
            "ChZEUklWRVJfUkFDRV9TVEFUVVNfRFNREAQSHwobRFJJVkVSX1JBQ0VfU1RB",
            "VFVTX0ZJTklTSEVEEAUqrAEKE1RpbWluZ1NlZ21lbnRTdGF0dXMSIQodVElN",
            "SU5HX1NFR01FTlRfU1RBVFVTX1JFR1VMQVIQABInCiNUSU1JTkdfU0VHTUVO",
            "VF9TVEFUVVNfUEVSU09OQUxfQkVTVBABEiYKIlRJTUlOR19TRUdNRU5UX1NU",
            "QVRVU19PVkVSQUxMX0JFU1QQAhIhCh1USU1JTkdfU0VHTUVOVF9TVEFUVVNf",
            "SU5WQUxJRBADKngKEFRyYWNrVmVoaWNsZVR5cGUSHQoZVFJBQ0tfVkVISUNM",
            "RV9UWVBFX0RSSVZFUhAAEiEKHVRSQUNLX1ZFSElDTEVfVFlQRV9TQUZFVFlf",
            "Q0FSEAESIgoeVFJBQ0tfVkVISUNMRV9UWVBFX01FRElDQUxfQ0FSEAIq/AEK",
            "CVRyYWNrRmxhZxIWChJUUkFDS19GTEFHX1VOS05PV04QABIUChBUUkFDS19G",
            "TEFHX0dSRUVOEAESFQoRVFJBQ0tfRkxBR19ZRUxMT1cQAhIcChhUUkFDS19G",
            "TEFHX0RPVUJMRV9ZRUxMT1cQAxISCg5UUkFDS19GTEFHX1JFRBAEEhgKFFRS",
            "QUNLX0ZMQUdfQ0hFUVVFUkVEEAUSGQoVVFJBQ0tfRkxBR19TQUZFVFlfQ0FS",
            "EAYSIQodVFJBQ0tfRkxBR19WSVJUVUFMX1NBRkVUWV9DQVIQBxIgChxUUkFD",
            "S19GTEFHX05PX0FDVElWRV9TRVNTSU9OEAgqpQEKE1JhY2VDb250cm9sRmVl",
            "ZFR5cGUSIgoeUkFDRV9DT05UUk9MX0ZFRURfVFlQRV9VTktOT1dOEAASIAoc",
            "UkFDRV9DT05UUk9MX0ZFRURfVFlQRV9SQURJTxABEiMKH1JBQ0VfQ09OVFJP",
            "TF9GRUVEX1RZUEVfSU5DSURFTlQQAhIjCh9SQUNFX0NPTlRST0xfRkVFRF9U",
            "WVBFX0RFQ0lTSU9OEAMqngEKE1JhY2VDb250cm9sU2V2ZXJpdHkSHgoaUkFD",
            "RV9DT05UUk9MX1NFVkVSSVRZX0lORk8QABIgChxSQUNFX0NPTlRST0xfU0VW",
            "RVJJVFlfTk9USUNFEAESIQodUkFDRV9DT05UUk9MX1NFVkVSSVRZX1dBUk5J",
            "TkcQAhIiCh5SQUNFX0NPTlRST0xfU0VWRVJJVFlfQ1JJVElDQUwQAzKaBQoN",
            "VGltaW5nU2VydmljZRJTCgxTdHJlYW1UaW1pbmcSIS5mMXZlbG9jaXMuc2Vz",
            "c2lvbi5TZXNzaW9uUmVxdWVzdBoeLmYxdmVsb2Npcy50aW1pbmcuVGltaW5n",
            "VXBkYXRlMAESWAoPU3RyZWFtUG9zaXRpb25zEiEuZjF2ZWxvY2lzLnNlc3Np",
            "b24uU2Vzc2lvblJlcXVlc3QaIC5mMXZlbG9jaXMudGltaW5nLlBvc2l0aW9u",
            "VXBkYXRlMAESVQoOU3RyZWFtUGl0U3RvcHMSIS5mMXZlbG9jaXMuc2Vzc2lv",
            "bi5TZXNzaW9uUmVxdWVzdBoeLmYxdmVsb2Npcy50aW1pbmcuUGl0U3RvcEV2",
            "ZW50MAESZQoVU3RyZWFtRHJpdmVyVGVsZW1ldHJ5EiEuZjF2ZWxvY2lzLnNl",
            "c3Npb24uU2Vzc2lvblJlcXVlc3QaJy5mMXZlbG9jaXMudGltaW5nLkRyaXZl",
            "clRlbGVtZXRyeVVwZGF0ZTABEl4KEVN0cmVhbVJhY2VDb250cm9sEiEuZjF2",
            "ZWxvY2lzLnNlc3Npb24uU2Vzc2lvblJlcXVlc3QaJC5mMXZlbG9jaXMudGlt",
            "aW5nLlJhY2VDb250cm9sTWVzc2FnZTABEmMKFVN0cmVhbVJhY2VDb250cm9s",
            "RmVlZBIhLmYxdmVsb2Npcy5zZXNzaW9uLlNlc3Npb25SZXF1ZXN0GiUuZjF2",
            "ZWxvY2lzLnRpbWluZy5SYWNlQ29udHJvbEZlZWRJdGVtMAESVwoMR2V0UmFk",
            "aW9DbGlwEiIuZjF2ZWxvY2lzLnRpbWluZy5SYWRpb0NsaXBSZXF1ZXN0GiMu",
            "ZjF2ZWxvY2lzLnRpbWluZy5SYWRpb0NsaXBSZXNwb25zZUIdqgIaRjFWZWxv",
            "Y2lzLkNvbnRyYWN0cy5UaW1pbmdiBnByb3RvMw=="));
      // FromGeneratedCode takes three inputs: the decoded bytes, the descriptors of the files
      // these definitions import, and a table tying definitions to CLR types. Reading
      // SessionReflection.Descriptor in the dependency array triggers that class's own static
      // constructor first, so Session types are resolved before Timing ones. The type table has
      // three parts. The first array lists seven enum types, and the null means no extensions. The
      // last array has eight entries, one per message type. Each entry gives the type, its parser
      // and its property names, and its four nulls mean no oneofs, nested enums, extensions or
      // nested messages. The property names must match the message's fields in the order the
      // descriptor lists them; for example, TimingUpdate has seventeen names, from DriverNumber
      // through Sector3Status.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { FenmeNex.Contracts.Session.SessionReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::FenmeNex.Contracts.Timing.TyreCompound), typeof(global::FenmeNex.Contracts.Timing.DriverRaceStatus), typeof(global::FenmeNex.Contracts.Timing.TimingSegmentStatus), typeof(global::FenmeNex.Contracts.Timing.TrackVehicleType), typeof(global::FenmeNex.Contracts.Timing.TrackFlag), typeof(global::FenmeNex.Contracts.Timing.RaceControlFeedType), typeof(global::FenmeNex.Contracts.Timing.RaceControlSeverity) }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.TimingUpdate), global::FenmeNex.Contracts.Timing.TimingUpdate.Parser, new[]{ "DriverNumber", "Position", "GapToLeader", "Interval", "LastLapTime", "BestLapTime", "TyreCompound", "TyreAgeLaps", "CurrentLap", "TimestampMs", "RaceStatus", "Sector1Time", "Sector2Time", "Sector3Time", "Sector1Status", "Sector2Status", "Sector3Status" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.PositionUpdate), global::FenmeNex.Contracts.Timing.PositionUpdate.Parser, new[]{ "DriverNumber", "X", "Y", "TimestampMs", "VehicleType", "IsActive" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.PitStopEvent), global::FenmeNex.Contracts.Timing.PitStopEvent.Parser, new[]{ "DriverNumber", "LapNumber", "StopDurationSeconds", "IsFastStop", "TimestampMs", "TyreBefore", "TyreAfter", "StopNumber", "PitLaneDurationSeconds" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.DriverTelemetryUpdate), global::FenmeNex.Contracts.Timing.DriverTelemetryUpdate.Parser, new[]{ "DriverNumber", "SpeedKph", "Gear", "ThrottlePercent", "BrakePercent", "Rpm", "DrsOpen", "TimestampMs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.RaceControlMessage), global::FenmeNex.Contracts.Timing.RaceControlMessage.Parser, new[]{ "Flag", "Message", "TimestampMs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.RaceControlFeedItem), global::FenmeNex.Contracts.Timing.RaceControlFeedItem.Parser, new[]{ "EventId", "Type", "Severity", "TimestampMs", "LapNumber", "DriverNumber", "Title", "Message", "StatusLabel", "RadioClipId", "RadioDurationMs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.RadioClipRequest), global::FenmeNex.Contracts.Timing.RadioClipRequest.Parser, new[]{ "ClipId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::FenmeNex.Contracts.Timing.RadioClipResponse), global::FenmeNex.Contracts.Timing.RadioClipResponse.Parser, new[]{ "AudioData", "ContentType" }, null, null, null, null)
          }));
    }
    #endregion

  }
  #endregion
}

#endregion Designer generated code
