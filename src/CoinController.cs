/*
 * Drives a pooled coin. StartMoving restarts its jump animation and schedules Move two seconds
 * later, and Move shows the floating money text and starts the flight. Update then slides the coin
 * toward target until it arrives, returns it to its pool and credits reward to the game manager.
 */
using UnityEngine;

public class CoinController: MonoBehaviour {

    public Vector3 target;
    public ObjectPool pool;

    bool moving = false;

    public BigInteger reward;
    GameManager gameManager;
    public Animator jumpAnim;

    private void Start()
    {
        gameManager = FindObjectOfType<GameManager>();
    }

    void Update () {
		if(moving)
        {
            // Each step is a fixed 1 unit per frame and is not scaled by frame time.
            transform.position = Vector3.MoveTowards(transform.position, target, 1f);
            if(Vector3.Distance(transform.position, target) < 0.1f)
            {
                // Arrival means being within 0.1 units; moving is cleared first so the reward is
                // credited only once.
                moving = false;
                pool.ReturnObject(gameObject);
                gameManager.CoinCollected(reward);
            }
        }
	}

    public void SpawnText(BigInteger val)
    {
        if (gameManager.moneyTextPrefab != null)
        {
            var textPool = PoolManager.GetPool(gameManager.moneyTextPrefab);
            var changeMoney = textPool.GetObject();
            var controller = changeMoney.GetComponent<GoldTextController>();
            controller.Init(textPool, val);
            changeMoney.transform.SetParent(gameManager.map.texts.transform, false);
            changeMoney.transform.localPosition = transform.position;
        }
    }

    public void StartMoving()
    {
        // Looked up here too because StartMoving can run before Start on an object just taken from
        // the pool.
        if(gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }
        jumpAnim.Play("conContainer", jumpAnim.GetLayerIndex("Base Layer"), 0);
        moving = false;
        // Matching z keeps the movement in the coin's own plane.
        target.z = transform.position.z;
        Invoke("Move", 2f);
    }

    public void Move()
    {
        if(gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }
        // Cancels the pending Move scheduled by StartMoving when Move is called directly.
        CancelInvoke();
        target.z = transform.position.z;
        moving = true;
        SpawnText(reward);
    }
}
