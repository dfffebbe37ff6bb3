// Racing-engine stand-in: the terrain holds only the track's checkpoint count and draws nothing.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public class CheckpointInfoType
    {
        public int gNumCheckpoints;
    }

    /// <summary>
    /// A track's terrain asset: only what the game reads of it.
    /// </summary>
    public class TerrainInfoType
    {
        public CheckpointInfoType checkpoints = new CheckpointInfoType();
    }

    /// <summary>
    /// Reads a terrain asset: one int32, the number of checkpoints of the track.
    /// </summary>
    public class TerrainInfoTypeReader : ContentTypeReader<TerrainInfoType>
    {
        protected override TerrainInfoType Read(ContentReader input, TerrainInfoType existingInstance)
        {
            TerrainInfoType terrain = existingInstance ?? new TerrainInfoType();
            terrain.checkpoints.gNumCheckpoints = input.ReadInt32();
            return terrain;
        }
    }

    public static class GlobalMembersTerrain
    {
        public static TerrainInfoType terrain;
        public static Texture2D TerrainDetailTexture;
        public static int gSuperTileActiveRange = 9;

        // no supertiles are built, so there is nothing to mark or clear
        public static void ClearSupertileUsedBits()
        {
        }

        public static void DoPlayerTerrainUpdate()
        {
        }

        public static void DrawTerrain()
        {
        }
    }
}
