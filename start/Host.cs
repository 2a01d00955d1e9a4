using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityStandIn;

namespace Start
{
    // Plays the player: registers the build's scenes, loads scene 0 and runs the frame loop in
    // real time, taking the device stand-in's commands from standard input.
    public static class Host
    {
        public const float FrameTime = 1f / 30f;

        // What a start and a test share: the scene list and prefabs, then scene 0.
        public static void Boot()
        {
            Engine.Reset();
            Scenes.Register();
            Engine.LoadNow(0);
        }

        public static int Main(string[] args)
        {
            Boot();
            var device = new Device(Console.Out);
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            double next = 0;
            while (!Engine.QuitRequested && !device.Quit)
            {
                if (!device.Busy)
                {
                    if (commands.TryTake(out string command))
                        device.Run(command);
                    else if (commands.IsCompleted)
                        break;
                }
                Engine.Step(FrameTime);
                device.FrameDone(FrameTime);
                next += FrameTime;
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            return 0;
        }
    }
}
