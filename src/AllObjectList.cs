/*
 * Returns the object array filled in through the Inspector to any caller.
 */
using UnityEngine;

public class AllObjectList : MonoBehaviour
{
    [Header("모든 대상")]
    [SerializeField] GameObject[] objects;

   public GameObject[] GetAllObjects()
    {
        return objects;
    }

}
