/*
 * Fills the store with staff: after locating the "Employees" parent, the "wareStore" tagged
 * transform and every "checkout" tagged counter, it spawns one checkout member per counter plus
 * one cleaner, one replenishment member and one cargo checker. The employee prefab array is read
 * by index, 0 for checkout and 1–3 for the other roles, and each clone gets its role AI component
 * added at runtime. WorkerSpawnOff destroys all children of the Employees parent, and
 * WorkerSpawnOn spawns the set again one frame later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WorkerSpawn : MonoBehaviour
{
	private GameObject storeManager;
	private Transform employeeManager;
    private GameObject[] checkoutCounter;
    private GameObject[] checkoutMember;
	private GameObject cleaner;
	private GameObject replenishmentMember;
	private GameObject cargoChecker;
	private Transform wareStore;
	/// <summary>
	/// Must hold at least four prefabs, because indices 0 to 3 are read directly.
	/// </summary>
	public GameObject[] employee;

	public bool cleanerRespawn;
	public bool replenishmentMemberRespawn;
	public bool cargoCheckerRespawn;

	// Use this for initialization
	void Start()
	{
		cleanerRespawn = false;
		replenishmentMemberRespawn = false;
		cargoCheckerRespawn = false;

		// Anchors are resolved once in Start; spawning again through WorkerSpawnOn reuses them.
		employeeManager = GameObject.Find("Employees").GetComponent<Transform>();
		wareStore = GameObject.FindGameObjectWithTag("wareStore").GetComponent<Transform>();

		storeManager = GameObject.Find("StoreManager");

        checkoutCounter = GameObject.FindGameObjectsWithTag("checkout");

        WorkerSpawnInit();
	}

	private void WorkerSpawnInit()
	{
		// Checkout Member
		checkoutMember = new GameObject[checkoutCounter.Length];
		for (int x = 0; x < checkoutCounter.Length; x++) { 
			// Index 0 of GetComponentsInChildren is the counter itself, so index 1 is its first
			// descendant, where the member is placed.
			checkoutMember [x] = Instantiate (employee [0], checkoutCounter [x].GetComponentsInChildren<Transform> () [1].position, Quaternion.identity, employeeManager);
			checkoutMember [x].AddComponent<CheckoutMemberAI> ();
            // 調整角度
            float directionX = checkoutCounter[x].GetComponentsInChildren<Transform>() [2].position.x - checkoutMember[x].GetComponent<Transform>().position.x;
			float directionZ = checkoutCounter[x].GetComponentsInChildren<Transform>() [2].position.z - checkoutMember[x].GetComponent<Transform>().position.z;
			float rotateAmount = Mathf.Atan2 (directionX, directionZ);
			checkoutMember[x].GetComponent<Transform> ().rotation = Quaternion.Euler (0, rotateAmount / Mathf.PI * 180, 0);
			checkoutMember [x].name = "checkoutMember"; }

	    	cleaner = Instantiate (employee[1], DStore.Caculate.GetRandomPositionInStore(), Quaternion.identity, employeeManager);
			cleaner.AddComponent<CleanerAI> ();
			cleaner.name = "cleaner";

	    	replenishmentMember = Instantiate (employee [2], DStore.Caculate.GetRandomPositionInStore(), Quaternion.identity, employeeManager);
			replenishmentMember.AddComponent<ReplenishmentMemberAI> ();
			// Both warehouse roles receive the shared wareStore transform right after their
			// component is added.
			replenishmentMember.GetComponent<ReplenishmentMemberAI> ().wareStore = wareStore;
			replenishmentMember.name = "replenishmentMember";

	    	cargoChecker = Instantiate (employee [3], DStore.Caculate.GetRandomPositionInStore(), Quaternion.identity, employeeManager);
			cargoChecker.AddComponent<CargoCheckerAI> ();
			cargoChecker.GetComponent<CargoCheckerAI> ().wareStore = wareStore;
			cargoChecker.name = "cargoChecker";
	}

    public void WorkerSpawnOn()
	{
        // The spawn is deferred by one frame rather than run immediately.
        StartCoroutine(WorkerSpawnNextFrame());
	}

	IEnumerator WorkerSpawnNextFrame(){
		yield return null;
        WorkerSpawnInit();
	}

	public void WorkerSpawnOff(){
		cleanerRespawn = false;
		replenishmentMemberRespawn = false;
		cargoCheckerRespawn = false;
		DStore.Utils.DestoryAllChildren (employeeManager);
	}
}
