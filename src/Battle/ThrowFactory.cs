/*
 * Spawns projectiles through one shared instance: clones the prefab at the start position, then
 * passes the InitData to the clone's Throwable component, which flies it from there.
 */
using UnityEngine;

using Battle1;

namespace Battle {

public class ThrowFactory {
    private static readonly Common.Logger.Logger _log =  Common.Logger.Logger.get(typeof(ThrowFactory));

    public static readonly ThrowFactory singleton = null;

    static  ThrowFactory() {
        singleton = new ThrowFactory();
    }

    public Throwable create(ref Throwable.InitData initData) {
        // The rotation turns the parent's forward axis onto initData.direction; a prefab that is
        // not a GameObject makes go null.
        GameObject go = UnityEngine.Object.Instantiate(initData.prefab, initData.startPos,
                Quaternion.FromToRotation(initData.parent.transform.forward, initData.direction)) as GameObject;
        if(null == go) {
            _log.ErrorA("Can't create throwable object - {0}.", initData.prefab.name);
            return null;
        }
        Throwable th = go.GetComponent<Throwable>();
        th.init(ref initData);
        return th;
    }
}

}
