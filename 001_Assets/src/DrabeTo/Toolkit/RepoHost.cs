namespace DrabeTo.Repo
{
	using DrabeTo.Crates;
	using Google.Protobuf;
	using Google.Protobuf.Collections;
	using Google.Protobuf.Reflection;
}
