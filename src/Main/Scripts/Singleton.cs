using UnityEngine;

/// <summary>
/// The base of a component that lives once (GotoManager). Instance finds it in the loaded scenes or,
/// when there is none, makes a GameObject named after the type to carry it and keeps it across scene loads.
/// The derived class hides its constructor (protected), so Instance is the way to reach it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject singleton = new GameObject(typeof(T).Name);
                    instance = singleton.AddComponent<T>();
                    DontDestroyOnLoad(singleton);
                    Debug.Log("Singleton created : " + typeof(T).Name);
                }
            }
            return instance;
        }
    }
}
