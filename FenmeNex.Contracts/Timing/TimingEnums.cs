/*
 * Declares the timing enums shared through Protocol Buffers: track flag states, the kind of
 * vehicle on track, and tyre compounds. Each OriginalName attribute keeps the proto name of a
 * value so Google.Protobuf reflection and JSON use it.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenmeNex.Contracts.Timing {

#region Enums

/// <summary>Track / session flag states.</summary>
public enum TrackFlag {
  /// <summary>
  /// Zero is the proto3 default, so a flag field that was never set reads as Unknown.
  /// </summary>
  [pbr::OriginalName("TRACK_FLAG_UNKNOWN")] Unknown = 0,
  [pbr::OriginalName("TRACK_FLAG_GREEN")] Green = 1,
  [pbr::OriginalName("TRACK_FLAG_YELLOW")] Yellow = 2,
  [pbr::OriginalName("TRACK_FLAG_DOUBLE_YELLOW")] DoubleYellow = 3,
  [pbr::OriginalName("TRACK_FLAG_RED")] Red = 4,
  [pbr::OriginalName("TRACK_FLAG_CHEQUERED")] Chequered = 5,
  [pbr::OriginalName("TRACK_FLAG_SAFETY_CAR")] SafetyCar = 6,
  [pbr::OriginalName("TRACK_FLAG_VIRTUAL_SAFETY_CAR")] VirtualSafetyCar = 7,
  [pbr::OriginalName("TRACK_FLAG_NO_ACTIVE_SESSION")] NoActiveSession = 8,
}

public enum TrackVehicleType {
  /// <summary>
  /// This enum has no unknown member, so an unset vehicle type reads as Driver.
  /// </summary>
  [pbr::OriginalName("TRACK_VEHICLE_TYPE_DRIVER")] Driver = 0,
  [pbr::OriginalName("TRACK_VEHICLE_TYPE_SAFETY_CAR")] SafetyCar = 1,
  [pbr::OriginalName("TRACK_VEHICLE_TYPE_MEDICAL_CAR")] MedicalCar = 2,
}

/// <summary>Tyre compound identifier.</summary>
public enum TyreCompound {
  /// <summary>
  /// An unset compound field reads as Unknown, since zero is the proto3 default.
  /// </summary>
  [pbr::OriginalName("TYRE_COMPOUND_UNKNOWN")] Unknown = 0,
  [pbr::OriginalName("TYRE_COMPOUND_SOFT")] Soft = 1,
  [pbr::OriginalName("TYRE_COMPOUND_MEDIUM")] Medium = 2,
  [pbr::OriginalName("TYRE_COMPOUND_HARD")] Hard = 3,
  [pbr::OriginalName("TYRE_COMPOUND_INTERMEDIATE")] Intermediate = 4,
  [pbr::OriginalName("TYRE_COMPOUND_WET")] Wet = 5,
}

#endregion

}

#endregion Designer generated code
