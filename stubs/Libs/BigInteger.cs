// Stand-in for the global BigInteger library type: a whole number of any size over System.Numerics.BigInteger.
using System.Globalization;
using N = System.Numerics.BigInteger;

public struct BigInteger
{
    readonly N v;

    BigInteger(N value) { v = value; }
    public BigInteger(long value) { v = value; }
    public BigInteger(string value) { v = N.Parse(value, CultureInfo.InvariantCulture); }

    public bool IsNegative { get { return v.Sign < 0; } }
    public bool IsZero { get { return v.IsZero; } }
    public static long ToInt64(BigInteger b) { return (long)b.v; }

    public static implicit operator BigInteger(long value) { return new BigInteger(value); }
    public static explicit operator long(BigInteger b) { return (long)b.v; }
    public static explicit operator int(BigInteger b) { return (int)b.v; }

    public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.v + b.v); }
    public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.v - b.v); }
    public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.v * b.v); }
    public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(a.v / b.v); }
    public static BigInteger operator %(BigInteger a, BigInteger b) { return new BigInteger(a.v % b.v); }
    public static BigInteger operator ++(BigInteger a) { return new BigInteger(a.v + 1); }
    public static bool operator ==(BigInteger a, BigInteger b) { return a.v == b.v; }
    public static bool operator !=(BigInteger a, BigInteger b) { return a.v != b.v; }
    public static bool operator <(BigInteger a, BigInteger b) { return a.v < b.v; }
    public static bool operator >(BigInteger a, BigInteger b) { return a.v > b.v; }
    public static bool operator <=(BigInteger a, BigInteger b) { return a.v <= b.v; }
    public static bool operator >=(BigInteger a, BigInteger b) { return a.v >= b.v; }

    public override bool Equals(object obj) { return obj is BigInteger b && b.v == v; }
    public override int GetHashCode() { return v.GetHashCode(); }
    public override string ToString() { return v.ToString(CultureInfo.InvariantCulture); }
}
