// Stand-in for the backend server and the outside hosts the code names. Requests arrive through
// the engine stand-in's STANDIN_SERVER redirect, which passes the original host on in
// X-Original-Host; routes for hosts other than the backend check it.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StandIn.Server
{
    public static class ServerStandIn
    {
        public const string PortalHost = "www.portal.example";

        public static Store Store { get; private set; }
        // A path whose answers come a second late, as from a slow server; a test sets it.
        public static string SlowPath;
        static WebApplication app;

        // Starts on a free loopback port and returns its base URL, for example http://127.0.0.1:5123/.
        public static string Start(string dataFolder)
        {
            Stop();
            Store = new Store(dataFolder);
            SlowPath = null;
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            app = builder.Build();
            app.Use(async (context, next) =>
            {
                if (context.Request.Headers.TryGetValue("X-Original-Host", out var host))
                    context.Request.Host = new HostString(host.ToString());
                if (SlowPath != null && context.Request.Path.StartsWithSegments(SlowPath))
                    await Task.Delay(1000);
                await next(context);
            });
            // Routes match on the original host: routing runs after the host is restored.
            app.UseRouting();
            Accounts.Map(app, Store);
            Rooms.Map(app, Store);
            Gpt.Map(app);
            Boards.Map(app, Store);
            Avatars.Map(app, Store);
            Payment.Map(app, Store);
            Products.Map(app, Store);
            Designer.Map(app, Store);
            Mr.Map(app, Store);
            Quiz.Map(app, Store);
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return address.TrimEnd('/') + "/";
        }

        public static void Stop()
        {
            if (app == null)
                return;
            // As the start, off the caller's thread: on the frame loop's context its awaits would wait
            // for the frame loop that waits on them.
            Task.Run(async () =>
            {
                await app.StopAsync();
                await ((IAsyncDisposable)app).DisposeAsync();
            }).GetAwaiter().GetResult();
            app = null;
        }

        public static async Task<IFormCollection> Form(HttpRequest request)
        {
            return request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
        }
    }
}
