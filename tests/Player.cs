using System;
using System.IO;
using Start;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    // Starts the player as the start does, with a fresh data folder, and steps its frames.
    public static class Player
    {
        public static void Boot()
        {
            string data = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("STANDIN_DATA", data);
            Host.Boot();
            Frames(2);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Engine.Step(Host.FrameTime);
        }

        public static bool Until(Func<bool> condition, float seconds = 10f)
        {
            return Engine.RunUntil(condition, seconds, Host.FrameTime);
        }
    }
}
