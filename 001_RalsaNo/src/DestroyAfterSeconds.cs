/*
 * Destroys its own GameObject once the serialized number of seconds has passed after Start.
 */
using System.Collections;
using UnityEngine;


public class DestroyAfterSeconds : MonoBehaviour
{
    [SerializeField]
    public float seconds;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(seconds);
        Destroy(gameObject);
    }
}
