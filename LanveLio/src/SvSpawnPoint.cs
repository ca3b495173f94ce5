using System;
using System.Collections.Generic;
#if !XBOX360
#endif
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace LanveLio
{
    //=====  S P A W N   P O I N T   S T U F F   S T A R T  =====

    ///<summary>
    /// create SpawnPoint with Position and rotation, initial 0, editer create and export SVM SpanPoint to map model
    ///</summary>
    public class SvSpawnPoint
    {
        public Vector3 position;
        public float rotation;
        public int properties;  //for team number e.g.
        public byte optionType;     //can be spawn point, monster cave, monster boss cave, collectable location
        public byte optionTeam;     // enemy team, no team (monsters?)
        public byte optionRes1;
        public byte optionRes2;
        public byte optionRes3;

        public SvSpawnPoint() { }
        public SvSpawnPoint(BinaryReader binaryReader)      //automatically call on file read
        {
            position = Vector3.Zero; rotation = 0;
            NorroFenLib.VectorFromStream(binaryReader, ref position, 1f);
            rotation = binaryReader.ReadSingle();
            optionType = binaryReader.ReadByte();
            optionTeam = binaryReader.ReadByte();
            optionRes1 = binaryReader.ReadByte();
            optionRes2 = binaryReader.ReadByte();
            optionRes3 = binaryReader.ReadByte();
        }
    }

    public class SvRandomizedSpawnPoint   //new class units spawned were alwats spawned on same position, randomize option
    {    //need constructor new because it is only reference in gamePlayScreen
        private SvSpawnPoint[] spawnRandomArray;
        private int spawnIndexNext;

        #region RandomizeSpawnPoints
        public void RandomizeSpawnPointsFilter(List<SvSpawnPoint> spawnPointlist, int teamId)
        {
            if ((spawnPointlist != null) && (spawnPointlist.Count > 0))
            {
                List<SvSpawnPoint> spawnListTemp = new List<SvSpawnPoint>();
                foreach (SvSpawnPoint spawnPoint in spawnPointlist)
                {
                    if (spawnPoint.optionTeam == teamId) spawnListTemp.Add(spawnPoint);
                }
                spawnRandomArray = new SvSpawnPoint[spawnListTemp.Count];
                spawnIndexNext = 0;
                while (spawnListTemp.Count > 0)
                {
                    int randomIndex = NorroFenLib.random.Next(spawnListTemp.Count);
                    spawnRandomArray[spawnIndexNext] = spawnListTemp[randomIndex];
                    spawnIndexNext++;
                    spawnListTemp.RemoveAt(randomIndex);
                }
                spawnIndexNext = 0;
            }
        }
        public void RandomizeSpawnPointsExclude(List<SvSpawnPoint> spawnPointlist, int teamId)
        {
            if ((spawnPointlist != null) && (spawnPointlist.Count > 0))
            {
                List<SvSpawnPoint> spawnListTemp = new List<SvSpawnPoint>();
                foreach (SvSpawnPoint spawnPoint in spawnPointlist)
                {
                    if (spawnPoint.optionTeam != teamId) spawnListTemp.Add(spawnPoint);
                }
                spawnRandomArray = new SvSpawnPoint[spawnListTemp.Count];
                spawnIndexNext = 0;
                while (spawnListTemp.Count > 0)
                {
                    int randomIndex = NorroFenLib.random.Next(spawnListTemp.Count);
                    spawnRandomArray[spawnIndexNext] = spawnListTemp[randomIndex];
                    spawnIndexNext++;
                    spawnListTemp.RemoveAt(randomIndex);
                }
                spawnIndexNext = 0;
            }
        }
        public Vector3 GetRandomSpawnPosition(ref float rotation)
        {
            if ((spawnRandomArray != null) && (spawnRandomArray.Length > 0))
            {
                SvSpawnPoint spawnPoint = spawnRandomArray[spawnIndexNext];
                spawnIndexNext++;
                if (spawnIndexNext >= spawnRandomArray.Length) spawnIndexNext = 0;
                rotation = spawnPoint.rotation;
                return spawnPoint.position;
            }
            return Vector3.Zero;
        }
        #endregion
    }
}
//=====  S P A W N   P O I N T   S T U F F   E N D  =====
