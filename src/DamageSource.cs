/// <summary>
/// Tells whether damage came from a tap or a tower.
/// </summary>
public enum DamageSource { Tap, Tower }
