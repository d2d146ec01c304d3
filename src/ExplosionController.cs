using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A pooled explosion that raises OnExploded once its time is over.
/// </summary>
public class ExplosionController : MonoBehaviour
{
    public float time = 0.5f;
    public UnityEvent OnExploded;

    public void Reset()
    {
        Invoke("Explode", time);
    }

    void Explode()
    {
        OnExploded.Invoke();
    }
}
