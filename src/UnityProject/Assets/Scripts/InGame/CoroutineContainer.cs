using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A set of coroutines run on one host that a caller can wait on as a whole.
public class CoroutineContainer
{
    public enum Type
    {
        Concurrent, // each coroutine starts when added; WaitForAll ends when all of them have ended
    }

    private MonoBehaviour host;
    private int running;

    public CoroutineContainer(MonoBehaviour _host, Type _type)
    {
        host = _host;
    }

    public void AddCoroutine(IEnumerator routine)
    {
        running++;
        host.StartCoroutine(RunAndCount(routine));
    }

    private IEnumerator RunAndCount(IEnumerator routine)
    {
        yield return routine;
        running--;
    }

    public IEnumerator WaitForAll()
    {
        while (running > 0)
        {
            yield return null;
        }
    }
}
