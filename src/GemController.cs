/*
 * Animates a collected gem. A shine offset cycles through 0–1 on the renderer every frame.
 * StartMoving plays the jump animation and waits two seconds; Move then lets Update fly the gem to
 * target, return it to its pool and credit one gem to the GameManager.
 */
using UnityEngine;
using DG.Tweening;

public class GemController : MonoBehaviour
{
	MaterialPropertyBlock propBlock;
	Renderer _renderer;
	public Vector3 target;
	public ObjectPool pool;
	bool moving;
	long reward;

	GameManager gameManager;
	public Animator jumpAnim;

	float percent;

	// Start is called before the first frame update
	void Start()
    {
		_renderer = GetComponentInChildren<Renderer>();
		propBlock = new MaterialPropertyBlock();
		_renderer.GetPropertyBlock(propBlock);
		propBlock.SetFloat("_ShineLocation", percent);
		_renderer.SetPropertyBlock(propBlock);
		gameManager = GameObject.FindObjectOfType<GameManager>();
	}

    // Update is called once per frame
    void Update()
    {
		percent += Time.deltaTime;

		if (percent > 1)
		{
			percent -= 1;
		}
		// A MaterialPropertyBlock changes the shader value for this renderer only, leaving the
		// shared material untouched.
		propBlock = new MaterialPropertyBlock();
		_renderer.GetPropertyBlock(propBlock);
		propBlock.SetFloat("_ShineLocation", percent);
		_renderer.SetPropertyBlock(propBlock);

		if (moving)
		{
			// Moves 0.5 units per frame rather than per second, so the flight speed follows the
			// frame rate.
			transform.position = Vector3.MoveTowards(transform.position, target, 0.5f);
			if (Vector3.Distance(transform.position, target) < 0.1f)
			{
				moving = false;
				pool.ReturnObject(gameObject);
				gameManager.GemCollected(1);
				// Add reward to player
			}
		}
    }

	public void SpawnText(float val)
	{
	}

	public void StartMoving()
	{
		jumpAnim.Play("conContainer", jumpAnim.GetLayerIndex("Base Layer"), 0f);
		moving = false;
		Invoke("Move", 2f);
	}

	public void Move()
	{
		target.z = transform.position.z;
		moving = true;
		reward = 1;
	}
}
