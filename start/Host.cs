using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using StandIn.Server;
using UnityStandIn;

namespace Start
{
    // Plays the player: registers the build's scenes, loads scene 0 and runs the frame loop in
    // real time, taking the device stand-in's commands from standard input.
    public static class Host
    {
        public const float FrameTime = 1f / 30f;

        // What a start and a test share: the scene list and prefabs, then the first scene.
        public static void Boot(string firstScene = "LoginScene")
        {
            SocketIOStandIn.Reset();
            Engine.Reset();
            PhotonStandIn.Reset();
            Scenes.Register();
            Engine.LoadNow(Engine.Scenes.FindIndex(s => s.Key == firstScene));
        }

        // Without STANDIN_SERVER, the server stand-in starts in process on a free loopback port.
        public static void StartServer()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STANDIN_SERVER")))
                return;
            string url = ServerStandIn.Start(UnityEngine.Application.persistentDataPath);
            Environment.SetEnvironmentVariable("STANDIN_SERVER", url);
            Console.WriteLine("server stand-in at " + url);
        }

        // The first argument names the first scene (LoginScene by default, ServerlessLoginScene
        // for a serverless build).
        public static int Main(string[] args)
        {
            StartServer();
            Boot(args.Length > 0 ? args[0] : "LoginScene");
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
            Engine.Shutdown();
            return 0;
        }
    }
}
