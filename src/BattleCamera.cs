/*
 * Unity component whose Start and Update methods are both empty.
 */
using UnityEngine;

public class BattleCamera : MonoBehaviour
{
  void Start()
  {
  }

  void Update()
  { 
  }
}
