/*
 * Shows a fraction as the blood bar's x scale: SetTargetPercentage eases toward a value over time
 * seconds and pumps the heart, while SetPercentage jumps to a value at once.
 */
using UnityEngine;
using TMPro;

public class UIHealthBarController : MonoBehaviour
{
    public GameObject blood;
    public GameObject heart;
    public TextMeshProUGUI label;

    public float time;

    private float targetP;
    private float current;
    private float timer;

    private Animator animator;
    // Start is called before the first frame update
    void Start()
    {
        targetP = 1;
        current = 1;
        timer = 0;

        animator = heart.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        if (timer < time)
        {
            timer += Time.deltaTime;
            // Feeding current back into Lerp makes most of the change happen early; Lerp clamps at
            // 1, so the last frame lands exactly on targetP.
            current = Mathf.Lerp(current, targetP, timer / time);

            blood.transform.localScale = new Vector3(current, 1, 1);
        }
    }

    public void SetPercentage(float p)
    {
        // Values below 0 are clamped; setting timer to time stops any easing.
        current = Mathf.Max(0, p);
        blood.transform.localScale = new Vector3(current, 1, 1);
        timer = time;
    }

    public void SetTargetPercentage(float p)
    {
        if (animator == null)
        {
            animator = heart.GetComponent<Animator>();
        }
        timer = 0;
        targetP = Mathf.Max(0, p);

        animator.enabled = true;
        animator.speed = 5;
        animator.Play("pump", animator.GetLayerIndex("Base Layer"), 0);
    }
}
