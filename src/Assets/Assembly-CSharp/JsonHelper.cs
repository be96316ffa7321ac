using System;
using UnityEngine;

/// <summary>
/// JsonUtility reads objects only: a JSON array comes wrapped as {"arrayData":[...]}, the form of the data tables.
/// </summary>
public static class JsonHelper
{
    [Serializable]
    private class Wrapper<T>
    {
        public T[] arrayData;
    }

    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.arrayData;
    }
}
