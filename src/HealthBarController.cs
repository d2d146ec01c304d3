using UnityEngine;
using css.ColorLab;
public class HealthBarController : MonoBehaviour
{
	public GameObject blood;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

	public void SetPercentage(float p)
	{
		// Negative values clamp to 0. The bar's x scale equals p directly.
		p = Mathf.Max(0, p);
		Vector3 newScale = blood.transform.localScale;
		newScale.x = p;
		blood.transform.localScale = newScale;
		Color newColor;

		// At 20% or below the colour stays at the red end (t = 0). Above that it blends from red
		// to green in Lab space by p.
		if (p <= 0.2f)
		{
			newColor = ColorLab.Lerp(Color.red, Color.green, 0, ColorLab.LerpMode.Lab);
		}
		else
		{
			newColor = ColorLab.Lerp(Color.red, Color.green, p, ColorLab.LerpMode.Lab);
		}

		blood.GetComponent<SpriteRenderer>().color = newColor;
	}
}
