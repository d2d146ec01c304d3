/*
 * While glowing, sweeps the renderer's _ShineLocation value from 0 to 1 over glowDuration seconds
 * and repeats; SetGlowing turns this on or off and restarts it at 0.
 */
using UnityEngine;

public class TowerTileController : MonoBehaviour
{
    private bool glowing = false;
    private float glowTimer = 0;

    private const float glowDuration = 1;
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (glowing)
        {
            // Renderer.material gives this renderer its own material instance, so other tiles are
            // unaffected.
            GetComponent<Renderer>().material.SetFloat("_ShineLocation", glowTimer / glowDuration);
            glowTimer += Time.deltaTime;
            if (glowTimer > glowDuration)
            {
                glowTimer = 0;
            }
        }
    }

    public void SetGlowing(bool g)
    {
        glowing = g;
        glowTimer = 0f;
        GetComponent<Renderer>().material.SetFloat("_ShineLocation", 0);
    }
}
