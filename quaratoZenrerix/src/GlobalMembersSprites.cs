using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersSprites
    {
        // the sprite batch the race HUD draws with
        public static SpriteBatch gSpriteBatch;

        // the textures of each loaded sprite group, indexed by sprite type
        public static List<Texture2D>[] gSpriteGroupList = new List<Texture2D>[Enum.GetValues(typeof(SpriteGroup)).Length];

        /// <summary>
        /// Loads the textures of a sprite group.
        /// </summary>
        public static void LoadSpriteFile(ContentManager content, SpriteGroup group)
        {
            List<Texture2D> sprites = new List<Texture2D>();
            switch (group)
            {
                case SpriteGroup.Xbox:
                    sprites.Add(content.Load<Texture2D>("Sprites/Screen/CMR_Logo"));      // MetaObjectType.OBJECT_Logo
                    break;
            }
            gSpriteGroupList[(int)group] = sprites;
        }

        /// <summary>
        /// Makes a screen-space sprite node of gSpriteGroupList[group][type], scale pixels wide.
        /// </summary>
        public static ObjNode MakeSpriteObject(ref NewObjectDefinition newObjDef)
        {
            Texture2D texture = gSpriteGroupList[newObjDef.group][newObjDef.type];

            ObjNode newNode = GlobalMembersObjects.MakeNewObject(ref newObjDef);
            newNode.Genre = Genre.GENRE_SPRITE;
            newNode.Rot = new Vector3(0f, 0f, newObjDef.rot);
            newNode.Scale = new Vector3(newObjDef.scale / texture.Width);
            newNode.SpriteMO = new MOSpriteObject();
            newNode.SpriteMO.material = texture;
            newNode.SpriteMO.coord = newNode.Coord;
            newNode.SpriteMO.scaleX = newNode.Scale.X;
            newNode.SpriteMO.scaleY = newNode.Scale.Y;
            newNode.SpriteMO.rot = newNode.Rot.Z;
            return newNode;
        }
    }
}
