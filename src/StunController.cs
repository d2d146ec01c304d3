/*
 * Returns its pooled object to the given pool after a set number of seconds.
 */
using UnityEngine;

public class StunController : MonoBehaviour {
    public ObjectPool pool;

    public void Init(ObjectPool p, float hideAfter)
    {
        pool = p;

        Invoke("ReturnToPool", hideAfter);
    }

    public void ReturnToPool()
    {
        pool.ReturnObject(gameObject);
    }
}
