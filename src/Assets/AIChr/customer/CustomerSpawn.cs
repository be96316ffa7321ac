/*
 * Spawns customers into the store and tears them down. Start finds the Customers parent, the
 * bubble camera and the bubble canvas by name, then starts NormalSpawn. Every spawnTime seconds,
 * NormalSpawn instantiates a random prefab at the spawner and gives its MainCustomerAI the exit
 * position, a fresh speech bubble and that camera. CustomerSpawnOn places an optional batch beside
 * random shelves and restarts the loop one frame later. CustomerSpawnOff stops it and destroys
 * every customer and bubble under the two parents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomerSpawn : MonoBehaviour
{
    [HideInInspector]
    public float spawnTime;

    public GameObject[] customer;
    private Transform customerManager; // 視窗關掉時customer會自動destroy

    private Camera bubbleCamera;
    private Transform bubbleCanvas;

    private Dictionary<int, int> customerContainer;
    private bool customerSpawn;
    private int totalFlow; // 所有weight加總

    // Coroutines
    Coroutine spawnProgram;

    private Vector3 SpawnPointR;

    private bool oneTimes = true;

    // Start is called before the first frame update
    void Start()
    {
        spawnTime = 60f;
        SpawnPointR = this.transform.position;
        SpawnPointR.x += 0.8f;

        customerContainer = new Dictionary<int, int>();

        customerManager = GameObject.Find("Customers").GetComponent<Transform>();
        customerSpawn = true;

        bubbleCamera = GameObject.Find("BubbleCamera").GetComponent<Camera>();
        bubbleCanvas = GameObject.Find("BubbleCanvas").transform;

        spawnProgram = StartCoroutine(NormalSpawn(spawnTime));
    }

    /// <summary>
    /// spawnTime is passed by value, so changing the field later only affects loops started
    /// afterwards; the loop checks customerSpawn before each spawn.
    /// </summary>
    IEnumerator NormalSpawn(float spawnTime)
    {
        Debug.Log("NormalSpawn start");
        while (customerSpawn)
        {
            int ramNum = Random.Range(0, customer.Length);
            if (customer[ramNum] == null)
            {
                Debug.LogError("Customer Spawn Null : " + ramNum);
                continue;
            }
            GameObject newCustomer = Instantiate(customer[ramNum], this.transform.position, Quaternion.identity, customerManager);

            newCustomer.GetComponent<MainCustomerAI>().exit = GameObject.FindGameObjectWithTag("exit").GetComponent<Transform>().position;

            // Each customer gets its own bubble under the shared canvas, cleared before it is
            // handed over.
            var bubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), bubbleCanvas);
            bubble.GetComponent<BubbleEvent>().ClearBubble();

            newCustomer.GetComponent<MainCustomerAI>().bubbleCamera = bubbleCamera;
            newCustomer.GetComponent<MainCustomerAI>().bubble = bubble.GetComponent<BubbleEvent>();

            newCustomer.name = "CustomerAlone";
            bubble = null;
            newCustomer = null;

            yield return new WaitForSeconds(spawnTime);
        }
    }

    private void SpecialSpawn(int spawnNumber)
    {
        for (int i = 0; i < spawnNumber; i++)
        {
            List<GameObject> shelf = new List<GameObject>(GameObject.FindGameObjectsWithTag("shelf"));

            // Random.Range with ints excludes its upper bound, so the last shelf in the list is
            // never chosen; a single shelf gives Range(0, 0), which returns 0.
            int shelfNum = Random.Range(0, shelf.Count - 1); // -1 for weird random pick
            GameObject target = shelf[shelfNum];

            Vector3 SpawnPoint = target.GetComponent<Transform>().position;
            // Snaps the shelf's yaw to a quarter turn: 270 degrees gives 3, and 359 rounds to 4,
            // which % 4 folds back to 0.
            int rotation = Mathf.RoundToInt(target.GetComponent<Transform>().eulerAngles.y / 90f) % 4;

            float offsetX = Random.Range(-target.GetComponent<PlacementScript>().Data.shelfData.shelf_width / 2, target.GetComponent<PlacementScript>().Data.shelfData.shelf_width / 2);
            float offsetZ = Random.Range(-target.GetComponent<PlacementScript>().Data.shelfData.shelf_height / 2, target.GetComponent<PlacementScript>().Data.shelfData.shelf_height / 2);

            // Moves one shelf_width from the shelf's centre along x for rotations 0 and 2, or
            // along z for 1 and 3, with a random slide on the other axis: offsetZ within
            // ±shelf_height/2, offsetX within ±shelf_width/2.
            switch (rotation)
            {
                case 0:
                    SpawnPoint.x += target.GetComponent<PlacementScript>().Data.shelfData.shelf_width;
                    SpawnPoint.z += offsetZ;
                    break;
                case 1:
                    SpawnPoint.x += offsetX;
                    SpawnPoint.z += target.GetComponent<PlacementScript>().Data.shelfData.shelf_width;
                    break;
                case 2:
                    SpawnPoint.x -= target.GetComponent<PlacementScript>().Data.shelfData.shelf_width;
                    SpawnPoint.z += offsetZ;
                    break;
                case 3:
                    SpawnPoint.x += offsetX;
                    SpawnPoint.z -= target.GetComponent<PlacementScript>().Data.shelfData.shelf_width;
                    break;
            }

            int ramNum = Random.Range(0, customer.Length);

            GameObject newCustomer = Instantiate(customer[ramNum], SpawnPoint, Quaternion.identity, customerManager);

            if (newCustomer.GetComponent<MainCustomerAI>() == null)
                newCustomer.AddComponent<MainCustomerAI>();
            newCustomer.GetComponent<MainCustomerAI>().exit = GameObject.FindGameObjectWithTag("exit").GetComponent<Transform>().position;

            newCustomer.name = "CustomerAlone";
        }
    }

    string GetSpawnCustomer()
    {
        // Makes a weighted pick. With weights {1:3, 2:5} and totalFlow 8, a draw of 4 becomes 1
        // after the first entry and −4 after the second, so id 2 is returned. Null comes back when
        // the draw is not below the sum of the weights, as with an empty dictionary.
        int picked = Random.Range(0, totalFlow);
        foreach (KeyValuePair<int, int> customer in customerContainer)
        {
            picked -= customer.Value;
            if (picked < 0)
            {
                int customer_id = customer.Key;
                return DataManager.Instance.GetCustomerDataById(customer_id).prefab;
            }
        }
        return null;
    }

    // ******** External Call ********
    public void CustomerSpawnOn(int specialSpawnNumber = 0)
    {
        StartCoroutine(CustomerSpawnOnNextFrame(specialSpawnNumber));
    }

    IEnumerator CustomerSpawnOnNextFrame(int specialSpawnNumber)
    {
        yield return null;
        customerSpawn = true;
        SpecialSpawn(specialSpawnNumber);

        spawnProgram = StartCoroutine(NormalSpawn(spawnTime));
    }

    public void CustomerSpawnOff()
    {
        // Close Program
        customerSpawn = false;

        // Only the most recently stored NormalSpawn is stopped; clearing customerSpawn also ends
        // any loop at its next check.
        if (spawnProgram != null)
            StopCoroutine(spawnProgram);

        DStore.Utils.DestoryAllChildren(customerManager);
        DStore.Utils.DestoryAllChildren(bubbleCanvas);
    }
}
