using System;
using Microsoft.Xna.Framework;

namespace quarato.Zenrerix
{
    /// <summary>
    /// The object list: nodes are kept sorted by slot, moved by their move calls each frame.
    /// </summary>
    public static partial class GlobalMembersObjects
    {
        public const int GROUP_BASIC = 0;
        public const short SPRITE_SLOT = 1000;

        public static ObjNode gFirstNodePtr;
        public static NewObjectDefinition gNewObjectDefinition;

        // the coordinate a move call works on between GetObjectInfo and UpdateObject
        public static Vector3 gCoord;

        // objects with STATUS_BIT_AUTOFADE fade out beyond this distance (0 = off)
        public static float gAutoFadeStartDist;
        public static float gAutoFadeRange_Frac;

        /// <summary>
        /// Makes a node from the definition and links it into the list by slot.
        /// </summary>
        public static ObjNode MakeNewObject(ref NewObjectDefinition newObjDef)
        {
            ObjNode newNode = new ObjNode();
            newNode.Genre = Genre.GENRE_NORMAL;
            newNode.Type = newObjDef.type;
            newNode.Group = newObjDef.group;
            newNode.Slot = newObjDef.slot;
            newNode.StatusBits = newObjDef.flags;
            newNode.Coord = newObjDef.coord;
            newNode.Rot = new Vector3(0f, newObjDef.rot, 0f);
            newNode.Scale = new Vector3(newObjDef.scale);
            newNode.MoveCall = newObjDef.moveCall;

            // insert before the first node of a higher slot
            ObjNode prev = null;
            ObjNode next = gFirstNodePtr;
            while (next != null && next.Slot <= newNode.Slot)
            {
                prev = next;
                next = next.NextNode;
            }
            newNode.PrevNode = prev;
            newNode.NextNode = next;
            if (prev == null)
            {
                gFirstNodePtr = newNode;
            }
            else
            {
                prev.NextNode = newNode;
            }
            if (next != null)
            {
                next.PrevNode = newNode;
            }

            UpdateObjectTransforms(ref newNode);
            return newNode;
        }

        /// <summary>
        /// Calls each node's move call.
        /// </summary>
        public static void MoveObjects()
        {
            ObjNode theNode = gFirstNodePtr;
            while (theNode != null)
            {
                ObjNode nextNode = theNode.NextNode;     // the move call may delete theNode
                if (theNode.MoveCall != null)
                {
                    theNode.MoveCall(theNode);
                }
                theNode = nextNode;
            }
        }

        public static void DeleteObject(ObjNode theNode)
        {
            if (theNode.PrevNode != null)
            {
                theNode.PrevNode.NextNode = theNode.NextNode;
            }
            else if (gFirstNodePtr == theNode)
            {
                gFirstNodePtr = theNode.NextNode;
            }
            if (theNode.NextNode != null)
            {
                theNode.NextNode.PrevNode = theNode.PrevNode;
            }
            theNode.PrevNode = null;
            theNode.NextNode = null;
            theNode.MoveCall = null;
        }

        public static void DeleteAllObjects()
        {
            while (gFirstNodePtr != null)
            {
                DeleteObject(gFirstNodePtr);
            }
        }

        public static void GetObjectInfo(ref ObjNode theNode)
        {
            gCoord = theNode.Coord;
        }

        public static void UpdateObject(ref ObjNode theNode)
        {
            theNode.Coord = gCoord;
            UpdateObjectTransforms(ref theNode);
        }

        /// <summary>
        /// Recalculates the node's world bounding sphere from its coord and scale.
        /// </summary>
        public static void UpdateObjectTransforms(ref ObjNode theNode)
        {
            float scale = Math.Max(Math.Abs(theNode.Scale.X), Math.Max(Math.Abs(theNode.Scale.Y), Math.Abs(theNode.Scale.Z)));
            theNode.WorldBoundingSphere = new BoundingSphere(theNode.Coord, theNode.Radius * scale);
        }
    }

    public static partial class GlobalMembersObjects2
    {
        /// <summary>
        /// Sets STATUS_BIT_ISCULLED on the nodes outside the view frustum (gLocalToFrustumMatrix)
        /// and clears it on the others. Sprites are drawn in screen space and never culled.
        /// </summary>
        public static void CullTestAllObjects()
        {
            BoundingFrustum frustum = new BoundingFrustum(GlobalMembersOGL_Support.gLocalToFrustumMatrix);
            for (ObjNode theNode = GlobalMembersObjects.gFirstNodePtr; theNode != null; theNode = theNode.NextNode)
            {
                if (theNode.Genre != Genre.GENRE_SPRITE &&
                    frustum.Contains(theNode.WorldBoundingSphere) == ContainmentType.Disjoint)
                {
                    theNode.StatusBits |= StatusBits.STATUS_BIT_ISCULLED;
                }
                else
                {
                    theNode.StatusBits &= ~StatusBits.STATUS_BIT_ISCULLED;
                }
            }
        }
    }

    public static partial class GlobalMembersMetaObjects
    {
        // the transparency and colour of the object being drawn
        public static float gGlobalTransparency = 1f;
        public static Color gGlobalColorFilter = Color.White;
    }

    public static partial class GlobalMembers3DMath
    {
        /// <summary>
        /// Distance between two points on the x/z plane.
        /// </summary>
        public static float CalcQuickDistance(float x1, float y1, float x2, float y2)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
