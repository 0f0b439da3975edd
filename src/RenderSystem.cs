/*
 * Builds the per-frame instance data for a tile-based world and draws it with
 * Graphics.DrawProcedural: ground cells, occupant sprites, workers, speech bubbles, tool overlays
 * and debug gizmos. Init must run once before Render. It allocates a shared quad index buffer, a
 * field texture array, and fixed-capacity CPU arrays paired with GPU buffers; Destroy releases
 * those buffers. Each Render call first sets shader globals and a culled grid rectangle (MinX,
 * MaxX, MinY, MaxY). The grid and occupant batches read that rectangle while filling their passes,
 * optionally in parallel on the ThreadPool, with the main thread spinning until a shared counter
 * reaches zero. Workers, interaction overlays and debug gizmos are added on the main thread into
 * _pass; then queued sprites are initialised, and every pass is uploaded, drawn and reset to a
 * count of zero for the next frame.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using Assets.Scripts.Systems.InteractionStates;
using MSLib.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Utilities;
using Math = System.Math;
using Random = UnityEngine.Random;

public static class RenderSystem
{
	#region fields

	/// <summary>
	/// Property and layer IDs are looked up once when the class is first used, so the per-frame
	/// Shader.SetGlobal calls and draws pass integers instead of strings.
	/// </summary>
	private static readonly int _MidMapBias = Shader.PropertyToID("MidMapBias");
	private static readonly int _OutlineSize = Shader.PropertyToID("_OutlineSize");
	private static readonly int _BillboardCosAngle = Shader.PropertyToID("BillboardCosAngle");
	private static readonly int _BillboardSinAngle = Shader.PropertyToID("BillboardSinAngle");
	private static readonly int _MainTex = Shader.PropertyToID("_MainTex");
	/// <summary>
	/// Layer indices for the ID colour draws and for flat ground, which also takes the shadow-only
	/// billboard draws; NameToLayer returns -1 if no layer of that name is defined in the project.
	/// </summary>
	private static readonly int _IDLayer = LayerMask.NameToLayer("ID");
	private static readonly int _FlatGroundLayer = LayerMask.NameToLayer("FlatGround");

	/// <summary>
	/// One ground pass per thread slot, each sized for a column slice of the grid; in
	/// single-threaded mode RenderGrid temporarily puts _groundPass into slot 0 instead.
	/// </summary>
	private static GroundPass[] _threadGroundPass;
	/// <summary>
	/// Ground pass with full-grid capacity, filled only by the single-threaded path of RenderGrid.
	/// </summary>
	private static GroundPass _groundPass;
	private static RenderPasses _pass;
	/// <summary>
	/// One pass set per occupant batch, each sized for GridCount / 8 rounded up, while _pass is
	/// sized for the full GridCount (see Init and the RenderPasses constructor).
	/// </summary>
	private static RenderPasses[] _passes;
	/// <summary>
	/// Buffer property name from which the sprite shaders read BillboardData; it is set on each
	/// pass's property block just before drawing.
	/// </summary>
	private static readonly int _Data = Shader.PropertyToID("_Data");
	/// <summary>
	/// Shared index buffer of 2 * GridCount quads; every procedural draw here reads its first Count
	/// * 6 indices, so a single draw can cover at most that many quads.
	/// </summary>
	private static GraphicsBuffer _indexBuffer;
	/// <summary>
	/// Used as a concurrent set, with the byte value ignored: AddSprite, which may run on pool
	/// threads, records sprites it had to skip, and Render initialises them on the main thread.
	/// </summary>
	private static ConcurrentDictionary<SpriteData, byte> _uninitializedSprites;
	/// <summary>
	/// True from Init until the end of the first Render; with OnlySendDataInFirstFrame set, CPU
	/// arrays are uploaded to the GPU buffers only while it is true.
	/// </summary>
	private static bool _firstFrame;
	/// <summary>
	/// Culled grid rectangle written by CalculateFrustumCullingRectangle each frame and read by the
	/// batches and by InCameraFrustrum. MaxX and MaxY act as exclusive ends in the grid loop, RealY
	/// is the unclamped form of MinY, and rowCount is the number of columns, MaxX - MinX.
	/// </summary>
	private static int MinX, MaxX, MinY, MaxY, RealY, rowCount;

	#region multi-threaded

	/// <summary>
	/// One instanced sprite draw: a CPU array of BillboardData and a GPU buffer of equal capacity.
	/// Writers append at Data[Count++]; the draw methods upload entries 0 to Count - 1, issue Count
	/// quads and reset Count to zero. Writing past the capacity throws IndexOutOfRangeException.
	/// </summary>
	public class RenderPass
	{
		/// <summary>
		/// Read only by RenderSinglePass; combined and worker passes are drawn with materials taken
		/// from Game.Settings instead.
		/// </summary>
		public Material Material;
		public ShadowCastingMode CastingMode;
		public bool ReceiveShadow;
		public int Layer;

		public int Count;
		public BillboardData[] Data;
		public ComputeBuffer DataBuffer;
		public MaterialPropertyBlock MaterialPropertyBlock;
		/// <summary>
		/// When true, AddSprite and AddSpriteMainThread use the given position as is instead of
		/// subtracting pivot * scale.
		/// </summary>
		public bool IgnorePivotOffset;
		public bool HorizontalScale;

		/// <summary>
		/// Shorthand for CombinedPass and WorkerPass, whose material, shadow mode and layer are
		/// supplied by RenderCombinedPass and RenderWorkerPass at draw time.
		/// </summary>
		public RenderPass(Texture texture, int count)
			: this(null, texture, ShadowCastingMode.Off, false, count, false, false, 0) { }

		/// <summary>
		/// unsafe is needed for sizeof(BillboardData), which becomes the ComputeBuffer stride;
		/// stride and field order must match what the shaders read. The atlas texture is bound per
		/// pass through its MaterialPropertyBlock, not on the shared material.
		/// </summary>
		public unsafe RenderPass(Material material, Texture texture, ShadowCastingMode castingMode, bool receiveShadow, int count,
								 bool ignorePivotOffset, bool horizontalScale, int layer)
		{
			Material = material;
			CastingMode = castingMode;
			ReceiveShadow = receiveShadow;
			Data = new BillboardData[count];
			DataBuffer = new ComputeBuffer(count, sizeof(BillboardData));
			MaterialPropertyBlock = new MaterialPropertyBlock();
			MaterialPropertyBlock.SetTexture(_MainTex, texture);
			IgnorePivotOffset = ignorePivotOffset;
			HorizontalScale = horizontalScale;
			Layer = layer;
		}

		/// <summary>
		/// Releases only the GPU buffer; the CPU array and the property block are left to the
		/// garbage collector.
		/// </summary>
		public void Cleanup() { DataBuffer.Dispose(); }
	}

	/// <summary>
	/// Ground cells for one draw: Positions holds the grid (x, z) of each enabled cell, and Blends
	/// holds Fields.Length - 1 weight entries per cell in the same order, so cell k's weights start
	/// at Blends[k * (Fields.Length - 1)].
	/// </summary>
	public class GroundPass
	{
		#region fields

		/// <summary>
		/// Number of cells written; RenderGroundPass draws this many quads and then sets it back to
		/// zero.
		/// </summary>
		public int PositionCount;
		public Vector2[] Positions;
		public Vector4[] Blends;
		public int BlendCount;
		public ComputeBuffer PositionBuffer;
		public ComputeBuffer BlendBuffer;
		public MaterialPropertyBlock MaterialPropertyBlock;

		#endregion

		#region constructors

		/// <summary>
		/// The field texture array is set directly on the shared floor material, so every
		/// GroundPass built from it binds the same texture. Blends gets count * Fields.Length - 1
		/// entries; with 4 fields and 8192 cells that is 32767, more than the 8192 * 3 = 24576 a
		/// full slice writes.
		/// </summary>
		public unsafe GroundPass(Material material, Texture2DArray texture, int count)
		{
			material.SetTexture("_MainTextures", texture);
			Positions = new Vector2[count];
			Blends = new Vector4[count * Game.Settings.Fields.Length - 1];
			PositionBuffer = new ComputeBuffer(Positions.Length, sizeof(Vector2));
			BlendBuffer = new ComputeBuffer(Blends.Length, sizeof(Vector4));
			MaterialPropertyBlock = new MaterialPropertyBlock();
		}

		#endregion

		/// <summary>
		/// Releases both GPU buffers; the pass must not be drawn afterwards.
		/// </summary>
		public void Cleanup()
		{
			PositionBuffer.Dispose();
			BlendBuffer.Dispose();
		}
	}

	/// <summary>
	/// The set of passes one thread writes into. _pass is the main-thread set that is actually
	/// drawn. The _passes entries are filled by occupant batches and are drawn by Render after it.
	/// </summary>
	public struct RenderPasses
	{
		/// <summary>
		/// Flat sprites lying on the ground, drawn with PlainMaterial on the FlatGround layer and
		/// receiving shadows.
		/// </summary>
		public RenderPass PlainPass;
		/// <summary>
		/// ID-colour copies of flat sprites, drawn on the ID layer.
		/// </summary>
		public RenderPass PlainPassID;
		public RenderPass BillboardPass;
		public RenderPass BillboardPassID;
		/// <summary>
		/// Upright sprites drawn three times by RenderCombinedPass: once in colour, once casting
		/// shadows only and once as ID colour.
		/// </summary>
		public RenderPass CombinedPass;
		/// <summary>
		/// Sprites using the worker shader, which carry a skin colour; drawn three times by
		/// RenderWorkerPass.
		/// </summary>
		public RenderPass WorkerPass;

		/// <summary>
		/// Capacities scale with the world: count = ceil(GridCount * countMultiplier). For a 256 x
		/// 256 grid and the per-batch multiplier 1/8 that is 8192, giving flat passes 16384 slots,
		/// billboard passes 8192, and the combined and worker passes 24576; Init passes 1 for the
		/// main-thread set.
		/// </summary>
		public RenderPasses(World world, Texture mainAtlas, float countMultiplier)
		{
			var count = Mathf.CeilToInt(world.GridCount * countMultiplier);
			// Flat passes set IgnorePivotOffset, so sprites added through AddSprite land exactly
			// at the position given.
			PlainPass = new RenderPass(Game.Settings.PlainMaterial, mainAtlas, ShadowCastingMode.Off, true,
									   count * 2,
									   true, true, _FlatGroundLayer);
			PlainPassID = new RenderPass(Game.Settings.IDMaterialHorizontal, mainAtlas, ShadowCastingMode.Off, false,
										 count * 2,
										 true, true, _IDLayer);
			BillboardPass = new RenderPass(Game.Settings.BillboardMaterial, mainAtlas, ShadowCastingMode.Off, false,
										   count,
										   false, false, 0);
			BillboardPassID = new RenderPass(Game.Settings.IDMaterial, mainAtlas, ShadowCastingMode.Off, false,
											 count,
											 false, false, _IDLayer);
			CombinedPass = new RenderPass(mainAtlas, count * 3);
			WorkerPass = new RenderPass(mainAtlas, count * 3);
		}

		/// <summary>
		/// Releases the GPU buffers of all six passes.
		/// </summary>
		public void Cleanup()
		{
			PlainPass.Cleanup();
			PlainPassID.Cleanup();
			BillboardPass.Cleanup();
			BillboardPassID.Cleanup();
			CombinedPass.Cleanup();
			WorkerPass.Cleanup();
		}
	}

	/// <summary>
	/// State object handed to ThreadPool work items. Index picks the column slice and ground pass
	/// in RenderGridBatch, and the occupant slice and _passes entry in RenderOccupantBatch, so the
	/// same eight contexts serve both phases.
	/// </summary>
	public class GridBatchContext
	{
		public World World;
		public int Index;
	}

	/// <summary>
	/// Uploaded byte for byte into the ComputeBuffers with stride sizeof(BillboardData), 64 bytes
	/// here: 12 + 8 + 16 + 4 for the vectors and index, 4 * 4 for the colours, and 8 for the last
	/// Vector2. Reordering or resizing fields needs the same change in the shaders.
	/// </summary>
	public struct BillboardData
	{
		public Vector3 Position;
		public Vector2 Scale;
		public Vector4 UVRect;
		public uint TextureIndex;
		/// <summary>
		/// Colour offset around the neutral value 127 per channel (see CreateRGBOffset); alpha
		/// carries opacity, 255 for fully visible.
		/// </summary>
		public Color32 RGBOffset;
		/// <summary>
		/// Entity identity for the ID draws: r and g hold the low 16 bits of the entity ID, b holds
		/// its type, and a is 255 when the sprite may be selected, else 0.
		/// </summary>
		public Color32 IDColor;
		/// <summary>
		/// Its alpha switches the outline on at 255 and off at 0.
		/// </summary>
		public Color32 OutlineColor;
		public Color32 SkinColor;
		public Vector2 Unused;
	}

	#endregion

	/// <summary>
	/// Columns per grid batch: rowCount in single-threaded mode, ceil(rowCount / number of ground
	/// passes) otherwise.
	/// </summary>
	private static int _gridThreadLineCount;

	/// <summary>
	/// One context per thread slot, created in Init.
	/// </summary>
	public static GridBatchContext[] _renderGridBatchContexts;
	/// <summary>
	/// Cached delegate, so queuing a work item each frame does not allocate a new delegate from the
	/// method group.
	/// </summary>
	public static WaitCallback RenderGridBatchAction = RenderGridBatch;

	/// <summary>
	/// Occupants per batch, ceil(FieldOccupants.Count / _passes.Length), set each frame before the
	/// batches run.
	/// </summary>
	private static int _occupantBatchCount;
	public static WaitCallback RenderOccupantBatchAction = RenderOccupantBatch;

	#endregion

	#region methods

	/// <summary>
	/// Must run before the first Render. Builds the index buffer, packs the field textures into one
	/// array texture, and allocates all passes. Their capacities are fixed here from the world's
	/// grid size.
	/// </summary>
	public static void Init(World world)
	{
		_firstFrame = true;
		_uninitializedSprites = new ConcurrentDictionary<SpriteData, byte>();
		// One quad per instance, for twice as many quads as grid cells, which matches the flat
		// passes of the full-size _pass.
		var indexBufferCount = world.GridCount * 2;
		_indexBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Index, indexBufferCount * 6, sizeof(int));
		var indexBuffer = new int[indexBufferCount * 6];
		var i = 0;
		var index = 0;
		// Each quad uses four vertices, index to index + 3, split into triangles (0, 2, 1) and (2,
		// 3, 1); for example the second quad, p = 1, writes 4, 6, 5, 6, 7, 5.
		for (var p = 0; p < indexBufferCount; p++)
		{
			indexBuffer[i++] = index;
			indexBuffer[i++] = index + 2;
			indexBuffer[i++] = index + 1;
			indexBuffer[i++] = index + 2;
			indexBuffer[i++] = index + 3;
			indexBuffer[i++] = index + 1;

			index += 4;
		}

		_indexBuffer.SetData(indexBuffer);
		// One array slice per field type; the first field fixes width, height and format, and each
		// later SetPixels32 writes a whole slice, so all field textures must share size and
		// format. With no fields, fieldArray stays null and Apply throws.
		var fields = Game.Settings.Fields;
		// Global field count shared by the ground shaders.
		Shader.SetGlobalInt("_FieldCount", fields.Length);
		Texture2DArray fieldArray = null;
		for (var i2 = 0; i2 < fields.Length; i2++)
		{
			var texture = fields[i2].Texture;
			if (i2 == 0)
			{
				fieldArray = new Texture2DArray(texture.width, texture.height, fields.Length, texture.format, false);
			}

			fieldArray.SetPixels32(texture.GetPixels32(), i2);
		}

		// Uploads all slices to the GPU once; no mipmaps exist because the mipChain argument above
		// is false.
		fieldArray.Apply();
		_groundPass = new GroundPass(Game.Settings.FloorMaterial, fieldArray, world.GridCount);
		// Slot count for ground slices, batch contexts and occupant pass sets; RenderGrid and
		// RenderOccupants derive their split from the lengths of the arrays made here.
		var threadCount = 8;
		// Capacity for one column slice, for example 256 / 8 * 256 = 8192 cells. The width is
		// divided rounding up, so this covers the widest slice that ceil(rowCount / 8) can make.
		var batchCount = (world.GridWidth + threadCount - 1) / threadCount * world.GridHeight;
		_threadGroundPass = new GroundPass[threadCount];
		_renderGridBatchContexts = new GridBatchContext[threadCount];
		for (var i4 = 0; i4 < _threadGroundPass.Length; i4++)
		{
			_threadGroundPass[i4] = new GroundPass(Game.Settings.FloorMaterial, fieldArray, batchCount);
			_renderGridBatchContexts[i4] = new GridBatchContext
			{
				World = world,
				Index = i4
			};
			var _ = Mathf.Min(i4 * _gridThreadLineCount + _gridThreadLineCount, world.GridWidth);
		}

		var tex = Game.Settings.MainAtlasTextures;

		// The main-thread set gets the full capacity because the single-threaded occupant path,
		// workers and overlays all write into it; each of the eight batch sets gets an eighth.
		_pass = new RenderPasses(world, tex, 1);
		_passes = new RenderPasses[threadCount];
		for (var i5 = 0; i5 < _passes.Length; i5++)
		{
			_passes[i5] = new RenderPasses(world, tex, 1f / _passes.Length);
		}
	}

	/// <summary>
	/// Releases every GPU buffer allocated by Init; Render must not be called afterwards until Init
	/// runs again.
	/// </summary>
	public static void Destroy()
	{
		foreach (var pass in _threadGroundPass)
		{
			pass.Cleanup();
		}

		_groundPass.Cleanup();
		_pass.Cleanup();
		foreach (var pass in _passes)
		{
			pass.Cleanup();
		}

		_indexBuffer.Dispose();
	}

	/// <summary>
	/// Runs once per frame on the main thread. The order matters: shader globals and the culling
	/// rectangle come first because the batches read MinX to MaxY. Then all passes are filled,
	/// queued sprites are initialised, and finally each pass is drawn, which also resets its count
	/// so the next frame starts empty.
	/// </summary>
	public static void Render(World world)
	{
		// The same flag zeroes the outline size and skips the overlays and debug gizmos below.
		var hideInteractions = Game.Data.DebugData.HideInteractions || Game.SceneReferences.UIRoot.UIHidden;
		Shader.SetGlobalFloat(_MidMapBias, -0.5f);

		// The outline grows with zoom and shrinks with texture quality; for example Zoom 0.5 gives
		// (1 + 0.5) * 7 = 10.5, and Medium quality halves that to 5.25.
		var outlineSize = hideInteractions ? 0f : (1.0f + Game.Data.World.CameraMovement.Zoom) * 7f;
		var textureQualityMultiplier = 1f;
		var textureQuality = Game.Settings.ActiveTextureQuality;
		// Any other quality value keeps the multiplier at 1.
		switch (textureQuality)
		{
			case ETextureQuality.Low:
				textureQualityMultiplier = 0.25f;
				break;
			case ETextureQuality.Medium:
				textureQualityMultiplier = 0.5f;
				break;
			case ETextureQuality.High:
				textureQualityMultiplier = 1f;
				break;
		}

		outlineSize *= textureQualityMultiplier;
		Shader.SetGlobalFloat(_OutlineSize, outlineSize);
		// Camera pitch in degrees is mapped to radians; Lerp clamps its factor to 0..1, so 45
		// gives PI / 4 (cos and sin about 0.707), while any value above 90, including the 270..360
		// range eulerAngles reports for upward pitch, gives PI / 2.
		var billboardAngle = Game.SceneReferences.Camera.transform.rotation.eulerAngles.x;
		var billboardAngleRad = Mathf.Lerp(0f, Mathf.PI / 2f, billboardAngle / 90f);
		Shader.SetGlobalFloat(_BillboardCosAngle, Mathf.Cos(billboardAngleRad));
		Shader.SetGlobalFloat(_BillboardSinAngle, Mathf.Sin(billboardAngleRad));

		// Must precede RenderGrid and RenderOccupants, which read the bounds it writes.
		CalculateFrustumCullingRectangle(world);
		RenderGrid(world);
		RenderOccupants(world);
		RenderWorkers(world);

		if (!hideInteractions)
		{
			RenderPlayerInteraction(world);
			RenderDebugInfo(world);
		}

		// AddSprite skips sprites that are not initialised and queues them here, so they first
		// appear in the next frame's passes. Every batch has finished by now, so no thread adds to
		// the set between the loop and Clear.
		if (_uninitializedSprites.Count > 0)
		{
			foreach (var sprite in _uninitializedSprites.Keys)
			{
				sprite.Init();
			}

			_uninitializedSprites.Clear();
		}

		// In single-threaded mode only _groundPass holds cells and the thread passes return at
		// once; in multi-threaded mode it is the other way round.
		RenderGroundPass(_groundPass);
		for (var i = 0; i < _threadGroundPass.Length; i++)
		{
			RenderGroundPass(_threadGroundPass[i]);
		}

		// The main-thread _pass set is drawn first, then the _passes sets that occupant batches
		// fill in multi-threaded mode.
		RenderSinglePass(_pass.PlainPass);
		RenderSinglePass(_pass.PlainPassID);
		RenderSinglePass(_pass.BillboardPass);
		RenderSinglePass(_pass.BillboardPassID);
		RenderWorkerPass(_pass.WorkerPass);
		RenderCombinedPass(_pass.CombinedPass);
		for (var i = 0; i < _passes.Length; i++)
		{
			RenderSinglePass(_passes[i].PlainPass);
			RenderSinglePass(_passes[i].PlainPassID);
			RenderSinglePass(_passes[i].BillboardPass);
			RenderSinglePass(_passes[i].BillboardPassID);
			RenderWorkerPass(_passes[i].WorkerPass);
			RenderCombinedPass(_passes[i].CombinedPass);
		}

		// From here on, OnlySendDataInFirstFrame stops the buffer uploads.
		_firstFrame = false;
	}

	/// <summary>
	/// Casts a ray through a viewport point and returns where it meets the ground. If origin and
	/// direction lie on the same side of y = 0, the ray never reaches the ground plane, so the
	/// distance to the plane z = GridHeight is used instead. For example origin (10, 20, -5) and
	/// direction (0, -0.8, 0.6) give distance 20 / 0.8 = 25 and the point (10, 0, 10).
	/// </summary>
	private static Vector3 GridPointFromViewPort(World world, Camera camera, float x, float y)
	{
		var ray = camera.ViewportPointToRay(new Vector3(x, y));
		var intersectZ = ray.origin.z - world.GridHeight;
		var zValue = ray.origin.y > 0 == ray.direction.y > 0 ?
			-(intersectZ / ray.direction.z) :
			-(ray.origin.y / ray.direction.y);
		// A zero direction component makes the division infinite; the point 1000 units along the
		// ray is used then.
		if (float.IsNegativeInfinity(zValue) || float.IsInfinity(zValue))
		{
			zValue = 1000f;
		}

		return ray.GetPoint(zValue);
	}

	/// <summary>
	/// Computes the rectangle of cells worth rendering. When Zoom is above 1 the corners stay at
	/// the grid's corners; otherwise the four viewport corners are projected to the ground and
	/// padded by one cell. The near and far edges are then pulled inside 0..GridHeight along the
	/// left and right edges, and the result is widened by five cells and clamped to the grid.
	/// </summary>
	private static void CalculateFrustumCullingRectangle(World world)
	{
		var cam = Game.SceneReferences.Camera;
		var bounds = new Vector3(0f, 0f, 0f);
		var bounds2 = new Vector3(world.GridWidth, 0f, 0f);
		var bounds3 = new Vector3(0f, 0f, world.GridHeight);
		var bounds4 = new Vector3(world.GridWidth, 0f, world.GridHeight);

		if (world.CameraMovement.Zoom <= 1f)
		{
			bounds = GridPointFromViewPort(world, cam, 0f, 0f) + new Vector3(-1, 0, -1);
			bounds2 = GridPointFromViewPort(world, cam, 1f, 0f) + new Vector3(1, 0, -1);
			bounds3 = GridPointFromViewPort(world, cam, 0f, 1f) + new Vector3(-1, 0, 1);
			bounds4 = GridPointFromViewPort(world, cam, 1f, 1f) + new Vector3(1, 0, 1);
		}

		// Example with GridHeight 256: near z -10 and far z 300 give clampedZMax 256 and lerpZMax
		// (256 + 10) / 310 ≈ 0.858, which moves the far corners back along the side edges to z ≈
		// 256.
		var clampedZMax = Mathf.Clamp(Mathf.RoundToInt(bounds3.z), 0, world.GridHeight);
		var lerpZMax = Mathf.InverseLerp(bounds.z, bounds3.z, clampedZMax);
		bounds3 = Vector3.Lerp(bounds, bounds3, lerpZMax);
		bounds4 = Vector3.Lerp(bounds2, bounds4, lerpZMax);
		// Uses the already moved far corners; in the same example clampedZMin is 0 and lerpZMin =
		// 10 / 266 ≈ 0.038, which moves the near corners up to z ≈ 0.
		var clampedZMin = (uint) Mathf.Clamp(Mathf.RoundToInt(bounds.z), 0, world.GridHeight);
		var lerpZMin = Mathf.InverseLerp(bounds.z, bounds3.z, clampedZMin);
		bounds = Vector3.Lerp(bounds, bounds3, lerpZMin);
		bounds2 = Vector3.Lerp(bounds2, bounds4, lerpZMin);
		// The x range comes from the far corners and the z range from the near and far edges, each
		// widened by five cells; for example bounds3.x = 12.4 gives MinX = RoundToInt(7.4) = 7.
		MinX = Mathf.Clamp(Mathf.RoundToInt(bounds3.x - 5), 0, world.GridWidth);
		MaxX = Mathf.Clamp(Mathf.RoundToInt(bounds4.x + 5), 0, world.GridWidth);
		MinY = Mathf.Clamp(Mathf.RoundToInt(bounds.z - 5), 0, world.GridHeight);
		// Kept unclamped so RenderSingleOccupant can fade occupants near the near edge even when
		// that edge lies outside the grid.
		RealY = Mathf.RoundToInt(bounds.z - 5);
		MaxY = Mathf.Clamp(Mathf.RoundToInt(bounds3.z + 5), 0, world.GridHeight);
		rowCount = MaxX - MinX;
	}

	/// <summary>
	/// Fills the ground passes with the enabled cells inside the culling rectangle.
	/// Single-threaded, the full-size _groundPass is swapped into slot 0, so RenderGridBatch, which
	/// always writes to _threadGroundPass[context.Index], puts all rowCount columns there; the slot
	/// is restored afterwards.
	/// </summary>
	private static void RenderGrid(World world)
	{
		if (!Game.Settings.MultiThreadedRendering)
		{
			_gridThreadLineCount = rowCount;
			var old = _threadGroundPass[0];
			_threadGroundPass[0] = _groundPass;
			RenderGridBatch(_renderGridBatchContexts[0]);
			_threadGroundPass[0] = old;
			return;
		}

		// The counter must be set before any work item is queued; each batch decrements it in a
		// finally block, so an exception in a batch still releases the wait below.
		activeThreads = _threadGroundPass.Length;
		// For rowCount 100 each batch gets 13 columns and the last covers the remaining 9; for
		// rowCount 20 each gets 3, and a batch whose start passes MaxX runs no columns at all
		// because its endX is then below startX.
		_gridThreadLineCount = Mathf.CeilToInt(rowCount / (float) activeThreads);
		// Seven batches go to the pool and the eighth runs on the calling thread.
		for (var i = 0; i < _threadGroundPass.Length - 1; i++)
		{
			ThreadPool.QueueUserWorkItem(RenderGridBatchAction, _renderGridBatchContexts[i]);
		}

		RenderGridBatch(_renderGridBatchContexts[_threadGroundPass.Length - 1]);
		// Spins on the volatile counter, keeping the main thread busy until every batch has
		// decremented it.
		do
		{
		} while (activeThreads > 0);
	}

	#region unsafe code

	/// <summary>
	/// Shared by the grid and occupant phases, which do not overlap because each one spins until
	/// the counter reaches zero before returning.
	/// </summary>
	private static volatile int activeThreads;

	/// <summary>
	/// Appends the enabled cells of one column slice. Fields are stored column by column with z
	/// contiguous, at index x * GridHeight + z, which is why the inner loop steps the pointer by
	/// one and the outer loop by GridHeight. FieldTypeWeights runs parallel to it with fieldCount
	/// entries per cell.
	/// </summary>
	private static unsafe void RenderGridBatch(object contextObject)
	{
		try
		{
			var context = (GridBatchContext) contextObject;
			var world = context.World;
			var startX = MinX + context.Index * _gridThreadLineCount;
			var endX = Mathf.Min(startX + _gridThreadLineCount, MaxX);
			var pass = _threadGroundPass[context.Index];
			var fieldPtr = world.Field(startX, MinY);
			var paddingColumn = world.GridHeight;
			var fieldCount = Game.Settings.Fields.Length - 1;
			// Offset of cell (startX, MinY) in the weight array; for example startX 32, MinY 10,
			// GridHeight 256 and fieldCount 3 give (32 * 256 + 10) * 3 = 24606.
			var blendsPtr = &world.FieldTypeWeights[(startX * world.GridHeight + MinY) * fieldCount];
			var paddingFieldCount = world.GridHeight * fieldCount;
			for (var x = startX; x < endX; x++)
			{
				var column = fieldPtr;
				var blendPart = blendsPtr;
				for (var z = MinY; z < MaxY; z++)
				{
					// Disabled cells write nothing, so Positions and Blends stay in step: each
					// appended position is followed by exactly fieldCount blend entries.
					if ((*column).Enabled)
					{
						pass.Positions[pass.PositionCount++] = new Vector2(x, z);
						for (var j = 0; j < fieldCount; j++)
						{
							pass.Blends[pass.BlendCount++] = blendPart[j];
						}
					}

					++column;
					blendPart += fieldCount;
				}

				// Both pointers move one whole column, which lands on row MinY of the next column
				// because the inner loop only advanced copies.
				fieldPtr += paddingColumn;
				blendsPtr += paddingFieldCount;
			}
		}
		finally
		{
			Interlocked.Decrement(ref activeThreads);
		}
	}

	/// <summary>
	/// Fills occupant sprites. Single-threaded, every occupant goes into the main-thread set _pass
	/// with no frustum test. Multi-threaded, the occupant arrays are cut into _passes.Length
	/// contiguous slices, and each batch writes only into its own _passes entry, so no two threads
	/// share a pass.
	/// </summary>
	private static unsafe void RenderOccupants(World world)
	{
		if (!Game.Settings.MultiThreadedRendering)
		{
			var it = WorldIterators.AllOccupants(world);
			// One BillboardData is reused for all occupants; each call overwrites the fields it
			// draws with, so no new struct is made per occupant.
			BillboardData args = default;
			var time = world.Time.Time;
			while (it.Next())
			{
				RenderSingleOccupant(world, it.Current.Hot, it.Current.Cold, _pass, time, ref args);
			}

			return;
		}

		// For 1000 occupants each batch takes 125; for 10 each takes 2, and batches 5 to 7 start
		// at or beyond the count and loop zero times.
		_occupantBatchCount = Mathf.CeilToInt(world.FieldOccupants.Count / (float) _passes.Length);
		activeThreads = _passes.Length;
		for (var i = 0; i < _passes.Length - 1; i++)
		{
			// The grid contexts are reused, since a batch needs only World and Index.
			ThreadPool.QueueUserWorkItem(RenderOccupantBatchAction, _renderGridBatchContexts[i]);
		}

		RenderOccupantBatch(_renderGridBatchContexts[_passes.Length - 1]);
		do
		{
		} while (activeThreads > 0);
	}
	
	/// <summary>
	/// Inclusive test against the culling rectangle. With the default factor 1 it is MinX &lt;= X
	/// &lt;= MaxX and MinY &lt;= Y &lt;= MaxY; a larger factor widens it, so 1.5 with MinX 30 and
	/// MaxX 60 accepts X from 20 to 90.
	/// </summary>
	public static bool InCameraFrustrum(GridPosition position, float prozentualAddition = 1f) {
		var multiplicator = 1f / prozentualAddition;
		return position.X >= (Mathf.FloorToInt(MinX*multiplicator) ) && position.X <= (Mathf.FloorToInt(MaxX*prozentualAddition) )
												 && position.Y >= (Mathf.FloorToInt(MinY*multiplicator) ) && position.Y <= (Mathf.FloorToInt(MaxY *prozentualAddition));
	}

	/// <summary>
	/// Renders one contiguous slice of occupants into _passes[context.Index], skipping those
	/// outside the culling rectangle.
	/// </summary>
	private static unsafe void RenderOccupantBatch(object c)
	{
		try
		{
			var context = (GridBatchContext) c;
			var batchStart = context.Index * _occupantBatchCount;
			var batchEnd = Mathf.Min(batchStart + _occupantBatchCount, context.World.FieldOccupants.Count);
			var pass = _passes[context.Index];
			// Hot and Cold data sit in parallel arrays indexed alike; the two pointers walk them
			// in lockstep.
			var occupantsHotStart = &context.World.FieldOccupants.Hot[batchStart];
			var occupantsColdStart = &context.World.FieldOccupants.Cold[batchStart];
			var time = context.World.Time.Time;
			BillboardData args = default;
			for (var i = batchStart; i < batchEnd; i++)
			{
				if (InCameraFrustrum(occupantsHotStart->Position))
				{
					RenderSingleOccupant(context.World, occupantsHotStart, occupantsColdStart, pass, time, ref args);
				}

				// Both pointers advance even for culled occupants, so they stay paired.
				occupantsHotStart++;
				occupantsColdStart++;
			}
		}
		finally
		{
			Interlocked.Decrement(ref activeThreads);
		}
	}

	#endregion

	/// <summary>
	/// Appends every sprite and icon of one occupant to the given pass set. Random offset, scale,
	/// flip, tint and animation offset come from a generator seeded with the occupant's Seed, so
	/// they are the same every frame. The order of the RNG calls below fixes which value each gets,
	/// and reordering them changes every occupant's look.
	/// </summary>
	private static unsafe void RenderSingleOccupant(World world, FieldOccupant_Hot* occupant, FieldOccupant_Cold* cold,
													RenderPasses pass, double time, ref BillboardData args)
	{
		var tmpPos = occupant->Position;
		var tmpSet = occupant->Settings;
		var rng = PCG.CreateState((ulong) occupant->Seed, PCG.Stream.OccupantID);
		var randomOffset = RandomUtil.AbsRange(ref rng, tmpSet.RandomOffset);
		// Random scale factor around 1, multiplied by the occupant's own Scale.
		var scaleOffset = 1 + RandomUtil.AbsRange(ref rng, tmpSet.RandomScale);
		scaleOffset *= occupant->Scale;
		var flip = tmpSet.RandomFlip && PCG.CoinFlip(ref rng);
		var rgbOffset = RandomUtil.AbsRange(ref rng, tmpSet.RandomRGBOffset);
		// Grid position plus random offset plus sprite pivot; X feeds the world x coordinate and Y
		// the world z coordinate in DisplayOccupant.
		var testX = tmpPos.X + randomOffset.x + tmpSet.SpritePivot.x;
		var testY = tmpPos.Y + randomOffset.y + tmpSet.SpritePivot.y;
		var tmpY = tmpPos.Y;
		var selectable = true;
		var alpha = 1f;
		var angle = world.CameraMovement.CurrentRotation.eulerAngles.x;
		var totalClamp = RealY;
		// Applies when camera mode is 0 and pitch is below 30 degrees. With RealY 10 the threshold
		// is 15.5: Y 14 gives InverseLerp(12.5, 15.5, 14) = 0.5 and alpha Lerp(0, 0.5, 0.25) =
		// 0.125, while Y 12.5 or less gives alpha 0.
		if (world.CameraMovement.CameraMode == 0 && (totalClamp + 5.5f > tmpY && angle < 30))
		{
			//Fade alpha and don't make selectable because out of range!
			var lerpValue = Mathf.Clamp01(Mathf.InverseLerp(totalClamp + 5.5f - 3, totalClamp + 5.5f, tmpY));
			alpha = Mathf.Lerp(0f, 0.5f, lerpValue * lerpValue);
			selectable = false;
		}

		// Maps an offset in -1..1 to a byte: -1 to 0, 0 to 127 (the neutral value, as in
		// CreateRGBOffset), 1 to 254.
		args.RGBOffset.r = (byte) ((rgbOffset.x + 1f) * 127);
		args.RGBOffset.g = (byte) ((rgbOffset.y + 1f) * 127);
		args.RGBOffset.b = (byte) ((rgbOffset.z + 1f) * 127);
		args.RGBOffset.a = (byte) (alpha * 255);
		// The outline colour and flag are read here and reset at the end of this method, so an
		// outline set on the occupant lasts for one rendered frame.
		args.OutlineColor = occupant->OutlineColor;
		args.SkinColor = new Color32(0, 0, 0, 0);
		var outline = occupant->ShowOutline;
		var randomizedTime = time;
		if (tmpSet.HasRandomAnimationOffset)
		{
			// Shifts the animation clock by PCG.Fraction * 10, so occupants sharing a sprite
			// sequence land on different frames.
			randomizedTime = time + PCG.Fraction(ref rng) * 10;
		}

		var spriteState = occupant->SpriteState;
		// Default skin colour; an occupant that has workers uses its first worker's skin colour
		// instead, which DisplayOccupant applies to worker-shader sprites.
		var skinColor = new Color32(236, 193, 127, 255);
		if (cold->WorkerCount > 0)
		{
			skinColor = world.Workers[cold->Workers.FixedElementField].SkinColor;
		}

		// world.Sprites + SpriteDataIndex points at the first sprite record of this occupant's
		// sequence.
		DisplayOccupant(pass, world.Sprites + occupant->SpriteDataIndex, testX, testY, scaleOffset, randomizedTime,
						spriteState, flip, outline, ref args, occupant->ID, occupant->RoadIndex, selectable, skinColor);
		// Notification icons and road markers are drawn only while interactions and the UI are
		// shown.
		if (!Game.Data.DebugData.HideInteractions && !Game.SceneReferences.UIRoot.UIHidden)
		{
			var position = tmpPos.ToWorldPosition + WorldUtil.ToWorldPosition(randomOffset + tmpSet.SpritePivot);
			// The collection icon appears when the occupant is marked for collection, or when a
			// collection job is taken and its cell belongs to no plot.
			if (cold->MarkedForCollection
				|| (cold->CollectionJobTaken && world.Field(occupant->Position)->PlotID == FieldOccupantID.None))
			{
				var icon = Game.Settings.IconSettings.MarkedForCollectionIcon;
				AddSprite(pass.CombinedPass, icon, position + tmpSet.NotificationPosition, 1f, false,
						  CreateRGBOffset(alpha), args.OutlineColor, occupant->ID, selectable, true, outline);
			}

			// Road buildings being deconstructed get a marker on every covered cell while the
			// destruction tool is not active; that tool draws its own markers in
			// RenderPlayerInteraction.
			if (occupant->Type == OccupantType.Building
				&& world.StateManager.GetCurrentMode() != InteractionMode.DestructionTool
				&& tmpSet.Building.HasFunction(BuildingFunction.Road)
				&& occupant->State == FieldOccupantState.Deconstruction)
			{
				var iterator = WorldIterators.GridRect(world, tmpPos, tmpSet.Size);
				foreach (var gridPosition in iterator)
				{
					var color = Game.Settings.InteractionModeSettings.DestructionToolPassiveColor;
					var settings = Game.Settings.InteractionModeSettings.DestructionToolPassiveImage;
					// Written into this batch's own pass, since RenderSingleOccupant can run on
					// pool threads.
					AddSprite(pass.PlainPass, settings,
							  gridPosition.ToWorldPosition +
							  Vector3.up * Game.Settings.RenderLayerSettings.RoadDeconstructionSpriteYOffset, 1f,
							  false, CreateSubtractRGBOffset(color), default(Color32), occupant->ID, false, false, false);
				}
			}

			// Only the first error message is shown: a flag chosen by the error's type, with the
			// error's own icon drawn at IconOffset from it.
			if (cold->ErrorCount > 0)
			{
				var errorIcon = Game.Settings.IconSettings.ErrorIcons[cold->ErrorMessages.FixedElementField];
				var errorTypeIcon = Game.Settings.IconSettings.ErrorFlags[(byte) errorIcon.Type];
				var errorPosition = position + tmpSet.NotificationPosition;
				// Buildings in construction-related states place the flag at the construction
				// settings' notification position instead.
				if (tmpSet.Building.ConstructionSettings != null
					&& (occupant->State == FieldOccupantState.Construction || occupant->State == FieldOccupantState.None
						|| occupant->State == FieldOccupantState.CleanConstructionSite
						|| occupant->State == FieldOccupantState.Damaged))
				{
					errorPosition = position + tmpSet.Building.ConstructionSettings.NotificationPosition;
				}

				AddSprite(pass.CombinedPass, errorTypeIcon, errorPosition, 1f, false, CreateRGBOffset(alpha),
						  args.OutlineColor, occupant->ID, selectable, true, outline);
				var errorIconIcon = Game.Settings.IconSettings.ErrorIcons[cold->ErrorMessages.FixedElementField].FlagIcon;
				var errorIconIconPos = errorPosition + Game.Settings.IconSettings.IconOffset;
				AddSprite(pass.CombinedPass, errorIconIcon, errorIconIconPos, 1f, false, CreateRGBOffset(alpha),
						  args.OutlineColor, occupant->ID, selectable, false, outline);
			}
		}

		// Plot ground is drawn on every cell in the building radius whose PlotID is this occupant,
		// whether or not interactions are hidden.
		if (occupant->Type == OccupantType.Building
			&& occupant->Settings.Building.HasCustomizablePlot
			&& cold->HasPlot)
		{
			var iterator = WorldIterators.GridCircle(world, occupant->Position, occupant->Settings.Size,
													 occupant->Settings.Building.Radius, false);
			foreach (var gridPosition in iterator)
			{
				if (world.Field(gridPosition)->PlotID == occupant->ID)
				{
					AddSprite(pass.PlainPass, occupant->Settings.Building.PlotGroundImage,
							  gridPosition.ToWorldPosition +
							  Vector3.up * Game.Settings.RenderLayerSettings.PlotRadiusSpriteYOffset, 1f, false,
							  CreateSubtractRGBOffset(Color.white), args.OutlineColor, occupant->ID, false, false, outline);
				}
			}
		}

		// Reset to white with the outline off, so the next frame shows no outline unless it is set
		// again.
		occupant->OutlineColor = new Color32(255, 255, 255, 255);
		occupant->ShowOutline = false;
	}

	/// <summary>
	/// Adds all visible workers, their carried resources and their speech bubbles to the
	/// main-thread set _pass, always from the main thread.
	/// </summary>
	static void RenderWorkers(World world)
	{
		// Used as the outline colour: its alpha is set per worker to 255 when the worker is
		// highlighted and 0 otherwise.
		var yellow = new Color32(255, 255, 255, 255);
		// Passed as the colour offset; 127 per channel is the neutral value, the same as
		// CreateRGBOffset(1).
		var disabled = new Color32(127, 127, 127, 255);
		foreach (var worker in world.Workers.Values)
		{
			var rng = PCG.CreateState((ulong) worker.ID.ID, PCG.Stream.OccupantID);
			if (worker.Hidden)
			{
				continue;
			}

			var animation = WorkerSystem.GetAnimation(worker);
			// The frame is chosen through the animation variant, frame variant and frame index
			// stored on the worker.
			var frame = animation.Variants[worker.AnimationVariantIndex]
								 .FrameVariants[worker.FrameVariantIndex]
								 .Frames[worker.FrameIndex];
			var flip = worker.AnimationFlipped && !animation.Variants[worker.AnimationVariantIndex].DisableMirror;
			var position = new Vector3(worker.Position.x, 0, worker.Position.y);
			// A worker is highlighted when hovered, when selected, or when its employer is
			// selected.
			var highlightWorker = world.Input.HoverEntity == worker.ID ||
								  world.Input.SelectedEntity == worker.ID;
			highlightWorker |= world.Input.SelectedEntity == worker.Employer;
			yellow.a = highlightWorker ? (byte) 255 : (byte) 0;
			var id = worker.ID.ToEntityID.ToColor();
			AddSpriteMainThread(_pass.WorkerPass, frame, position, 1f, flip, yellow, disabled, id,
								worker.SkinColor);
			// Carried resources are shown except while the worker waits for a doctor; while
			// eating, the icon bobs above the worker on the opposite z side.
			if (worker.CarryAmount > 0 && !worker.WaitingForDoctor)
			{
				var carryResourceImage = worker.CarryingResource.Setting.Image;
				var carryResourcePosition = position
										+ Vector3.up * Game.Settings.RenderLayerSettings.WorkerCarryResourceYOffset
										+ Vector3.forward * Game.Settings.RenderLayerSettings.WorkerCarryResourceZOffset;
				if (worker.IsEating)
				{
					// PingPong moves between 0 and WorkerEatingAnimationHeight using Time.time, so
					// the bob follows real frame time rather than world time.
					var difference = Mathf.PingPong(Time.time * Game.Settings.RenderLayerSettings.WorkerEatingAnimationSpeed,
													Game.Settings.RenderLayerSettings.WorkerEatingAnimationHeight);
					carryResourcePosition = position
											+ Vector3.up *
											(Game.Settings.RenderLayerSettings.WorkerEatingYOffset + difference)
											- Vector3.forward *
											Game.Settings.RenderLayerSettings.WorkerCarryResourceZOffset;
				}

				AddSpriteMainThread(_pass.CombinedPass, carryResourceImage, carryResourcePosition,
									Game.Settings.RenderLayerSettings.WorkerCarryResourceScale);
			}

			// Speech bubbles are skipped while the UI is hidden.
			if (Game.SceneReferences.UIRoot.UIHidden)
			{
				continue;
			}

			RenderSpeechBubbles(world, worker, position, id, rng);
		}
	}

	/// <summary>
	/// Chooses one bubble per worker and draws it. Later checks override earlier ones, so the
	/// precedence from lowest to highest is idle, unmet need, homeless, hungry, starving, poisoned,
	/// badly poisoned, and with none of these the worker is Happy. Timed bubbles are started, kept
	/// for ShowDuration and spaced by a random interval, using the worker's bubble fields as state
	/// across frames.
	/// </summary>
	private static void RenderSpeechBubbles(World world, Worker worker, Vector3 workerPosition, Color32 idColor, PCG.State rng)
	{
		var iconSettings = Game.Settings.IconSettings;
		var bubble = ESpeechBubbleType.None;
		if (worker.IsDead) return;
		if (WorkerSystem.IsIdle(worker))
		{
			bubble = ESpeechBubbleType.Idle;
		}
		
		// When several needs are unmet, the last one in the dictionary's enumeration order wins.
		var needDict = WorldUtil.GetCurrentNeedDictionary(world);
		if (needDict != null) {
			foreach (var need in needDict)
			{
				if (!WorkerSystem.IsNeedFulfilled(world, worker, need.Key, need.Value.ThresholdToFulfill))
				{
					switch (need.Key)
					{
						case NeedType.FoodQuality:
							bubble = ESpeechBubbleType.FoodQuality;
							break;
						case NeedType.FoodVariety:
							bubble = ESpeechBubbleType.FoodVariety;
							break;
						case NeedType.HousingQuality:
							bubble = ESpeechBubbleType.HousingQuality;
							break;
					}
				}
			}
		}

		if (worker.IsHomeless)
		{
			bubble = ESpeechBubbleType.Homeless;
		}

		// Hunger 1 gives Hungry and 2 or more gives Starving; Poison works the same way with its
		// two levels.
		if (worker.Hunger == 1)
		{
			bubble = ESpeechBubbleType.Hungry;
		}

		if (worker.Hunger >= 2)
		{
			bubble = ESpeechBubbleType.Starving;
		}

		if (worker.Poison >= 2)
		{
			bubble = ESpeechBubbleType.BadlyPoisoned;
		}
		else if (worker.Poison >= 1)
		{
			bubble = ESpeechBubbleType.Poisoned;
		}

		if (bubble == ESpeechBubbleType.None)
		{
			bubble = ESpeechBubbleType.Happy;
		}

		// Bubble size follows the zoom curve.
		var scale = iconSettings.SpeechBubbleScaleOverZoom.Evaluate(world.CameraMovement.Zoom);
		if (bubble != ESpeechBubbleType.None)
		{
			var setting = Game.Settings.IconSettings.BubbleIcons[(byte) bubble];
			// AlwaysShow bubbles are drawn every frame and keep their timestamps at the current
			// time, so a timed bubble chosen later is not held back by a cooldown.
			if (setting.AlwaysShow)
			{
				AddSpriteMainThread(_pass.CombinedPass, setting.Background,
									workerPosition + iconSettings.SpeechBubbleBackgroundOffset, scale, false,
									outlineColor: Color.clear,
									hsvOffset: CreateSubtractRGBOffset(setting.BackgroundColor),
									idColor: idColor);
				AddSpriteMainThread(_pass.CombinedPass, setting.Icon,
									workerPosition + iconSettings.SpeechBubbleIconOffset, scale, false, outlineColor: Color.clear,
									hsvOffset: CreateSubtractRGBOffset(setting.ForegroundColor),
									idColor: idColor);
				worker.CurrentSpeechBubble = bubble;
				worker.LastSpeechBubbleDisplayTime = world.Time.Time;
				worker.NextPossibleSpeechBubbleTime = world.Time.Time;
			}
			else if (!(world.Time.Time - Game.Settings.StartTime < worker.InitialSpeechBubbleDelay))
			{
				// A new bubble starts when the cooldown has passed, or at once when it differs
				// from the current one, the current one is not Idle and the new one is not Happy;
				// for example Hungry switching to Starving starts immediately, while anything
				// following Idle waits for the cooldown.
				if (world.Time.Time >= worker.NextPossibleSpeechBubbleTime
					|| (worker.CurrentSpeechBubble != bubble && worker.CurrentSpeechBubble != ESpeechBubbleType.Idle &&
						bubble != ESpeechBubbleType.Happy
					))
				{
					worker.LastSpeechBubbleDisplayTime = world.Time.Time;
					// The next start is delayed by a value from UnityEngine.Random, so unlike the
					// seeded occupant effects it differs between runs.
					worker.NextPossibleSpeechBubbleTime =
						world.Time.Time + UnityEngine.Random.Range(setting.ShowInterval.Min, setting.ShowInterval.Max);
					worker.CurrentSpeechBubble = bubble;
					// Nothing is drawn and no sound plays during the first five seconds of world
					// time, although the bubble's state is still updated.
					if (world.Time.Time > 5)
					{
						AddSpriteMainThread(_pass.CombinedPass, setting.Background,
											workerPosition + iconSettings.SpeechBubbleBackgroundOffset, scale, false,
											outlineColor: Color.clear,
											hsvOffset: CreateSubtractRGBOffset(setting.BackgroundColor),
											idColor: idColor);
						AddSpriteMainThread(_pass.CombinedPass, setting.Icon,
											workerPosition + iconSettings.SpeechBubbleIconOffset, scale, false,
											outlineColor: Color.clear,
											hsvOffset: CreateSubtractRGBOffset(setting.ForegroundColor),
											idColor: idColor);
						if (setting.SoundFX != null)
						{
							AudioSystem.PlaySoundEffect(setting.SoundFX, WorldUtil.ToWorldPosition(worker.Position));
						}
					}
				}
			}
		}
		else { 
			if (world.Time.Time >= worker.NextPossibleSpeechBubbleTime)
			{
				worker.CurrentSpeechBubble = ESpeechBubbleType.None;
			}
		}

		if (worker.CurrentSpeechBubble != ESpeechBubbleType.None)
		{
			var setting = Game.Settings.IconSettings.BubbleIcons[(byte) worker.CurrentSpeechBubble];
			// Keeps drawing a timed bubble until ShowDuration has passed. The sound effect is
			// played only when the bubble starts, above.
			if (!setting.AlwaysShow &&
				bubble == worker.CurrentSpeechBubble &&
				world.Time.Time - worker.LastSpeechBubbleDisplayTime < setting.ShowDuration
				&& world.Time.Time > 5)
			{
				AddSpriteMainThread(_pass.CombinedPass, setting.Background,
									workerPosition + iconSettings.SpeechBubbleBackgroundOffset, scale, false,
									outlineColor: Color.clear,
									hsvOffset: CreateSubtractRGBOffset(setting.BackgroundColor),
									idColor: idColor);
				AddSpriteMainThread(_pass.CombinedPass, setting.Icon,
									workerPosition + iconSettings.SpeechBubbleIconOffset, scale, false, outlineColor: Color.clear,
									hsvOffset: CreateSubtractRGBOffset(setting.ForegroundColor),
									idColor: idColor);
			}
		}
	}

	/// <summary>
	/// Draws the overlays of the current interaction mode into the main-thread set, mostly as flat
	/// sprites in _pass.PlainPass. Plot interactions of a selected building are drawn first in
	/// every mode; a mode without a case throws ArgumentOutOfRangeException.
	/// </summary>
	private static unsafe void RenderPlayerInteraction(World world)
	{
		var input = world.Input;
		var gridPosition = input.Hover;
		var ic = Game.Settings.InteractionModeSettings;
		RenderPlotInteractions(world);
		switch (world.StateManager.GetCurrentMode())
		{
			case InteractionMode.PlaceBuilding:
				if (input.IsHovering)
				{
					var occupant = input.SelectedBuildableOccupant;

					// Cells where this mask is false are treated as unavailable below; it comes
					// from the mining occupant's neighbour mask or from the animal region mask.
					var occupied = occupant.RegionDependingOnOccupant()
									   ? WorldUtil.CreateNeighborMask(world, occupant.Building.Mining.MiningOccupant)
									   : world.AnimalRegions[(ushort) occupant.Region].Mask;
					// Scans the whole grid in storage order, x outer and y inner, so incrementing
					// fieldPtr tracks field (x, y). Cells that are disabled, blocked or outside
					// the mask get the zone-blocked sprite.
					if (occupant.RegionDependingOnOccupant() || occupant.Region != AnimalRegionType.FullAnimal)
					{
						var fieldPtr = world.Fields;
						for (var x = 0; x < world.GridWidth; x++)
						{
							for (var y = 0; y < world.GridHeight; y++)
							{
								if (!fieldPtr->Enabled || fieldPtr->Blocked || !occupied[x, y])
								{
									AddSpriteMainThread(_pass.PlainPass, ic.ZoneBlockedImage,
														new Vector3(x,
																	Game.Settings.RenderLayerSettings.ZoneBlockedSpriteYOffset,
																	y), 1f, false,
														default(Color32), CreateSubtractRGBOffset(ic.ZoneBlockedColor), default(Color32));
								}

								fieldPtr++;
							}
						}
					}

					var size = occupant.Size;

					var iterator = WorldIterators.GridRect(world, gridPosition, size);
					foreach (var worldPosition in iterator)
					{
						// Placement colour per footprint cell: free, else occupied but allowed for
						// building placement, else blocked.
						var color = WorldUtil.IsFieldFree(world, worldPosition, occupied, false)
										? ic.FieldFreeColor
										: WorldUtil.IsFieldFreeForBuildingPlacement(world, worldPosition, occupied)
											? ic.FieldOccupiedColor
											: ic.FieldBlockedColor;
						AddSpriteMainThread(_pass.PlainPass, ic.PlacementImage,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.BuildingPlacementSpriteYOffset,
											1f, false,
											default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}

					if (occupant.Type == OccupantType.Building && occupant.Building.HasRadius())
					{
						// Footprint rectangle of the building under the cursor; ring cells inside
						// it are flagged, so gathering highlights are not drawn over the building
						// itself.
						var rect = new Rect(input.Hover.ToVector2, size.ToVector2);
						var iterator2 = WorldIterators.GridCircle(world, input.Hover, occupant.Size,
																  occupant.Building.Radius,
																  false);
						foreach (var ringPosition in iterator2)
						{
							RenderRadiusGroundSprites(world, ringPosition, occupant, ic, true, true,
													  rect.Contains(ringPosition.ToVector2));
						}
					}

					// Ghost preview at alpha 0.65 * 255 = 165, with no entity ID.
					DisplayOccupantMainThread(world, _pass, occupant, gridPosition, Vector2.zero, 1f, false,
											  0.65f,
											  EntityID.None);
				}

				break;
			case InteractionMode.Cheat_PaintGround:
				if (input.IsHovering)
				{
					var iterator = WorldIterators.GridRect(world, gridPosition, input.PaintBrushSize);
					foreach (var brushPosition in iterator)
					{
						AddSpriteMainThread(_pass.PlainPass, Game.Settings.InteractionModeSettings.PlacementImage,
											brushPosition.ToWorldPosition + Vector3.up * 0.02f, 1f, false,
											default(Color32), CreateSubtractRGBOffset(Color.white), default(Color32));
					}
				}

				break;
			case InteractionMode.Cheat_PlaceWorker:
				if (input.IsHovering)
				{
					var size = new GridPosition(1, 1);
					var iterator = WorldIterators.GridRect(world, gridPosition, size);
					foreach (var brushPosition in iterator)
					{
						AddSpriteMainThread(_pass.PlainPass, Game.Settings.InteractionModeSettings.PlacementImage,
											brushPosition.ToWorldPosition + Vector3.up * 0.02f, 1f, false,
											default(Color32), CreateSubtractRGBOffset(Color.white), default(Color32));
					}
				}

				break;
			case InteractionMode.Standard:
			case InteractionMode.UI:
				// Standard mode always draws the selection; UI mode draws it only when the input
				// device is not keyboard and mouse.
				var forPC = (world.StateManager.GetCurrentMode() != InteractionMode.UI ||
							 UISystem.GetCurrentInputDeviceType() != InputDeviceType.KeyboardMouse);
				if (!forPC)
				{
					break;
				}

				if (WorldUtil.GetFieldOccupant(world, input.SelectedEntity, out var occupant1))
				{
					var size = occupant1.Settings.Size;
					var iterator = WorldIterators.GridRect(world, occupant1.Position, size);
					foreach (var selectedPosition in iterator)
					{
						var selectedPositionSprite = ic.SelectionImage;
						// The NoAA variants of the images are used whenever anti-aliasing is off.
						if (GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA)
						{
							selectedPositionSprite = ic.SelectionImageNoAA;
						}

						AddSpriteMainThread(_pass.PlainPass, selectedPositionSprite,
											selectedPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.SelectedBuildingSpriteYOffset, 1f,
											false,
											default(Color32), CreateSubtractRGBOffset(ic.SelectionColor), default(Color32));
						if (FieldOccupantUtil.UsesPriority(occupant1) && occupant1.Cold->Priority > 0)
						{
							AddSpriteMainThread(_pass.PlainPass,
												GetPriorityImage(ic, occupant1.Cold->Priority),
												selectedPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.BuildingPriorityYOffset, 1f, false,
												default(Color32), CreateSubtractRGBOffset(GetPriorityColor(ic, occupant1.Cold->Priority)), default(Color32));
						}
					}

					if (occupant1.Settings.Type == OccupantType.Building && occupant1.Settings.Building.HasRadius())
					{
						var rect = new Rect(occupant1.Position.ToVector2, occupant1.Settings.Size.ToVector2);
						var iterator2 = WorldIterators.GridCircle(world, occupant1.Position, occupant1.Settings.Size,
																  occupant1.Settings.Building.Radius,
																  false);
						foreach (var ringPosition in iterator2)
						{
							RenderRadiusGroundSprites(world, ringPosition, occupant1.Settings, ic, true, true,
													  rect.Contains(ringPosition.ToVector2));
						}
					}
				}

				if (WorldUtil.GetWorker(world, input.SelectedEntity, out var worker))
				{
					if (!worker.Hidden)
						AddSpriteMainThread(_pass.PlainPass, ic.WorkerSelectionImage,
											WorldUtil.ToWorldPosition(worker.Position) +
											Vector3.up * Game.Settings.RenderLayerSettings.WorkerSelectionSpriteYOffset, 1f, false,
											default(Color32), CreateSubtractRGBOffset(ic.WorkerSelectionColor), default(Color32));
					// With no task the path is null and nothing is drawn for it.
					var path = worker.Task?[worker.SubTaskIndex].Path;
					if (path != null)
					{
						var middlePoint = Vector3.up * Game.Settings.RenderLayerSettings.WorkerPathSpriteYOffset;
						var previous = WorldUtil.ToWorldPosition(worker.Position) + middlePoint;
						// Walks the path from its last point back to the first, placing a dot
						// every 0.5 units from each point toward the previous one; a segment 1.2
						// units long gets dots at 0, 0.5 and 1.0.
						for (var i = path.Count - 1; i >= 0; i--)
						{
							var current = WorldUtil.ToWorldPosition(path[i]) + middlePoint;
							var normalized = (previous - current).normalized;
							var distance = Vector3.Distance(previous, current);
							for (var progress = 0f; progress < distance; progress += 0.5f)
							{
								AddSpriteMainThread(_pass.PlainPass, ic.WorkerMovementImage,
													current + normalized * progress + middlePoint, 1f, false,
													default(Color32), CreateSubtractRGBOffset(ic.WorkerSelectionColor), default(Color32));
							}

							previous = current;
						}
					}
				}

				break;
			// Marks every building in deconstruction across the whole grid, then previews the drag
			// rectangle if a selection is in progress, or the hovered building otherwise.
			case InteractionMode.DestructionTool:
			{
				var iterator = WorldIterators.GridRect(world, new GridPosition(0, 0), new GridPosition(world.GridWidth, world.GridHeight));
				foreach (var worldPosition in iterator)
				{
					if (WorldUtil.GetFieldOccupant(world, worldPosition, OccupantType.Building, out var occupant)
						&& occupant.Type == OccupantType.Building
						&& occupant.State == FieldOccupantState.Deconstruction)
					{
						var destructionToolColor = Game.Settings.InteractionModeSettings.DestructionToolActiveColor;
						var settings = Game.Settings.InteractionModeSettings.DestructionToolActiveImage;
						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.DestructionToolYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(destructionToolColor), default(Color32));
					}
				}

				var destructionState = world.StateManager.GetCurrentState() as OccupantState;
				if (destructionState == null)
				{
					Debug.LogError("Illegal State");
				}

				if (input.HasStartSelection)
				{
					var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
					iterator = WorldIterators.GridRect(world, start, size);
					foreach (var worldPosition in iterator)
					{
						// Each selected cell starts in the default colour and switches to the
						// active or reverse colour when its building passes the filter; empty plot
						// cells are also highlighted when no filter is active.
						var color = input.NegationActive
										? Game.Settings.InteractionModeSettings.ReverseDestructionToolColor
										: Game.Settings.InteractionModeSettings.DestructionToolDefaultColor;
						var settings = Game.Settings.InteractionModeSettings.DestructionToolDefaultImage;
						if (WorldUtil.GetFieldOccupant(world, worldPosition, OccupantType.Building, out var occupant))
						{
							if (destructionState.IsWithinFilter(occupant, input.NegationActive))
							{
								color = input.NegationActive
											? Game.Settings.InteractionModeSettings.ReverseDestructionToolColor
											: Game.Settings.InteractionModeSettings.DestructionToolActiveColor;
								settings = Game.Settings.InteractionModeSettings.DestructionToolActiveImage;
							}
						}
						else if (!destructionState.GetIsFilterActive()
								 && world.Field(worldPosition)->PlotID != FieldOccupantID.None)
						{
							color = input.NegationActive
										? Game.Settings.InteractionModeSettings.ReverseDestructionToolColor
										: Game.Settings.InteractionModeSettings.DestructionToolActiveColor;
							if (!input.NegationActive)
							{
								settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA
											   ? Game.Settings.InteractionModeSettings.PlotImageNoAA
											   : Game.Settings.InteractionModeSettings.PlotImage;
							}
						}

						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.DestructionToolRectYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				else if (input.IsHovering)
				{
					var worldPosition = input.Hover;
					if (WorldUtil.GetFieldOccupant(world, worldPosition, OccupantType.Building, out var occupant))
					{
						// Nothing is drawn on hover unless the building passes the filter, since
						// settings stays null otherwise.
						var color = (Color) new Color32(255, 255, 255, 255);
						SpriteData settings = null;
						if (destructionState.IsWithinFilter(occupant, input.NegationActive, true))
						{
							color = input.NegationActive
										? Game.Settings.InteractionModeSettings.ReverseDestructionToolColor
										: Game.Settings.InteractionModeSettings.DestructionToolActiveColor;
							settings = Game.Settings.InteractionModeSettings.DestructionToolActiveImage;
						}

						if (settings != null)
						{
							AddSpriteMainThread(_pass.PlainPass, settings,
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.DestructionToolHoverYOffset, 1f,
												false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
						}
					}
				}
				break;
			}
			// Same scheme as the destruction tool, for cancellable occupants: all cancellable
			// cells are marked, then the selection rectangle or the hovered cell.
			case InteractionMode.CancelTool:
			{
				var iterator = WorldIterators.GridRect(world, new GridPosition(0, 0), new GridPosition(world.GridWidth, world.GridHeight));
				foreach (var worldPosition in iterator)
				{
					if (WorldUtil.GetFieldOccupant(world, worldPosition, out var worldOccupant)
						&& WorldUtil.CanBeCancelled(worldOccupant))
					{
						var possibleColor = Game.Settings.InteractionModeSettings.CancelToolPossibleColor;
						var possibleSettings = Game.Settings.InteractionModeSettings.CancelToolActiveImage;
						AddSpriteMainThread(_pass.PlainPass, possibleSettings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.CancelToolYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(possibleColor), default(Color32));
					}
				}

				if (input.HasStartSelection)
				{
					var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
					iterator = WorldIterators.GridRect(world, start, size);
					foreach (var worldPosition in iterator)
					{
						var color = Game.Settings.InteractionModeSettings.CancelToolDefaultColor;
						var settings = Game.Settings.InteractionModeSettings.CancelToolDefaultImage;
						if (WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant)
						    && WorldUtil.CanBeCancelled(occupant))
						{
							color = Game.Settings.InteractionModeSettings.CancelToolActiveColor;
							settings = Game.Settings.InteractionModeSettings.CancelToolActiveImage;
						}

						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.CancelToolRectYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				else if (input.IsHovering)
				{
					var worldPosition = input.Hover;
					if (WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant)
						&& WorldUtil.CanBeCancelled(occupant))
					{
						var color = Game.Settings.InteractionModeSettings.CancelToolActiveColor;
						var settings = Game.Settings.InteractionModeSettings.CancelToolActiveImage;
						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up *Game.Settings.RenderLayerSettings.CancelToolHoverYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				break;
			}
			// Shows the selected building's radius while plots are being placed.
			case InteractionMode.PlacePlot:
			{
				if (WorldUtil.GetFieldOccupant(world, input.SelectedEntity, out var occupant)
					&& occupant.Settings.Type == OccupantType.Building && occupant.Settings.Building.HasRadius())
				{
					var iterator = WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size,
															 occupant.Settings.Building.Radius, false);
					foreach(var ringPosition in iterator){
						RenderRadiusGroundSprites(world, ringPosition, occupant.Settings, ic, true);
					}
				}

				break;
			}
			// Marks every occupant already marked for collection, then previews the selection
			// rectangle or the hovered cell against the current state's filter.
			case InteractionMode.CollectionTool:
			{
				var iterator = WorldIterators.GridRect(world, new GridPosition(0, 0), new GridPosition(world.GridWidth, world.GridHeight));
				foreach (var worldPosition in iterator)
				{
					if (WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant)
						&& occupant.Cold->MarkedForCollection)
					{
						var color = Game.Settings.InteractionModeSettings.HarvestingToolHarvestColor;
						var settings = Game.Settings.InteractionModeSettings.HarvestingToolHarvestImage;
						if (GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA)
						{
							settings = Game.Settings.InteractionModeSettings.HarvestingToolHarvestImageNoAA;
						}

						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.HarvestToolYOffset, 1f, false,
											default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}

				if ((world.StateManager.GetCurrentState() as OccupantState) == null)
				{
					Debug.LogError("Illegal State");
				}

				if (input.HasStartSelection)
				{
					var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
					iterator = WorldIterators.GridRect(world, start, size);
					foreach (var worldPosition in iterator)
					{
						var color = input.NegationActive
										? Game.Settings.InteractionModeSettings.HarvestingToolRemoveHarvestColor
										: Game.Settings.InteractionModeSettings.HarvestingToolDefaultColor;
						var settings = Game.Settings.InteractionModeSettings.HarvestingToolDefaultImage;
						if (WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant)
						    && (world.StateManager.GetCurrentState() as OccupantState).IsWithinFilter(occupant, input.NegationActive))
						{
							color = input.NegationActive
										? Game.Settings.InteractionModeSettings.HarvestingToolRemoveHarvestColor
										: Game.Settings.InteractionModeSettings.HarvestingToolHarvestColor;
							settings = Game.Settings.InteractionModeSettings.HarvestingToolHarvestImage;
							if (GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA)
							{
								settings = Game.Settings.InteractionModeSettings.HarvestingToolHarvestImageNoAA;
							}
						}

						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.HarvestToolRectYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				else if (input.IsHovering)
				{
					var worldPosition = input.Hover;
					// The hover preview appears only when no entity is hovered.
					if (input.HoverEntity == EntityID.None
					    && WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant)
					    && (world.StateManager.GetCurrentState() as OccupantState).IsWithinFilter(occupant, input.NegationActive, true))
					{
						var color = input.NegationActive
										? Game.Settings.InteractionModeSettings.HarvestingToolRemoveHarvestColor
										: Game.Settings.InteractionModeSettings.HarvestingToolHarvestColor;
						var settings = Game.Settings.InteractionModeSettings.HarvestingToolHarvestImage;
						if (GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA)
						{
							settings = Game.Settings.InteractionModeSettings.HarvestingToolHarvestImageNoAA;
						}

						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.HarvestToolHoverYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				break;
			}
			// Road cells between selection start and end are coloured by availability; the hovered
			// cell is drawn on its own when there is no selection or it is not part of that road.
			case InteractionMode.PlaceRoad:
			{
				var fieldSet = GridPosition.CalculateRoadPositions(world, input.StartSelection, input.EndSelection);
				if (input.HasStartSelection)
				{
					foreach (var worldPosition in fieldSet)
					{
						var color = WorldUtil.IsFieldFree(world, worldPosition, false)
								? Game.Settings.InteractionModeSettings.RoadFieldFreeColor
								: WorldUtil.IsFieldFreeForBuildingPlacement(world, worldPosition, AnimalRegionType.FullAnimal)
									? Game.Settings.InteractionModeSettings.RoadFieldOccupiedColor
									: Game.Settings.InteractionModeSettings.RoadFieldBlockedColor;
						AddSpriteMainThread(_pass.PlainPass, Game.Settings.InteractionModeSettings.RoadPlacementImage,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.RoadToolYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}

				if (input.IsHovering && (!fieldSet.Contains(gridPosition) || !input.HasStartSelection))
				{
					var worldPosition = gridPosition;
					var color = WorldUtil.IsFieldFree(world, worldPosition, false)
							? Game.Settings.InteractionModeSettings.RoadFieldFreeColor
							: WorldUtil.IsFieldFreeForBuildingPlacement(world, worldPosition, AnimalRegionType.FullAnimal)
								? Game.Settings.InteractionModeSettings.RoadFieldOccupiedColor
								: Game.Settings.InteractionModeSettings.RoadFieldBlockedColor;
					AddSpriteMainThread(_pass.PlainPass, Game.Settings.InteractionModeSettings.RoadPlacementImage,
										worldPosition.ToWorldPosition +
										Vector3.up * Game.Settings.RenderLayerSettings.RoadToolHoverYOffset, 1f,
										false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
				}

				break;
			}
			// Cells without a priority show the field image unless negating; cells with a priority
			// show the star image of their level.
			case InteractionMode.Priority:
			{
				var iterator = WorldIterators.GridRect(world, new GridPosition(0, 0), new GridPosition(world.GridWidth, world.GridHeight));
				foreach (var worldPosition in iterator)
				{
					if (WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant)
						&& FieldOccupantUtil.UsesPriority(occupant))
					{
						if (!input.NegationActive
						    && occupant.Cold->Priority == 0)
						{
							var settings = Game.Settings.InteractionModeSettings.PriorityFieldImage;
							if (GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA)
							{
								settings = Game.Settings.InteractionModeSettings.PriorityFieldImageNoAA;
							}

							AddSpriteMainThread(_pass.PlainPass, settings,
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolFieldYOffset, 1f,
												false,
												default(Color32), CreateSubtractRGBOffset(Game.Settings.InteractionModeSettings.PriorityToolDefaultColor), default(Color32));
						}

						if (occupant.Cold->Priority > 0)
						{
							AddSpriteMainThread(_pass.PlainPass,
												GetPriorityImage(ic, occupant.Cold->Priority),
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolStarYOffset, 1f, false,
												default(Color32), CreateSubtractRGBOffset(GetPriorityColor(ic, occupant.Cold->Priority)), default(Color32));
						}
					}
				}

				if (input.HasStartSelection)
				{
					var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
					iterator = WorldIterators.GridRect(world, start, size);
					foreach (var worldPosition in iterator)
					{
						var image = Game.Settings.InteractionModeSettings.PriorityToolDefaultImage;
						var color = Game.Settings.InteractionModeSettings.PriorityToolDefaultColor;
						if (WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant2)
						    && FieldOccupantUtil.UsesPriority(occupant2))
						{
							if (!input.NegationActive
							    && occupant2.Cold->Priority == 0)
							{
								// The image previews the priority being assigned, while the colour
								// comes from the occupant's current priority, 0 here, which gives
								// PriorityToolDefaultColor.
								image = GetPriorityImage(ic, input.SelectedPriority);
								color = GetPriorityColor(ic, occupant2.Cold->Priority);
							}
							else if (input.NegationActive
							         && occupant2.Cold->Priority > 0)
							{
								image = GetPriorityImage(ic, occupant2.Cold->Priority);
								color = Game.Settings.InteractionModeSettings.RemovePriorityColor;
							}
						}

						AddSpriteMainThread(_pass.PlainPass, image,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolAddRemoveYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				else if (input.IsHovering)
				{
					var worldPosition = input.Hover;
					if (WorldUtil.GetFieldOccupant(world, worldPosition, out var occupant2)
					    && FieldOccupantUtil.UsesPriority(occupant2))
					{
						if (!input.NegationActive
						    && occupant2.Cold->Priority == 0)
						{
							var image = GetPriorityImage(ic, input.SelectedPriority);
							var color = GetPriorityColor(ic, occupant2.Cold->Priority);
							AddSpriteMainThread(_pass.PlainPass, image,
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolHoverFieldYOffset, 1f, false,
												default(Color32), CreateSubtractRGBOffset(color), default(Color32));
						}
						else if (input.NegationActive
						         && occupant2.Cold->Priority > 0)
						{
							var image = GetPriorityImage(ic, occupant2.Cold->Priority);
							var color = Game.Settings.InteractionModeSettings.RemovePriorityColor;
							AddSpriteMainThread(_pass.PlainPass, image,
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolHoverStarYOffset, 1f, false,
												default(Color32), CreateSubtractRGBOffset(color), default(Color32));
						}
					}
				}

				break;
			}
			// Buildings anywhere on the grid that pass the filter have their whole footprint
			// marked; the selection rectangle or the hovered building is then drawn on top.
			case InteractionMode.DisableTool:
			{
				var canDisable = (world.StateManager.GetCurrentState() as OccupantState);
				if (canDisable == null)
				{
					Debug.LogError("Illegal State");
				}

				var (selectionStart, selectionSize) = GridPosition.CreateStartAndSizeFromStartAndEnd(new GridPosition(0, 0),
					new GridPosition(world.GridWidth, world.GridHeight));

				var occupantIterator = WorldIterators.BuildingRect(world, selectionStart, selectionSize);
				foreach (var occupant in occupantIterator)
				{
					if (canDisable.IsWithinFilter(occupant, input.NegationActive))
					{
						var color = input.NegationActive
										? Game.Settings.InteractionModeSettings.EnableColor
										: Game.Settings.InteractionModeSettings.DisableColor;
						var settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA ? Game.Settings.InteractionModeSettings.DisableDefaultImageNoAA : Game.Settings.InteractionModeSettings.DisableDefaultImage;

						var iterator = WorldIterators.GridRect(world, occupant.Position, occupant.Settings.Size);
						foreach (var worldPosition in iterator)
						{
							AddSpriteMainThread(_pass.PlainPass, settings,
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.DisableToolYOffset, 1f,
												false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
						}
					}
				}

				if (input.HasStartSelection)
				{
					var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
					selectionStart = start;
					selectionSize = size;
					var iterator = WorldIterators.GridRect(world, selectionStart, selectionSize);
					foreach (var worldPosition in iterator)
					{
						var color = input.NegationActive
										? Game.Settings.InteractionModeSettings.EnableColor
										: Game.Settings.InteractionModeSettings.DisableColor;
						var settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA
										   ? Game.Settings.InteractionModeSettings.DisableDefaultImageNoAA
										   : Game.Settings.InteractionModeSettings.DisableDefaultImage;
						if (WorldUtil.GetFieldOccupant(world, worldPosition, OccupantType.Building, out var occupant)
						    && canDisable.IsWithinFilter(occupant, input.NegationActive))
						{
							color = input.NegationActive
										? Game.Settings.InteractionModeSettings.EnableColor
										: Game.Settings.InteractionModeSettings.DisableColor;
							settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA ? Game.Settings.InteractionModeSettings.DisableImageNoAA : Game.Settings.InteractionModeSettings.DisableImage;
						}

						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.DisableToolRectYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				else if (input.IsHovering)
				{
					var worldPosition = input.Hover;
					if (WorldUtil.GetFieldOccupant(world, worldPosition, OccupantType.Building, out var occupant))
					{
						var color = (Color) new Color32(255, 255, 255, 255);
						SpriteData settings = null;
						if (canDisable.IsWithinFilter(occupant, input.NegationActive, true))
						{
							color = input.NegationActive
										? Game.Settings.InteractionModeSettings.EnableColor
										: Game.Settings.InteractionModeSettings.DisableColor;
							settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA ? Game.Settings.InteractionModeSettings.DisableDefaultImageNoAA : Game.Settings.InteractionModeSettings.DisableDefaultImage;
						}

						if (settings != null)
						{
							AddSpriteMainThread(_pass.PlainPass, settings,
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.DisableToolHoverYOffset, 1f,
												false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
						}
					}
				}

				break;
			}
			// Same selection and hover scheme as the disable tool, with repair colours and images.
			case InteractionMode.RepairTool:
			{
				var canRepair = (world.StateManager.GetCurrentState() as OccupantState);
				if (canRepair == null)
				{
					Debug.LogError("Illegal State");
				}

				if (input.HasStartSelection)
				{
					var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
					var iterator = WorldIterators.GridRect(world, start, size);
					foreach (var worldPosition in iterator)
					{
						var color = input.NegationActive
										? Game.Settings.InteractionModeSettings.DontRepairColor
										: Game.Settings.InteractionModeSettings.RepairColor;
						var settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA
										   ? Game.Settings.InteractionModeSettings.RepairDefaultImageNoAA
										   : Game.Settings.InteractionModeSettings.RepairDefaultImage;
						if (WorldUtil.GetFieldOccupant(world, worldPosition, OccupantType.Building, out var occupant)
						    && canRepair.IsWithinFilter(occupant, input.NegationActive))
						{
							color = input.NegationActive
										? Game.Settings.InteractionModeSettings.DontRepairColor
										: Game.Settings.InteractionModeSettings.RepairColor;
							settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA ? Game.Settings.InteractionModeSettings.RepairImageNoAA : Game.Settings.InteractionModeSettings.RepairImage;
						}

						AddSpriteMainThread(_pass.PlainPass, settings,
											worldPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.RepairToolRectYOffset, 1f,
											false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
					}
				}
				else if (input.IsHovering)
				{
					var worldPosition = input.Hover;
					if (WorldUtil.GetFieldOccupant(world, worldPosition, OccupantType.Building, out var occupant))
					{
						var color = (Color) new Color32(255, 255, 255, 255);
						SpriteData settings = null;
						if (canRepair.IsWithinFilter(occupant, input.NegationActive, true))
						{
							color = input.NegationActive
										? Game.Settings.InteractionModeSettings.DontRepairColor
										: Game.Settings.InteractionModeSettings.RepairColor;
							settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA
										   ? Game.Settings.InteractionModeSettings.RepairDefaultImageNoAA
										   : Game.Settings.InteractionModeSettings.RepairDefaultImage;
						}

						if (settings != null)
						{
							AddSpriteMainThread(_pass.PlainPass, settings,
												worldPosition.ToWorldPosition +
												Vector3.up * Game.Settings.RenderLayerSettings.RepairToolHoverYOffset, 1f,
												false, default(Color32), CreateSubtractRGBOffset(color), default(Color32));
						}
					}
				}

				break;
			}
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// 3 maps to high, 2 to middle and 1 to low; 0 or any other value gives the default image.
	/// </summary>
	private static SpriteData GetPriorityImage(InteractionModeSettings mode, byte prio)
	{
		if (prio == 3)
		{
			return mode.PriorityToolHighImage;
		}

		if (prio == 2)
		{
			return mode.PriorityToolMiddleImage;
		}

		if (prio == 1)
		{
			return mode.PriorityToolLowImage;
		}

		return mode.PriorityToolDefaultImage;
	}

	/// <summary>
	/// Same mapping as GetPriorityImage, for the star colours.
	/// </summary>
	private static Color GetPriorityColor(InteractionModeSettings mode, byte prio)
	{
		if (prio == 3)
		{
			return mode.PriorityStarHighColor;
		}

		if (prio == 2)
		{
			return mode.PriorityStarMiddleColor;
		}

		if (prio == 1)
		{
			return mode.PriorityStarLowColor;
		}

		return mode.PriorityToolDefaultColor;
	}

	/// <summary>
	/// Acts only when the selected entity is a building with a customizable plot. Its current plot
	/// cells are drawn, and in PlacePlot mode the selection rectangle or hovered cell is previewed
	/// as an addition or, while negating, as a removal.
	/// </summary>
	private static unsafe void RenderPlotInteractions(World world)
	{
		var input = world.Input;
		var interactionMode = Game.Settings.InteractionModeSettings;
		if (WorldUtil.GetFieldOccupant(world, input.SelectedEntity, out var occupant)
		    && occupant.Type == OccupantType.Building
		    && occupant.Settings.Building.HasCustomizablePlot)
		{
			var iterator = WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size,
													 occupant.Settings.Building.Radius, false);
			if (occupant.Cold->HasPlot)
			{
				foreach (var plotPosition in iterator)
				{
					if (world.Field(plotPosition)->PlotID == occupant.ID)
					{
						var plotImage = interactionMode.PlotImage;
						if (GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA)
						{
							plotImage = interactionMode.PlotImageNoAA;
						}

						AddSpriteMainThread(_pass.PlainPass, plotImage,
											plotPosition.ToWorldPosition +
											Vector3.up * Game.Settings.RenderLayerSettings.PlotSpriteYOffset, 1f, false,
											default(Color32), CreateSubtractRGBOffset(interactionMode.PlotColor), default(Color32));
					}
				}
			}

			if (world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot)
			{
				if (!input.NegationActive)
				{
					if (input.HasStartSelection)
					{
						var (start, size) =
							GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
						var iterator2 = WorldIterators.GridRect(world, start, size);
						foreach (var plotPosition in iterator2)
						{
							var possible = false;
							// A cell can be added only when it lies in the building's radius; the
							// ring is searched linearly for each selected cell.
							foreach (var ringPosition in iterator)
							{
								if (ringPosition == plotPosition)
								{
									possible = true;
									break;
								}
							}

							// When the building restricts field types, the cell's field must be
							// one of them.
							var correctFields = !occupant.Settings.Building.SpecifyFieldTypes
												|| occupant.Settings.Building.FieldTypes.Contains(
													Game.Settings.Fields[(byte)world.Field(plotPosition)->Type]);
							var isPlot = world.Field(plotPosition)->PlotID == occupant.ID;
							// A cell counts as occupied when it holds a building, a tree, or an
							// occupant that is not removed when a building is placed on top.
							var isOccupied = WorldUtil.GetFieldOccupant(
								world, world.Field(plotPosition)->OccupantID, out var plotOccupant
							)
												 && (plotOccupant.Type == OccupantType.Building
													 || (plotOccupant.HasFunction(PlantFunction.Tree)
														 || !plotOccupant.Settings.RemoveWhenPlacingBuildingOnTop));
							RenderAddPlotSelectionSprite(world, plotPosition, possible && correctFields, isPlot, isOccupied);
						}
					}
					else if (input.IsHovering)
					{
						var plotPosition = input.Hover;
						var possible = false;
						foreach (var ringPosition in iterator)
						{
							if (ringPosition == plotPosition)
							{
								possible = true;
								break;
							}
						}

						var correctFields = !occupant.Settings.Building.SpecifyFieldTypes
											|| occupant.Settings.Building.FieldTypes.Contains(
												Game.Settings.Fields[(byte)world.Field(plotPosition)->Type]);
						var isPlot = world.Field(plotPosition)->PlotID == occupant.ID;
						var isOccupied = WorldUtil.GetFieldOccupant(
							world, world.Field(plotPosition)->OccupantID, out var plotOccupant)
										 && (plotOccupant.Type == OccupantType.Building
											 || (plotOccupant.HasFunction(PlantFunction.Tree)
												 || !plotOccupant.Settings.RemoveWhenPlacingBuildingOnTop));
						RenderAddPlotSelectionSprite(world, plotPosition, possible && correctFields, isPlot, isOccupied);
					}
				}
				else
				{
					if (input.HasStartSelection)
					{
						var (start, size) =
							GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection, input.EndSelection);
						var iterator3 = WorldIterators.GridRect(world, start, size);
						foreach (var plotPosition in iterator3)
						{
							RenderRemovePlotSelectionSprite(world, plotPosition,
															world.Field(plotPosition)->PlotID == occupant.ID);
						}
					}
					else if (input.IsHovering)
					{
						var plotPosition = input.Hover;
						RenderRemovePlotSelectionSprite(world, plotPosition, world.Field(plotPosition)->PlotID == occupant.ID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the radius of every building sharing this settings ID whose position lies inside the
	/// culling rectangle widened by a factor of 1.5.
	/// </summary>
	private static void RenderRadiusOfBuildings(World world, InteractionModeSettings config, OccupantSettings setting)
	{
		var buildings = FieldOccupantSystem.GetBuildings(world,
														 (FieldOccupant_Hot h) => h.SettingsId == setting.ID
																						  && h.Settings.Building.HasRadius() &&
																						  InCameraFrustrum(h.Position, 1.5f));
		for (var i = 0; i < buildings.Count; i++)
		{
			var building = buildings[i];
			var iterator = WorldIterators.GridCircle(world, building.Position, setting.Size, setting.Building.Radius, false);
			foreach (var ringPosition in iterator)
			{
				RenderRadiusGroundSprites(world, ringPosition, setting, config, false);
			}
		}
	}

	/// <summary>
	/// Draws one radius cell. In the base colour, cells of an unusable field type, and occupied
	/// cells of plot buildings, get their own colours. With highlightObjects, a gathering
	/// building's target occupants are highlighted, and such a cell on the building's own footprint
	/// draws nothing at all.
	/// </summary>
	private static unsafe void RenderRadiusGroundSprites(World world, GridPosition pos, OccupantSettings occupant, InteractionModeSettings config, bool basecolor = true, bool highlightObjects = false, bool isOnBuilding = false)
	{
		var color = basecolor ? config.BuildingRadiusColor : config.BuildingOtherRadiusColor;
		var settings = config.BuildingRadiusImage;
		if (basecolor)
		{
			if (occupant.Building.SpecifyFieldTypes
				&& !occupant.Building.FieldTypes.Contains(Game.Settings.Fields[(byte) world.Field(pos)->Type]))
			{
				color = config.BuildingRadiusUnusableColor;
			}
			else
			{
				if (occupant.Building.HasCustomizablePlot)
				{
					if (WorldUtil.GetFieldOccupant(world, world.Field(pos)->OccupantID, out var plotOccupant)
					    && (plotOccupant.Type == OccupantType.Building || plotOccupant.HasFunction(PlantFunction.Tree) ||
					        !plotOccupant.Settings.RemoveWhenPlacingBuildingOnTop))
					{
						color = config.PlotOccupiedColor;
					}
				}
			}
		}

		if (highlightObjects)
		{
			if (occupant.Building.HasFunction(BuildingFunction.Gathering))
			{
				if (WorldUtil.GetFieldOccupant(world, pos, out var fieldOccupant) &&
				    occupant.Building.Gathering.AreaOccupants.Any((o) => o.ID == fieldOccupant.Settings.ID))
				{
					if (isOnBuilding)
					{
						return;
					}
					color = config.HighlightedColor;
					settings = config.HighlightedImage;
				}
			}
		}

		AddSpriteMainThread(_pass.PlainPass, settings,
							pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.BuildingRadiusYOffset, 1f, false,
							default(Color32), CreateSubtractRGBOffset(color), default(Color32));
	}

	/// <summary>
	/// Outside the radius or with a wrong field type the cell is marked not possible; inside it,
	/// existing plot cells get the rectangle colour and other cells the add or occupied colour.
	/// </summary>
	private static void RenderAddPlotSelectionSprite(World world, GridPosition pos, bool isPossible, bool isPlot, bool isOccupied)
	{
		var ic = Game.Settings.InteractionModeSettings;
		var settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA ? ic.PlotSelectionImageNoAA : ic.PlotSelectionImage;

		if (isPossible)
		{
			if (isPlot)
			{
				AddSpriteMainThread(_pass.PlainPass, settings,
									pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotSelectionYOffset, 1f, false,
									default(Color32), CreateSubtractRGBOffset(ic.PlotSelectionRectangleColor), default(Color32));
			}
			else
			{
				AddSpriteMainThread(_pass.PlainPass, settings,
									pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotAdditionYOffset, 1f,
									false,
									default(Color32), CreateSubtractRGBOffset(isOccupied ? ic.PlotOccupiedColor : ic.AddPlotColor), default(Color32));
			}
		}
		else
		{
			AddSpriteMainThread(_pass.PlainPass, settings,
								pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotNotPossibleYOffset, 1f, false,
								default(Color32), CreateSubtractRGBOffset(ic.NotPossibleToPlotColor), default(Color32));
		}
	}

	/// <summary>
	/// Existing plot cells get the removal colour; other cells get the plain rectangle colour at
	/// the removal offset.
	/// </summary>
	private static void RenderRemovePlotSelectionSprite(World world, GridPosition pos, bool isPlot)
	{
		var ic = Game.Settings.InteractionModeSettings;
		var settings = GameSettings.Instance.AntiAliasingMode == EAntiAliasing.NoAA ? ic.PlotSelectionImageNoAA : ic.PlotSelectionImage;

		if (isPlot)
		{
			AddSpriteMainThread(_pass.PlainPass, settings,
								pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotSelectionYOffset, 1f, false,
								default(Color32), CreateSubtractRGBOffset(ic.RemovePlotColor), default(Color32));
		}
		else
		{
			AddSpriteMainThread(_pass.PlainPass, settings,
								pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotRemovalYOffset, 1f, false,
								default(Color32), CreateSubtractRGBOffset(ic.PlotSelectionRectangleColor), default(Color32));
		}
	}

	/// <summary>
	/// Draws enabled debug gizmos: occupant centres, doors, and construction or mining positions
	/// relative to the centre, plus worker centres and animation target offsets.
	/// </summary>
	public static void RenderDebugInfo(World world)
	{
		var setting = Game.Settings.Debug;
		if (setting.OccupantCenter.Enabled || setting.OccupantDoor.Enabled ||
			setting.OccupantConstructionPositions.Enabled)
		{
			var it = WorldIterators.AllOccupants(world);
			while (it.Next())
			{
				var occupant = it.Current;
				var isOccupant = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
				var door = WorldUtil.ToWorldPosition(occupant.CalculateDoorPosition());
				var secondaryDoor = WorldUtil.ToWorldPosition(occupant.CalculateSecondaryDoorPosition());
				RenderPositionGizmo(setting.OccupantCenter, isOccupant);
				RenderPositionGizmo(setting.OccupantDoor, door);
				RenderPositionGizmo(setting.OccupantDoor, secondaryDoor);
				if (occupant.Type == OccupantType.Building)
				{
					var building = occupant.Settings.Building;
					if (building.ConstructionSettings != null && building.ConstructionSettings.ConstructionPositions != null)
					{
						for (var i = 0; i < building.ConstructionSettings.ConstructionPositions.Length; i++)
						{
							RenderPositionGizmo(setting.OccupantConstructionPositions, isOccupant +
								WorldUtil.ToWorldPosition(building.ConstructionSettings.ConstructionPositions[i]));
						}
					}
				}
				else if (occupant.Type == OccupantType.Plant)
				{
					var plant = occupant.Settings.Plant;
					if (plant.Mining.MiningPositions != null)
					{
						for (var i = 0; i < plant.Mining.MiningPositions.Length; i++)
						{
							RenderPositionGizmo(setting.OccupantConstructionPositions, isOccupant +
								WorldUtil.ToWorldPosition(plant.Mining.MiningPositions[i]));
						}
					}
				}
			}
		}
		
		if (setting.WorkerAnimationOffset.Enabled)
		{
			foreach (var worker in world.Workers.Values)
			{
				var animation = WorkerSystem.GetAnimation(worker);
				var offset = Vector3.zero;
				// The target offset is mirrored on x when the animation is flipped; TargetOffset
				// 0.3 gives x = -0.3 when flipped.
				offset.x = worker.AnimationFlipped ? -1.0f : 1.0f;
				offset.x *= animation.TargetOffset;
				var position = WorldUtil.ToWorldPosition(worker.Position);
				RenderPositionGizmo(setting.WorkerCenter, position);
				RenderPositionGizmo(setting.WorkerAnimationOffset, position+offset);
			}
		}
		
		if (setting.WorkerAnimationOffset.Enabled)
		{
			foreach (var worker in world.Workers.Values)
			{
				var animation = WorkerSystem.GetAnimation(worker);
				var offset = Vector3.zero;
				offset.x = worker.AnimationFlipped ? -1.0f : 1.0f;
				offset.x *= animation.TargetOffset;
				var position = WorldUtil.ToWorldPosition(worker.Position);
				RenderPositionGizmo(setting.WorkerCenter, position);
				RenderPositionGizmo(setting.WorkerAnimationOffset, position+offset);
			}
		}
	}

	/// <summary>
	/// Draws one gizmo sprite if that gizmo is enabled.
	/// </summary>
	public static void RenderPositionGizmo(DebugSetting.PositionGizmo setting, Vector3 position)
	{
		if (setting.Enabled)
		{
			AddSpriteMainThread(_pass.PlainPass, setting.Sprite,
								position + setting.Offset, setting.Scale, false, default(Color32), CreateSubtractRGBOffset(setting.Color), default(Color32));
		}
	}

	/// <summary>
	/// Walks an occupant's sprite records and appends each one whose condition matches the state. A
	/// group is a single sprite, an animation of FrameCount records with one picked by time, or a
	/// road tile set of 47 records picked by the road mask. After a group the walk jumps to the
	/// record that follows it, and it stops once the chosen record has LastSprite set.
	/// </summary>
	private static unsafe void DisplayOccupant(RenderPasses pass, OccupantSprite* sprites,
											   float positionX, float positionZ, float scale, double time, SpriteCondition state, bool flip,
											   bool showOutline, ref BillboardData args, EntityID id, byte activeRoadByte, bool selectable,
											   Color32 skinColor)
	{
		// The ID colour is the same for every sprite of the occupant; its alpha is set per sprite
		// below.
		args.IDColor.r = (byte) id.ID;
		args.IDColor.g = (byte) (id.ID >> 8);
		args.IDColor.b = (byte) id.Type;
		args.IDColor.a = 0;
		while (true)
		{
			var lastSprite = sprites + 1;
			if (sprites->FrameCount > 1)
			{
				// For example 8 frames per second, FrameCount 4 and time 2.3 give floor(18.4) = 18
				// and frame 18 % 4 = 2, the third record; the next group starts four records after
				// the first frame.
				var animationFrame = (int) (Math.Floor(time * sprites->FramesPerSecond) % sprites->FrameCount);
				lastSprite = sprites + sprites->FrameCount;
				sprites += animationFrame;
			}

			if (sprites->IsRoadTileSet)
			{
				// Road tile sets pick one of 47 records from the neighbour byte through
				// CalculateRoadSpriteIndex, and the next group starts 47 records after the set's
				// first record.
				var spriteIndex = WorldUtil.CalculateRoadSpriteIndex(activeRoadByte);
				lastSprite = sprites + 47;
				sprites += spriteIndex;
			}

			// A record whose condition does not match the occupant's state is skipped, but the
			// walk still continues past it.
			if (state.IsValid(sprites->Condition, sprites->ConditionMask))
			{
				args.Position.x = positionX + sprites->Offset.x * scale;
				args.Position.y = sprites->Offset.y * scale;
				args.Position.z = positionZ + sprites->Offset.z * scale;
				args.UVRect = sprites->UVRect;
				args.TextureIndex = sprites->TextureIndex;
				var pivot = sprites->Pivot;
				// Flipping swaps the first two UV components, uses the flipped pivot and mirrors
				// the x offset.
				if (flip)
				{
					var temp = args.UVRect.x;
					args.UVRect.x = args.UVRect.y;
					args.UVRect.y = temp;
					pivot = sprites->FlippedPivot;
					args.Position.x = positionX - sprites->Offset.x * scale;
				}

				// Once a record ignores scale, scale stays 1 for the rest of this call, since the
				// parameter itself is overwritten.
				if (sprites->IgnoreScale)
				{
					scale = 1f;
				}

				args.Scale.x = sprites->Scale.x * scale;
				args.Scale.y = sprites->Scale.y * scale;
				// Flat records ignore the pivot and are lifted by FlatYOffset; upright records are
				// shifted by the pivot times scale.
				if (sprites->Flat)
				{
					args.Position.y += sprites->FlatYOffset;
				}
				else
				{
					args.Position.x -= pivot.x * scale;
					args.Position.y -= pivot.y * scale;
					args.Position.z -= pivot.z * scale;
				}

				// The outline shows only when requested and the record allows hover outlines; the
				// ID alpha needs both a selectable record and a selectable occupant.
				args.OutlineColor.a = showOutline && sprites->HoverOutline ? (byte) 255 : (byte) 0;
				args.IDColor.a = (sprites->Selectable || sprites->IsForSelectionOnly) && selectable ? (byte) 255 : (byte) 0;
				// Selection-only records go only into the ID passes; flat records go into
				// PlainPass, plus PlainPassID when selectable; upright records go into WorkerPass
				// or CombinedPass, and both of those draw their own ID copy.
				if (sprites->IsForSelectionOnly)
				{
					if (sprites->Flat)
					{
						pass.PlainPassID.Data[pass.PlainPassID.Count++] = args;
					}
					else
					{
						pass.BillboardPassID.Data[pass.BillboardPassID.Count++] = args;
					}
				}
				else
				{
					if (sprites->Flat)
					{
						pass.PlainPass.Data[pass.PlainPass.Count++] = args;
						if (sprites->Selectable)
						{
							pass.PlainPassID.Data[pass.PlainPassID.Count++] = args;
						}
					}
					else
					{
						if (sprites->UseWorkerShader)
						{
							args.SkinColor = skinColor;
							pass.WorkerPass.Data[pass.WorkerPass.Count++] = args;
						}
						else
						{
							pass.CombinedPass.Data[pass.CombinedPass.Count++] = args;
						}
					}
				}
			}

			if (sprites->LastSprite)
			{
				break;
			}

			sprites = lastSprite;
		}
	}

	/// <summary>
	/// Draws a ghost of an occupant type at a grid cell, as building placement does: state
	/// Complete, time 0 so animations show their first frame, road mask 0, no outline, and not
	/// selectable.
	/// </summary>
	private static unsafe void DisplayOccupantMainThread(World world, RenderPasses pass, OccupantSettings occupant,
														 GridPosition gridPosition, Vector2 offset, float scale, bool flip,
														 float dither, EntityID id)
	{
		var renderPosition = gridPosition.ToWorldPosition
							 + WorldUtil.ToWorldPosition(offset + occupant.SpritePivot);
		var hsvOffset = CreateRGBOffset(dither);
		var sprites = world.Sprites + occupant.SpriteDataIndex;
		var state = new SpriteCondition();
		state.SetState(FieldOccupantState.Complete);
		BillboardData args = new BillboardData
		{
			RGBOffset = hsvOffset,
			SkinColor = Color.clear
		};
		DisplayOccupant(pass, sprites, renderPosition.x, renderPosition.z, scale, 0, state, flip, false, ref args, id, 0, false, Color.clear);
	}

	/// <summary>
	/// Appends one sprite from code that may run on pool threads, such as RenderSingleOccupant. An
	/// uninitialised sprite is not initialised here; it is queued for Render on the main thread and
	/// skipped this frame.
	/// </summary>
	private static void AddSprite(RenderPass pass, SpriteData sprite, Vector3 worldPosition, float scale, bool flip,
								  Color32 rgbOffset, Color32 outlineColor,
								  EntityID id, bool isSelectable, bool showOutline, bool isHover)
	{
		if (!sprite.Initialized)
		{
			_uninitializedSprites.TryAdd(sprite, 0);
			return;
		}

		// The ID and outline fields are written only when an entity ID is given.
		if (id != EntityID.None)
		{
			pass.Data[pass.Count].IDColor.r = (byte) (id.ID);
			pass.Data[pass.Count].IDColor.g = (byte) (id.ID >> 8);
			pass.Data[pass.Count].IDColor.b = (byte) id.Type;
			pass.Data[pass.Count].IDColor.a = isSelectable ? (byte) 255 : (byte) 0;
			pass.Data[pass.Count].SkinColor = new Color32(0, 0, 0, 0);
			pass.Data[pass.Count].OutlineColor = outlineColor;
			// The outline alpha is 255 only when the sprite is hovered, shows an outline and is
			// selectable.
			pass.Data[pass.Count].OutlineColor.a = isHover && showOutline && isSelectable
													   ? (byte) 255
													   : (byte) 0;
		}

		var uvRect = sprite.UVRect;
		// Flipping swaps the first two UV components, as in DisplayOccupant.
		uvRect = flip ? new Vector4(uvRect.y, uvRect.x, uvRect.z, uvRect.w) : uvRect;
		var pivot = flip ? sprite.FlippedPivot : sprite.Pivot;
		// Unless the pass ignores pivots, the pivot times scale is subtracted; pivot (0.5, 0, 0)
		// at scale 2 moves the sprite one unit toward negative x.
		var position = pass.IgnorePivotOffset ? worldPosition : worldPosition - pivot * scale;
		pass.Data[pass.Count].SkinColor = new Color32(0, 0, 0, 0);
		pass.Data[pass.Count].Position = position;
		pass.Data[pass.Count].Scale = sprite.Scale * scale;
		pass.Data[pass.Count].UVRect = uvRect;
		pass.Data[pass.Count].TextureIndex = sprite.TextureIndex;
		pass.Data[pass.Count].RGBOffset = rgbOffset;
		pass.Count++;
	}

	/// <summary>
	/// Convenience overload with a neutral colour offset whose alpha is dither * 255, and blank
	/// outline, ID and skin colours.
	/// </summary>
	private static void AddSpriteMainThread(RenderPass pass, SpriteData sprite, Vector3 worldPosition, float scale = 1f,
											bool flip = false, float dither = 1f)
	{
		AddSpriteMainThread(pass, sprite, worldPosition, scale, flip, default(Color32), CreateRGBOffset(dither), default(Color32));
	}

	/// <summary>
	/// Main-thread variant: it initialises an uninitialised sprite on the spot instead of deferring
	/// it, and writes every field of the slot, including ID and skin colour.
	/// </summary>
	private static void AddSpriteMainThread(RenderPass pass, SpriteData sprite, Vector3 worldPosition, float scale, bool flip, Color32 outlineColor,
											Color32 hsvOffset, Color32 idColor, Color32 skinColor)
	{
		if (!sprite.Initialized)
		{
			sprite.Init();
		}

		var uvRect = sprite.UVRect;
		uvRect = flip ? new Vector4(uvRect.y, uvRect.x, uvRect.z, uvRect.w) : uvRect;
		var pivot = flip ? sprite.FlippedPivot : sprite.Pivot;
		var position = pass.IgnorePivotOffset ? worldPosition : worldPosition - pivot * scale;
		pass.Data[pass.Count].Position = position;
		pass.Data[pass.Count].Scale = sprite.Scale * scale;
		pass.Data[pass.Count].UVRect = uvRect;
		pass.Data[pass.Count].TextureIndex = sprite.TextureIndex;
		pass.Data[pass.Count].RGBOffset = hsvOffset;
		pass.Data[pass.Count].OutlineColor = outlineColor;
		pass.Data[pass.Count].IDColor = idColor;
		pass.Data[pass.Count].SkinColor = skinColor;
		pass.Count++;
	}

	/// <summary>
	/// Same as the full overload, with a clear skin colour.
	/// </summary>
	private static void AddSpriteMainThread(RenderPass pass, SpriteData sprite, Vector3 worldPosition, float scale, bool flip, Color32 outlineColor,
											Color32 hsvOffset, Color32 idColor)
	{
		AddSpriteMainThread(pass, sprite, worldPosition, scale, flip, outlineColor, hsvOffset, idColor, Color.clear);
	}

	/// <summary>
	/// Draws one ground pass as PositionCount quads with the shared index buffer and FloorMaterial,
	/// then empties it; an empty pass issues no draw.
	/// </summary>
	private static void RenderGroundPass(GroundPass pass)
	{
		if (pass.PositionCount == 0)
		{
			return;
		}

		// With OnlySendDataInFirstFrame set, the GPU buffers keep their first-frame contents while
		// the draw count still follows the current PositionCount.
		if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
		{
			pass.PositionBuffer.SetData(pass.Positions, 0, 0, pass.PositionCount);
			pass.BlendBuffer.SetData(pass.Blends, 0, 0, pass.BlendCount);
		}

		pass.MaterialPropertyBlock.SetBuffer("_Position", pass.PositionBuffer);
		pass.MaterialPropertyBlock.SetBuffer("_Blend", pass.BlendBuffer);
		// A fixed box 1000 units wide around the origin is given as the bounds that Unity culls
		// the draw against.
		var fieldBounds = new Bounds(Vector3.zero, Vector3.one * 1000);
		Graphics.DrawProcedural(Game.Settings.FloorMaterial, fieldBounds, MeshTopology.Triangles, _indexBuffer, pass.PositionCount * 6,
								1, null, pass.MaterialPropertyBlock, ShadowCastingMode.Off, true, _FlatGroundLayer);
		pass.PositionCount = 0;
		pass.BlendCount = 0;
	}

	/// <summary>
	/// Uploads the pass, draws it with its own material, shadow mode and layer, and resets Count;
	/// an empty pass issues no draw.
	/// </summary>
	private static void RenderSinglePass(RenderPass pass)
	{
		if (pass.Count == 0)
		{
			return;
		}

		if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
		{
			pass.DataBuffer.SetData(pass.Data, 0, 0, pass.Count);
		}

		pass.MaterialPropertyBlock.SetBuffer(_Data, pass.DataBuffer);
		var fieldBounds = new Bounds(Vector3.zero, Vector3.one * 1000);
		Graphics.DrawProcedural(pass.Material, fieldBounds, MeshTopology.Triangles, _indexBuffer, pass.Count * 6, 1,
								null, pass.MaterialPropertyBlock, pass.CastingMode, pass.ReceiveShadow, pass.Layer);
		pass.Count = 0;
	}

	/// <summary>
	/// Draws the same instance buffer three times: in colour with BillboardMaterial, casting
	/// shadows only with BillboardShadowMaterial on the FlatGround layer, and as ID colours on the
	/// ID layer.
	/// </summary>
	private static void RenderCombinedPass(RenderPass pass)
	{
		if (pass.Count == 0)
		{
			return;
		}

		if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
		{
			pass.DataBuffer.SetData(pass.Data, 0, 0, pass.Count);
		}

		var fieldBounds = new Bounds(Vector3.zero, Vector3.one * 1000);
		pass.MaterialPropertyBlock.SetBuffer(_Data, pass.DataBuffer);
		Graphics.DrawProcedural(Game.Settings.BillboardMaterial, fieldBounds, MeshTopology.Triangles, _indexBuffer,
								pass.Count * 6, 1,
								null, pass.MaterialPropertyBlock, ShadowCastingMode.Off, false, 0);
		Graphics.DrawProcedural(Game.Settings.BillboardShadowMaterial, fieldBounds, MeshTopology.Triangles, _indexBuffer,
								pass.Count * 6, 1,
								null, pass.MaterialPropertyBlock, ShadowCastingMode.ShadowsOnly, false, _FlatGroundLayer);
		Graphics.DrawProcedural(Game.Settings.IDMaterial, fieldBounds, MeshTopology.Triangles, _indexBuffer, pass.Count * 6, 1,
								null, pass.MaterialPropertyBlock, ShadowCastingMode.Off, false,
								_IDLayer);
		pass.Count = 0;
	}

	/// <summary>
	/// Same three draws as RenderCombinedPass, using the worker materials.
	/// </summary>
	private static void RenderWorkerPass(RenderPass pass)
	{
		if (pass.Count == 0)
		{
			return;
		}

		if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
		{
			pass.DataBuffer.SetData(pass.Data, 0, 0, pass.Count);
		}

		var fieldBounds = new Bounds(Vector3.zero, Vector3.one * 1000);
		pass.MaterialPropertyBlock.SetBuffer(_Data, pass.DataBuffer);
		Graphics.DrawProcedural(Game.Settings.WorkersBillboardMaterial, fieldBounds, MeshTopology.Triangles, _indexBuffer,
								pass.Count * 6, 1,
								null, pass.MaterialPropertyBlock, ShadowCastingMode.Off, false, 0);
		Graphics.DrawProcedural(Game.Settings.WorkersShadowMaterial, fieldBounds, MeshTopology.Triangles, _indexBuffer,
								pass.Count * 6, 1,
								null, pass.MaterialPropertyBlock, ShadowCastingMode.ShadowsOnly, false, _FlatGroundLayer);
		Graphics.DrawProcedural(Game.Settings.WorkersIDMaterial, fieldBounds, MeshTopology.Triangles, _indexBuffer,
								pass.Count * 6, 1,
								null, pass.MaterialPropertyBlock, ShadowCastingMode.Off, false,
								_IDLayer);
		pass.Count = 0;
	}

	/// <summary>
	/// Scales each channel of a 0..1 colour into 0..127, at or below the neutral 127 of
	/// CreateRGBOffset; white gives (127, 127, 127) and red gives (127, 0, 0). Alpha is dither *
	/// 255.
	/// </summary>
	private static Color32 CreateSubtractRGBOffset(Color color, float dither = 1f)
	{
		return new Color32((byte) (color.r * 127), (byte) (color.g * 127), (byte) (color.b * 127), (byte) (dither * 255));
	}

	/// <summary>
	/// Neutral offset of 127 per channel with dither as alpha; CreateRGBOffset(0.65f) gives alpha
	/// 165.
	/// </summary>
	private static Color32 CreateRGBOffset(float dither = 1f)
	{
		return new Color32(127, 127, 127, (byte) (dither * 255));
	}

	/// <summary>
	/// Full-range conversion to 0..255 per channel, unlike CreateSubtractRGBOffset; a channel of
	/// 0.5 gives 127.
	/// </summary>
	public static Color32 ConvertColorToColor32(Color color, float dither = 1f)
	{
		return new Color32((byte) (color.r * 255), (byte) (color.g * 255), (byte) (color.b * 255), (byte) (dither * 255));
	}
	#endregion
}
