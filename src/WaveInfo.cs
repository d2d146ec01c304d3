/// <summary>
/// Per-enemy HP and reward that StartWave computes for a level.
/// </summary>
public struct WaveInfo
{
    public BigInteger enemyHP;
    public BigInteger enemyReward;
}
