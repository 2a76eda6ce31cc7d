/*
 * Holds a transaction record as a Protocol Buffers message and converts it to and from the wire
 * format. The record has a byte-string id, a TxnStatus enum, and opaque header and body bytes.
 * Writing goes from WriteTo into InternalWriteTo, and parsing goes from
 * MergeFrom(CodedInputStream) into InternalMergeFrom, both through Google.Protobuf's buffer
 * contexts. CalculateSize must agree byte for byte with InternalWriteTo. Fields at their defaults
 * (empty bytes, status 0) are not written, counted, hashed or merged, and tags the parser does not
 * recognize are kept in _unknownFields so they survive a parse-and-write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace DrabeTo.Repo {
#region Messages
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", "3.21.6")]
public sealed class RawTx : pb::IMessage<RawTx>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared parser whose factory makes a fresh empty RawTx for each parse, so Parser.ParseFrom
  /// fills a new instance through InternalMergeFrom.
  /// </summary>
  private static readonly pb::MessageParser<RawTx> _parser = new pb::MessageParser<RawTx>(() => new RawTx());
  /// <summary>
  /// Stays null until a parse or merge meets an unrecognized tag; every method here that uses it
  /// checks for null first.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<RawTx> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Looks up the schema by position, as the message type at index 8 of RepoReflection's file
    // descriptor, so the order of messages there decides which schema this returns.
    get { return global::DrabeTo.Repo.RepoReflection.Descriptor.MessageTypes[8]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public RawTx() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public RawTx(RawTx other) : this() {
    // ByteString is immutable, so the copy can share the same instances; only the unknown-field
    // set is cloned.
    tID_ = other.tID_;
    txnStatus_ = other.txnStatus_;
    header_ = other.header_;
    body_ = other.body_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public RawTx Clone() {
    return new RawTx(this);
  }

  /// <summary>Field number for the "TID" field.</summary>
  public const int TIDFieldNumber = 1;
  private pb::ByteString tID_ = pb::ByteString.Empty;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pb::ByteString TID {
    get { return tID_; }
    set {
      // Null is rejected with an ArgumentNullException; assign ByteString.Empty to clear the field
      // instead.
      tID_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "txn_status" field.</summary>
  public const int TxnStatusFieldNumber = 2;
  /// <summary>
  /// A status of 0 is treated as unset and is never written to the wire.
  /// </summary>
  private global::DrabeTo.Repo.TxnStatus txnStatus_ = 0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::DrabeTo.Repo.TxnStatus TxnStatus {
    get { return txnStatus_; }
    set {
      // Any int can arrive here through a cast, including values with no name in TxnStatus, and
      // parsing produces such values too.
      txnStatus_ = value;
    }
  }

  /// <summary>Field number for the "header" field.</summary>
  public const int HeaderFieldNumber = 10;
  private pb::ByteString header_ = pb::ByteString.Empty;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pb::ByteString Header {
    get { return header_; }
    set {
      header_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "body" field.</summary>
  public const int BodyFieldNumber = 11;
  private pb::ByteString body_ = pb::ByteString.Empty;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pb::ByteString Body {
    get { return body_; }
    set {
      body_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as RawTx);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(RawTx other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // ByteString's == compares contents, so equal bytes held in separate buffers count as equal.
    if (TID != other.TID) return false;
    if (TxnStatus != other.TxnStatus) return false;
    if (Header != other.Header) return false;
    if (Body != other.Body) return false;
    // Unknown fields count as well, so a message parsed with an extra tag is not equal to one
    // parsed without it.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // Default-valued fields are skipped, just as they are on the wire, and XOR makes the result
    // independent of the order of the fields.
    if (TID.Length != 0) hash ^= TID.GetHashCode();
    if (TxnStatus != 0) hash ^= TxnStatus.GetHashCode();
    if (Header.Length != 0) hash ^= Header.GetHashCode();
    if (Body.Length != 0) hash ^= Body.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (TID.Length != 0) {
      // A tag byte is (field number << 3) | wire type: field 1, length-delimited, gives 1*8+2 =
      // 10; likewise 2*8+0 = 16 for the varint status, 10*8+2 = 82 for header and 11*8+2 = 90 for
      // body.
      output.WriteRawTag(10);
      output.WriteBytes(TID);
    }
    if (TxnStatus != 0) {
      output.WriteRawTag(16);
      output.WriteEnum((int) TxnStatus);
    }
    if (Header.Length != 0) {
      output.WriteRawTag(82);
      output.WriteBytes(Header);
    }
    if (Body.Length != 0) {
      output.WriteRawTag(90);
      output.WriteBytes(Body);
    }
    if (_unknownFields != null) {
      // Unknown fields are written last, after all known fields.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (TID.Length != 0) {
      // Every tag here is below 128 and fits in one varint byte, hence the 1 +; ComputeBytesSize
      // adds the length prefix, so a 3-byte TID costs 1 + 1 + 3 = 5 bytes.
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(TID);
    }
    if (TxnStatus != 0) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) TxnStatus);
    }
    if (Header.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(Header);
    }
    if (Body.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(Body);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(RawTx other) {
    // A null source is a no-op, not an error.
    if (other == null) {
      return;
    }
    // Only non-default values overwrite, so a merge can never clear a field back to empty or to
    // status 0.
    if (other.TID.Length != 0) {
      TID = other.TID;
    }
    if (other.TxnStatus != 0) {
      TxnStatus = other.TxnStatus;
    }
    if (other.Header.Length != 0) {
      Header = other.Header;
    }
    if (other.Body.Length != 0) {
      Body = other.Body;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Any other tag is stored here rather than dropped, including a known field number sent
          // with another wire type, for example tag 8 for field 1 as a varint.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // If a field occurs more than once, each occurrence replaces the earlier value, so the
          // last one in the input wins.
          TID = input.ReadBytes();
          break;
        }
        case 16: {
          TxnStatus = (global::DrabeTo.Repo.TxnStatus) input.ReadEnum();
          break;
        }
        case 82: {
          Header = input.ReadBytes();
          break;
        }
        case 90: {
          Body = input.ReadBytes();
          break;
        }
      }
    }
  }
}

#endregion
}
#endregion Designer generated code
