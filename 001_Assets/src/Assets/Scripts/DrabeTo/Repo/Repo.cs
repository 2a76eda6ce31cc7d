using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using grpc = global::Grpc.Core;

namespace DrabeTo.Repo
{
    //  SECTION: Reflection code

    public static class RepoReflection
    {
        #region Descriptor
        public static FileDescriptor Descriptor
        {
            get { return descriptor; }
        }

        private static FileDescriptor descriptor;

        static RepoReflection()
        {
            byte[] descriptorData = global::System.Convert.FromBase64String(
                string.Concat(
                    "Cg9yZXBvL3JlcG8ucHJvdG8SBHJlcG8iUQoFR2V0T3ASDwoHS2V5cGF0aBgC",
                    "IAEoCRIhCgVTY29wZRgDIAEoDjISLnJlcG8uS2V5cGF0aFNjb3BlEhQKDE1h",
                    "aW50YWluU3luYxgJIAEoCCJhCgRUeE9wEiQKCkNoU3RhdGVVUkkYAyABKAsy",
                    "EC5yZXBvLkNoU3RhdGVVUkkSFgoOQ2hhbm5lbEdlbmVzaXMYBCABKAgSGwoH",
                    "RW50cmllcxgGIAMoCzIKLnJlcG8uTm9kZSIyCg1FbmNsYXZlQWNjZXNzEg8K",
                    "B0tleXBhdGgYASABKAkSEAoIUGFzc2hhc2gYBSABKAwinwEKBUNoUmVxEhwK",
                    "BVJlcU9wGAEgASgOMg0ucmVwby5DaFJlcU9wEg0KBVJlcUlEGAIgASgFEg0K",
                    "BUNoVVJJGAMgASgJEiQKCkNoU3RhdGVVUkkYBCABKAsyEC5yZXBvLkNoU3Rh",
                    "dGVVUkkSGgoFR2V0T3AYCiABKAsyCy5yZXBvLkdldE9wEhgKBFR4T3AYCyAB",
                    "KAsyCi5yZXBvLlR4T3AiqQMKBE5vZGUSGAoCT3AYASABKA4yDC5yZXBvLk5v",
                    "ZGVPcBINCgVSZXFJRBgCIAEoBRIPCgdLZXlwYXRoGAUgASgJEg0KBVJldklE",
                    "GAogASgDEhMKC1BhcmVudFJldklEGAsgASgDEg4KBlR5cGVJRBgPIAEoCRIQ",
                    "CghHbHlwaFVSSRgUIAEoCRImCglTY2FsZU1vZGUYFSABKA4yEy5yZXBvLk5v",
                    "ZGVTY2FsZU1vZGUSDAoEVGV4dBgWIAEoCRIkCgpUZXh0Rm9ybWF0GBcgASgO",
                    "MhAucmVwby5UZXh0Rm9ybWF0EgsKA1N0chgYIAEoCRILCgNJbnQYGSABKAMS",
                    "EgoKQXR0YWNobWVudBgeIAEoDBIQCghBc3NldFVSSRgjIAEoCRIKCgJYMRgp",
                    "IAEoARIKCgJYMhgqIAEoARIKCgJYMxgrIAEoARIOCgZTY2FsZTEYMyABKAIS",
                    "DgoGU2NhbGUyGDQgASgCEg4KBlNjYWxlMxg1IAEoAhIPCgdSb3RhdGUxGDwg",
                    "ASgCEg8KB1JvdGF0ZTIYPSABKAISDwoHUm90YXRlMxg+IAEoAiIyCgZSZXFF",
                    "cnISGwoEQ29kZRgBIAEoDjINLnJlcG8uRXJyQ29kZRILCgNNc2cYAiABKAki",
                    "OQoCVHgSCwoDVElEGAEgASgMEgwKBEhhc2gYAiABKAwSGAoEVHhPcBgKIAEo",
                    "CzIKLnJlcG8uVHhPcCJSCgpDaFN0YXRlVVJJEhIKCkRvbWFpbk5hbWUYASAB",
                    "KAkSEAoIQ2hJRF9USUQYAiABKAwSDAoEQ2hJRBgDIAEoCRIQCghTdGF0ZVVS",
                    "SRgEIAEoCSJWCgVSYXdUeBILCgNUSUQYASABKAwSIgoJVHhuU3RhdHVzGAIg",
                    "ASgOMg8ucmVwby5UeG5TdGF0dXMSDgoGSGVhZGVyGAogASgMEgwKBEJvZHkY",
                    "CyABKAwqZQoFQ29uc3QSDQoJQ29uc3REZWZzEAASCQoFVElEU3oQHhIRCg1U",
                    "SURFbmNvZGVkTGVuEDASEgoOVElEVGltZXN0YW1wU3oQCBIbChZEZWZhdWx0",
                    "R3JwY1NlcnZpY2VQb3J0EMgoKjMKB0NoUmVxT3ASCAoEQXV0bxAAEg0KCUNh",
                    "bmNlbFJlcRABEg8KC0FjY2Vzc0dyYW50EAIqUAoMS2V5cGF0aFNjb3BlEgsK",
                    "B05vU2NvcGUQABISCg5FbnRyeUF0S2V5cGF0aBABEgsKB1NoYWxsb3cQAhIS",
                    "Cg5TaGFsbG93QW5kRGVlcBAEKloKC1Jlc29sdmVNb2RlEgcKA1JhdxAAEhEK",
                    "DVJlc29sdmVCeVRpbWUQARIXChNSZXNvbHZlQnlNZW1iZXJSYW5rEAISFgoS",
                    "UmVzb2x2ZUJ5R3JhbnRSYW5rEAMqgwEKBk5vZGVPcBIOCgpOb2RlVXBkYXRl",
                    "EAASDgoKTm9kZVJlbW92ZRACEhEKDU5vZGVSZW1vdmVBbGwQAxIPCgtSZXFD",
                    "b21wbGV0ZRAKEhAKDFJlcURpc2NhcmRlZBALEhEKDUNoU3luY1N1c3BlbmQQ",
                    "FBIQCgxDaFN5bmNSZXN1bWUQFSouCg1Ob2RlU2NhbGVNb2RlEg0KCUF1dG9T",
                    "Y2FsZRAAEg4KCkZpeGVkU2NhbGUQASouCgpUZXh0Rm9ybWF0Eg0KCVBsYWlu",
                    "VGV4dBAAEgcKA1JURhABEggKBEhUTUwQAir/AgoHRXJyQ29kZRIJCgVOb0Vy",
                    "chAAEg8KClVubmFtZWRFcnIQiCcSEAoLSW50ZXJuYWxFcnIQiScSFAoPVW5z",
                    "dXBwb3J0ZVJlcU9wEIonEhAKC1JlcUNhbmNlbGVkEIsnEhEKDFNodXR0aW5n",
                    "RG93bhCMJxIRCgxEaXNjb25uZWN0ZWQQjScSEgoNUmVxSUROb3RGb3VuZBCS",
                    "JxITCg5JbnZhbGlkS2V5cGF0aBCcJxIPCgpJbnZhbGlkVVJJEJ0nEhYKEUZh",
                    "aWxlZFRvT3BlbkNoVVJJEJ4nEhQKD05vdGhpbmdUb0NvbW1pdBCmJxIRCgxD",
                    "b21taXRGYWlsZWQQpycSEwoORG9tYWluTm90Rm91bmQQqCcSEwoOQ29ycnVw",
                    "dENoRW50cnkQsCcSFwoSVmlvbGF0ZXNBcHBlbmRPbmx5EOwnEhwKF0luc3Vm",
                    "ZmljaWVudFBlcm1pc3Npb25zEO0nEhwKF0NoUHJvdG9jb2xOb3RSZWNvZ25p",
                    "emVkENEoKhQKCVR4blN0YXR1cxIHCgNOZXcQADI9CghSZXBvR3JwYxIxChJS",
                    "ZXBvU2VydmljZVNlc3Npb24SCy5yZXBvLkNoUmVxGgoucmVwby5Ob2RlKAEw",
                    "AUIPqgIMUGxhblNESy5SZXBvYgZwcm90bzM="));
            descriptor = FileDescriptor.FromGeneratedCode(descriptorData,
                new FileDescriptor[] { },
                new GeneratedClrTypeInfo(new[] { typeof(global::DrabeTo.Repo.Const), typeof(global::DrabeTo.Repo.ChReqOp), typeof(global::DrabeTo.Repo.KeypathScope), typeof(global::DrabeTo.Repo.ResolveMode), typeof(global::DrabeTo.Repo.NodeOp), typeof(global::DrabeTo.Repo.NodeScaleMode), typeof(global::DrabeTo.Repo.TextFormat), typeof(global::DrabeTo.Repo.ErrCode), typeof(global::DrabeTo.Repo.TxnStatus), }, null, new GeneratedClrTypeInfo[] {
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.GetOp), global::DrabeTo.Repo.GetOp.Parser, new[]{ "Keypath", "Scope", "MaintainSync" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.TxOp), global::DrabeTo.Repo.TxOp.Parser, new[]{ "ChStateURI", "ChannelGenesis", "Entries" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.EnclaveAccess), global::DrabeTo.Repo.EnclaveAccess.Parser, new[]{ "Keypath", "Passhash" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.ChReq), global::DrabeTo.Repo.ChReq.Parser, new[]{ "ReqOp", "ReqID", "ChURI", "ChStateURI", "GetOp", "TxOp" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.Node), global::DrabeTo.Repo.Node.Parser, new[]{ "Op", "ReqID", "Keypath", "RevID", "ParentRevID", "TypeID", "GlyphURI", "ScaleMode", "Text", "TextFormat", "Str", "Int", "Attachment", "AssetURI", "X1", "X2", "X3", "Scale1", "Scale2", "Scale3", "Rotate1", "Rotate2", "Rotate3" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.ReqErr), global::DrabeTo.Repo.ReqErr.Parser, new[]{ "Code", "Msg" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.Tx), global::DrabeTo.Repo.Tx.Parser, new[]{ "TID", "Hash", "TxOp" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.ChStateURI), global::DrabeTo.Repo.ChStateURI.Parser, new[]{ "DomainName", "ChIDTID", "ChID", "StateURI" }, null, null, null, null),
            new GeneratedClrTypeInfo(typeof(global::DrabeTo.Repo.RawTx), global::DrabeTo.Repo.RawTx.Parser, new[]{ "TID", "TxnStatus", "Header", "Body" }, null, null, null, null),
            }));
        }
        #endregion

    }
    #region Messages

    /// <summary>
    /// Parameters to get some number of nodes (and subscribe for updates)
    /// </summary>
    public sealed class GetOp : IMessage<GetOp>, IMessage, IEquatable<GetOp>, IDeepCloneable<GetOp>, IBufferMessage {

        private UnknownFieldSet _unknownFields;

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public GetOp()
        {
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public GetOp(GetOp other) : this()
        {
            keypath_ = other.keypath_;
            scope_ = other.scope_;
            maintainSync_ = other.maintainSync_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public GetOp Clone()
        {
            return new GetOp(this);
        }

        /// <summary>Field number for the "Keypath" field.</summary>
        public const int KeypathFieldNumber = 2;
        private string keypath_ = "";
        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public string Keypath
        {
            get { return keypath_; }
            set {
                keypath_ = ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>Field number for the "Scope" field.</summary>
        public const int ScopeFieldNumber = 3;
        private global::DrabeTo.Repo.KeypathScope scope_ = global::DrabeTo.Repo.KeypathScope.NoScope;
        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public global::DrabeTo.Repo.KeypathScope Scope
        {
            get { return scope_; }
            set {
                scope_ = value;
            }
        }

        /// <summary>Field number for the "MaintainSync" field.</summary>
        public const int MaintainSyncFieldNumber = 9;
        private bool maintainSync_;
        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public bool MaintainSync
        {
            get { return maintainSync_; }
            set {
                maintainSync_ = value;
            }
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as GetOp);
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public bool Equals(GetOp other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (Keypath != other.Keypath) return false;
            if (Scope != other.Scope) return false;
            if (MaintainSync != other.MaintainSync) return false;
            return Object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (Keypath.Length != 0) hash ^= Keypath.GetHashCode();
            if (Scope != global::DrabeTo.Repo.KeypathScope.NoScope) hash ^= Scope.GetHashCode();
            if (MaintainSync != false) hash ^= MaintainSync.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Keypath.Length != 0) {
                output.WriteRawTag(18);
                output.WriteString(Keypath);
            }
            if (Scope != global::DrabeTo.Repo.KeypathScope.NoScope) {
                output.WriteRawTag(24);
                output.WriteEnum((int) Scope);
            }
            if (MaintainSync != false) {
                output.WriteRawTag(72);
                output.WriteBool(MaintainSync);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (Keypath.Length != 0) {
                size += 1 + CodedOutputStream.ComputeStringSize(Keypath);
            }
            if (Scope != global::DrabeTo.Repo.KeypathScope.NoScope) {
                size += 1 + CodedOutputStream.ComputeEnumSize((int) Scope);
            }
            if (MaintainSync != false) {
                size += 1 + 1;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(GetOp other)
        {
            if (other == null) {
                return;
            }
            if (other.Keypath.Length != 0) {
                Keypath = other.Keypath;
            }
            if (other.Scope != global::DrabeTo.Repo.KeypathScope.NoScope) {
                Scope = other.Scope;
            }
            if (other.MaintainSync != false) {
                MaintainSync = other.MaintainSync;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            switch(tag) {
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 18: {
                    Keypath = input.ReadString();
                    break;
                }
                case 24: {
                    Scope = (global::DrabeTo.Repo.KeypathScope) input.ReadEnum();
                    break;
                }
                case 72: {
                    MaintainSync = input.ReadBool();
                    break;
                }
            }
        }

        #region Static Members
        private static readonly MessageParser<GetOp> _parser = new MessageParser<GetOp>(() => new GetOp());
        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public static MessageParser<GetOp> Parser { get { return _parser; } }

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor  {
            get { return RepoReflection.Descriptor.MessageTypes[0]; }
        }
        #endregion

        [DebuggerNonUserCodeAttribute]
        [GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor {
            get { return Descriptor; }
        }
    }
    #endregion

}
