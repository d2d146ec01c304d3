/*
 * Keeps the pool a teleport effect came from so it can return itself; ReturnToPool and End both do
 * so.
 */
using UnityEngine;

public class TeleportController : MonoBehaviour
{
    public ObjectPool pool;

    public void Init(ObjectPool p, Enemy e)
    {
        this.pool = p;
    }

    public void ReturnToPool()
    {
        pool.ReturnObject(gameObject);
    }

    public void End()
    {
        pool.ReturnObject(gameObject);
    }
}
