/*
 * Holds a queue of PlayerInput values, replaced by a new empty queue on each enable, along with a
 * count and the last-added input.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class InputBuffer : MonoBehaviour
{
    public int count;
    public PlayerInput lastAdded;

    public Queue<PlayerInput> bufferContents;

    private void OnEnable()
    {
        bufferContents = new Queue<PlayerInput>();
    }

    void Update()
    {
    }

}
