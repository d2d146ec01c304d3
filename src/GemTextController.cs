/*
 * Shows a pooled "+amount" text in the enemies sorting layer. Init stores the pool, caches the
 * TextMeshPro on first use, writes the amount truncated to a whole number and restarts the
 * animation at its "test" state.
 */
using System.Numerics;
using UnityEngine;
using TMPro;

public class GemTextController : MonoBehaviour
{
	public ObjectPool pool;

	TextMeshPro text;

	// Start is called before the first frame update
	void Start()
    {
		GetComponentInChildren<MeshRenderer>().sortingLayerName = "enemies";
		GetComponentInChildren<MeshRenderer>().sortingOrder = 10;
    }

	public void ReturnToPool()
	{
		pool.ReturnObject(gameObject);
	}

	// Update is called once per frame
	void Update()
    {
        
    }

	public void Init(ObjectPool p, float val)
	{
		pool = p;
		if (text == null)
		{
			text = GetComponentInChildren<TextMeshPro>();
		}

		text.text = "+" + Utils.GetFormattedCost((long)val);
		GetComponent<Animator>().Play("test", GetComponent<Animator>().GetLayerIndex("Base Layer"));

	}
}
