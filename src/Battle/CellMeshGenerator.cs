/*
 * Builds one shared flat hexagon mesh in the XZ plane, sized from the spacing between cell
 * centers, and hands it to the cell renderers. The mesh lives in a single static field. createMesh
 * must run before getMesh, which only logs a fatal error and returns null when nothing exists yet.
 * destroyMesh frees the mesh, so a later createMesh builds a new one, possibly at another size.
 */
using Common.Logger;
using UnityEngine;

namespace Battle
{
	public static class CellMeshGenerator
	{
		private static readonly Logger _log = Logger.get(typeof(CellMeshGenerator));
		
		/// <summary>
		/// Holds the mesh for the whole program; null means it has not been created yet or has been
		/// destroyed.
		/// </summary>
		private static Mesh _mesh = null;
		
		/**
		 * Getter to the cell mesh object
		 */
		public static Mesh getMesh()
		{
			if (null == _mesh)
			{
				_log.Fatal("CellMeshGenerator.getMesh(): try get mesh for cell, mesh not create. Call 'createMesh()'");
			}
			
			return _mesh;
		} // getMesh()
		
		/**
		 * Generate the cell mesh object - pattern for objects, from wich one cell will be created
		 */
		public static Mesh createMesh(float distanceBetweenCellCenter)
		{
			// check if mesh object already created
			if (null == _mesh)
			{
				// A later call with a different spacing returns the existing mesh unchanged; call
				// destroyMesh first to get a new size.
				_createMesh(distanceBetweenCellCenter);
			}
			
			return _mesh;
		} // createMesh()

		/**
		 * Destroy the cell mesh object
		 */
		public static void destroyMesh()
		{
			if (null != _mesh)
			{
                UnityEngine.Object.DestroyImmediate(_mesh);
				_mesh = null;
			}
		} // destroyMesh()

		
		private static void _createMesh(float distanceBetweenCellCenter)
		{
			// check if mesh object already created
			if (null != _mesh)
			{
				_log.Fatal("CellMeshGenerator._createMesh(): try create mesh for cell, mesh already exist.");
				return;
			}
			// Side length is spacing / (2·COS_ANGLE_30), so horSize below works out to exactly
			// half the spacing and the left and right edges of neighbouring cells meet.
			float hexSideLen = distanceBetweenCellCenter / 2 / SharedConsts.COS_ANGLE_30;
			_mesh = new Mesh();
			Vector3[] vertices = new Vector3[6];
			float horSize = SharedConsts.COS_ANGLE_30 * hexSideLen;
			float verSize = 0.5f * hexSideLen;
			// Vertices start at the top point (+Z) and go counter-clockwise when seen from above:
			// upper-left, lower-left, bottom, lower-right, upper-right.
			vertices[0] = new Vector3(        0, 0, hexSideLen);
			vertices[1] = new Vector3( -horSize, 0,   verSize);
			vertices[2] = new Vector3( -horSize, 0,  -verSize);
			vertices[3] = new Vector3(        0, 0, -hexSideLen);
			vertices[4] = new Vector3(  horSize, 0,  -verSize);
			vertices[5] = new Vector3(  horSize, 0,   verSize);
			_mesh.vertices = vertices;

			Vector2[] uv = new Vector2[6];
			// The UV hexagon is a scaled copy of the mesh spanning V from 0 to 1, so its side is
			// 0.5 and its half-width is COS_ANGLE_30·0.5. V grows toward -Z, because vertex 0 at
			// +Z maps to V = 0.
			float uvHorSizeDiv2 = SharedConsts.COS_ANGLE_30 * 0.5f;
			float uvVerSizeDiv2 = 0.25f;

			uv[0] = new Vector2(0.5f               , 0);
			uv[1] = new Vector2(0.5f - uvHorSizeDiv2, 0.5f - uvVerSizeDiv2);
			uv[2] = new Vector2(0.5f - uvHorSizeDiv2, 0.5f + uvVerSizeDiv2);
			uv[3] = new Vector2(0.5f               , 1);
			uv[4] = new Vector2(0.5f + uvHorSizeDiv2, 0.5f + uvVerSizeDiv2);
			uv[5] = new Vector2(0.5f + uvHorSizeDiv2, 0.5f - uvVerSizeDiv2);
			_mesh.uv = uv;

			// Four triangles cover the hexagon: a top cap, two middle triangles and a bottom cap.
			// Each winds clockwise seen from above, which Unity treats as the front face, so the
			// cell faces +Y like its normals.
			int[] triangles = new int[12];
			triangles[ 0] = 1;  triangles[ 1] = 0;  triangles[ 2] = 5;
			triangles[ 3] = 1;  triangles[ 4] = 5;  triangles[ 5] = 4;
			triangles[ 6] = 1;  triangles[ 7] = 4;  triangles[ 8] = 2;
			triangles[ 9] = 2;  triangles[10] = 4;  triangles[11] = 3;
			_mesh.triangles = triangles;

			Vector3[] normals = new Vector3[6];
			normals[0] = Vector3.up;  normals[1] = Vector3.up;  normals[2] = Vector3.up;
			normals[3] = Vector3.up;  normals[4] = Vector3.up;  normals[5] = Vector3.up;
			_mesh.normals = normals;

			_mesh.Optimize();
		} // _createMesh()
	} // class CellMeshGenerator
} // namespace Battle
