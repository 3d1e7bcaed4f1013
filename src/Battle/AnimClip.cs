using UnityEngine;
using Battle1;

namespace Battle
{
public class AnimClip
{
    public string animName;

    /// направления подбираются не относительно клетки, на которую собираемся перейти,
    /// а относительно той, на которой стоим
    public Neighbors dirBeforePlay;
    public Neighbors dirAfterPlay;

    /// <summary>
    /// NaN marks that no angle is set.
    /// </summary>
    public float addAngle = float.NaN;
    public float setDirBeforePlay = float.NaN;

    /// если записана клетка, то работаем в относительных координатах
    public Cell cellPlay;
    public Cell cellAfterPlay;

    public bool notChangeDir = false;
}

} //namespace Battle
