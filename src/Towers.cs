/// <summary>
/// Groups the tower enums: damage kind, target kind and targeting order.
/// </summary>
public class Towers
{
    public enum DamageType { None, Physical, Magical }
    public enum TargetType { Air, Ground, Both }
    public enum TargetingMode { FirstEnemy, LastEnemy, HighestHp, LowestHp }
}
