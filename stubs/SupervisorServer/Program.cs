// Stand-in for the Supervisor server, which is not part of this project: a small HTTPS gRPC host
// that signs callers in and serves the connector's controllers from memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace SupervisorServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Build(args).Run();
		}

		/// <summary>
		/// Builds the stand-in from appsettings.json, each setting overridable on the command line
		/// (--Port 5002 --PathBase /supervisor ...).
		/// </summary>
		public static WebApplication Build(string[] args)
		{
			var builder = WebApplication.CreateBuilder(args);
			var settings = builder.Configuration;
			var root = builder.Environment.ContentRootPath;
			var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(root, settings["CertFile"]), Path.Combine(root, settings["KeyFile"]));

			builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(settings.GetValue<int>("Port"), listen => listen.UseHttps(certificate)));
			builder.Services.AddSingleton(new Store(Path.Combine(root, settings["DataFolder"])));
			builder.Services.AddSingleton(new ConcurrentDictionary<string, bool>());
			builder.Services.AddGrpc(grpc => grpc.Interceptors.Add<TokenInterceptor>());

			var app = builder.Build();
			var pathBase = settings["PathBase"];
			app.UsePathBase(pathBase);
			// A Supervisor under a sub-directory answers nothing outside it.
			app.Use((context, next) =>
			{
				if (context.Request.PathBase == pathBase)
				{
					return next(context);
				}

				context.Response.StatusCode = 404;
				return Task.CompletedTask;
			});
			app.UseRouting();

			// Sign-in: the configured pair gets a fresh token as the reply's body.
			app.MapPost("/", async (HttpRequest request, ConcurrentDictionary<string, bool> tokens) =>
			{
				var form = await request.ReadFormAsync();

				if (form["username"] != settings["Username"] || form["password"] != settings["Password"])
				{
					return Results.Unauthorized();
				}

				var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
				tokens[token] = true;
				return Results.Text(token);
			});

			app.MapGrpcService<AlertService>();
			app.MapGrpcService<AssignmentService>();
			app.MapGrpcService<EntityInstanceService>();
			app.MapGrpcService<FentaniaService>();
			app.MapGrpcService<FentaniaTypeService>();
			app.MapGrpcService<PayloadService>();
			app.MapGrpcService<PayloadTypeService>();
			app.MapGrpcService<WaypointConnectionService>();
			app.MapGrpcService<WorldService>();
			return app;
		}
	}

	/// <summary>
	/// Refuses every call that does not carry a token this stand-in issued.
	/// </summary>
	sealed class TokenInterceptor(ConcurrentDictionary<string, bool> tokens) : Interceptor
	{
		public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
		{
			CheckToken(context);
			return continuation(request, context);
		}

		public override Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request, IServerStreamWriter<TResponse> responseStream, ServerCallContext context, ServerStreamingServerMethod<TRequest, TResponse> continuation)
		{
			CheckToken(context);
			return continuation(request, responseStream, context);
		}

		private void CheckToken(ServerCallContext context)
		{
			var authorization = context.RequestHeaders.GetValue("authorization") ?? "";

			if (!authorization.StartsWith("Bearer ") || !tokens.ContainsKey(authorization["Bearer ".Length..]))
			{
				throw new RpcException(new Status(StatusCode.Unauthenticated, "Sign in first."));
			}
		}
	}
}
