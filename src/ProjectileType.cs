/// <summary>
/// Two kinds of shot; Regular and Icy are aliases of Normal and Frost.
/// </summary>
public enum ProjectileType { Normal, Frost, Regular = Normal, Icy = Frost }
