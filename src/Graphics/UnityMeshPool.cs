/*
 * Keeps pools of quad meshes so meshes of common sizes are reused instead of being rebuilt. Meshes
 * of 1 to 100 quads go to one LIFO list per quad count, meshes of PreferedBlockSize quads go to a
 * separate list, and any other mesh is made fresh and destroyed when it is freed. PreallocateData
 * is a coroutine that fills the large-block list one mesh per frame. Freed meshes are pooled with
 * the vertex data their last user left in them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Graphics
{
	/// <summary>
	/// Менеджер ПУЛа мешей которые используются в идне
	/// </summary>
	class UnityMeshPool
	{
		/// <summary>
		/// Counts quads, not vertices: 3072 quads, that is 12288 vertices.
		/// </summary>
		public const int PreferedBlockSize = 768 * 4;
		private const int N_MAX_QUADS = 100;

		public static Mesh AllocateMeshForNQuads(int nQuadsCount)
		{
			// Если у нас меш с допустимым колличеством кватов то
			if (nQuadsCount - 1 < N_MAX_QUADS)
			{
				// Bucket n holds meshes of n+1 quads, so 1 quad maps to index 0 and 100 quads to
				// index 99.
				int n = nQuadsCount - 1;
				if (vMeshes[n].Count > 0)
				{
					Mesh mesh = vMeshes[n][vMeshes[n].Count - 1];
					vMeshes[n].RemoveAt(vMeshes[n].Count - 1);
					return mesh;
				}
			}
			else if (nQuadsCount == PreferedBlockSize && vPreferedBlocksPool.Count > 0)
			{
				Mesh mesh = vPreferedBlocksPool[vPreferedBlocksPool.Count - 1];
				vPreferedBlocksPool.RemoveAt(vPreferedBlocksPool.Count - 1);
				return mesh;
			}
			// Runs on a pool miss and for sizes that have no pool.
			return AllocateNewMesh(nQuadsCount);
		}

		/// <summary>
		/// Preallocate meshes of regular size and allocate objects
		/// </summary>
		/// <returns>
		/// A <see cref="IEnumerator"/>
		/// </returns>
		public static IEnumerator PreallocateData()
		{
			Debug.Log("Mesh pool preallocation: Start");
			
			yield return null;
			
			// Builds one block per yielded frame to spread the cost over several frames.
			int nPreallocatedBlocksCount = 13;
			
			for (int i = 0; i < nPreallocatedBlocksCount; i++)
			{
				vPreferedBlocksPool.Add(AllocateNewMesh(PreferedBlockSize));
				yield return null;
			}
			
			Debug.Log("Mesh pool preallocation: Done");
		}
		
		public static void FreeMesh(Mesh mesh)
		{
			if (mesh != null)
			{
				// Gets the quad count back from the vertex count, since every pooled mesh has four
				// vertices per quad. For example, 40 vertices means 10 quads and goes to bucket 9.
				int n = mesh.vertexCount / 4;

				if (n - 1 < N_MAX_QUADS)
					vMeshes[n - 1].Add(mesh);
				else if (n == PreferedBlockSize)
				{
					vPreferedBlocksPool.Add(mesh);
				}
				else
				{
					// Meshes that fit no pool are destroyed instead of kept.
					Object.Destroy(mesh);
				}
			}
		}

		static UnityMeshPool()
		{
			vMeshes = new List<Mesh>[N_MAX_QUADS];
			vPreferedBlocksPool = new List<Mesh>();
			for (int i = 0; i < N_MAX_QUADS; ++i)
			{
				vMeshes[i] = new List<Mesh>();
			}
		}

		private static Mesh AllocateNewMesh(int nQuadsCount)
		{
			Mesh mesh = new Mesh();

			int nVertexCount = nQuadsCount * 4;
			// This counts triangles (two per quad); the index array is three times that size.
			int nIndexCount = nQuadsCount * 2;
			Vector3[] vertices = new Vector3[nVertexCount];
			Vector2[] uv = new Vector2[nVertexCount];
			int[] triangles = new int[nIndexCount*3];

			int current = 0;
			for (int i = 0; i < nQuadsCount; ++i)
			{
				int offset = i * 4;
				// Each quad with corners 0 to 3 becomes triangles (0,1,3) and (1,2,3), which share
				// the diagonal from 1 to 3.
				triangles[current++] = offset;
				triangles[current++] = offset + 1;
				triangles[current++] = offset + 3;
				triangles[current++] = offset + 1;
				triangles[current++] = offset + 2;
				triangles[current++] = offset + 3;
			}

			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.Optimize();
			return mesh;
		}

		private static List<Mesh>[] vMeshes;
		private static List<Mesh> vPreferedBlocksPool;
	}
}
