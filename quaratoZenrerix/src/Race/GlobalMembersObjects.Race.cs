// Racing-engine stand-in: the race's 3D objects have no geometry, so drawing them draws nothing.
using System;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersObjects
    {
        public static void DrawObjects()
        {
        }
    }
}
