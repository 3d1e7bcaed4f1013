using UnityEngine;

/// <summary>
/// Path renderer.
/// </summary>
[ExecuteInEditMode]
public class PathRenderer : MonoBehaviour
{
}
