// Racing-engine stand-in: the fence textures are loaded and kept; fences are not drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static class GlobalMembersFences
    {
        // indexed by fence type, in load order
        public static List<Texture2D> gFenceTextures = new List<Texture2D>();
    }
}
