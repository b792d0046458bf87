// Stands in for the app's servers in one process: HotRiot records (Records.cs), the bundle endpoint (Bundle.cs), hub, SNS and push (Live*.cs)
namespace Server
{
    public static class ServerHost
    {
        public static WebApplication Start(string urls)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(urls);
            // Request bodies have no size limit here, unlike Kestrel's default cap.
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();
            Records.Map(app);
            Bundle.Map(app);
            Live.Map(app);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--urls");
            string urls = i >= 0 && i + 1 < args.Length ? args[i + 1]
                : args.FirstOrDefault(a => a.StartsWith("--urls="))?.Substring(7) ?? "http://127.0.0.1:5080";
            WebApplication app = Start(urls);
            Console.WriteLine("Server listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
