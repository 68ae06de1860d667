/*
 * Raises Inspector-assignable events when a collider enters or leaves this object's trigger; both
 * events use the same tag filter, which can be switched off.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class ColliderEvent : UnityEvent<Collider> { }
public class ColliderDetector : MonoBehaviour
{
    [Header("Events")]
    public ColliderEvent onTriggerEnter = new ColliderEvent();
    public ColliderEvent onTriggerExit = new ColliderEvent();

    [Header("Detection Settings")]
    public string targetTag = "Player";
    public bool detectOnlyTagged = true;

    private void OnTriggerEnter(Collider other)
    {
        if (ShouldDetect(other))
        {
            onTriggerEnter.Invoke(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (ShouldDetect(other))
        {
            onTriggerExit.Invoke(other);
        }
    }

    private bool ShouldDetect(Collider other)
    {
        // With detectOnlyTagged false every collider passes; with true only colliders tagged
        // targetTag do.
        return !detectOnlyTagged || other.CompareTag(targetTag);
    }
}
