/*
 * Defines two protocol buffer message types, AppVars and BundleManifest, which hold string fields,
 * string-to-string maps and lists of nested KVEntry or AssetEntry messages, and convert them to
 * and from the protobuf binary wire format. Reading starts at the static Parser or
 * MergeFrom(CodedInputStream) and reaches InternalMergeFrom, which loops over tags and routes each
 * one to a field or to the unknown-field set. Writing starts at WriteTo and reaches
 * InternalWriteTo, which emits only non-default fields. CalculateSize has to count exactly the
 * bytes InternalWriteTo writes, because nested messages are length-prefixed with that count. Both
 * classes get their descriptors from CratesReflection by position.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace DrabeTo.Crates {

/// <summary>
/// Message with five strings, two string-to-string maps and a KVEntry list. Strings start empty and
/// the collections are created once as readonly fields, so no getter returns null. Empty strings
/// and empty collections count as unset and are left off the wire.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
public sealed class AppVars : pb::IMessage<AppVars>, pb::IBufferMessage {
  /// <summary>
  /// Shared parser: each parse builds a fresh AppVars through the lambda and merges the input into
  /// it.
  /// </summary>
  private static readonly pb::MessageParser<AppVars> _parser = new pb::MessageParser<AppVars>(() => new AppVars());
  /// <summary>
  /// Holds fields whose tags this class doesn't recognise, so that reading and then writing keeps
  /// them. It stays null until the first such field arrives, which is why every use either checks
  /// for null or passes it to a helper that accepts null.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<AppVars> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 1 selects this message from the file descriptor's message list. It must match the
    // message's real position, or reflection and ToString's JSON output would describe the wrong
    // type.
    get { return global::DrabeTo.Crates.CratesReflection.Descriptor.MessageTypes[1]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>
  /// Inside each map entry the key uses tag 10 (field 1, length-delimited) and the value uses tag
  /// 18 (field 2). The third argument is the map field's own tag: 130 = 16 &lt;&lt; 3 | 2 for
  /// app_download_urls.
  /// </summary>
  private static readonly pbc::MapField<string, string>.Codec _map_appDownloadURLs_codec
      = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForString(18, ""), 130);
  /// <summary>
  /// Same entry layout for settings; its outer tag 162 is 20 &lt;&lt; 3 | 2.
  /// </summary>
  private static readonly pbc::MapField<string, string>.Codec _map_settings_codec
      = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForString(18, ""), 162);
  /// <summary>
  /// Tag 322 = 40 &lt;&lt; 3 | 2, so each KVEntry is written as its own length-delimited record
  /// under field 40.
  /// </summary>
  private static readonly pb::FieldCodec<KVEntry> _repeated_links_codec
      = pb::FieldCodec.ForMessage(322, KVEntry.Parser);

  private string hostDomain_ = "";
  private string appDesc_ = "";
  private string orgHomeURL_ = "";
  private string appHomeURL_ = "";
  private string crateSnapshotURL_ = "";
  /// <summary>
  /// These collections are changed in place through their getters. Only the copy constructor gives
  /// a new instance a different collection, a clone.
  /// </summary>
  private readonly pbc::MapField<string, string> appDownloadURLs_ = new pbc::MapField<string, string>();
  private readonly pbc::MapField<string, string> settings_ = new pbc::MapField<string, string>();
  private readonly pbc::RepeatedField<KVEntry> links_ = new pbc::RepeatedField<KVEntry>();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public AppVars() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public AppVars(AppVars other) : this() {
    hostDomain_ = other.hostDomain_;
    appDesc_ = other.appDesc_;
    orgHomeURL_ = other.orgHomeURL_;
    appHomeURL_ = other.appHomeURL_;
    crateSnapshotURL_ = other.crateSnapshotURL_;
    // Collections are cloned so the copy and the source can be changed independently. Strings are
    // assigned directly because they are immutable.
    appDownloadURLs_ = other.appDownloadURLs_.Clone();
    settings_ = other.settings_.Clone();
    links_ = other.links_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public AppVars Clone() {
    return new AppVars(this);
  }

  /// <summary>Field number for the "host_domain" field.</summary>
  public const int HostDomainFieldNumber = 2;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string HostDomain {
    get { return hostDomain_; }
    set {
      // Null is rejected with ArgumentNullException, so the field is never null. To clear it,
      // assign an empty string, which also drops it from the output.
      hostDomain_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "app_desc" field.</summary>
  public const int AppDescFieldNumber = 4;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string AppDesc {
    get { return appDesc_; }
    set {
      appDesc_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "org_home_url" field.</summary>
  public const int OrgHomeURLFieldNumber = 6;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string OrgHomeURL {
    get { return orgHomeURL_; }
    set {
      orgHomeURL_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "app_home_url" field.</summary>
  public const int AppHomeURLFieldNumber = 12;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string AppHomeURL {
    get { return appHomeURL_; }
    set {
      appHomeURL_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "crate_snapshot_url" field.</summary>
  public const int CrateSnapshotURLFieldNumber = 14;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string CrateSnapshotURL {
    get { return crateSnapshotURL_; }
    set {
      crateSnapshotURL_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "app_download_urls" field.</summary>
  public const int AppDownloadURLsFieldNumber = 16;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::MapField<string, string> AppDownloadURLs {
    // No setter: change the map in place. While reading, each tag-130 record adds one entry to it.
    get { return appDownloadURLs_; }
  }

  /// <summary>Field number for the "settings" field.</summary>
  public const int SettingsFieldNumber = 20;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::MapField<string, string> Settings {
    get { return settings_; }
  }

  /// <summary>Field number for the "links" field.</summary>
  public const int LinksFieldNumber = 40;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<KVEntry> Links {
    // Element order is kept on the wire. While reading, each tag-322 record appends one element.
    get { return links_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as AppVars);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(AppVars other) {
    // Null never equals this message. The same reference returns true before any field is
    // compared.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (HostDomain != other.HostDomain) return false;
    if (AppDesc != other.AppDesc) return false;
    if (OrgHomeURL != other.OrgHomeURL) return false;
    if (AppHomeURL != other.AppHomeURL) return false;
    if (CrateSnapshotURL != other.CrateSnapshotURL) return false;
    // Maps and lists are compared by content, not by reference.
    if (!AppDownloadURLs.Equals(other.AppDownloadURLs)) return false;
    if (!Settings.Equals(other.Settings)) return false;
    if(!links_.Equals(other.links_)) return false;
    // Unknown fields count as well, so two messages that differ only in unrecognised data are not
    // equal. The static object.Equals treats two nulls as equal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    // XOR of the hashes of set fields, starting from 1. Empty strings are skipped, matching how
    // they are treated as unset everywhere else.
    int hash = 1;
    if (HostDomain.Length != 0) hash ^= HostDomain.GetHashCode();
    if (AppDesc.Length != 0) hash ^= AppDesc.GetHashCode();
    if (OrgHomeURL.Length != 0) hash ^= OrgHomeURL.GetHashCode();
    if (AppHomeURL.Length != 0) hash ^= AppHomeURL.GetHashCode();
    if (CrateSnapshotURL.Length != 0) hash ^= CrateSnapshotURL.GetHashCode();
    hash ^= AppDownloadURLs.GetHashCode();
    hash ^= Settings.GetHashCode();
    hash ^= links_.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    // Produces JSON text for debugging, built from the descriptor above.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Goes through the stream's buffered writer into InternalWriteTo below.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Each tag is field number << 3 | 2 (length-delimited) and fits in one byte: 18 is field 2, 34
    // field 4, 50 field 6, 98 field 12 and 114 field 14. Empty strings are skipped, so a default
    // message writes nothing for them.
    if (HostDomain.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(HostDomain);
    }
    if (AppDesc.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(AppDesc);
    }
    if (OrgHomeURL.Length != 0) {
      output.WriteRawTag(50);
      output.WriteString(OrgHomeURL);
    }
    if (AppHomeURL.Length != 0) {
      output.WriteRawTag(98);
      output.WriteString(AppHomeURL);
    }
    if (CrateSnapshotURL.Length != 0) {
      output.WriteRawTag(114);
      output.WriteString(CrateSnapshotURL);
    }
    // Each collection writes one tagged record per entry or element and nothing when empty. The
    // write order does not have to match any read order, because the reader dispatches on tags.
    appDownloadURLs_.WriteTo(ref output, _map_appDownloadURLs_codec);
    settings_.WriteTo(ref output, _map_settings_codec);
    links_.WriteTo(ref output, _repeated_links_codec);
    // Unknown fields go last, so unrecognised data read earlier survives a read-write round trip.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    // Must mirror InternalWriteTo exactly. Each string costs one tag byte plus ComputeStringSize,
    // which counts the length prefix and the UTF-8 bytes. For example, HostDomain "ab" adds 1 + (1
    // + 2) = 4.
    int size = 0;
    if (HostDomain.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(HostDomain);
    }
    if (AppDesc.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(AppDesc);
    }
    if (OrgHomeURL.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(OrgHomeURL);
    }
    if (AppHomeURL.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(AppHomeURL);
    }
    if (CrateSnapshotURL.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(CrateSnapshotURL);
    }
    // Each collection's size includes the tag and the length prefix of every entry it will write.
    size += appDownloadURLs_.CalculateSize(_map_appDownloadURLs_codec);
    size += settings_.CalculateSize(_map_settings_codec);
    size += links_.CalculateSize(_repeated_links_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(AppVars other) {
    // A null source does nothing rather than throwing.
    if (other == null) {
      return;
    }
    // Only non-empty strings overwrite. Merging a source whose HostDomain is "" keeps this
    // message's value, so a merge can never clear a string.
    if (other.HostDomain.Length != 0) {
      HostDomain = other.HostDomain;
    }
    if (other.AppDesc.Length != 0) {
      AppDesc = other.AppDesc;
    }
    if (other.OrgHomeURL.Length != 0) {
      OrgHomeURL = other.OrgHomeURL;
    }
    if (other.AppHomeURL.Length != 0) {
      AppHomeURL = other.AppHomeURL;
    }
    if (other.CrateSnapshotURL.Length != 0) {
      CrateSnapshotURL = other.CrateSnapshotURL;
    }
    // Collections combine rather than replace: the source's map entries are added into these maps,
    // and its links are appended after the existing ones.
    appDownloadURLs_.Add(other.appDownloadURLs_);
    settings_.Add(other.settings_);
    links_.Add(other.links_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Reads until the input ends and merges into the current values without resetting them first.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    // Each case matches the exact tag that InternalWriteTo writes. A known field number arriving
    // with a different wire type falls through to default and is kept as unknown data.
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 18: {
          // A repeated occurrence of the same string field replaces the earlier value, so the last
          // one in the input wins.
          HostDomain = input.ReadString();
          break;
        }
        case 34: {
          AppDesc = input.ReadString();
          break;
        }
        case 50: {
          OrgHomeURL = input.ReadString();
          break;
        }
        case 98: {
          AppHomeURL = input.ReadString();
          break;
        }
        case 114: {
          CrateSnapshotURL = input.ReadString();
          break;
        }
        case 130: {
          // Each tag-130 record carries a single key/value entry, so a whole map arrives as many
          // separate records.
          appDownloadURLs_.AddEntriesFrom(ref input, _map_appDownloadURLs_codec);
          break;
        }
        case 162: {
          settings_.AddEntriesFrom(ref input, _map_settings_codec);
          break;
        }
        case 322: {
          // Appends one KVEntry per record, in input order.
          links_.AddEntriesFrom(ref input, _repeated_links_codec);
          break;
        }
      }
    }
  }
}

/// <summary>
/// Message holding a title, an ID string, a list of AssetEntry items and one boolean, LoadAllHint,
/// that defaults to false. It follows the same rules as AppVars: strings default to empty,
/// collections are readonly, and defaults are left off the wire.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
public sealed class BundleManifest : pb::IMessage<BundleManifest>, pb::IBufferMessage {
  private static readonly pb::MessageParser<BundleManifest> _parser = new pb::MessageParser<BundleManifest>(() => new BundleManifest());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<BundleManifest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 3 in the file descriptor's message list; it must match this message's real position
    // there.
    get { return global::DrabeTo.Crates.CratesReflection.Descriptor.MessageTypes[3]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>
  /// Tag 82 = 10 &lt;&lt; 3 | 2, so each AssetEntry is written as its own length-delimited record
  /// under field 10.
  /// </summary>
  private static readonly pb::FieldCodec<AssetEntry> _repeated_assets_codec
      = pb::FieldCodec.ForMessage(82, AssetEntry.Parser);

  private string bundleTitle_ = "";
  private string bundleNameID_ = "";
  private readonly pbc::RepeatedField<AssetEntry> assets_ = new pbc::RepeatedField<AssetEntry>();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public BundleManifest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public BundleManifest(BundleManifest other) : this() {
    bundleTitle_ = other.bundleTitle_;
    bundleNameID_ = other.bundleNameID_;
    // The asset list is cloned so the copy and the source can be changed independently.
    assets_ = other.assets_.Clone();
    loadAllHint_ = other.loadAllHint_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public BundleManifest Clone() {
    return new BundleManifest(this);
  }

  /// <summary>Field number for the "bundle_title" field.</summary>
  public const int BundleTitleFieldNumber = 2;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string BundleTitle {
    get { return bundleTitle_; }
    set {
      // Null is rejected with ArgumentNullException. An empty string is the unset value.
      bundleTitle_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "bundle_name_id" field.</summary>
  public const int BundleNameIDFieldNumber = 3;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string BundleNameID {
    get { return bundleNameID_; }
    set {
      bundleNameID_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "assets" field.</summary>
  public const int AssetsFieldNumber = 10;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public pbc::RepeatedField<AssetEntry> Assets {
    get { return assets_; }
  }

  /// <summary>Field number for the "load_all_hint" field.</summary>
  public const int LoadAllHintFieldNumber = 20;
  private bool loadAllHint_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool LoadAllHint {
    get { return loadAllHint_; }
    set {
      loadAllHint_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as BundleManifest);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(BundleManifest other) {
    // Null never equals this message, and the same reference returns true at once. Otherwise
    // strings, the asset list in order, the flag and the unknown fields must all match.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (BundleTitle != other.BundleTitle) return false;
    if (BundleNameID != other.BundleNameID) return false;
    if(!assets_.Equals(other.assets_)) return false;
    if (LoadAllHint != other.LoadAllHint) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    if (BundleTitle.Length != 0) hash ^= BundleTitle.GetHashCode();
    if (BundleNameID.Length != 0) hash ^= BundleNameID.GetHashCode();
    hash ^= assets_.GetHashCode();
    // false is skipped, just as it is omitted from the output.
    if (LoadAllHint != false) hash ^= LoadAllHint.GetHashCode();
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
    // 18 is field 2 and 26 is field 3, both length-delimited.
    if (BundleTitle.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(BundleTitle);
    }
    if (BundleNameID.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(BundleNameID);
    }
    assets_.WriteTo(ref output, _repeated_assets_codec);
    // Field 20 with the varint wire type gives tag 160, which takes two varint bytes: (160 & 0x7F)
    // | 0x80 = 160, then 160 >> 7 = 1. Only true is written.
    if (LoadAllHint != false) {
      output.WriteRawTag(160, 1);
      output.WriteBool(LoadAllHint);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (BundleTitle.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(BundleTitle);
    }
    if (BundleNameID.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(BundleNameID);
    }
    size += assets_.CalculateSize(_repeated_assets_codec);
    if (LoadAllHint != false) {
      // Two tag bytes (160, 1) plus one byte for the bool.
      size += 2 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(BundleManifest other) {
    if (other == null) {
      return;
    }
    // Only non-empty strings overwrite, so a merge cannot clear BundleTitle or BundleNameID.
    if (other.BundleTitle.Length != 0) {
      BundleTitle = other.BundleTitle;
    }
    if (other.BundleNameID.Length != 0) {
      BundleNameID = other.BundleNameID;
    }
    assets_.Add(other.assets_);
    // Only true carries over, so merging a source whose flag is false never resets true to false.
    if (other.LoadAllHint != false) {
      LoadAllHint = other.LoadAllHint;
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
    while ((tag = input.ReadTag()) != 0) {
    // Same loop as in AppVars: a zero tag ends the input and an end-group tag stops the read.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 18: {
          BundleTitle = input.ReadString();
          break;
        }
        case 26: {
          BundleNameID = input.ReadString();
          break;
        }
        case 82: {
          // Appends one AssetEntry per record, keeping input order.
          assets_.AddEntriesFrom(ref input, _repeated_assets_codec);
          break;
        }
        // ReadTag returns the decoded tag value, so the two bytes 160, 1 arrive here as 160.
        case 160: {
          // ReadBool reads a varint and treats any non-zero value as true.
          LoadAllHint = input.ReadBool();
          break;
        }
      }
    }
  }
}

}
