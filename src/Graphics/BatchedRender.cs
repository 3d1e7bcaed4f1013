/*
 * Keeps 2D geometry in draw order and packs its textured, filled and glyph quads into as few Unity
 * meshes as it can, with one material per mesh. A caller gets an id from RequestGeometryId and
 * fills it with SetImageRectList, SetGlyphList, SetFillRect or SetEmpty; it may then change its
 * order, color, transform and clipping. Geometry and Batch objects share two IndexedLists and
 * point at each other by id: each SubGeometry records the batch holding it, and each batch records
 * (geometry id, sub-index) slots, each with a state flag. RefreshGeometry has to run before Draw
 * in each frame. It applies deferred frees, merges or splits neighbouring batches, and rebuilds
 * the meshes that changed; Draw then makes one DrawMeshNow call per batch, in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Graphics
{
    /// <summary>
    /// Facade over the geometry and batch lists: every public method takes a geometry id from
    /// RequestGeometryId and passes the work on to that Geometry.
    /// </summary>
    public class BatchedRender
    {
        /// <summary>
        /// Values are powers of two, so they can be combined with |.
        /// </summary>
        public enum RenderOptions
        {
            NORMAL          = 0,
            GEOMETRY_BORDER = 1,
            BBOX_BORDER     = 2,
            INVALIDATED     = 4,
        };

        /// <summary>
        /// Each plain shader has a -Clamp counterpart; MeshSource.CreateMaterial picks the -Clamp
        /// one when the source has a non-empty clip rect.
        /// </summary>
        private const string sFillShaderName = "Hidden/GuiFill";
        private const string sTexturedShaderName = "Hidden/GuiTextured";
        private const string sTextShaderName = "Hidden/GuiText";
        private const string sClampedFillShaderName = "Hidden/GuiFill-Clamp";
        private const string sClampedTexturedShaderName = "Hidden/GuiTextured-Clamp";
        private const string sClampedTextShaderName = "Hidden/GuiText-Clamp";
        /// <summary>
        /// Shared instance. The constructor is public, and each instance has its own geometry and
        /// batch lists.
        /// </summary>
        public static BatchedRender Instance = new BatchedRender();
        /// <summary>
        /// When false, SplitRectList returns the rects as a single section in their given order, so
        /// SetImageRectList does no z or texture regrouping.
        /// </summary>
        public static bool RearrangeGeometry = true;
        /// <summary>
        /// When false, RefreshGeometry still applies deferred frees but skips batching and mesh
        /// rebuilds, and Draw returns without drawing. Initialize sets it to true.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Lets RequestGeometryId call Initialize lazily, once, on the first request.
        /// </summary>
        private bool bInitialized = false;
        /// <summary>
        /// Raised by one at the end of each Draw; Rebuild stores it as nLastRebuildTime, and Print
        /// shows it.
        /// </summary>
        int nFrameId = 0;
        /// <summary>
        /// The order of this list is the draw order. The ids AddLast hands out are the public
        /// geometry ids.
        /// </summary>
        private IndexedList<Geometry> vGeometryList = new IndexedList<Geometry>();
        /// <summary>
        /// Batches in draw order; each batch owns one mesh and one material.
        /// </summary>
        private IndexedList<Batch> vBatchesList = new IndexedList<Batch>();
        /// <summary>
        /// Ids freed on the collector's thread, waiting for RefreshGeometry. Every access locks the
        /// list itself.
        /// </summary>
        private readonly List<int> vFreedLater = new List<int>();
        /// <summary>
        /// Set by a widget's finalizer around its FreeGeometry, on the collector's thread only.
        /// </summary>
        [ThreadStatic]
        public static bool bFinalizing;

        public BatchedRender()
        {
        }

        /// <summary>
        /// Builds one material for each of the six GUI shaders and registers each with
        /// UnityMaterialPool, then turns rendering on. It does not test bInitialized itself;
        /// RequestGeometryId only calls it while that flag is false.
        /// </summary>
        public void Initialize()
        {
            UnityEngine.Material TexturedMaterial = new UnityEngine.Material(UnityEngine.Shader.Find(sTexturedShaderName));
            UnityEngine.Material FillMaterial = new UnityEngine.Material(UnityEngine.Shader.Find(sFillShaderName));
            UnityEngine.Material TextMaterial = new UnityEngine.Material(UnityEngine.Shader.Find(sTextShaderName));
            UnityEngine.Material ClampedTexturedMaterial = new UnityEngine.Material(UnityEngine.Shader.Find(sClampedTexturedShaderName));
            UnityEngine.Material ClampedFillMaterial = new UnityEngine.Material(UnityEngine.Shader.Find(sClampedFillShaderName));
            UnityEngine.Material ClampedTextMaterial = new UnityEngine.Material(UnityEngine.Shader.Find(sClampedTextShaderName));


            UnityMaterialPool.RegistrateMaterial(TexturedMaterial);
            UnityMaterialPool.RegistrateMaterial(FillMaterial);
            UnityMaterialPool.RegistrateMaterial(TextMaterial);
            UnityMaterialPool.RegistrateMaterial(ClampedTexturedMaterial);
            UnityMaterialPool.RegistrateMaterial(ClampedFillMaterial);
            UnityMaterialPool.RegistrateMaterial(ClampedTextMaterial);

            Enabled = true;
            bInitialized = true;
        }

        /// <summary>
        /// The Geometry gets references to both shared lists so it can place its own quads into
        /// batches later. Init has to receive the id from AddLast before any other call, because
        /// the geometry uses that id to find itself. With bNeedToBatch false, SetGeometry marks
        /// each of its sources as unmergeable, and only such geometry has its mTransform used at
        /// draw time.
        /// </summary>
        public int RequestGeometryId(bool bNeedToBatch, string sDbgInfo)
        {
            if (!bInitialized)
            {
                Initialize();
            }
            var geometry = new Geometry(vBatchesList, vGeometryList);
            // A new geometry goes to the end of the list, so it draws last until PlaceAfter moves
            // it. It holds no sub-geometries, and so no batch slots, until a Set call.
            int id = vGeometryList.AddLast(geometry);
            geometry.Init(id, bNeedToBatch, sDbgInfo);
            return id;
        }

        /// <summary>
        /// Same as the two-argument overload with bNeedToBatch set to true.
        /// </summary>
        public int RequestGeometryId(string sDbgInfo)
        {
            return RequestGeometryId(true, sDbgInfo);
        }

        /// <summary>
        /// -1 is taken to mean "no geometry" and is ignored. Otherwise DeInit marks this geometry's
        /// slots REMOVE in every batch that holds them, and those batches compact at the next
        /// RefreshGeometry. The id must not be used after this.
        /// </summary>
        public void FreeGeometryId(int nGeometryId)
        {
            if (nGeometryId == -1)
            {
                return;
            }
            // A widget's finalizer frees on the collector's thread while a frame may be changing
            // the lists: such an id is freed at the next RefreshGeometry, on the frames' thread.
            if (bFinalizing)
            {
                lock (vFreedLater)
                {
                    vFreedLater.Add(nGeometryId);
                }
                return;
            }
            // DeInit has to run before Remove, because it finds the batches through this
            // geometry's links.
            vGeometryList[nGeometryId].DeInit();
            vGeometryList.Remove(nGeometryId);
        }

        /// <summary>
        /// Does nothing when nPrevGeometryId is already directly before it. Otherwise the batch
        /// slots are moved first, working from nPrevGeometryId, and then the list entry. -1 puts
        /// the geometry first: PlaceGeometryAfter then opens a new first batch.
        /// </summary>
        public void PlaceAfter(int nGeometryId, int nPrevGeometryId)
        {
            if (vGeometryList.Previous(nGeometryId) != nPrevGeometryId)
            {
                vGeometryList[nGeometryId].PlaceAfter(nPrevGeometryId);
                vGeometryList.MoveAfter(nGeometryId, nPrevGeometryId);
            }
        }

        /// <summary>
        /// SplitRectList groups the rects, ProcessRectList turns each group into mesh sources, and
        /// the sources are joined in group order. Example: A(tex1,z0), B(tex2,z0), C(tex1,z0) gives
        /// sections [A,C] and [B], so C draws before B. With RearrangeGeometry false the input
        /// order is kept.
        /// </summary>
        public void SetImageRectList(int nGeometryId, List<ImageRect> theList, Geom2d.Rect theBBox)
        {
            List<List<ImageRect>> vSplitted = SplitRectList(theList);
            List<MeshSource> theGeometry = new List<MeshSource>();
            int nCount = vSplitted.Count;
            for (int nSection = 0; nSection < nCount; nSection++)
            {
                theGeometry.AddRange(ProcessRectList(vSplitted[nSection]));
            }
            vGeometryList[nGeometryId].SetGeometry(theGeometry, theBBox);
        }

        /// <summary>
        /// The rects are not regrouped: consecutive rects that can merge share one source, and a
        /// change of texture, color, kind or border bit starts a new one.
        /// </summary>
        public void SetGlyphList(int nGeometryId, List<ImageRect> theList, Geom2d.Rect theBBox)
        {
            List<MeshSource> theGeometry = ProcessRectList(theList);
            vGeometryList[nGeometryId].SetGeometry(theGeometry, theBBox);
        }

        /// <summary>
        /// Builds one quad from the corners pt00, Pt01, pt11, Pt10 with UVs (0,0), (0,1), (1,1),
        /// (1,0). The texture is null, so CreateMaterial picks a fill shader unless customMaterial
        /// is set.
        /// </summary>
        public void SetFillRect(int nGeometryId, Geom2d.Rect theRect, Color theColor, Material customMaterial, Geom2d.Rect theBBox)
        {
            Vertex6[] theVertices = new Vertex6[4];
            theVertices[0].Set(theRect.pt00, 0, theColor, 0, 0);
            theVertices[1].Set(theRect.Pt01, 0, theColor, 0, 1);
            theVertices[2].Set(theRect.pt11, 0, theColor, 1, 1);
            theVertices[3].Set(theRect.Pt10, 0, theColor, 1, 0);
            MeshSource source = new MeshSource();
            source.customMaterial = customMaterial;
            source.color = theColor;
            source.texture = null;
            source.vVertices = new Vector3[4];
            source.vUV = new Vector2[4];
            source.vClipCoefficients = new Vector2[4];
            for (int i = 0; i < 4; ++i)
            {
                source.vVertices[i] = new Vector3(theVertices[i].x, theVertices[i].y, theVertices[i].z);
                source.vUV[i] = new Vector2(theVertices[i].u0, theVertices[i].v0);
                // The UV span per coordinate unit, the same quantity ProcessRectList computes.
                // Example: width 200 and height 50 give (0.005, 0.02). A zero width or height
                // makes a float division by zero.
                source.vClipCoefficients[i] = new Vector2(1.0f / theRect.Width, 1.0f / theRect.Height);
            }
            var list = new List<MeshSource>();
            list.Add(source);
            vGeometryList[nGeometryId].SetGeometry(list, theBBox);
        }

        /// <summary>
        /// Drops this geometry's batch slots and leaves it with no sub-geometries. Later placements
        /// walk past it to an earlier geometry that has quads.
        /// </summary>
        public void SetEmpty(int nGeometryId)
        {
            vGeometryList[nGeometryId].SetGeometry(new List<MeshSource>(), Geom2d.Rect.Empty);
        }

        /// <summary>
        /// Multiplies the color, so repeated calls compound: two calls with alpha 0.5 leave alpha
        /// at 0.25 of the original.
        /// </summary>
        public void AdjustColor(int nGeometryId, Color color)
        {
            vGeometryList[nGeometryId].AdjustColor(color);
        }

        /// <summary>
        /// The only way to drop transforms built up by SetTransform and RotateAround, which compose
        /// onto the current matrix.
        /// </summary>
        public void ClearTransformation(int nGeometryId)
        {
            var geometry = vGeometryList[nGeometryId];
            geometry.mTransform = Matrix4x4.identity;
        }

        /// <summary>
        /// Composes a translation onto the current transform rather than replacing it. Example:
        /// shift (10,5) applied twice gives a net (20,10).
        /// </summary>
        public void SetTransform(int nGeometryId, Geom2d.Vector shift)
        {
            Matrix4x4 tr = Matrix4x4.TRS(new Vector3((float)shift.x, (float)shift.y, 0.0f), Quaternion.identity, Vector3.one);
            ApplyTransformation(nGeometryId, tr);
        }

        /// <summary>
        /// tr_back * rot * tr_front first moves center to the origin, then rotates, then moves it
        /// back, so center stays fixed. The z of center is ignored.
        /// </summary>
        public void RotateAround(int nGeometryId, Quaternion rotation, Vector3 center)
        {
            Matrix4x4 tr_back   = Matrix4x4.TRS(new Vector3(center.x, center.y, 0.0f), Quaternion.identity, Vector3.one);
            Matrix4x4 rot       = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
            Matrix4x4 tr_front  = Matrix4x4.TRS(new Vector3(-center.x, -center.y, 0.0f), Quaternion.identity, Vector3.one);

            ApplyTransformation(nGeometryId, tr_back * rot * tr_front);
        }

        public void SetClipping(int nGeometryId, Geom2d.Rect rect)
        {
            Geometry geometry = vGeometryList[nGeometryId];
            geometry.SetClipping(rect);
        }

        /// <summary>
        /// Gives the number of mesh sources the last Set call produced, which may be 0.
        /// </summary>
        public int GetSubgeometriesNumber(int nGeometryId)
        {
            return vGeometryList[nGeometryId].vBatchesLinks.Count;
        }

        public bool EligibleForBatching(int nGeometryId)
        {
            return vGeometryList[nGeometryId].CanBatch;
        }

        /// <summary>
        /// Runs once per frame, before Draw, on the frames' thread. Its three phases must stay in
        /// this order: deferred frees mark slots REMOVE, the Refresh walk merges, splits and
        /// compacts batches, and Rebuild relies on that compaction when it reads slot 0 and every
        /// slot.
        /// </summary>
        public void RefreshGeometry()
        {
            // The lock is taken even when disabled, so ids queued by finalizers are still
            // released.
            lock (vFreedLater)
            {
                foreach (int nGeometryId in vFreedLater)
                {
                    vGeometryList[nGeometryId].DeInit();
                    vGeometryList.Remove(nGeometryId);
                }
                vFreedLater.Clear();
            }
            if (!Enabled)
            {
                return;
            }

            // The walk follows the id Refresh returns rather than Next, because Refresh may delete
            // the current batch or insert a new one before it that also has to be visited.
            int nCur = vBatchesList.Head();
            while (nCur != -1)
            {
                nCur = vBatchesList[nCur].Refresh();
            }

            // Rebuild only does work for batches whose bNeedToUpdate is still set; the rest keep
            // their mesh.
            nCur = vBatchesList.Head();
            while (nCur != -1)
            {
                vBatchesList[nCur].Rebuild(
                    sTexturedShaderName, sFillShaderName,
                    sClampedTexturedShaderName, sClampedFillShaderName,
                    nFrameId);
                nCur = vBatchesList.Next(nCur);
            }
        }

        /// <summary>
        /// Draws every batch, in list order, with the camera forced orthographic. It must follow
        /// RefreshGeometry, or changes since then show stale meshes.
        /// </summary>
        public void Draw(Camera camera, Matrix4x4 userTransform, RenderOptions rOptions)
        {
            if (!Enabled)
            {
                return;
            }

            camera.orthographic = true;
            // orthographicSize is half the view height in world units, so one unit maps to one
            // pixel vertically. Screen.height / 2 is integer division: 1081 gives 540.
            camera.orthographicSize = Screen.height / 2;
            // Camera placement combined with the caller's matrix; the clamped path below passes
            // only this to DrawMeshNow.
            Matrix4x4 localTransform = camera.transform.localToWorldMatrix * userTransform;

            for (int nCurBatchId = vBatchesList.Head(); nCurBatchId != -1; nCurBatchId = vBatchesList.Next(nCurBatchId))
            {
                Batch batch = vBatchesList[nCurBatchId];
                // SetPass binds the material before DrawMeshNow, which takes no material of its
                // own.
                // A clipped batch draws its mesh with the camera transform only, and hands the
                // per-geometry transform to the shader as mLocalTransform. This keeps the LT/RB
                // clip rect in untransformed coordinates.
                if (batch.Clamped)
                {
                    batch.material.SetMatrix("mLocalTransform", batch.GetFinalTransform(Matrix4x4.identity));
                    batch.material.SetPass(0);
                    UnityEngine.Graphics.DrawMeshNow(batch.mesh, localTransform);
                }
                else
                {
                    batch.material.SetPass(0);
                    UnityEngine.Graphics.DrawMeshNow(batch.mesh, batch.GetFinalTransform(localTransform));
                }
                
            }
            // Counts drawn frames; the next Rebuild stamps this value.
            nFrameId++;
            // Always leaves the camera perspective, whatever it was before Draw.
            camera.orthographic = false;
        }

        /// <summary>
        /// Debug dump of every batch and then every geometry, both in list order.
        /// </summary>
        public string Print()
        {
            return String.Format("BatchRender's LOG (Frame#{0})\nBatches:\n{1}\nGeometries:\n{2}", nFrameId, PrintBatches(), PrintGeometriess());
        }

        /// <summary>
        /// Rects merge only if they have the same texture and color and are both images or both
        /// glyphs. Images need nothing more. Glyphs must also agree on the GlyphWithBorder bit; a
        /// differing GlyphChannel1 bit does not stop a merge, since the channel is stored per
        /// vertex.
        /// </summary>
        private static bool CanMergeRects(ImageRect r1, ImageRect r2)
        {
            if (r1.texture != r2.texture || r1.color != r2.color)
            {
                return false;
            }
            if ((r1.type == ImageRectType.Image) != (r2.type == ImageRectType.Image))
            {
                return false;
            }
            if (r1.type == ImageRectType.Image)
            {
                return true;
            }

            return ((r1.type & ImageRectType.GlyphWithBorder) == (r2.type & ImageRectType.GlyphWithBorder));
        }

        /// <summary>
        /// Puts rects into buckets by zOrder, ascending. Within a bucket each rect joins the first
        /// section whose first rect it can merge with, or else starts a new one. Example: A(z1,t1),
        /// B(z0,t1), C(z1,t2) gives [B], [A], [C]. An empty input gives no sections.
        /// </summary>
        private static List<List<ImageRect>> SplitRectList(List<ImageRect> theList)
        {
            List<List<ImageRect>> vResult = new List<List<ImageRect>>();
            if (!RearrangeGeometry)
            {
                // The caller's list object itself becomes the single section; ProcessRectList only
                // reads it through FindAll.
                vResult.Add(theList);
                return vResult;
            }

            List<List<List<ImageRect>>> unmergedSections = new List<List<List<ImageRect>>>();

            int nListSize = theList.Count;
            for (int nPos = 0; nPos < nListSize; nPos++)
            {
                // Adds buckets until index zOrder exists. zOrder 3 with none yet creates buckets 0
                // to 3, and any empty ones add nothing to the output.
                while (unmergedSections.Count < theList[nPos].zOrder + 1)
                {
                    unmergedSections.Add(new List<List<ImageRect>>());
                }
                var sectionList = unmergedSections[theList[nPos].zOrder];
                bool bMerged = false;
                int nMaxSectionSize = sectionList.Count;
                for (int nSection = 0; nSection < nMaxSectionSize; nSection++)
                {
                    if (CanMergeRects(sectionList[nSection][0], theList[nPos]))
                    {
                        bMerged = true;
                        sectionList[nSection].Add(theList[nPos]);
                        break;
                    }
                }
                if (!bMerged)
                {
                    var newSection = new List<ImageRect>();
                    newSection.Add(theList[nPos]);
                    sectionList.Add(newSection);
                }
            }

            nListSize = unmergedSections.Count;
            for (int i = 0; i < nListSize; ++i)
            {
                for (int j = 0; j < unmergedSections[i].Count; ++j)
                {
                    vResult.Add(unmergedSections[i][j]);
                }
            }
            return vResult;
        }

        /// <summary>
        /// Drops empty rects, then cuts the list into runs where each rect can merge with the one
        /// before it; each run becomes one MeshSource with four vertices per rect. Next it fills
        /// per-vertex clip coefficients, and for glyph sources the channel ids and border flag.
        /// </summary>
        private static List<MeshSource> ProcessRectList(List<ImageRect> theList)
        {
            List<MeshSource> vResult = new List<MeshSource>();
            List<Vector3> vVertices = new List<Vector3>();
            List<Vector2> vUV = new List<Vector2>();
            Vertex6[] arrXYCUV = new Vertex6[4];
            // This filtered list is also the one the glyph pass below indexes into.
            theList = theList.FindAll(r => !r.IsEmpty);
            int nLength = theList.Count;
            // Seeds the comparison with the first rect; for an empty list the loop never runs and
            // no source is made.
            ImageRect Initial = (nLength > 0) ? theList[0] : new ImageRect();
            for (int nPos = 0; nPos < nLength; nPos++)
            {
                ImageRect rect = theList[nPos];
                if (rect.IsEmpty)
                {
                    continue;
                }

                // The texture v is flipped (1 - ty), so ty 0.25 becomes v 0.75.
                arrXYCUV[0].Set(rect.pt00, 0, rect.color, rect.pt00.tx, 1 - rect.pt00.ty);
                arrXYCUV[1].Set(rect.Pt01, 0, rect.color, rect.Pt01.tx, 1 - rect.Pt01.ty);
                arrXYCUV[2].Set(rect.pt11, 0, rect.color, rect.pt11.tx, 1 - rect.pt11.ty);
                arrXYCUV[3].Set(rect.Pt10, 0, rect.color, rect.Pt10.tx, 1 - rect.Pt10.ty);

                // Flushes the current run when this rect cannot merge with the previous one. The
                // Count check keeps an empty source from being emitted before the first rect.
                if (vVertices.Count > 0 && !CanMergeRects(Initial, rect))
                {
                    MeshSource temp = new MeshSource();
                    temp.color = Initial.Color;
                    temp.texture = Initial.Texture;
                    temp.vVertices = vVertices.ToArray();
                    temp.vUV = vUV.ToArray();
                    vResult.Add(temp);
                    vVertices.Clear();
                    vUV.Clear();
                }

                for (int i = 0; i < 4; ++i)
                {
                    vVertices.Add(new Vector3(arrXYCUV[i].x, arrXYCUV[i].y, arrXYCUV[i].z));
                    vUV.Add(new Vector2(arrXYCUV[i].u0, arrXYCUV[i].v0));
                }
                // The next rect is compared with this one, not with the first rect of the run.
                Initial = rect;
            }
            // Flushes the last run, which the loop never closes.
            if (vVertices.Count > 0)
            {
                MeshSource temp = new MeshSource();
                temp.color = Initial.Color;
                temp.texture = Initial.Texture;
                temp.vVertices = vVertices.ToArray();
                temp.vUV = vUV.ToArray();
                vResult.Add(temp);
            }
            // Index into theList of the first rect of the current source. Each source holds
            // nVerticesCount / 4 rects, in list order.
            int nParsed = 0;
            nLength = vResult.Count;
            for (int i = 0; i < nLength; ++i)
            {
                MeshSource curSource = vResult[i];
                int nVerticesCount = curSource.vVertices.Length;
                curSource.vClipCoefficients = new Vector2[nVerticesCount];
                // Each quad gets one coefficient pair, UV span over coordinate span from vertex 0
                // to vertex 2, copied to all four vertices. Example: x 10 to 30 with u 0 to 0.5
                // gives 0.5 / 20 = 0.025.
                for (int j = 0; j < nVerticesCount; j += 4)
                {
                    Vector3 coordSpan = (curSource.vVertices[j + 2] - curSource.vVertices[j]);
                    Vector2 texSpan = (curSource.vUV[j + 2] - curSource.vUV[j]);
                    Vector2 coefficients = new Vector2(texSpan.x / coordSpan.x, texSpan.y / coordSpan.y);
                    curSource.vClipCoefficients[j] = coefficients;
                    curSource.vClipCoefficients[j + 1] = coefficients;
                    curSource.vClipCoefficients[j + 2] = coefficients;
                    curSource.vClipCoefficients[j + 3] = coefficients;
                }
                // Glyph metadata is taken from theList by counting quads. This lines up because
                // empty rects were filtered out of theList above.
                if (theList[nParsed].type != ImageRectType.Image)
                {
                    // Vertex j belongs to rect nParsed + j / 4, so vertices 4 to 7 read the second
                    // rect. Rebuild writes this 0 or 1 into the vertex color alpha.
                    int[] vChannelIds = new int[nVerticesCount];
                    for (int j = 0; j < nVerticesCount; ++j)
                    {
                        vChannelIds[j] = (theList[nParsed + j / 4].type & ImageRectType.GlyphChannel1) != 0 ? 0 : 1;
                    }
                    curSource.vChannelIds = vChannelIds;
                    // Reading only the first rect is enough, because CanMergeRects put only rects
                    // with the same GlyphWithBorder bit into one source.
                    curSource.renderBorderForGlyphs = ((theList[nParsed].type & ImageRectType.GlyphWithBorder) != 0);
                }
                nParsed += nVerticesCount / 4;
            }

            return vResult;
        }

        /// <summary>
        /// Left-multiplies, so the newest transform acts last on the vertices. SetTransform
        /// followed by RotateAround shifts first and then rotates the shifted shape.
        /// </summary>
        private void ApplyTransformation(int nGeometryId, Matrix4x4 mTransform)
        {
            Geometry geometry = vGeometryList[nGeometryId];
            geometry.mTransform = mTransform * geometry.mTransform;
        }

        /// <summary>
        /// Joins each batch's Print in list order.
        /// </summary>
        private String PrintBatches()
        {
            int nBatchId = vBatchesList.Head();
            string strResult = String.Empty;
            while (nBatchId != -1)
            {
                strResult += vBatchesList[nBatchId].Print();
                nBatchId = vBatchesList.Next(nBatchId);
            }
            return strResult;
        }

        /// <summary>
        /// Joins each geometry's Print in list order.
        /// </summary>
        private String PrintGeometriess()
        {
            int nGeomId = vGeometryList.Head();
            string strResult = String.Empty;
            while (nGeomId != -1)
            {
                strResult += vGeometryList[nGeomId].Print();
                nGeomId = vGeometryList.Next(nGeomId);
            }
            return strResult;
        }

        /// <summary>
        /// Calls to this method are dropped unless the SELF_CHECK symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("SELF_CHECK")]
        private void SelfCheck()
        {
            System.Collections.Generic.List<SubgeometryID> vSubGeomList = new List<SubgeometryID>();
            int nCurBatch = vBatchesList.Head();
            while (nCurBatch != -1)
            {
                nCurBatch = vBatchesList.Next(nCurBatch);
            }
            int nPos = 0;
            int nCurGeometry = vGeometryList.Head();
            while (nCurGeometry != -1)
            {
                Geometry curGeometry = vGeometryList[nCurGeometry];
                int nCount = curGeometry.vBatchesLinks.Count;
                for (int i = 0; i < nCount; ++i)
                {
                    if (nPos < vSubGeomList.Count)
                    {
                        if (vSubGeomList[nPos].nGeometryId == nCurGeometry)
                        {
                            if (vSubGeomList[nPos].nBatchInGeometryId != i)
                            {
                            }
                        }
                    }
                    ++nPos;
                }
                nCurGeometry = vGeometryList.Next(nCurGeometry);
            }
        }

        /// <summary>
        /// Address of one mesh source: a geometry id plus an index into that geometry's
        /// vBatchesLinks. RemoveGeometry blanks a slot to (-1,-1).
        /// </summary>
        private struct SubgeometryID
        {
            public SubgeometryID(int nGeometryId, int nBatchInGeometryId)
            {
                this.nGeometryId = nGeometryId;
                this.nBatchInGeometryId = nBatchInGeometryId;
            }
            public int nGeometryId;
            public int nBatchInGeometryId;
        }

        /// <summary>
        /// One mesh and one material covering a run of mesh sources in draw order. listOfGeometry
        /// and listOfGeometryFlags are parallel lists and must always have the same length and
        /// order.
        /// </summary>
        private class Batch
        {
            /// <summary>
            /// ADD: newly appended. REFRESH: its data changed. PERSIST: already written into the
            /// mesh. REMOVE: a dead slot that stays until ClearOldSubmeshesList compacts the lists.
            /// </summary>
            private enum GeometryFlag { PERSIST, REMOVE, ADD, REFRESH };
            private IndexedList<Batch> vBatchesRef;
            private IndexedList<Geometry> vGeometriesRef;
            public Mesh mesh;
            public UnityEngine.Material material;
            /// <summary>
            /// True when the material came from UnityMaterialPool and has to be handed back; false
            /// for a caller's customMaterial, which the batch does not free.
            /// </summary>
            public bool bInternalMaterial;
            private int nThisId;
            List<SubgeometryID> listOfGeometry = new List<SubgeometryID>();
            List<GeometryFlag> listOfGeometryFlags = new List<GeometryFlag>();
            /// <summary>
            /// Set by every change to the slots or their data. Refresh only re-splits a batch when
            /// it is set, and Rebuild only rewrites the mesh when it is set.
            /// </summary>
            public bool bNeedToUpdate;
            /// <summary>
            /// Frame id of the last Rebuild, -1 before the first one.
            /// </summary>
            public int nLastRebuildTime;
            /// <summary>
            /// Decided by the first live slot; a batch with no live slot counts as not clamped.
            /// Draw uses it to choose between the camera-only matrix and the per-batch matrix.
            /// </summary>
            public bool Clamped
            {
                get
                {
                    MeshSource sampleMeshSource = GetFirstValidMeshSource();
                    return sampleMeshSource != null ? !sampleMeshSource.clipRect.IsEmpty : false;
                }
            }
            public Batch(IndexedList<Batch> vBatches, IndexedList<Geometry> vGeometries)
            {
                vBatchesRef = vBatches;
                vGeometriesRef = vGeometries;
            }
            /// <summary>
            /// Must receive the id vBatchesRef gave this batch; the batch uses it to find its
            /// neighbours and to link geometries back to itself.
            /// </summary>
            public void Init(int nThisId)
            {
                this.nThisId = nThisId;
                bNeedToUpdate = true;
                bInternalMaterial = true;
                nLastRebuildTime = -1;
            }
            /// <summary>
            /// Callers remove the batch from vBatchesRef before this. It returns any material it
            /// owns and its mesh to the pools and forgets its slots.
            /// </summary>
            public void DeInit()
            {
                if (bInternalMaterial)
                {
                    UnityMaterialPool.Free(material);
                }
                UnityMeshPool.FreeMesh(mesh);
                listOfGeometry.Clear();
                listOfGeometryFlags.Clear();
                material = null;
                mesh = null;
                nThisId = -1;
                bNeedToUpdate = false;
            }

            /// <summary>
            /// Marks every slot of this geometry REMOVE and blanks its id, so later searches by id
            /// no longer find it. The slots stay until ClearOldSubmeshesList runs.
            /// </summary>
            public void RemoveGeometry(int nGeometryId)
            {
                int nCount = listOfGeometry.Count;
                for (int i = 0; i < nCount; ++i)
                {
                    if (listOfGeometry[i].nGeometryId == nGeometryId)
                    {
                        listOfGeometryFlags[i] = GeometryFlag.REMOVE;
                        listOfGeometry[i] = new SubgeometryID(-1, -1);
                    }
                }
                bNeedToUpdate = true;
            }

            /// <summary>
            /// Returns the batch that quads placed directly after nGeometryId should be appended
            /// to. An empty batch returns itself. Otherwise a new batch B1 goes after this one. If
            /// live slots follow the geometry, they move to B1, and a second new batch is put
            /// between this one and B1, giving this [.., geometry] | new | B1[tail]. If the
            /// geometry is not found, the empty B1 is returned and nothing moves.
            /// </summary>
            public int InsertBatchAfterThisGeometry(int nGeometryId)
            {
                int nListSize = listOfGeometry.Count;
                if (nListSize == 0)
                {
                    return nThisId;
                }
                int nGeometryPosition = -1;
                for (int i = 0; i < listOfGeometry.Count; ++i)
                {
                    if (listOfGeometryFlags[i] != GeometryFlag.REMOVE)
                    {
                        if (listOfGeometry[i].nGeometryId == nGeometryId)
                        {
                            nGeometryPosition = i;
                            break;
                        }
                    }
                }
                Batch newBatch = new Batch(vBatchesRef, vGeometriesRef);
                int nBatchId = vBatchesRef.AddAfter(newBatch, nThisId);
                newBatch.Init(nBatchId);
                if (nGeometryPosition >= 0) //geometry was found
                {
                    if (PushValidGeometryInRangeTo(nGeometryPosition + 1, nListSize, newBatch) > 0)
                    {
                        newBatch = new Batch(vBatchesRef, vGeometriesRef);
                        nBatchId = vBatchesRef.AddAfter(newBatch, nThisId);
                        newBatch.Init(nBatchId);
                    }
                }

                return nBatchId;
            }
            /// <summary>
            /// The first source goes into this batch; each further source gets its own new batch,
            /// chained after the one before. A geometry with three sources therefore starts in
            /// three consecutive batches, which later Refresh passes can merge. Callers only pass
            /// non-empty lists, because [0] is read unconditionally.
            /// </summary>
            public void AppendByGeometryList(List<SubgeometryID> subGeometryList)
            {
                int nCurrentBatchId = nThisId;
                vBatchesRef[nCurrentBatchId].AppendByGeometry(subGeometryList[0]);
                for (int i = 1; i < subGeometryList.Count; ++i)
                {
                    Batch newBatch = new Batch(vBatchesRef, vGeometriesRef);
                    nCurrentBatchId = vBatchesRef.AddAfter(newBatch, nCurrentBatchId);
                    newBatch.Init(nCurrentBatchId);
                    vBatchesRef[nCurrentBatchId].AppendByGeometry(subGeometryList[i]);
                }
                bNeedToUpdate = true;
            }
            public void AppendByGeometry(SubgeometryID subGeometry)
            {
                // Updates the geometry's back-link so the SubGeometry's nBatchId points at this
                // batch, keeping both sides of the link in step.
                vGeometriesRef[subGeometry.nGeometryId].vBatchesLinks[subGeometry.nBatchInGeometryId].nBatchId = nThisId;
                listOfGeometry.Add(subGeometry);
                listOfGeometryFlags.Add(GeometryFlag.ADD);
                bNeedToUpdate = true;
            }

            /// <summary>
            /// Only the first live slot of the geometry switches from PERSIST to REFRESH, but
            /// bNeedToUpdate makes Rebuild rewrite every slot anyway. Slots that
            /// PushValidGeometryInRangeTo marked REMOVE keep their ids, so the REMOVE case keeps
            /// searching.
            /// </summary>
            public void RefreshGeometry(int nGeometryId)
            {
                int nCount = listOfGeometry.Count;
                for (int i = 0; i < nCount; ++i)
                {
                    if (listOfGeometry[i].nGeometryId == nGeometryId)
                    {
                        switch (listOfGeometryFlags[i])
                        {
                            case GeometryFlag.PERSIST:
                                listOfGeometryFlags[i] = GeometryFlag.REFRESH;
                                bNeedToUpdate = true;
                                return;
                            case GeometryFlag.ADD:
                            case GeometryFlag.REFRESH:
                                return;
                            case GeometryFlag.REMOVE:
                            default:
                                break;
                        }
                    }
                }
            }
            /// <summary>
            /// Returns the id of the batch the RefreshGeometry walk should visit next. An unchanged
            /// batch only checks whether it can be folded into the previous batch. A changed batch
            /// gives its leading mergeable slots to the previous batch, or splits its leading run
            /// off into a new batch before itself, then drops its dead slots and deletes itself if
            /// it is left empty.
            /// </summary>
            public int Refresh()
            {
                int nPrevBatchId = vBatchesRef.Previous(nThisId);
                if (!bNeedToUpdate)
                {
                    if (nPrevBatchId != -1)
                    {
                        Batch prevBatch = vBatchesRef[nPrevBatchId];
                        MeshSource prevMeshSource = prevBatch.GetFirstValidMeshSource();
                        // An unchanged batch can still be absorbed when its previous batch has
                        // changed. The walk then goes on from whatever now follows the previous
                        // batch.
                        if (prevMeshSource.CanMerge(GetMeshSource(listOfGeometry[0])))
                        {
                            PushValidGeometryInRangeTo(0, listOfGeometry.Count, prevBatch);
                            vBatchesRef.Remove(nThisId);
                            DeInit();
                            return vBatchesRef.Next(nPrevBatchId);
                        }
                    }
                }
                else
                {
                    // Counts the leading slots the previous batch can take. REMOVE slots count
                    // too, so dead slots do not stop the run.
                    int nMaxSuitableMeshRange = 0;
                    if (nPrevBatchId != -1)
                    {
                        MeshSource prevMeshSource = vBatchesRef[nPrevBatchId].GetFirstValidMeshSource();
                        if (prevMeshSource != null)
                        {
                            nMaxSuitableMeshRange = 0;
                            while (nMaxSuitableMeshRange < listOfGeometry.Count &&
                                  (listOfGeometryFlags[nMaxSuitableMeshRange] == GeometryFlag.REMOVE ||
                                   prevMeshSource.CanMerge(GetMeshSource(listOfGeometry[nMaxSuitableMeshRange]))))
                            {
                                ++nMaxSuitableMeshRange;
                            }
                        }
                    }
                    if (nMaxSuitableMeshRange > 0)
                    {
                        // The slots go to the previous batch through AppendByGeometryList, which
                        // puts only the first one into that batch and chains the rest after it.
                        PushValidGeometryInRangeTo(0, nMaxSuitableMeshRange, vBatchesRef[nPrevBatchId]);
                    }
                    else
                    {
                        // No neighbour can take the front, so the run is measured against this
                        // batch's own first live slot instead.
                        int nFirstValidPos = 0;
                        while (nFirstValidPos < listOfGeometry.Count &&
                               listOfGeometryFlags[nFirstValidPos] == GeometryFlag.REMOVE)
                        {
                            ++nFirstValidPos;
                        }

                        nMaxSuitableMeshRange = nFirstValidPos;
                        while (nMaxSuitableMeshRange < listOfGeometry.Count &&
                              (listOfGeometryFlags[nMaxSuitableMeshRange] == GeometryFlag.REMOVE ||
                               GetMeshSource(listOfGeometry[nFirstValidPos]).CanMerge(GetMeshSource(listOfGeometry[nMaxSuitableMeshRange]))))
                        {
                            ++nMaxSuitableMeshRange;
                        }

                        // The run stops before the end, so the front run is split off into a new
                        // batch placed before this one, and that new batch is visited next.
                        // Example: P[X], this[A,B], all three unable to merge: N[A] is inserted;
                        // visiting N leaves it alone and returns to this batch, which compacts to
                        // [B].
                        if (nMaxSuitableMeshRange < listOfGeometry.Count)
                        {
                            Batch newBatch = new Batch(vBatchesRef, vGeometriesRef);
                            int nNewBatchId = vBatchesRef.AddAfter(newBatch, nPrevBatchId);
                            newBatch.Init(nNewBatchId);
                            PushValidGeometryInRangeTo(0, nMaxSuitableMeshRange, newBatch);
                            return nNewBatchId;
                        }
                    }

                    // Dead slots are dropped only after the moves, because the ranges above are
                    // slot positions.
                    ClearOldSubmeshesList();

                    if (listOfGeometry.Count == 0)
                    {
                        vBatchesRef.Remove(nThisId);
                        DeInit();
                        // Once this batch is deleted, the walk goes on from the previous batch's
                        // successor, or from the head if there is no previous batch.
                        return nPrevBatchId != -1 ? vBatchesRef.Next(nPrevBatchId) : vBatchesRef.Head();
                    }
                }

                return vBatchesRef.Next(nThisId);
            }

            /// <summary>
            /// Rewrites the mesh from every slot, in order. It relies on Refresh having run first:
            /// it reads slot 0 for the material and clip state, and resolves every slot without
            /// checking its flag.
            /// </summary>
            public void Rebuild(string sBasicTexturedShader, string sBasicFillShader,
                                string sBasicClampTextureShader, string sBasicClampFillShader,
                                int nFrameId)
            {
                if (bNeedToUpdate)
                {
                    int nListSize = listOfGeometry.Count;
                    int nTotalValidMeshesCount = 0;
                    for (int i = 0; i < nListSize; ++i)
                    {
                        listOfGeometryFlags[i] = GeometryFlag.PERSIST;
                        var source = GetMeshSource(listOfGeometry[i]);
                        // Holds this source's quad count: its vertices divided by four.
                        int nVerticesNumber = source.vVertices.Length / 4;
                        nTotalValidMeshesCount += nVerticesNumber;
                    }
                    // A new mesh is taken from the pool only when the quad count changes. Sources
                    // of 1, 2 and 4 quads give 7, so a mesh with any other vertex count than 28 is
                    // replaced.
                    if (mesh == null || nTotalValidMeshesCount != mesh.vertexCount / 4)
                    {
                        UnityMeshPool.FreeMesh(mesh);
                        mesh = UnityMeshPool.AllocateMeshForNQuads(nTotalValidMeshesCount);
                    }
                    if (bInternalMaterial)
                    {
                        UnityMaterialPool.Free(material);
                    }

                    material = null;
                    // CreateMaterial sets bInternalMaterial through its out parameter, so the next
                    // Rebuild or DeInit knows whether to free the material.
                    material = GetMeshSource(listOfGeometry[0]).CreateMaterial(out bInternalMaterial);

                    Geom2d.Rect clipRect = GetMeshSource(listOfGeometry[0]).clipRect;

                    bool bOverlay = GetMeshSource(listOfGeometry[0]).vChannelIds != null;

                    int nStartVertex = 0;
                    // Mesh.vertices and Mesh.uv return copies; they are filled here and assigned
                    // back below.
                    Vector3[] vVertices = mesh.vertices;
                    Vector2[] vUV = mesh.uv;
                    Color[] vColors = null;
                    Vector2[] vClipCoefficient = null;
                    if (bOverlay)
                    {
                        // The previous color array is reused only if its length matches the
                        // current vertex count.
                        if (mesh.colors != null && mesh.colors.Length == vVertices.Length)
                        {
                            vColors = mesh.colors;
                        }
                        else
                        {
                            vColors = new Color[vVertices.Length];
                        }
                    }
                    if (!clipRect.IsEmpty)
                    {
                        if (mesh.uv1 != null && mesh.uv1.Length == vVertices.Length)
                        {
                            vClipCoefficient = mesh.uv1;
                        }
                        else
                        {
                            vClipCoefficient = new Vector2[vVertices.Length];
                        }
                    }

                    for (int i = 0; i < nListSize; ++i)
                    {
                        MeshSource curMesh = GetMeshSource(listOfGeometry[i]);
                        // Sources are copied back to back; nStartVertex advances by each source's
                        // vertex count.
                        Array.Copy(curMesh.vVertices, 0, vVertices, nStartVertex, curMesh.vVertices.Length);
                        Array.Copy(curMesh.vUV, 0, vUV, nStartVertex, curMesh.vUV.Length);
                        if (vColors != null)
                        {
                            for (int j = 0; j < curMesh.vVertices.Length; ++j)
                            {
                                // Only the alpha carries data, the glyph channel id (0 or 1); rgb
                                // stays 0.
                                vColors[nStartVertex + j] = new Color(0, 0, 0, curMesh.vChannelIds[j]);
                            }
                        }
                        if (vClipCoefficient != null)
                        {
                            Array.Copy(curMesh.vClipCoefficients, 0, vClipCoefficient, nStartVertex, curMesh.vClipCoefficients.Length);
                        }

                        nStartVertex += curMesh.vVertices.Length;
                    }
                    mesh.vertices = vVertices;
                    mesh.uv = vUV;
                    if (vColors != null)
                    {
                        mesh.colors = vColors;
                    }
                    if (vClipCoefficient != null)
                    {
                        mesh.uv1 = vClipCoefficient;
                    }

                    bNeedToUpdate = false;
                    nLastRebuildTime = nFrameId;
                }
            }
            /// <summary>
            /// Compares the sources in slot 0 of each batch, whatever their flags.
            /// </summary>
            public bool CanMerge(Batch batch)
            {
                MeshSource src1 = vGeometriesRef[listOfGeometry[0].nGeometryId].vBatchesLinks[listOfGeometry[0].nBatchInGeometryId].meshSource;
                MeshSource src2 = batch.vGeometriesRef[batch.listOfGeometry[0].nGeometryId].vBatchesLinks[batch.listOfGeometry[0].nBatchInGeometryId].meshSource;
                return src1.CanMerge(src2);
            }

            /// <summary>
            /// A batch with one slot applies that geometry's transform, which Geometry.GetTransform
            /// reduces to identity for batchable geometry. A batch with more slots uses mTransform
            /// unchanged. Example: a lone non-batchable geometry shifted by (10,0) draws with
            /// mTransform times a translation of (10,0).
            /// </summary>
            public Matrix4x4 GetFinalTransform(Matrix4x4 mTransform)
            {
                if (listOfGeometry.Count == 1)
                {
                    Geometry geometry = vGeometriesRef[listOfGeometry[0].nGeometryId];
                    return mTransform * geometry.GetTransform();
                }
                return mTransform;
            }
            /// <summary>
            /// Moves the live slots in [nBeginPos, nEndPos) to dstBatch, in order, and marks them
            /// REMOVE here while keeping their ids. Only a move that happens marks this batch for
            /// update. It returns the number of slots moved, which can be 0 even when the range
            /// contains REMOVE slots.
            /// </summary>
            private int PushValidGeometryInRangeTo(int nBeginPos, int nEndPos, Batch dstBatch)
            {
                List<SubgeometryID> vMeshSurcesToPush = new List<SubgeometryID>();
                for (int i = nBeginPos; i < nEndPos; ++i)
                {
                    GeometryFlag flag = listOfGeometryFlags[i];
                    SubgeometryID geomBatchLink = listOfGeometry[i];
                    switch (flag)
                    {
                        case GeometryFlag.PERSIST:
                        case GeometryFlag.ADD:
                        case GeometryFlag.REFRESH:
                            vMeshSurcesToPush.Add(geomBatchLink);
                            listOfGeometryFlags[i] = GeometryFlag.REMOVE;
                            break;
                        case GeometryFlag.REMOVE:
                        default:
                            break;
                    }
                }

                int nCount = vMeshSurcesToPush.Count;
                if (nCount > 0)
                {
                    bNeedToUpdate = true;
                    dstBatch.AppendByGeometryList(vMeshSurcesToPush);
                }

                return nCount;
            }

            /// <summary>
            /// Follows the slot's address into the geometry; slots blanked to (-1,-1) must not
            /// reach here.
            /// </summary>
            private MeshSource GetMeshSource(SubgeometryID geometryBatchId)
            {
                return vGeometriesRef[geometryBatchId.nGeometryId].vBatchesLinks[geometryBatchId.nBatchInGeometryId].meshSource;
            }

            /// <summary>
            /// Returns null when every slot is REMOVE, or when there are no slots.
            /// </summary>
            private MeshSource GetFirstValidMeshSource()
            {
                int nListSize = listOfGeometry.Count;
                for (int i = 0; i < nListSize; ++i)
                {
                    if (listOfGeometryFlags[i] != GeometryFlag.REMOVE)
                    {
                        return GetMeshSource(listOfGeometry[i]);
                    }
                }
                return null;
            }

            /// <summary>
            /// Stable in-place compaction of both parallel lists. Flags [P, R, A, R] become [P, A],
            /// with their ids moving along with them.
            /// </summary>
            private void ClearOldSubmeshesList()
            {
                int nNewIndex = 0;
                int nListSize = listOfGeometry.Count;
                for (int i = 0; i < nListSize; ++i)
                {
                    GeometryFlag flag = listOfGeometryFlags[i];
                    if (flag != GeometryFlag.REMOVE)
                    {
                        if (nNewIndex != i)
                        {
                            listOfGeometryFlags[nNewIndex] = listOfGeometryFlags[i];
                            listOfGeometry[nNewIndex] = listOfGeometry[i];
                        }
                        ++nNewIndex;
                    }
                }
                if (nNewIndex != nListSize)
                {
                    listOfGeometry.RemoveRange(nNewIndex, nListSize - nNewIndex);
                    listOfGeometryFlags.RemoveRange(nNewIndex, nListSize - nNewIndex);
                }
            }

            /// <summary>
            /// Debug text: the mesh and material, the bounds as x;y;width;height for a single-quad
            /// mesh, then each slot with its flag.
            /// </summary>
            public String Print()
            {
                string strResult = "-Mesh#" + nThisId + "\n";
                string sMeshResult = "null";
                string sMaterialResult = "null";
                if (mesh != null)
                {
                    sMeshResult = "Vert" + mesh.vertexCount + "|Tri" + mesh.triangles.Length;
                }
                if (material != null)
                {
                    sMaterialResult = "Shader" + material.shader.name +
                              "|Texture:"
                              + (material.HasProperty("_MainTex") ? material.mainTexture.ToString() : "null") + "|Color:"
                              + (material.HasProperty("_Color") ? material.color.ToString() : "null");
                }
                strResult += "[mesh:" + sMeshResult + " | material:" + sMaterialResult + "]\n";
                if (mesh != null && mesh.vertexCount == 4)
                {
                    var pt00 = new Vector2(mesh.vertices[0].x, mesh.vertices[0].y);
                    var pt11 = new Vector2(mesh.vertices[0].x, mesh.vertices[0].y);
                    for (int i = 1; i < 4; ++i)
                    {
                        pt00.x = Mathf.Min(pt00.x, mesh.vertices[i].x);
                        pt00.y = Mathf.Min(pt00.y, mesh.vertices[i].y);
                        pt11.x = Mathf.Max(pt11.x, mesh.vertices[i].x);
                        pt11.y = Mathf.Max(pt11.y, mesh.vertices[i].y);
                    }
                    strResult += "[" + pt00.x + ";" + pt00.y + ";" + (pt11.x - pt00.x) + ";" + (pt11.y - pt00.y) + "]\n";
                }
                int nListSize = listOfGeometry.Count;
                for (int i = 0; i < nListSize; ++i)
                {
                    strResult += listOfGeometryFlags[i] + " - (" + listOfGeometry[i].nGeometryId + "," + listOfGeometry[i].nBatchInGeometryId + ")";

                    if (listOfGeometryFlags[i] == GeometryFlag.REMOVE)
                    {
                        continue;
                    }

                    var vertexSource = GetMeshSource(listOfGeometry[i]);
                    strResult += "CustomMaterial:" + (vertexSource.customMaterial != null) + " Texture:" + (vertexSource.texture == null ? "null" : vertexSource.texture.ToString()) + " Color:" + vertexSource.color;
                    strResult += " DBG_STR=\"" + vGeometriesRef[listOfGeometry[i].nGeometryId].DebugString + "\"\n";

                }

                return strResult;
            }

            /// <summary>
            /// Calls to this method are dropped unless the SELF_CHECK symbol is defined.
            /// </summary>
            [System.Diagnostics.Conditional("SELF_CHECK")]
            public void SelfCheck()
            {
                int nPrevBatch = vBatchesRef.Previous(nThisId);
                if (nPrevBatch != -1)
                {
                    MeshSource thisMaterial = GetMeshSource(listOfGeometry[0]);
                    MeshSource prevMaterial = vBatchesRef[nPrevBatch].GetMeshSource(vBatchesRef[nPrevBatch].listOfGeometry[0]);
                }

                bool among = false;
                for (int nPos = 0; nPos < listOfGeometryFlags.Count; ++nPos)
                {
                    if (listOfGeometryFlags[nPos] != GeometryFlag.PERSIST)
                    {
                        among = true;
                    }
                }
            }

            /// <summary>
            /// Appends every slot not marked REMOVE; calls are dropped unless SELF_CHECK is
            /// defined.
            /// </summary>
            [System.Diagnostics.Conditional("SELF_CHECK")]
            public void DumpValidGeometry(System.Collections.Generic.List<SubgeometryID> vDst)
            {
                for (int i = 0; i < listOfGeometry.Count; ++i)
                {
                    if (listOfGeometryFlags[i] != GeometryFlag.REMOVE)
                    {
                        vDst.Add(listOfGeometry[i]);
                    }
                }
            }
        };

        /// <summary>
        /// Quads, four vertices each, with per-vertex UVs, clip coefficients and optional glyph
        /// channel ids, plus the fields that choose the material. A Geometry's SubGeometry and a
        /// batch slot both reach the same object, so AdjustColor and SetClipping changes appear at
        /// the next Rebuild.
        /// </summary>
        private class MeshSource
        {
            public Vector3[] vVertices;
            public Vector2[] vUV;
            public Vector2[] vClipCoefficients;
            public int[] vChannelIds;
            public Color color;
            public Texture texture;
            public bool renderBorderForGlyphs;
            public Material customMaterial;
            public Geom2d.Rect clipRect = Geom2d.Rect.Empty;
            /// <summary>
            /// SetGeometry overwrites this with the owning geometry's CanBatch.
            /// </summary>
            public bool isMergePossible = true;

            public MeshSource()
            {
            }

            /// <summary>
            /// Sources merge only if every field that feeds CreateMaterial matches: texture, exact
            /// color, custom material, clip rect, glyph or not, and for glyphs the border flag. The
            /// same object always merges with itself, even when it is marked unmergeable.
            /// </summary>
            public bool CanMerge(MeshSource mesh)
            {
                return (isMergePossible && mesh.isMergePossible &&
                    texture == mesh.texture &&
                    color == mesh.color &&
                    customMaterial == mesh.customMaterial &&
                    clipRect == mesh.clipRect &&
                    ((vChannelIds == null) == (mesh.vChannelIds == null)) &&
                    (vChannelIds == null || renderBorderForGlyphs == mesh.renderBorderForGlyphs)) ||
                    this == mesh;
            }
            
            /// <summary>
            /// A custom material is returned as it is and not owned. Otherwise a pool material is
            /// chosen: texture without channel ids gives textured, texture with channel ids gives
            /// text (with _UseBorder set from renderBorderForGlyphs), and no texture gives fill.
            /// The -Clamp variant is used when clipRect is non-empty.
            /// </summary>
            public Material CreateMaterial(out bool bInternalMaterial)
            {
                if (customMaterial != null)
                {
                    bInternalMaterial = false;
                    return customMaterial;
                }
                bInternalMaterial = true;
                Material material = null;
                if (texture != null)
                {
                    if (vChannelIds == null)
                    {
                        if (clipRect.IsEmpty)
                        {
                            material = UnityMaterialPool.Create(sTexturedShaderName);
                        }
                        else
                        {
                            material = UnityMaterialPool.Create(sClampedTexturedShaderName);
                        }
                    }
                    else
                    {
                        if (clipRect.IsEmpty)
                        {
                            material = UnityMaterialPool.Create(sTextShaderName);
                        }
                        else
                        {
                            material = UnityMaterialPool.Create(sClampedTextShaderName);
                        }
                        material.SetFloat("_UseBorder", renderBorderForGlyphs ? 0.0f : 1.0f);
                    }
                    material.mainTexture = texture;
                }
                else
                {
                    if (clipRect.IsEmpty)
                    {
                        material = UnityMaterialPool.Create(sFillShaderName);
                    }
                    else
                    {
                        material = UnityMaterialPool.Create(sClampedFillShaderName);
                    }
                }
                // Only pool materials get the source color; a custom material is left untouched.
                material.color = color;
                if (!clipRect.IsEmpty)
                {
                    // LT and RB take the clip rect's pt00 and pt11 corners; SetClipping writes the
                    // same uniforms on batches that are already built.
                    material.SetVector("LT", new Vector4((float)clipRect.pt00.x, (float)clipRect.pt00.y, 0.0f, 0.0f));
                    material.SetVector("RB", new Vector4((float)clipRect.pt11.x, (float)clipRect.pt11.y, 0.0f, 0.0f));
                }
                return material;
            }
        }

        /// <summary>
        /// One caller-visible drawable. Its position in vGeometriesRef is its draw position, and it
        /// owns the mesh sources from its last Set call, each linked to the batch that holds it.
        /// </summary>
        private class Geometry
        {
            public class SubGeometry
            {
                public MeshSource meshSource;
                /// <summary>
                /// Stays -1 until AppendByGeometry puts the source into a batch.
                /// </summary>
                public int nBatchId = -1;
            };

            private IndexedList<Batch> vBatchesRef;
            private IndexedList<Geometry> vGeometriesRef;
            private int nThisId;
            private bool bNeedToBatch;
            public Geom2d.Rect boundingBox;
            /// <summary>
            /// Copied onto every mesh source by SetGeometry and SetClipping.
            /// </summary>
            public Geom2d.Rect clipRect;
            bool bInitialized = false;
            public bool bNeedUpdate;

            /// <summary>
            /// Built up by ApplyTransformation; GetTransform only returns it for geometry that
            /// cannot be batched.
            /// </summary>
            public Matrix4x4 mTransform = Matrix4x4.identity;

            private string dbgInfo = string.Empty;
            public System.Collections.Generic.List<SubGeometry> vBatchesLinks = new List<SubGeometry>();

            public Geometry(IndexedList<Batch> vBatches, IndexedList<Geometry> vGeometries)
            {
                vBatchesRef = vBatches;
                vGeometriesRef = vGeometries;
            }

            public string DebugString
            {
                get { return dbgInfo; }
            }

            public bool CanBatch
            {
                get { return bNeedToBatch; }
            }

            /// <summary>
            /// Called once, right after the geometry is added to the list, with the id the list
            /// gave it. The clip rect starts empty.
            /// </summary>
            public void Init(int nGeometryId, bool bNeedToBatch, string sDbgInfo)
            {
                bInitialized = true;
                nThisId = nGeometryId;
                this.bNeedToBatch = bNeedToBatch;
                dbgInfo = sDbgInfo;
                clipRect = Geom2d.Rect.Empty;
                bNeedUpdate = false;
            }
            /// <summary>
            /// Tells each batch holding one of its sources to mark that geometry's slots REMOVE,
            /// then forgets the sources.
            /// </summary>
            public void DeInit()
            {
                int nListSize = vBatchesLinks.Count;
                for (int i = 0; i < nListSize; ++i)
                {
                    vBatchesRef[vBatchesLinks[i].nBatchId].RemoveGeometry(nThisId);
                }
                vBatchesLinks.Clear();
                nThisId = -1;
                bInitialized = false;
                bNeedUpdate = false;
            }

            public bool Initialized()
            {
                return bInitialized;
            }

            /// <summary>
            /// Batchable geometry returns identity, so its mTransform has no effect on drawing.
            /// </summary>
            public Matrix4x4 GetTransform()
            {
                if (CanBatch)
                {
                    return Matrix4x4.identity;
                }
                return mTransform;
            }

            /// <summary>
            /// Returns the batch holding this geometry's last source. A geometry without sources
            /// asks the previous geometry, recursively, and -1 comes back when none before it has
            /// sources.
            /// </summary>
            public int GetLastBatchId()
            {
                if (vBatchesLinks.Count == 0)
                {
                    int nPrevGeometryId = vGeometriesRef.Previous(nThisId);
                    if (nPrevGeometryId == -1)
                    {
                        return -1;
                    }
                    return vGeometriesRef[nPrevGeometryId].GetLastBatchId();
                }
                return vBatchesLinks[vBatchesLinks.Count - 1].nBatchId;
            }

            /// <summary>
            /// The old slots are marked REMOVE and the same sources are appended again with the
            /// same indices after nAfterGeometyId. vBatchesLinks is kept, and AppendByGeometry
            /// rewrites each nBatchId.
            /// </summary>
            public void PlaceAfter(int nAfterGeometyId)
            {
                RemoveCurrentGeometryFromBatches();
                List<SubgeometryID> vMeshHolders = new List<SubgeometryID>();
                int nListSize = vBatchesLinks.Count;
                for (int i = 0; i < nListSize; ++i)
                {
                    vMeshHolders.Add(new SubgeometryID(nThisId, i));
                }
                PlaceGeometryAfter(nAfterGeometyId, vMeshHolders);
            }

            /// <summary>
            /// Drops the old slots, replaces the sources, and re-places them after whatever
            /// geometry now precedes this one. An empty list just leaves the geometry with no
            /// slots.
            /// </summary>
            public void SetGeometry(List<MeshSource> theGeometry, Geom2d.Rect theBBox)
            {
                RemoveCurrentGeometryFromBatches();
                vBatchesLinks.Clear();
                List<SubgeometryID> vMeshHolders = new List<SubgeometryID>();
                for (int i = 0; i < theGeometry.Count; ++i)
                {
                    SubGeometry subGeometry = new SubGeometry();
                    subGeometry.meshSource = theGeometry[i];
                    // Writes onto the caller's MeshSource objects, so they carry this geometry's
                    // merge flag and clip rect.
                    subGeometry.meshSource.isMergePossible = CanBatch;
                    subGeometry.meshSource.clipRect = clipRect;
                    vBatchesLinks.Add(subGeometry);
                    vMeshHolders.Add(new SubgeometryID(nThisId, i));
                }
                boundingBox = theBBox;

                int nPrevId = vGeometriesRef.Previous(nThisId);
                PlaceGeometryAfter(nPrevId, vMeshHolders);
            }

            public void AdjustColor(Color color)
            {
                int nCount = vBatchesLinks.Count;
                for (int i = 0; i < nCount; ++i)
                {
                    // Component-wise product: (1,1,1,0.5) times (1,0,0,1) gives (1,0,0,0.5).
                    Color resultColor = vBatchesLinks[i].meshSource.color * color;
                    vBatchesLinks[i].meshSource.color = resultColor;
                    vBatchesRef[vBatchesLinks[i].nBatchId].RefreshGeometry(nThisId);
                }
            }

            public void SetClipping(Geom2d.Rect rect)
            {
                // Two non-empty clip rects share a shader, so a batch that is already built gets
                // its LT/RB uniforms moved, and is still marked for rebuild since it may hold other
                // geometries. Going to or from an empty rect changes the shader, so the affected
                // batches are marked for a full rebuild.
                if (clipRect != rect)
                {
                    int nCount = vBatchesLinks.Count;
                    if (!clipRect.IsEmpty && !rect.IsEmpty)
                    {
                        for (int i = 0; i < nCount; ++i)
                        {
                            Batch batch = vBatchesRef[vBatchesLinks[i].nBatchId];
                            if (!batch.bNeedToUpdate)
                            {
                                batch.material.SetVector("LT", new Vector4((float)rect.pt00.x, (float)rect.pt00.y, 0.0f, 0.0f));
                                batch.material.SetVector("RB", new Vector4((float)rect.pt11.x, (float)rect.pt11.y, 0.0f, 0.0f));
                            }
                            batch.bNeedToUpdate = true;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < nCount; ++i)
                        {
                            Batch batch = vBatchesRef[vBatchesLinks[i].nBatchId];
                            batch.bNeedToUpdate = true;
                        }
                    }
                    // The sources are updated as well, so CanMerge and CreateMaterial see the new
                    // rect at the next refresh.
                    clipRect = rect;
                    for (int i = 0; i < nCount; ++i)
                    {
                        vBatchesLinks[i].meshSource.clipRect = rect;
                    }
                   
                }
            }

            /// <summary>
            /// Skips sources that are not yet in any batch. Because RemoveGeometry marks every slot
            /// of this geometry, a batch holding several of its sources gets the same call more
            /// than once, and the result is the same.
            /// </summary>
            private void RemoveCurrentGeometryFromBatches()
            {
                int nListSize = vBatchesLinks.Count;
                for (int i = 0; i < nListSize; ++i)
                {
                    if (vBatchesLinks[i].nBatchId != -1)
                    {
                        vBatchesRef[vBatchesLinks[i].nBatchId].RemoveGeometry(nThisId);
                    }
                }
                bNeedUpdate = true;
            }
            /// <summary>
            /// Walks back from nAfterGeometryId to the nearest geometry that has sources. If there
            /// is none, the holders go into a new first batch; otherwise the batch holding that
            /// geometry's last source opens a place directly after it. Example: G1 in batch 5, then
            /// an empty G2: placing after G2 walks back to G1 and calls
            /// InsertBatchAfterThisGeometry(G1) on batch 5.
            /// </summary>
            private void PlaceGeometryAfter(int nAfterGeometryId, List<SubgeometryID> vMeshHolders)
            {
                if (vMeshHolders.Count > 0)
                {
                    while (nAfterGeometryId != -1 && vGeometriesRef[nAfterGeometryId].vBatchesLinks.Count == 0)
                    {
                        nAfterGeometryId = vGeometriesRef.Previous(nAfterGeometryId);
                    }

                    int nPlaceToBatch;
                    if (nAfterGeometryId == -1)
                    {
                        Batch newBatch = new Batch(vBatchesRef, vGeometriesRef);
                        nPlaceToBatch = vBatchesRef.AddFirst(newBatch);
                        newBatch.Init(nPlaceToBatch);
                    }
                    else
                    {
                        int nLastBatch = vGeometriesRef[nAfterGeometryId].GetLastBatchId();
                        // That geometry's last source has no batch id, so the holders go into a
                        // new batch at the front.
                        if (nLastBatch == -1)
                        {
                            Batch newBatch = new Batch(vBatchesRef, vGeometriesRef);
                            nPlaceToBatch = vBatchesRef.AddFirst(newBatch);
                            newBatch.Init(nPlaceToBatch);
                        }
                        else
                        {
                            nPlaceToBatch = vBatchesRef[nLastBatch].InsertBatchAfterThisGeometry(nAfterGeometryId);
                        }
                    }

                    vBatchesRef[nPlaceToBatch].AppendByGeometryList(vMeshHolders);
                }
                bNeedUpdate = true;
            }

            /// <summary>
            /// Debug line: the id and debug string, then (batch id) and vertex count for each
            /// source.
            /// </summary>
            public String Print()
            {
                string strResult = "-Geometry#" + nThisId + "   \"" + DebugString + "\"\n";
                int nSize = vBatchesLinks.Count;
                for (int nPos = 0; nPos < nSize; ++nPos)
                {
                    strResult += "(" + vBatchesLinks[nPos].nBatchId + ")";
                    strResult += vBatchesLinks[nPos].meshSource.vVertices.Length;
                }
                strResult += "\n";
                return strResult;
            }
        };
    }
}
