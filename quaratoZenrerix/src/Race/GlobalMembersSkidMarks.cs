// Racing-engine stand-in: skid marks are not drawn.
using System;

namespace quarato.Zenrerix
{
    public static class GlobalMembersSkidMarks
    {
        public static void DrawSkidMarks()
        {
        }
    }
}
