// Stand-in for the host's TaldaTor.Shared.Interfaces id types: an id is a number (tree rows) or a text key (web records), compared by value.
using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces {
	/// <summary>Shared value of the id types: a number, or a text key when it is not a number.</summary>
	[Serializable] internal struct IdValue : IEquatable<IdValue> {
		public readonly int Number; public readonly string Text;
		public IdValue(int n, string s) { Number = n; Text = s; }
		public static IdValue Parse(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? new IdValue(n, null) : new IdValue(0, string.IsNullOrEmpty(s) ? null : s);
		public bool IsValid => Text != null || Number > 0;
		public bool Equals(IdValue o) => Number == o.Number && Text == o.Text;
		public override int GetHashCode() => Text?.GetHashCode() ?? Number;
		public override string ToString() => Text ?? Number.ToString(CultureInfo.InvariantCulture);
	}

	[Serializable] public struct PersonID : IEquatable<PersonID> {
		readonly IdValue _v; PersonID(IdValue v) { _v = v; }
		public static readonly PersonID None = default(PersonID);
		public bool IsValid => _v.IsValid;
		public static implicit operator PersonID(int n) => new PersonID(new IdValue(n, null));
		public static implicit operator PersonID(string s) => new PersonID(IdValue.Parse(s));
		public static implicit operator PersonID(long n) => new PersonID(new IdValue((int) n, null));
		public static implicit operator PersonID(Guid g) => new PersonID(IdValue.Parse(g.ToString()));
		public static explicit operator int(PersonID id) => id._v.Number;
		public static bool operator ==(PersonID a, PersonID b) => a._v.Equals(b._v);
		public static bool operator !=(PersonID a, PersonID b) => !a._v.Equals(b._v);
		public bool Equals(PersonID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is PersonID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct RelationshipID : IEquatable<RelationshipID> {
		readonly IdValue _v; RelationshipID(IdValue v) { _v = v; }
		public static readonly RelationshipID None = default(RelationshipID);
		public bool IsValid => _v.IsValid;
		public static implicit operator RelationshipID(int n) => new RelationshipID(new IdValue(n, null));
		public static implicit operator RelationshipID(string s) => new RelationshipID(IdValue.Parse(s));
		public static explicit operator int(RelationshipID id) => id._v.Number;
		public static bool operator ==(RelationshipID a, RelationshipID b) => a._v.Equals(b._v);
		public static bool operator !=(RelationshipID a, RelationshipID b) => !a._v.Equals(b._v);
		public bool Equals(RelationshipID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is RelationshipID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct FactID : IEquatable<FactID> {
		readonly IdValue _v; FactID(IdValue v) { _v = v; }
		public static readonly FactID None = default(FactID);
		public bool IsValid => _v.IsValid;
		public static implicit operator FactID(int n) => new FactID(new IdValue(n, null));
		public static implicit operator FactID(string s) => new FactID(IdValue.Parse(s));
		public static explicit operator int(FactID id) => id._v.Number;
		public static bool operator ==(FactID a, FactID b) => a._v.Equals(b._v);
		public static bool operator !=(FactID a, FactID b) => !a._v.Equals(b._v);
		public bool Equals(FactID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is FactID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct SourceID : IEquatable<SourceID> {
		readonly IdValue _v; SourceID(IdValue v) { _v = v; }
		public static readonly SourceID None = default(SourceID);
		public bool IsValid => _v.IsValid;
		public static implicit operator SourceID(int n) => new SourceID(new IdValue(n, null));
		public static implicit operator SourceID(string s) => new SourceID(IdValue.Parse(s));
		public static explicit operator int(SourceID id) => id._v.Number;
		public static bool operator ==(SourceID a, SourceID b) => a._v.Equals(b._v);
		public static bool operator !=(SourceID a, SourceID b) => !a._v.Equals(b._v);
		public bool Equals(SourceID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is SourceID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct MasterSourceID : IEquatable<MasterSourceID> {
		readonly IdValue _v; MasterSourceID(IdValue v) { _v = v; }
		public static readonly MasterSourceID None = default(MasterSourceID);
		public bool IsValid => _v.IsValid;
		public static implicit operator MasterSourceID(int n) => new MasterSourceID(new IdValue(n, null));
		public static implicit operator MasterSourceID(string s) => new MasterSourceID(IdValue.Parse(s));
		public static explicit operator int(MasterSourceID id) => id._v.Number;
		public static bool operator ==(MasterSourceID a, MasterSourceID b) => a._v.Equals(b._v);
		public static bool operator !=(MasterSourceID a, MasterSourceID b) => !a._v.Equals(b._v);
		public bool Equals(MasterSourceID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is MasterSourceID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct RepositoryID : IEquatable<RepositoryID> {
		readonly IdValue _v; RepositoryID(IdValue v) { _v = v; }
		public static readonly RepositoryID None = default(RepositoryID);
		public bool IsValid => _v.IsValid;
		public static implicit operator RepositoryID(int n) => new RepositoryID(new IdValue(n, null));
		public static implicit operator RepositoryID(string s) => new RepositoryID(IdValue.Parse(s));
		public static explicit operator int(RepositoryID id) => id._v.Number;
		public static bool operator ==(RepositoryID a, RepositoryID b) => a._v.Equals(b._v);
		public static bool operator !=(RepositoryID a, RepositoryID b) => !a._v.Equals(b._v);
		public bool Equals(RepositoryID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is RepositoryID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct MediaID : IEquatable<MediaID> {
		readonly IdValue _v; MediaID(IdValue v) { _v = v; }
		public static readonly MediaID None = default(MediaID);
		public bool IsValid => _v.IsValid;
		public static implicit operator MediaID(int n) => new MediaID(new IdValue(n, null));
		public static implicit operator MediaID(string s) => new MediaID(IdValue.Parse(s));
		public static explicit operator int(MediaID id) => id._v.Number;
		public static bool operator ==(MediaID a, MediaID b) => a._v.Equals(b._v);
		public static bool operator !=(MediaID a, MediaID b) => !a._v.Equals(b._v);
		public bool Equals(MediaID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is MediaID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct NoteID : IEquatable<NoteID> {
		readonly IdValue _v; NoteID(IdValue v) { _v = v; }
		public static readonly NoteID None = default(NoteID);
		public bool IsValid => _v.IsValid;
		public static implicit operator NoteID(int n) => new NoteID(new IdValue(n, null));
		public static implicit operator NoteID(string s) => new NoteID(IdValue.Parse(s));
		public static explicit operator int(NoteID id) => id._v.Number;
		public static bool operator ==(NoteID a, NoteID b) => a._v.Equals(b._v);
		public static bool operator !=(NoteID a, NoteID b) => !a._v.Equals(b._v);
		public bool Equals(NoteID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is NoteID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}

	[Serializable] public struct PlaceID : IEquatable<PlaceID> {
		readonly IdValue _v; PlaceID(IdValue v) { _v = v; }
		public static readonly PlaceID None = default(PlaceID);
		public bool IsValid => _v.IsValid;
		public static implicit operator PlaceID(int n) => new PlaceID(new IdValue(n, null));
		public static implicit operator PlaceID(string s) => new PlaceID(IdValue.Parse(s));
		public static explicit operator int(PlaceID id) => id._v.Number;
		public static bool operator ==(PlaceID a, PlaceID b) => a._v.Equals(b._v);
		public static bool operator !=(PlaceID a, PlaceID b) => !a._v.Equals(b._v);
		public bool Equals(PlaceID o) => _v.Equals(o._v);
		public override bool Equals(object o) => o is PlaceID x && Equals(x);
		public override int GetHashCode() => _v.GetHashCode();
		public override string ToString() => _v.ToString();
	}
}
