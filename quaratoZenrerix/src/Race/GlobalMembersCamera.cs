// Racing-engine stand-in: camera modes and the start-up countdown (the camera itself moves nowhere).
using System;

namespace quarato.Zenrerix
{
    public static class GlobalMembersCamera
    {
        public const float CAMERA_STARTUP_TIME = 3.0f;

        // slot 0: first local player, slot 1: second local player
        public static CameraMode[] gCameraMode = new CameraMode[2];

        // seconds left of the start-up countdown; the race cannot start before it reaches 0
        public static float gCameraStartupTimer;

        public static void InitCameras()
        {
            gCameraMode[0] = CameraMode.CAMERA_TYPE_NORMAL;
            gCameraMode[1] = CameraMode.CAMERA_TYPE_NORMAL;
            gCameraStartupTimer = CAMERA_STARTUP_TIME;
        }

        public static void UpdateCameraStartup(float dt)
        {
            if (gCameraStartupTimer > 0f)
            {
                gCameraStartupTimer = Math.Max(0f, gCameraStartupTimer - dt);
            }
        }
    }
}
