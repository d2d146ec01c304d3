/*
 * Shows a pooled damage number on the enemies sorting layer and plays its fade animation; critical
 * hits are enlarged and marked with "!". ReturnToPool hands the object back to the pool it was
 * given.
 */
using UnityEngine;
using TMPro;

public class DamageTextController: MonoBehaviour {

    public ObjectPool pool;

    private TextMeshPro text;

    private void Start()
    {
        // Order 200 sits above the orders of 0 or lower that Enemy.Init gives skin sprites, when
        // they share this layer.
        GetComponentInChildren<MeshRenderer>().sortingLayerName = "enemies";
        GetComponentInChildren<MeshRenderer>().sortingOrder = 200;
    }

    public void ReturnToPool()
    {
        pool.ReturnObject(gameObject);
    }

    void Update () {
		
	}

    public void Init(ObjectPool p, DamageInfo dInfo)
    {
        pool = p;
        if(text == null)
        {
            text = GetComponentInChildren<TextMeshPro>();
        }
        text.text = Utils.GetFormattedCost(dInfo.value);
        // Non-critical hits reset to unit scale so a reused critical text does not stay enlarged.
        transform.localScale = Vector3.one;
        if (dInfo.critical)
        {
            text.text += "!";
            transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        }
        GetComponent<Animator>().Play("damageTextFade", GetComponent<Animator>().GetLayerIndex("Base Layer"));
    }
}
