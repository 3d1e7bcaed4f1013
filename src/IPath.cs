/*
 * A path gives a point for a parameter t and its length; getPointMod takes t by ref and may change
 * it.
 */
using UnityEngine;

public interface IPath
{
	Vector3 getPoint(float t);
	Vector3 getPointMod(ref float t);
	float getLength();
}
