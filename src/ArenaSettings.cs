/*
 * Unity component holding four materials; ArenaCells applies cellBone to every non-null cell.
 */
using UnityEngine;

public class ArenaSettings : MonoBehaviour 
{
  public Material cellBone;
  public Material outlineSelfMaterial;
  public Material outlineMouseOverSelfMaterial;
  public Material outlineEnemyMaterial;
}
