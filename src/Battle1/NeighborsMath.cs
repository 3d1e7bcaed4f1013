using UnityEngine;

namespace Battle1 {

public static class NeighborsMath {
    public static readonly float    radEqual60  = 1.0471976f;
    public static readonly float    radEqual30  = 0.5235988f;

    /// <summary>
    /// Steps the direction cyclically by delta, with negatives allowed. Any value outside
    /// RIGHT_UP..MAX_VAL-1 returns MAX_VAL as the invalid marker.
    /// </summary>
    public static Neighbors inc(Neighbors val, int delta) {
        if(val >= Neighbors.RIGHT_UP && val < Neighbors.MAX_VAL) {
            int result = (int)val + delta;

            // Adds whole cycles until the value is non-negative, because C# % keeps the sign of a
            // negative dividend.
            while(result < 0) {
                result += (int)Neighbors.MAX_VAL;
            }

            return (Neighbors)(result % (int)Neighbors.MAX_VAL);
        }
	    return Neighbors.MAX_VAL;
    }

    public static Neighbors dec(Neighbors val, int delta) {
        return inc(val, -delta);
    }

    /// <summary>
    /// Returns the signed step count in -3..2 to turn from one direction into the other, or
    /// int.MaxValue if none matches, for example when either value is invalid.
    /// </summary>
    public static int deltaDir(Neighbors from, Neighbors to) {
        for(int i = -3; i < 3; ++i) {
		    if(inc(from, i) == to) {
			    return i;
            }
	    }
	    return int.MaxValue;
    }
    // метод возвращает кратчайшее направление между NeighborsDirection для source и вектором destination + дополнительный угол которое он прошел
    // если дополнительный угол равен NaN значит destination попал на одно из этих направлений
    // если дополнительный угол равен 0 значит destination попал ровно между этих двух направлений на одну линию. (мы всегда выбирает направлении по часовой стрелке)
    public static Neighbors getNearestDir_old(Neighbors source, Vector3 destination, out float addAngle) {
        float sourceAngle = Battle.Geometry.deg2rad(Battle.Geometry.dir2angle(source));
        float destAngle = Battle.Geometry.vectorDir2Angle(destination);

        float angleHack = Battle.Geometry.normalizeAngle(destAngle - sourceAngle);
        addAngle = Battle.Geometry.deg2rad(Vector3.Angle(Battle.Geometry.neighborDir2VectorDir(source), destination));
        // A destination exactly opposite the source is returned as the inverted direction with no
        // remainder.
        if(Battle.Geometry.equals(Mathf.PI - angleHack, SharedConsts.angleEpsilon)) {
            addAngle = float.NaN;
            return Battle.Geometry.invertDir(source);
        }
        // The turn is clockwise when the normalized relative angle exceeds PI, and
        // counterclockwise otherwise.
        int direction = angleHack > Mathf.PI ? 1 : -1;

        while(addAngle >= radEqual60) {
            addAngle -= radEqual60;
            source = inc(source, direction);
        }

        if(Battle.Geometry.equals(addAngle, SharedConsts.angleEpsilon)) {
            addAngle = float.NaN;
            return source;
        }

        if(Battle.Geometry.equals(radEqual60 - addAngle, SharedConsts.angleEpsilon)) {
            addAngle = float.NaN;
            return inc(source, direction);
        }

        // The remainder sign encodes the turn side for the caller.
        addAngle *= -direction;
        return source;
    }

    // тоже что и getNearestDir_old, но не использует аргументы методов Vector3, которые не дают сделать "абсолютно точный" результат.
    public static Neighbors getNearestDir(Cell srcCell, Cell trgCell, out float addAngle) {
        // как бы dot что получили, такая и будет в эпсилоне
        Neighbors result = Geometry.getDirectionByPoints(srcCell.cellBase.pos, trgCell.cellBase.pos);
    	Vector3 sourceVec = Battle.Geometry.neighborDir2VectorDir(result);
        Vector3 destinationVec = (trgCell.transform.position - srcCell.transform.position);
        addAngle = Battle.Geometry.deg2rad(Vector3.Angle(sourceVec, destinationVec));
        // NaN means the target lies exactly on the returned direction, within angleEpsilon.
        if(Battle.Geometry.equals(addAngle, SharedConsts.angleEpsilon)) {
            addAngle = float.NaN;
        }
        else {
            float sourceAngle = Battle.Geometry.vectorDir2Angle(sourceVec);
            float destAngle = Battle.Geometry.vectorDir2Angle(destinationVec);
            float angleHack = destAngle - sourceAngle;
            angleHack = Battle.Geometry.normalizeAngle(angleHack);
            // A relative angle of PI or more is treated as the other side of the direction, so the
            // remainder turns negative.
            if(angleHack >= UnityEngine.Mathf.PI) {
                addAngle *= -1;
            }
        }
        return result;
    }
}

}
