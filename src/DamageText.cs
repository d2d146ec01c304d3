/*
 * Shows a pooled damage number, adds "!" for critical hits, and restarts its child tween
 * animations each time it is reused.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class DamageText : MonoBehaviour {
    public TextMeshPro dmg;
    public ObjectPool pool;

    public void Init(ObjectPool p, DamageInfo dInfo)
    {
        pool = p;
        dmg.text = Utils.GetFormattedCost(dInfo.value);
        // Scale is reset on each use so a reused object starts at normal size.
        transform.localScale = Vector3.one;
        if(dInfo.critical)
        {
            dmg.text += "!";
        }
        GetComponentInChildren<DOTweenAnimation>().DORestart();
        GetComponentInChildren<DOTweenPath>().DORestart();
    }

    public void ReturnToPool()
    {
        pool.ReturnObject(gameObject);
    }

    public void ResetColor()
    {
        
    }
}
