/*
 * Coroutine clears done, waits the given number of seconds, then sets done true.
 */
using Steamworks;
using UnityEngine;
using System.Collections;

public class SteamLBTimeout : MonoBehaviour
{
    public bool done;

    private Coroutine crt;

    public IEnumerator timeoutFunction(float time)
    {

        done = false;
        yield return new WaitForSeconds(time);
        done = true;
    }
}
