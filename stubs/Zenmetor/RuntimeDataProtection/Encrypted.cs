// Stand-in for the maker's protected value holder (Zenmetor.RuntimeDataProtection.Encrypted<T>):
// a plain reference-type holder with conversions both ways; XmlSerializer writes its Value. No encryption.
using System;
using System.Collections.Generic;

namespace Zenmetor.RuntimeDataProtection
{
	public class Encrypted<T> : IEquatable<Encrypted<T>>
	{
		public T Value { get; set; }

		public Encrypted() { }
		public Encrypted(T value) { Value = value; }

		public static implicit operator T(Encrypted<T> e) { return e == null ? default(T) : e.Value; }
		public static implicit operator Encrypted<T>(T value) { return new Encrypted<T>(value); }

		public bool Equals(Encrypted<T> other)
		{
			return !ReferenceEquals(other, null) && EqualityComparer<T>.Default.Equals(Value, other.Value);
		}

		public override bool Equals(object obj)
		{
			if (obj is T) return EqualityComparer<T>.Default.Equals(Value, (T)obj);
			return Equals(obj as Encrypted<T>);
		}

		public override int GetHashCode() { return Value == null ? 0 : Value.GetHashCode(); }
		public override string ToString() { return Value == null ? string.Empty : Value.ToString(); }

		public static bool operator ==(Encrypted<T> a, Encrypted<T> b)
		{
			if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
			return a.Equals(b);
		}

		public static bool operator !=(Encrypted<T> a, Encrypted<T> b) { return !(a == b); }
	}
}
