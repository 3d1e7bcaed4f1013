using UnityEngine;

using Geom2d;

/// <summary>
/// Runs in the editor too, although both handlers are empty.
/// </summary>
[ExecuteInEditMode]
public class Board : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
