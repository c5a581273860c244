/*
 * Defines two protocol buffer messages for championship standings. ConstructorStanding holds one
 * team's row: position, id, name, points, wins, colour, logo and position change.
 * ChampionshipSnapshot holds a season number, repeated driver and constructor rows, an update time
 * in Unix milliseconds and a stale flag. Writing goes from WriteTo to InternalWriteTo, and reading
 * goes from MergeFrom(CodedInputStream) to InternalMergeFrom, both through the library's
 * raw-message helpers. Scalar fields at their default value (0, empty string, false) are skipped
 * on the wire, in size, in hashing and in merging, so CalculateSize and InternalWriteTo must stay
 * in step field by field.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenmeNex.Contracts.Championship {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class ConstructorStanding : pb::IMessage<ConstructorStanding>
  , pb::IBufferMessage
  {
    /// <summary>
    /// Shared by all parsing through Parser; the factory gives each parse a fresh, empty instance
    /// that InternalMergeFrom then fills.
    /// </summary>
    private static readonly pb::MessageParser<ConstructorStanding> _parser = new pb::MessageParser<ConstructorStanding>(() => new ConstructorStanding());
    /// <summary>
    /// Holds tag/value pairs read from the wire that match no case in InternalMergeFrom. It stays
    /// null until the first such field arrives. It is written back, counted, compared and hashed,
    /// so unknown data survives a read-then-write round trip.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ConstructorStanding> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 is this message's position in the file descriptor's message list, so it must
      // follow the order in which the schema declares its messages, or reflection would describe a
      // different message.
      get { return global::FenmeNex.Contracts.Championship.ChampionshipReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Explicit interface member so code holding only an IMessage still reaches the static
      // descriptor.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConstructorStanding() {
      // Hook for another part of this partial class; when no part implements it, the language
      // removes the call.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConstructorStanding(ConstructorStanding other) : this() {
      // Strings are immutable, so assigning them shares nothing that can change; the unknown-field
      // set is cloned so the copy and the source can be altered independently.
      position_ = other.position_;
      constructorId_ = other.constructorId_;
      name_ = other.name_;
      points_ = other.points_;
      wins_ = other.wins_;
      colorHex_ = other.colorHex_;
      logoUrl_ = other.logoUrl_;
      positionChange_ = other.positionChange_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConstructorStanding Clone() {
      // Goes through the copy constructor, so a clone carries any unknown fields as well as the
      // eight known ones.
      return new ConstructorStanding(this);
    }

    /// <summary>Field number for the "position" field.</summary>
    public const int PositionFieldNumber = 1;
    /// <summary>
    /// Zero means not set: a zero position is neither written to the wire nor merged over another
    /// value.
    /// </summary>
    private int position_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Position {
      get { return position_; }
      set {
        position_ = value;
      }
    }

    /// <summary>Field number for the "constructor_id" field.</summary>
    public const int ConstructorIdFieldNumber = 2;
    private string constructorId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ConstructorId {
      get { return constructorId_; }
      set {
        // Null is rejected with an exception here, which is why the Length checks elsewhere can
        // assume a non-null string; an unset string is the empty string.
        constructorId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 3;
    private string name_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "points" field.</summary>
    public const int PointsFieldNumber = 4;
    /// <summary>
    /// Stored as a double and sent as a fixed eight-byte value, so fractional totals such as 12.5
    /// keep their exact binary value across the wire.
    /// </summary>
    private double points_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double Points {
      get { return points_; }
      set {
        points_ = value;
      }
    }

    /// <summary>Field number for the "wins" field.</summary>
    public const int WinsFieldNumber = 5;
    private int wins_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Wins {
      get { return wins_; }
      set {
        wins_ = value;
      }
    }

    /// <summary>Field number for the "color_hex" field.</summary>
    public const int ColorHexFieldNumber = 6;
    private string colorHex_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ColorHex {
      get { return colorHex_; }
      set {
        colorHex_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "logo_url" field.</summary>
    public const int LogoUrlFieldNumber = 7;
    private string logoUrl_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LogoUrl {
      get { return logoUrl_; }
      set {
        logoUrl_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "position_change" field.</summary>
    public const int PositionChangeFieldNumber = 8;
    /// <summary>
    /// Signed change; negative values are allowed but, as int32 varints, each one costs ten bytes
    /// on the wire (see CalculateSize).
    /// </summary>
    private int positionChange_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PositionChange {
      get { return positionChange_; }
      set {
        positionChange_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ConstructorStanding);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ConstructorStanding other) {
      // A null argument, or a non-matching object turned into null by the as cast in the object
      // overload, compares unequal; the same instance is equal without any field checks.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Position != other.Position) return false;
      if (ConstructorId != other.ConstructorId) return false;
      if (Name != other.Name) return false;
      // Points are compared by bit pattern rather than with ==, so two NaN values with the same
      // bits count as equal and 0.0 and -0.0 count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Points, other.Points)) return false;
      if (Wins != other.Wins) return false;
      if (ColorHex != other.ColorHex) return false;
      if (LogoUrl != other.LogoUrl) return false;
      if (PositionChange != other.PositionChange) return false;
      // Unknown fields take part in equality, so two rows with identical known fields still differ
      // if one carried extra wire data.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-default field, so a row with every field at
      // default and no unknown data hashes to 1.
      int hash = 1;
      if (Position != 0) hash ^= Position.GetHashCode();
      if (ConstructorId.Length != 0) hash ^= ConstructorId.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (Points != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Points);
      if (Wins != 0) hash ^= Wins.GetHashCode();
      if (ColorHex.Length != 0) hash ^= ColorHex.GetHashCode();
      if (LogoUrl.Length != 0) hash ^= LogoUrl.GetHashCode();
      if (PositionChange != 0) hash ^= PositionChange.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON text for debugging; the DebuggerDisplay attribute on the class
      // shows the same text.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Passes through the library's buffer-based writer, which ends up calling InternalWriteTo
      // below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is the field number shifted left three bits, ORed with the wire type: 8 is field
      // 1 varint (1<<3|0), 18 is field 2 length-delimited (2<<3|2), 33 is field 4 fixed 64-bit
      // (4<<3|1), and 64 is field 8 varint. Fields are written in number order and only when not
      // default.
      if (Position != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(Position);
      }
      if (ConstructorId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(ConstructorId);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Name);
      }
      if (Points != 0D) {
        // Tag 33 declares a fixed 64-bit wire type, which matches the eight raw bytes WriteDouble
        // emits; the reader's case 33 relies on the same pairing.
        output.WriteRawTag(33);
        output.WriteDouble(Points);
      }
      if (Wins != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(Wins);
      }
      if (ColorHex.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(ColorHex);
      }
      if (LogoUrl.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(LogoUrl);
      }
      if (PositionChange != 0) {
        output.WriteRawTag(64);
        output.WriteInt32(PositionChange);
      }
      // Unknown fields are written last, after all known fields, as the bytes they were read from.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must equal the byte count InternalWriteTo produces. Each present field adds one tag byte,
      // since every field number here is below 16, plus its value size. Example: Position 3 and
      // PositionChange -2 give (1+1) + (1+10) = 13 bytes.
      int size = 0;
      if (Position != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Position);
      }
      if (ConstructorId.Length != 0) {
        // ComputeStringSize includes the length prefix: "abc" counts one length byte plus three
        // UTF-8 bytes, so with the tag this field adds 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ConstructorId);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (Points != 0D) {
        // One tag byte plus a fixed eight-byte double, whatever the value.
        size += 1 + 8;
      }
      if (Wins != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Wins);
      }
      if (ColorHex.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ColorHex);
      }
      if (LogoUrl.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LogoUrl);
      }
      if (PositionChange != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PositionChange);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ConstructorStanding other) {
      // A null source is ignored rather than rejected.
      if (other == null) {
        return;
      }
      // Only non-default source values overwrite, so merging can never reset a field to 0 or
      // empty; to clear a field, assign it directly.
      if (other.Position != 0) {
        Position = other.Position;
      }
      if (other.ConstructorId.Length != 0) {
        ConstructorId = other.ConstructorId;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.Points != 0D) {
        Points = other.Points;
      }
      if (other.Wins != 0) {
        Wins = other.Wins;
      }
      if (other.ColorHex.Length != 0) {
        ColorHex = other.ColorHex;
      }
      if (other.LogoUrl.Length != 0) {
        LogoUrl = other.LogoUrl;
      }
      if (other.PositionChange != 0) {
        PositionChange = other.PositionChange;
      }
      // The source's unknown fields are added to this message's set, which is created if it was
      // null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parses from the stream into this existing instance; fields already set are kept unless the
      // input overwrites them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // A tag of 0 marks the end of input for this message and ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits are the wire type; 4 is an end-group tag, which closes a group this
        // message was read inside, so reading stops there.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not matched below, including a known field number arriving with an
            // unexpected wire type, is kept in the unknown set rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // When a field appears more than once, the last value read wins, because each case
            // simply assigns.
            Position = input.ReadInt32();
            break;
          }
          case 18: {
            ConstructorId = input.ReadString();
            break;
          }
          case 26: {
            Name = input.ReadString();
            break;
          }
          case 33: {
            // Only tag 33 (fixed 64-bit) fills Points; a field 4 sent with any other wire type
            // lands in the unknown set and Points stays as it was.
            Points = input.ReadDouble();
            break;
          }
          case 40: {
            Wins = input.ReadInt32();
            break;
          }
          case 50: {
            ColorHex = input.ReadString();
            break;
          }
          case 58: {
            LogoUrl = input.ReadString();
            break;
          }
          case 64: {
            // Read as int32, so a ten-byte sign-extended varint decodes back to the negative
            // change.
            PositionChange = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class ChampionshipSnapshot : pb::IMessage<ChampionshipSnapshot>
  , pb::IBufferMessage
  {
    /// <summary>
    /// Same role as the ConstructorStanding parser: each parse gets a fresh, empty snapshot.
    /// </summary>
    private static readonly pb::MessageParser<ChampionshipSnapshot> _parser = new pb::MessageParser<ChampionshipSnapshot>(() => new ChampionshipSnapshot());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ChampionshipSnapshot> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 3 in the file descriptor's message list; it must follow the schema's message order.
      get { return global::FenmeNex.Contracts.Championship.ChampionshipReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChampionshipSnapshot() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChampionshipSnapshot(ChampionshipSnapshot other) : this() {
      season_ = other.season_;
      // The lists are cloned rather than shared, so adding or removing rows on the copy leaves the
      // source's lists unchanged.
      drivers_ = other.drivers_.Clone();
      constructors_ = other.constructors_.Clone();
      updatedAtUnixMs_ = other.updatedAtUnixMs_;
      isStale_ = other.isStale_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChampionshipSnapshot Clone() {
      return new ChampionshipSnapshot(this);
    }

    /// <summary>Field number for the "season" field.</summary>
    public const int SeasonFieldNumber = 1;
    /// <summary>
    /// Zero means no season was set, and the field is then not written.
    /// </summary>
    private int season_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Season {
      get { return season_; }
      set {
        season_ = value;
      }
    }

    /// <summary>Field number for the "drivers" field.</summary>
    public const int DriversFieldNumber = 2;
    /// <summary>
    /// Codec with tag 18 (field 2, length-delimited) used for every driver row on both write and
    /// read; each row is written as its own tagged, length-prefixed entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::FenmeNex.Contracts.Championship.DriverStanding> _repeated_drivers_codec
        = pb::FieldCodec.ForMessage(18, global::FenmeNex.Contracts.Championship.DriverStanding.Parser);
    /// <summary>
    /// Read-only with no setter: callers change the contents but cannot replace the list, so it is
    /// never null.
    /// </summary>
    private readonly pbc::RepeatedField<global::FenmeNex.Contracts.Championship.DriverStanding> drivers_ = new pbc::RepeatedField<global::FenmeNex.Contracts.Championship.DriverStanding>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::FenmeNex.Contracts.Championship.DriverStanding> Drivers {
      get { return drivers_; }
    }

    /// <summary>Field number for the "constructors" field.</summary>
    public const int ConstructorsFieldNumber = 3;
    /// <summary>
    /// Same as the driver codec but with tag 26 (field 3, length-delimited) and the
    /// ConstructorStanding parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::FenmeNex.Contracts.Championship.ConstructorStanding> _repeated_constructors_codec
        = pb::FieldCodec.ForMessage(26, global::FenmeNex.Contracts.Championship.ConstructorStanding.Parser);
    private readonly pbc::RepeatedField<global::FenmeNex.Contracts.Championship.ConstructorStanding> constructors_ = new pbc::RepeatedField<global::FenmeNex.Contracts.Championship.ConstructorStanding>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::FenmeNex.Contracts.Championship.ConstructorStanding> Constructors {
      get { return constructors_; }
    }

    /// <summary>Field number for the "updated_at_unix_ms" field.</summary>
    public const int UpdatedAtUnixMsFieldNumber = 4;
    /// <summary>
    /// Milliseconds since the Unix epoch as a signed 64-bit value; 0 counts as unset and is
    /// skipped.
    /// </summary>
    private long updatedAtUnixMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long UpdatedAtUnixMs {
      get { return updatedAtUnixMs_; }
      set {
        updatedAtUnixMs_ = value;
      }
    }

    /// <summary>Field number for the "is_stale" field.</summary>
    public const int IsStaleFieldNumber = 5;
    /// <summary>
    /// False is the default and is not sent, so only a true flag appears on the wire.
    /// </summary>
    private bool isStale_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsStale {
      get { return isStale_; }
      set {
        isStale_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ChampionshipSnapshot);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ChampionshipSnapshot other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Season != other.Season) return false;
      // List equality compares element by element in order, so the same rows in a different order
      // make two snapshots unequal.
      if(!drivers_.Equals(other.drivers_)) return false;
      if(!constructors_.Equals(other.constructors_)) return false;
      if (UpdatedAtUnixMs != other.UpdatedAtUnixMs) return false;
      if (IsStale != other.IsStale) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Season != 0) hash ^= Season.GetHashCode();
      // The lists are always hashed, even when empty, unlike the scalar fields, which are skipped
      // at default.
      hash ^= drivers_.GetHashCode();
      hash ^= constructors_.GetHashCode();
      if (UpdatedAtUnixMs != 0L) hash ^= UpdatedAtUnixMs.GetHashCode();
      if (IsStale != false) hash ^= IsStale.GetHashCode();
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
      if (Season != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(Season);
      }
      // Writes each driver row with tag 18 and its length, then each constructor row with tag 26;
      // an empty list writes nothing.
      drivers_.WriteTo(ref output, _repeated_drivers_codec);
      constructors_.WriteTo(ref output, _repeated_constructors_codec);
      if (UpdatedAtUnixMs != 0L) {
        // Tag 32 is field 4 varint (4<<3|0); tag 40 below is field 5 varint, and true is sent as
        // the single byte 1.
        output.WriteRawTag(32);
        output.WriteInt64(UpdatedAtUnixMs);
      }
      if (IsStale != false) {
        output.WriteRawTag(40);
        output.WriteBool(IsStale);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must match InternalWriteTo, and the list sizes come from the same codecs. Example: Season
      // 7 and IsStale true, with empty lists and no time, give (1+1) + (1+1) = 4 bytes.
      int size = 0;
      if (Season != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Season);
      }
      size += drivers_.CalculateSize(_repeated_drivers_codec);
      size += constructors_.CalculateSize(_repeated_constructors_codec);
      if (UpdatedAtUnixMs != 0L) {
        // The varint carries seven bits per byte: a value of 1,000,000 fits in 20 bits, so it
        // needs 3 bytes and this field adds 4.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(UpdatedAtUnixMs);
      }
      if (IsStale != false) {
        // One tag byte plus one byte for true.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ChampionshipSnapshot other) {
      if (other == null) {
        return;
      }
      if (other.Season != 0) {
        Season = other.Season;
      }
      // Lists are concatenated, not replaced: merging a snapshot with three drivers into one with
      // two leaves five rows, duplicates included.
      drivers_.Add(other.drivers_);
      constructors_.Add(other.constructors_);
      if (other.UpdatedAtUnixMs != 0L) {
        UpdatedAtUnixMs = other.UpdatedAtUnixMs;
      }
      // Only true overwrites, so merging can never turn a stale flag back to false.
      if (other.IsStale != false) {
        IsStale = other.IsStale;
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
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            Season = input.ReadInt32();
            break;
          }
          case 18: {
            // Each occurrence of tag 18 holds one driver row, which is parsed and appended, so
            // rows keep the order in which they arrived.
            drivers_.AddEntriesFrom(ref input, _repeated_drivers_codec);
            break;
          }
          case 26: {
            constructors_.AddEntriesFrom(ref input, _repeated_constructors_codec);
            break;
          }
          case 32: {
            // Read as a signed 64-bit varint, matching WriteInt64 on the write side.
            UpdatedAtUnixMs = input.ReadInt64();
            break;
          }
          case 40: {
            // Any nonzero varint reads as true.
            IsStale = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
