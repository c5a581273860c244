/*
 * Defines two protocol-buffer message classes. ExperienceProgress carries a user's level, XP
 * counters, rank, VIP flag, XP multiplier and two lists of easter-egg IDs. LeaderboardRequest
 * carries Offset, Limit and an AroundMe flag. Both classes work the same way: a static parser
 * builds an empty instance, InternalMergeFrom fills it tag by tag from the wire, and
 * InternalWriteTo writes back only fields that differ from their defaults, with CalculateSize
 * predicting the exact byte count of that output. Tags the parsers don't recognise are kept in
 * _unknownFields and written out again, so a round trip keeps data this class doesn't model.
 * Equality, hashing, merging, copying and both codecs each walk the same field list, so a new
 * field has to be added to every one of them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenmeNex.Contracts.Experience {

#region Messages
/// <summary>
/// Numbers and flags default to zero or false, strings to empty, and both lists start empty, so a
/// fresh instance encodes to zero bytes. That default state is also what InternalWriteTo,
/// CalculateSize, MergeFrom and GetHashCode treat as "not set".
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class ExperienceProgress : pb::IMessage<ExperienceProgress>
    , pb::IBufferMessage
{
  /// <summary>
  /// Every ParseFrom call through Parser starts from a new empty instance made by this factory,
  /// which InternalMergeFrom then fills, so parsed messages never share state.
  /// </summary>
  private static readonly pb::MessageParser<ExperienceProgress> _parser = new pb::MessageParser<ExperienceProgress>(() => new ExperienceProgress());
  /// <summary>
  /// Stays null until the first unrecognised tag is read. Every direct use checks for null, and the
  /// UnknownFieldSet helpers used in cloning, merging and equality are handed it as it stands.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<ExperienceProgress> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Looks the descriptor up by position in ExperienceReflection's message list, so this index
    // ties the class to that ordering; reordering the messages there would hand back another
    // type's descriptor.
    get { return global::FenmeNex.Contracts.Experience.ExperienceReflection.Descriptor.MessageTypes[3]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ExperienceProgress() {
  }

  /// <summary>
  /// Scalars and strings are copied by assignment, which is enough because strings are immutable.
  /// The two lists and the unknown fields are cloned, so adding to the copy's EasterEggs leaves the
  /// source's list unchanged.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ExperienceProgress(ExperienceProgress other) : this() {
    level_ = other.level_;
    totalXp_ = other.totalXp_;
    xpInLevel_ = other.xpInLevel_;
    xpForNextLevel_ = other.xpForNextLevel_;
    maximumLevel_ = other.maximumLevel_;
    earningEnabled_ = other.earningEnabled_;
    activityMessage_ = other.activityMessage_;
    rankKey_ = other.rankKey_;
    rankName_ = other.rankName_;
    isVip_ = other.isVip_;
    xpMultiplier_ = other.xpMultiplier_;
    pendingPredictionXp_ = other.pendingPredictionXp_;
    easterEggs_ = other.easterEggs_.Clone();
    pendingEasterEggs_ = other.pendingEasterEggs_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public ExperienceProgress Clone() {
    return new ExperienceProgress(this);
  }

  /// Field number for the "Level" field.
  public const int LevelFieldNumber = 1;
  private int level_;
  /// <summary>
  /// Current user level
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int Level {
    get { return level_; }
    set {
      level_ = value;
    }
  }

  /// Field number for the "TotalXp" field.
  public const int TotalXpFieldNumber = 2;
  private int totalXp_;
  /// <summary>
  /// Total XP accumulated
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int TotalXp {
    get { return totalXp_; }
    set {
      totalXp_ = value;
    }
  }

  /// Field number for the "XpInLevel" field.
  public const int XpInLevelFieldNumber = 3;
  private int xpInLevel_;
  /// <summary>
  /// XP within current level
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int XpInLevel {
    get { return xpInLevel_; }
    set {
      xpInLevel_ = value;
    }
  }

  /// Field number for the "XpForNextLevel" field.
  public const int XpForNextLevelFieldNumber = 4;
  private int xpForNextLevel_;
  /// <summary>
  /// XP needed for next level
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int XpForNextLevel {
    get { return xpForNextLevel_; }
    set {
      xpForNextLevel_ = value;
    }
  }

  /// Field number for the "MaximumLevel" field.
  public const int MaximumLevelFieldNumber = 5;
  private bool maximumLevel_;
  /// <summary>
  /// Maximum level reached
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool MaximumLevel {
    get { return maximumLevel_; }
    set {
      maximumLevel_ = value;
    }
  }

  /// Field number for the "EarningEnabled" field.
  public const int EarningEnabledFieldNumber = 6;
  private bool earningEnabled_;
  /// <summary>
  /// Whether XP earning is enabled
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool EarningEnabled {
    get { return earningEnabled_; }
    set {
      earningEnabled_ = value;
    }
  }

  /// Field number for the "ActivityMessage" field.
  public const int ActivityMessageFieldNumber = 7;
  /// <summary>
  /// An empty string is both the default and the "absent" value: it is never written, never
  /// overwrites on merge and never affects the hash, so a receiver can't tell an empty message
  /// apart from a missing one.
  /// </summary>
  private string activityMessage_ = "";
  /// <summary>
  /// Last activity message (e.g., "Simracing +5 Level+1")
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ActivityMessage {
    get { return activityMessage_; }
    set {
      // Rejecting null keeps every string field non-null, which lets the writer, sizer and hash
      // call Length without a null check.
      activityMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// Field number for the "RankKey" field.
  public const int RankKeyFieldNumber = 8;
  private string rankKey_ = "";
  /// <summary>
  /// Rank key (e.g., "pitlane-warrior", "sim-driver", "paddock-partner", "race-retiree")
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string RankKey {
    get { return rankKey_; }
    set {
      rankKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// Field number for the "RankName" field.
  public const int RankNameFieldNumber = 9;
  private string rankName_ = "";
  /// <summary>
  /// Human-readable rank name
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string RankName {
    get { return rankName_; }
    set {
      rankName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// Field number for the "IsVip" field.
  public const int IsVipFieldNumber = 10;
  private bool isVip_;
  /// <summary>
  /// VIP status active (paid + not expired)
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool IsVip {
    get { return isVip_; }
    set {
      isVip_ = value;
    }
  }

  /// Field number for the "XpMultiplier" field.
  public const int XpMultiplierFieldNumber = 11;
  /// <summary>
  /// Sent as a fixed 8-byte double when non-zero, so its encoded size doesn't depend on the value.
  /// </summary>
  private double xpMultiplier_;
  /// <summary>
  /// Effective XP multiplier applied to this event (e.g. 1.5 for VIP, 2.0 for Ultimate Sim).
  /// Zero means the server had no multiplier to report (legacy behaviour).
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public double XpMultiplier {
    get { return xpMultiplier_; }
    set {
      xpMultiplier_ = value;
    }
  }

  /// Field number for the "PendingPredictionXp" field.
  public const int PendingPredictionXpFieldNumber = 12;
  private int pendingPredictionXp_;
  /// <summary>
  /// Pre-race XP queued for prediction processing.
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int PendingPredictionXp {
    get { return pendingPredictionXp_; }
    set {
      pendingPredictionXp_ = value;
    }
  }

  /// Field number for the "EasterEggs" field.
  public const int EasterEggsFieldNumber = 13;
  /// <summary>
  /// 106 is the wire tag for field 13 with the length-delimited wire type (13 &lt;&lt; 3 | 2). Each
  /// list element is written with its own copy of this tag.
  /// </summary>
  private static readonly pb::FieldCodec<string> _repeated_easterEggs_codec
      = pb::FieldCodec.ForString(106);
  /// <summary>
  /// The property has no setter and the list object is created once, so callers change the contents
  /// through Add, Clear and similar calls rather than by replacing the list.
  /// </summary>
  private readonly pbc::RepeatedField<string> easterEggs_ = new pbc::RepeatedField<string>();
  /// <summary>
  /// Easter egg IDs earned this event (newly granted during this tick).
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<string> EasterEggs {
    get { return easterEggs_; }
  }

  /// Field number for the "PendingEasterEggs" field.
  public const int PendingEasterEggsFieldNumber = 14;
  /// <summary>
  /// 114 is the wire tag for field 14 with the length-delimited wire type (14 &lt;&lt; 3 | 2).
  /// </summary>
  private static readonly pb::FieldCodec<string> _repeated_pendingEasterEggs_codec
      = pb::FieldCodec.ForString(114);
  private readonly pbc::RepeatedField<string> pendingEasterEggs_ = new pbc::RepeatedField<string>();
  /// <summary>
  /// Pending easter egg IDs that have not been granted yet.
  ///</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<string> PendingEasterEggs {
    get { return pendingEasterEggs_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as ExperienceProgress);
  }

  /// <summary>
  /// Compares fields in declaration order and stops at the first difference. Lists must hold equal
  /// elements in the same order, and the unknown fields must also match, so two messages with the
  /// same known fields but different extra wire data are unequal.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(ExperienceProgress other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Level != other.Level) return false;
    if (TotalXp != other.TotalXp) return false;
    if (XpInLevel != other.XpInLevel) return false;
    if (XpForNextLevel != other.XpForNextLevel) return false;
    if (MaximumLevel != other.MaximumLevel) return false;
    if (EarningEnabled != other.EarningEnabled) return false;
    if (ActivityMessage != other.ActivityMessage) return false;
    if (RankKey != other.RankKey) return false;
    if (RankName != other.RankName) return false;
    if (IsVip != other.IsVip) return false;
    // Compares the raw bit patterns rather than using ==, so NaN equals NaN, while 0.0 and -0.0
    // are treated as different values.
    if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(XpMultiplier, other.XpMultiplier)) return false;
    if (PendingPredictionXp != other.PendingPredictionXp) return false;
    if(!easterEggs_.Equals(other.easterEggs_)) return false;
    if(!pendingEasterEggs_.Equals(other.pendingEasterEggs_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field, skipping the same defaults the
    // writer skips. For example, Level 2 with every other scalar at its default gives 1 ^ 2 = 3
    // before the list and unknown-field hashes are mixed in.
    int hash = 1;
    if (Level != 0) hash ^= Level.GetHashCode();
    if (TotalXp != 0) hash ^= TotalXp.GetHashCode();
    if (XpInLevel != 0) hash ^= XpInLevel.GetHashCode();
    if (XpForNextLevel != 0) hash ^= XpForNextLevel.GetHashCode();
    if (MaximumLevel != false) hash ^= MaximumLevel.GetHashCode();
    if (EarningEnabled != false) hash ^= EarningEnabled.GetHashCode();
    if (ActivityMessage.Length != 0) hash ^= ActivityMessage.GetHashCode();
    if (RankKey.Length != 0) hash ^= RankKey.GetHashCode();
    if (RankName.Length != 0) hash ^= RankName.GetHashCode();
    if (IsVip != false) hash ^= IsVip.GetHashCode();
    if (XpMultiplier != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(XpMultiplier);
    if (PendingPredictionXp != 0) hash ^= PendingPredictionXp.GetHashCode();
    hash ^= easterEggs_.GetHashCode();
    hash ^= pendingEasterEggs_.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // Renders the message as diagnostic JSON; the DebuggerDisplay attribute on the class shows
    // this string in the debugger.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Hands off to the buffer-based path, which calls InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields are written in ascending field-number order, and any field at its default is skipped.
    // Tag 8 is field 1 as a varint (1 << 3 | 0), so Level 3 is written as the two bytes 0x08 0x03.
    if (Level != 0) {
      output.WriteRawTag(8);
      output.WriteInt32(Level);
    }
    if (TotalXp != 0) {
      output.WriteRawTag(16);
      output.WriteInt32(TotalXp);
    }
    if (XpInLevel != 0) {
      output.WriteRawTag(24);
      output.WriteInt32(XpInLevel);
    }
    if (XpForNextLevel != 0) {
      output.WriteRawTag(32);
      output.WriteInt32(XpForNextLevel);
    }
    if (MaximumLevel != false) {
      output.WriteRawTag(40);
      output.WriteBool(MaximumLevel);
    }
    if (EarningEnabled != false) {
      output.WriteRawTag(48);
      output.WriteBool(EarningEnabled);
    }
    if (ActivityMessage.Length != 0) {
      output.WriteRawTag(58);
      output.WriteString(ActivityMessage);
    }
    if (RankKey.Length != 0) {
      output.WriteRawTag(66);
      output.WriteString(RankKey);
    }
    if (RankName.Length != 0) {
      output.WriteRawTag(74);
      output.WriteString(RankName);
    }
    if (IsVip != false) {
      output.WriteRawTag(80);
      output.WriteBool(IsVip);
    }
    if (XpMultiplier != 0D) {
      // 89 is field 11 with the 64-bit fixed wire type (11 << 3 | 1), followed by the 8 raw bytes
      // of the double.
      output.WriteRawTag(89);
      output.WriteDouble(XpMultiplier);
    }
    if (PendingPredictionXp != 0) {
      output.WriteRawTag(96);
      output.WriteInt32(PendingPredictionXp);
    }
    // An empty list writes nothing; otherwise each string is written as tag 106, its length and
    // its UTF-8 bytes.
    easterEggs_.WriteTo(ref output, _repeated_easterEggs_codec);
    pendingEasterEggs_.WriteTo(ref output, _repeated_pendingEasterEggs_codec);
    // Unrecognised fields read earlier are written last, after all known fields.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Must add up exactly what InternalWriteTo emits, field by field and under the same
    // conditions; a mismatch would corrupt any length prefix built from this value. Every tag
    // costs one byte here because field numbers up to 15 give tags below 128.
    int size = 0;
    if (Level != 0) {
      // The varint size grows with the value: Level 300 needs two varint bytes, so this adds 3 in
      // all. A negative int32 is sign-extended and always takes 10 bytes.
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Level);
    }
    if (TotalXp != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(TotalXp);
    }
    if (XpInLevel != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(XpInLevel);
    }
    if (XpForNextLevel != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(XpForNextLevel);
    }
    if (MaximumLevel != false) {
      size += 1 + 1;
    }
    if (EarningEnabled != false) {
      size += 1 + 1;
    }
    if (ActivityMessage.Length != 0) {
      // ComputeStringSize counts the length prefix plus the UTF-8 bytes, so "ab" gives 1 + 2 = 3,
      // and the tag makes it 4.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ActivityMessage);
    }
    if (RankKey.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RankKey);
    }
    if (RankName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RankName);
    }
    if (IsVip != false) {
      size += 1 + 1;
    }
    if (XpMultiplier != 0D) {
      // One tag byte plus the fixed 8-byte double.
      size += 1 + 8;
    }
    if (PendingPredictionXp != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(PendingPredictionXp);
    }
    // Adds tag, length prefix and UTF-8 bytes for every element; an empty list adds 0.
    size += easterEggs_.CalculateSize(_repeated_easterEggs_codec);
    size += pendingEasterEggs_.CalculateSize(_repeated_pendingEasterEggs_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(ExperienceProgress other) {
    if (other == null) {
      return;
    }
    if (other.Level != 0) {
      Level = other.Level;
    }
    if (other.TotalXp != 0) {
      TotalXp = other.TotalXp;
    }
    if (other.XpInLevel != 0) {
      XpInLevel = other.XpInLevel;
    }
    if (other.XpForNextLevel != 0) {
      XpForNextLevel = other.XpForNextLevel;
    }
    if (other.MaximumLevel != false) {
      MaximumLevel = other.MaximumLevel;
    }
    if (other.EarningEnabled != false) {
      EarningEnabled = other.EarningEnabled;
    }
    if (other.ActivityMessage.Length != 0) {
      ActivityMessage = other.ActivityMessage;
    }
    if (other.RankKey.Length != 0) {
      RankKey = other.RankKey;
    }
    if (other.RankName.Length != 0) {
      RankName = other.RankName;
    }
    if (other.IsVip != false) {
      IsVip = other.IsVip;
    }
    if (other.XpMultiplier != 0D) {
      XpMultiplier = other.XpMultiplier;
    }
    if (other.PendingPredictionXp != 0) {
      PendingPredictionXp = other.PendingPredictionXp;
    }
    easterEggs_.Add(other.easterEggs_);
    pendingEasterEggs_.Add(other.pendingEasterEggs_);
    // Combines both sets of unrecognised fields, so extra wire data from both messages is written
    // out later.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Reads into the existing instance rather than replacing it, so calling this on a populated
    // message merges by the same rules as the parse loop below.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
    // loop.
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group. Returning here gives control back to the caller that
      // is reading the enclosing group instead of consuming its data.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // This branch also takes a known field number sent with an unexpected wire type. For
            // example, field 1 encoded as a 32-bit fixed value arrives as tag 13 and is kept in
            // _unknownFields rather than in Level.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // When a scalar tag appears more than once, each read overwrites the last, so the
            // final value on the wire wins.
            Level = input.ReadInt32();
            break;
          }
          case 16: {
            TotalXp = input.ReadInt32();
            break;
          }
          case 24: {
            XpInLevel = input.ReadInt32();
            break;
          }
          case 32: {
            XpForNextLevel = input.ReadInt32();
            break;
          }
          case 40: {
            MaximumLevel = input.ReadBool();
            break;
          }
          case 48: {
            EarningEnabled = input.ReadBool();
            break;
          }
          case 58: {
            ActivityMessage = input.ReadString();
            break;
          }
          case 66: {
            RankKey = input.ReadString();
            break;
          }
          case 74: {
            RankName = input.ReadString();
            break;
          }
          case 80: {
            IsVip = input.ReadBool();
            break;
          }
          case 89: {
            XpMultiplier = input.ReadDouble();
            break;
          }
          case 96: {
            PendingPredictionXp = input.ReadInt32();
            break;
          }
          case 106: {
            // Appends one element per occurrence of tag 106. Elements are collected in wire order
            // even when other fields sit between them.
            easterEggs_.AddEntriesFrom(ref input, _repeated_easterEggs_codec);
            break;
          }
          case 114: {
            pendingEasterEggs_.AddEntriesFrom(ref input, _repeated_pendingEasterEggs_codec);
            break;
          }
      }
    }
  }

}

/// <summary>
/// Request parameters for listing the leaderboard.
///</summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class LeaderboardRequest : pb::IMessage<LeaderboardRequest>
    , pb::IBufferMessage
{
  /// <summary>
  /// Each parse starts from a fresh instance built by this factory.
  /// </summary>
  private static readonly pb::MessageParser<LeaderboardRequest> _parser = new pb::MessageParser<LeaderboardRequest>(() => new LeaderboardRequest());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<LeaderboardRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Position 4 in ExperienceReflection's message list; this index depends on that ordering.
    get { return global::FenmeNex.Contracts.Experience.ExperienceReflection.Descriptor.MessageTypes[4]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LeaderboardRequest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LeaderboardRequest(LeaderboardRequest other) : this() {
    offset_ = other.offset_;
    limit_ = other.limit_;
    aroundMe_ = other.aroundMe_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LeaderboardRequest Clone() {
    return new LeaderboardRequest(this);
  }

  /// Field number for the "Offset" field.
  public const int OffsetFieldNumber = 1;
  /// <summary>
  /// Zero is the default and is never sent. The type allows negative values, and those encode as
  /// 10-byte varints.
  /// </summary>
  private int offset_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int Offset {
    get { return offset_; }
    set {
      offset_ = value;
    }
  }

  /// Field number for the "Limit" field.
  public const int LimitFieldNumber = 2;
  private int limit_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int Limit {
    get { return limit_; }
    set {
      limit_ = value;
    }
  }

  /// Field number for the "AroundMe" field.
  public const int AroundMeFieldNumber = 3;
  private bool aroundMe_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool AroundMe {
    get { return aroundMe_; }
    set {
      aroundMe_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as LeaderboardRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(LeaderboardRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Offset != other.Offset) return false;
    if (Limit != other.Limit) return false;
    if (AroundMe != other.AroundMe) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // XORs each non-default field into a seed of 1. For example, Offset 10 and Limit 20 give 1 ^
    // 10 = 11, then 11 ^ 20 = 31.
    int hash = 1;
    if (Offset != 0) hash ^= Offset.GetHashCode();
    if (Limit != 0) hash ^= Limit.GetHashCode();
    if (AroundMe != false) hash ^= AroundMe.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Tags 8, 16 and 24 are fields 1, 2 and 3 as varints (n << 3 | 0), and a field at its default
    // is left out.
    if (Offset != 0) {
      output.WriteRawTag(8);
      output.WriteInt32(Offset);
    }
    if (Limit != 0) {
      output.WriteRawTag(16);
      output.WriteInt32(Limit);
    }
    if (AroundMe != false) {
      output.WriteRawTag(24);
      output.WriteBool(AroundMe);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Mirrors InternalWriteTo exactly. For example, Offset 0, Limit 25 and AroundMe true give 0 +
    // (1 + 1) + (1 + 1) = 4 bytes.
    int size = 0;
    if (Offset != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Offset);
    }
    if (Limit != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Limit);
    }
    if (AroundMe != false) {
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(LeaderboardRequest other) {
    if (other == null) {
      return;
    }
    if (other.Offset != 0) {
      Offset = other.Offset;
    }
    if (other.Limit != 0) {
      Limit = other.Limit;
    }
    if (other.AroundMe != false) {
      AroundMe = other.AroundMe;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 ends a group; returning leaves the enclosing group's data for the caller to
      // read.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unrecognised tags, and these field numbers sent with any other wire type, are kept
            // here and written back out by InternalWriteTo.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            Offset = input.ReadInt32();
            break;
          }
          case 16: {
            Limit = input.ReadInt32();
            break;
          }
          case 24: {
            AroundMe = input.ReadBool();
            break;
          }
      }
    }
  }

}

#endregion Messages

}

#endregion Designer generated code
