using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public delegate void MoveCallDelegate(ObjNode theNode);

    public delegate void CustomDrawDelegate(ObjNode theNode, Matrix world, Matrix view, Matrix projection);

    /// <summary>
    /// An object in the engine's object list (gFirstNodePtr, linked by NextNode / PrevNode, sorted by Slot).
    /// </summary>
    public class ObjNode
    {
        public ObjNode PrevNode;
        public ObjNode NextNode;

        public Genre Genre;
        public int Type;
        public int Group;
        public short Slot;
        public StatusBits StatusBits;

        public Vector3 Coord;
        public Vector3 Rot;
        public Vector3 Scale = Vector3.One;
        public Color ColorFilter = Color.White;
        public float Health;
        public float[] SpecialF = new float[6];

        /// <summary>
        /// Radius of the unscaled object, and the world bounding sphere UpdateObjectTransforms makes from it.
        /// </summary>
        public float Radius = 100f;
        public BoundingSphere WorldBoundingSphere;

        public MoveCallDelegate MoveCall;
        public CustomDrawDelegate CustomDrawFunction;

        public SkeletonObjDataType Skeleton;
        public MOSpriteObject SpriteMO;
    }

    /// <summary>
    /// The skeleton of a GENRE_SKELETON node.
    /// </summary>
    public class SkeletonObjDataType
    {
        public int AnimNum;
        public float AnimSpeed = 1f;
    }

    /// <summary>
    /// The sprite of a GENRE_SPRITE node (screen space).
    /// </summary>
    public class MOSpriteObject
    {
        public Texture2D material;
        public Vector3 coord;
        public float scaleX;
        public float scaleY;
        public float rot;
    }

    /// <summary>
    /// What MakeNewObject, MakeSpriteObject and MakeNewSkeletonObject build a node from.
    /// </summary>
    public struct NewObjectDefinition
    {
        public int group;
        public int type;
        public int animNum;
        public Vector3 coord;
        public StatusBits flags;
        public short slot;
        public MoveCallDelegate moveCall;
        public float rot;
        public float scale;
    }
}
