using UnityEngine;

/// <summary>
/// A pooled shot that flies to its target, damages it on arrival and goes back to its pool, also
/// when the target is gone first.
/// </summary>
public class Projectile : MonoBehaviour
{
    public float speed = 10f;
    public ProjectileType type;

    ObjectPool pool;
    Enemy target;
    BigInteger damage;
    Vector2 cellPos;

    public void Init(Transform parent, ObjectPool p, Enemy t, BigInteger dmg, Vector3 pos, Vector2 cell)
    {
        transform.parent = parent;
        transform.position = pos;
        pool = p;
        target = t;
        damage = dmg;
        cellPos = cell;
    }

    void Update()
    {
        if (!target || !target.isActiveAndEnabled || target.currentHp <= 0)
        {
            pool.ReturnObject(gameObject);
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, target.transform.position, speed * Time.deltaTime);
        if (transform.position == target.transform.position)
        {
            target.TakeDamage(damage, false, DamageSource.Tower, cellPos, type);
            pool.ReturnObject(gameObject);
        }
    }
}
