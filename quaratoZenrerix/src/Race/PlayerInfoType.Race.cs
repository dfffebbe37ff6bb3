// Racing-engine stand-in: a player's race state (progress along the track instead of a kart in 3D).
using System;

namespace quarato.Zenrerix
{
    public partial class PlayerInfoType
    {
        public float raceProgress;      // laps driven (1.5 = half way round the second lap)
        public float lastProgress;      // raceProgress before this frame's move
        public float speed;             // -REVERSE_SPEED .. 1 of full speed
        public int lap;                 // laps completed
        public int checkpoint;          // checkpoint reached in the current lap
        public int place;               // 1 = first
        public TimeSpan finishTime;
        public int numItems;            // gather: items collected
        public bool hasTorch;           // capture the flag: carrying the other team's torch
        public float tagTime;           // tag: seconds spent tagged
        public bool gotNetData;         // a ControlUpdate for this player arrived this frame

        public void ResetRaceState()
        {
            raceProgress = lastProgress = speed = 0f;
            lap = checkpoint = numItems = 0;
            place = 1;
            finishTime = TimeSpan.Zero;
            hasTorch = false;
            tagTime = 0f;
            gotNetData = false;
            raceComplete = false;
            playerLeftGame = false;
            controlBits = controlBits_New = 0;
            throttleLevel = 0f;
        }
    }
}
