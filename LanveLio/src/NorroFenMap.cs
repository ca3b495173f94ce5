/*
 * Loads a map from a byte array read through the content manager, then holds and draws its pieces:
 * sky dome, terrain, grass and bush billboards, objects, free billboards and spawn points.
 * LoadContent clears the shared static collision lists and parses the data through
 * LoadMapFromFile, which first calls CreateMap so every field starts as an empty default. It then
 * builds a quad tree over the static collisions, adds the terrain collision and picks the initial
 * spawn points. Drawing runs as an opaque pass, then an alpha pass that ends by restoring render
 * states, then sky-flare after-effects that are skipped when nightSky is set. The constructor
 * stores each new instance in the static gameMap, replacing any earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace LanveLio
{
	public class NorroFenMap : NorroFenMapBase
	{
		/// <summary>
		/// The numbers are the block type ids stored in the file as Int32 values, so they must not
		/// be renumbered; the V1 and V2 variants pass version 1 or 2 to the terrain billboard
		/// reader.
		/// </summary>
		private enum MAPFILEBLOCK
		{
			NONE = 0,
			TERRAIN_MAP = 1,
			TERRAIN_BILLBOARD1_V1 = 2,
			TERRAIN_BILLBOARD2_V1 = 3,
			TERRAIN_BILLBOARD1_V2 = 7,
			TERRAIN_BILLBOARD2_V2 = 8,
			OBJECTS = 4,
			SKYDOME = 6,
			BILLBOARDS = 9,
			SPAWNPOINTS = 10
		}

		/// <summary>
		/// Map numbers as the game's map list orders them.
		/// </summary>
		public const short MAPTYPE_PELLICON_TOWN = 0;
		public const short MAPTYPE_SHIPMUNT = 1;
		public const short MAPTYPE_PRIPYAT = 2;
		public const short MAPTYPE_CHIMERA = 3;
		public const short MAPTYPE_NAVADA = 4;
		public const short MAPTYPE_MINES = 5;

		public static NorroFenMap gameMap;

		/// <summary>
		/// Read when a SKYDOME block is parsed and by both after-effect methods, so it must be set
		/// before LoadContent for the sky dome to see it.
		/// </summary>
		public bool nightSky;

		public NorroFenSkyDome mapSkyDome;
		public NorroFenTerrain mapTerrain;
		public SvTerrainBillboard mapGrass;
		public SvTerrainBillboard mapBushes;

		public List<NorroFenObject> mapObjects;
		public List<NorroFenBillboard> mapBillboards;

		public List<SvSpawnPoint> mapSpawnPlayerPoints;
		public List<SvSpawnPoint> mapSpawnItemPoints;
		public List<SvSpawnPoint> mapSpawnEnemyPoints;

		public SvRandomizedSpawnPoint mapSpawnRandomPlayerPoints;
		public SvRandomizedSpawnPoint mapSpawnRandomItemPoints;
		public SvRandomizedSpawnPoint mapSpawnRandomMedKitPoints;
		public SvRandomizedSpawnPoint mapSpawnRandomEnemyPoints;

		/// <summary>
		/// Rebuilt from listStaticCollisions by LoadContent and InitMapCollisionObjects, covering a
		/// mapWidth by mapDepth area centred on the origin.
		/// </summary>
		public SvQuadTreeCollNode quadCollTree;
		/// <summary>
		/// Recomputed at the start of every DrawOpaque and used there to skip objects whose
		/// drawBoundingSphere lies outside the view.
		/// </summary>
		public BoundingFrustum frustumCamera;

		public NorroFenMap ()
		{
			gameMap = this;
		}

		/// <summary>
		/// Sets the static map size, resets the shared light direction and content logs, and
		/// replaces every component with a new empty one, so calling it again drops anything loaded
		/// before.
		/// </summary>
		public void CreateMap (int mapWidth , int mapLength)
		{
			NorroFenMapBase.mapWidth = mapWidth;
			NorroFenMapBase.mapDepth = mapLength;

			NorroFenMapBase.InitGameMapBase ();

			mapSkyDome = new NorroFenSkyDome ();
			mapTerrain = new NorroFenTerrain();
			mapGrass = new SvTerrainBillboard (mapTerrain);
			mapBushes = new SvTerrainBillboard (mapTerrain);

			mapObjects = new List<NorroFenObject> ();
			mapBillboards = new List<NorroFenBillboard>();

			mapSpawnPlayerPoints = new List<SvSpawnPoint> ();
			mapSpawnItemPoints = new List<SvSpawnPoint> ();
			mapSpawnEnemyPoints = new List<SvSpawnPoint> ();

			mapSpawnRandomPlayerPoints = new SvRandomizedSpawnPoint();
			mapSpawnRandomItemPoints = new SvRandomizedSpawnPoint();
			mapSpawnRandomMedKitPoints = new SvRandomizedSpawnPoint();
			mapSpawnRandomEnemyPoints = new SvRandomizedSpawnPoint();
	
			frustumCamera = new BoundingFrustum(Matrix.Identity);
		}

		/// <summary>
		/// The collision lists are cleared before parsing so that the quad tree built afterwards
		/// holds only collisions registered during this load.
		/// </summary>
		public void LoadContent (GraphicsDevice device , ContentManager content , ContentManager mapContent , string name)
		{
			NorroFenLib.InitGraphic (device, content , mapContent);
			NorroFenCollisionObject.listStaticCollisions.Clear();
			NorroFenCollisionObject.listMoveCollisions.Clear();
		
			byte [] fileDataArray;
			// Loading happens under the shared NorroFenLib lock, so it cannot run at the same time
			// as other code holding that lock.
			lock (NorroFenLib.lockGDILoadContent)
			{
				fileDataArray = content.Load<byte []>(name);
			}
			LoadMapFromFile(fileDataArray , device , mapContent);
			
			// The origin uses integer halves: a mapWidth of 257 gives -128, so the tree spans -128
			// to 129; mapWidth is 100 unless the file had a TERRAIN_MAP block.
			quadCollTree = new SvQuadTreeCollNode(-(mapWidth / 2) , - (mapDepth / 2) , mapWidth , mapDepth);
			quadCollTree.AddCollisionObjects(NorroFenCollisionObject.listStaticCollisions);
			quadCollTree.CalQuadTreeNodes(true);

			mapTerrain.AddCollisionObject();
			// Initial pick uses team 0 and mission 0, so playerType is 0.
			RandomizeSpawnPoints(0 ,0);
		}
		
		/// <summary>
		/// Only team 1 takes a mission-specific player type; for example team 1 with mission 2
		/// gives playerType 3, and every other team uses 0. Player points are filtered to that
		/// type, enemy points exclude it, and the one item list is drawn twice, with filter 0 for
		/// items and filter 1 for med kits.
		/// </summary>
		public void RandomizeSpawnPoints (int teamId , int missionIndex)
		{
			int playerType = 0;
			if (teamId == 1)
			{
				playerType = missionIndex + 1;
			}
			mapSpawnRandomPlayerPoints.RandomizeSpawnPointsFilter(mapSpawnPlayerPoints , playerType);

			mapSpawnRandomItemPoints.RandomizeSpawnPointsFilter(mapSpawnItemPoints , 0);
			mapSpawnRandomMedKitPoints.RandomizeSpawnPointsFilter(mapSpawnItemPoints , 1);

			mapSpawnRandomEnemyPoints.RandomizeSpawnPointsExclude(mapSpawnEnemyPoints , playerType);
		}

		/// <summary>
		/// Repeats the collision setup of LoadContent without reparsing the file: each object is
		/// deselected and rebuilds its collision into the cleared static lists, then the quad tree
		/// and the terrain collision are rebuilt.
		/// </summary>
		public void InitMapCollisionObjects ()
		{
			NorroFenCollisionObject.listStaticCollisions.Clear();
			NorroFenCollisionObject.listMoveCollisions.Clear();
			foreach (NorroFenObject obj in mapObjects)
			{
				obj.Selected = false;
				obj.InitObjectCollision();
			}
			quadCollTree = new SvQuadTreeCollNode(-(mapWidth / 2) , - (mapDepth / 2) , mapWidth , mapDepth);
			quadCollTree.AddCollisionObjects(NorroFenCollisionObject.listStaticCollisions);
			quadCollTree.CalQuadTreeNodes(true);

			mapTerrain.AddCollisionObject();
		}

		/// <summary>
		/// DrawOpaque culls by drawBoundingSphere, so this must run after objects are moved or
		/// resized.
		/// </summary>
		public void InitMapBoundingSphereObjects() {
			foreach (NorroFenObject obj in mapObjects)
			{
				obj.buildBoundingSphere();
			}
		}
				
		public void Update (float elapsedTimeSeconds)
		{
			mapSkyDome.UpdateSkyDome(elapsedTimeSeconds);
		}
		
		
		/// <summary>
		/// Draw order is sky dome, frustum-culled objects, terrain, free billboards, grass, then
		/// bushes; only the objects are culled here.
		/// </summary>
		public void DrawOpaque(ref Matrix currentViewMatrix , ref Matrix currentProjectionMatrix , ref Vector3 cameraPosition , GameTime gameTime)
		{
			frustumCamera.Matrix = currentViewMatrix * currentProjectionMatrix;

			mapSkyDome.DrawOpaque(ref currentViewMatrix , ref currentProjectionMatrix , ref cameraPosition);
			foreach (NorroFenObject obj in mapObjects)
			{
				if (frustumCamera.Intersects(obj.drawBoundingSphere))
				{
					obj.DrawGameObject(ref currentViewMatrix , ref currentProjectionMatrix);
				}
			}				
			mapTerrain.Draw(ref currentViewMatrix , ref currentProjectionMatrix);
			foreach (NorroFenBillboard map_billboard in mapBillboards)
			{
				map_billboard.DrawPassOpaque(ref currentViewMatrix , ref currentProjectionMatrix , ref cameraPosition , gameTime);
			}
			mapGrass.DrawPassOpaque(ref currentViewMatrix , ref currentProjectionMatrix , ref cameraPosition , gameTime);
			mapBushes.DrawPassOpaque(ref currentViewMatrix , ref currentProjectionMatrix , ref cameraPosition , gameTime);

		}

		/// <summary>
		/// The billboard alpha passes get only the camera position and time, no matrices, and the
		/// pass closes by resetting blend, depth and cull states.
		/// </summary>
		public void DrawAlpha(ref Matrix currentViewMatrix , ref Matrix currentProjection , ref Vector3 cameraPosition , GameTime gameTime)
		{
			foreach (NorroFenBillboard map_billboard in mapBillboards)
			{
				map_billboard.DrawPassAlpha(ref cameraPosition , gameTime);
			}
			mapGrass.DrawPassAlpha(ref cameraPosition , gameTime);
			mapBushes.DrawPassAlpha(ref cameraPosition , gameTime);
				
			DrawBillBillboardEnd();
		}

		/// <summary>
		/// Flares are computed from the view and projection here and drawn without them in
		/// DrawAfterEffects; both are skipped on a night sky.
		/// </summary>
		public void CalcAfterEffects(ref Matrix currentViewMatrix , ref Matrix currentProjection)
		{
			if (!nightSky )
			{
				mapSkyDome.skyFlare.CalcSkyFlares(ref currentViewMatrix, ref currentProjection);	
			}
		}

		public void DrawAfterEffects()
		{
			if (!nightSky)
			{
				mapSkyDome.skyFlare.DrawSkyFlares();
			}
		}
		
		/// <summary>
		/// Data layout is an Int32 version that must be 100, then repeated Int32 block size, Int32
		/// block type and that many payload bytes, ended by a size of zero or less. For example
		/// 100, 12, 10 and then 12 bytes gives one SPAWNPOINTS block, and a following 0 stops the
		/// loop. If the data ends without a terminating size, ReadInt32 throws
		/// EndOfStreamException.
		/// </summary>
		private void LoadMapFromFile(byte [] fileDataArray , GraphicsDevice device , ContentManager content)
		{
			// Defaults make any component the file lacks stay as an empty object, and leave
			// mapWidth and mapDepth at 100 unless a TERRAIN_MAP block follows.
			CreateMap(100 , 100);
			MemoryStream mapContentStream = new MemoryStream();
			mapContentStream.Write(fileDataArray , 0 , fileDataArray.Length);
			mapContentStream.Position = 0;
			BinaryReader reader_map_content = new BinaryReader(mapContentStream );
			MemoryStream mapBlockStream =  new MemoryStream();
			BinaryReader reader_map_block = new BinaryReader(mapBlockStream);

			int mapVersion = reader_map_content.ReadInt32();
			if (mapVersion != 100)
			{
				throw new SystemException("Wrong map file version");
			}
			int count;
			MAPFILEBLOCK mapFileBlock;
			int mapBlockSize = reader_map_content.ReadInt32();
			while (mapBlockSize > 0)
			{
				mapFileBlock = (MAPFILEBLOCK)reader_map_content.ReadInt32();
				byte[] mapBlockArray = new byte[mapBlockSize];
				reader_map_content.Read(mapBlockArray, 0, mapBlockSize);

				// Each payload is copied into the reused block stream starting at position 0, so a
				// block reader that reads too far runs into the end of its own block rather than
				// the next header. Blocks of an unknown type are skipped because their bytes are
				// consumed anyway.
				mapBlockStream.SetLength(0);
				mapBlockStream.Write(mapBlockArray, 0, mapBlockSize);
				mapBlockStream.Position = 0;

				switch (mapFileBlock)
				{
					case MAPFILEBLOCK.SKYDOME:
						mapSkyDome = new NorroFenSkyDome(reader_map_block, nightSky);
						break;
					case MAPFILEBLOCK.TERRAIN_MAP:
						mapTerrain = new NorroFenTerrain(reader_map_block);
						// Size in world units is grid size times scale, truncated; a 256 grid at
						// scale 4.5 gives 1152.
						mapWidth = (int)(mapTerrain.terrainWidth * mapTerrain.terrainScale);
						mapDepth = (int)(mapTerrain.terrainDepth * mapTerrain.terrainScale);
						break;
					// Billboards bind to whatever mapTerrain is current, so the TERRAIN_MAP block
					// must come earlier in the file for them to use the loaded terrain rather than
					// the empty default.
					case MAPFILEBLOCK.TERRAIN_BILLBOARD1_V1:
						mapGrass = new SvTerrainBillboard(mapTerrain, reader_map_block, 1);
						break;
					case MAPFILEBLOCK.TERRAIN_BILLBOARD1_V2:
						mapGrass = new SvTerrainBillboard(mapTerrain, reader_map_block, 2);
						break;
					case MAPFILEBLOCK.TERRAIN_BILLBOARD2_V1:
						mapBushes = new SvTerrainBillboard(mapTerrain, reader_map_block, 1);
						break;
					case MAPFILEBLOCK.TERRAIN_BILLBOARD2_V2:
						mapBushes = new SvTerrainBillboard(mapTerrain, reader_map_block, 2);
						break;
					case MAPFILEBLOCK.OBJECTS:
						count = reader_map_block.ReadInt32();
						for (int i = 0; i < count; ++i)
						{
							mapObjects.Add(new NorroFenObject(content, reader_map_block));
							// Sleep(0) gives up the rest of the time slice so other threads can
							// run during a long load.
							Thread.Sleep(0);
						}
						// Runs after each objects block so new objects receive identities above
						// all loaded ones.
						InitGameObjectIdentity();
						break;
					case MAPFILEBLOCK.BILLBOARDS:
						count = reader_map_block.ReadInt32();
						for (int i = 0; i < count; ++i)
						{
							mapBillboards.Add(new NorroFenBillboard(reader_map_block));
						}
						break;
					case MAPFILEBLOCK.SPAWNPOINTS:
						count = reader_map_block.ReadInt32();
						for (int i = 0; i < count; ++i)
						{
							SvSpawnPoint s = new SvSpawnPoint(reader_map_block);
							// Spawn points of an optionType other than 0, 1 or 2 are read but kept
							// nowhere.
							switch (s.optionType)
							{
								case 0:
									mapSpawnPlayerPoints.Add(s);
									break;
								case 1:
									mapSpawnItemPoints.Add(s);
									break;
								case 2:
									mapSpawnEnemyPoints.Add(s);
									break;
							}
						}
						break;
				}
				Thread.Sleep(0);
				mapBlockSize = reader_map_content.ReadInt32();
			}
		}
		
		/// <summary>
		/// Sets the shared counter to the highest identity plus one: identities 3 and 7 give 8, and
		/// an empty list or all identities of 0 or less give 1.
		/// </summary>
		private void InitGameObjectIdentity()
		{
			int id = 0;
			foreach(NorroFenObject obj in mapObjects)
			{
				if ( obj.identity > id)
				{
					id = obj.identity;
				}
			}
			NorroFenObject.idcounter = id + 1;
		}
	}
}
