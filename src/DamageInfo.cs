/// <summary>
/// One hit: its amount, whether it was critical, and its source.
/// </summary>
public struct DamageInfo
{
    public BigInteger value;
    public bool critical;
    public DamageSource source;
}
