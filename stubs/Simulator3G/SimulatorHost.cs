// Stand-in 3G simulator (see Simulator.cs): serves the simulator's operations over HTTP, in the wire format
// of the update-service library (POST /api/<operation>, JSON array of arguments, {"Value": result}), and
// as the remote object tcp://address:port/UpdateService over .NET Remoting. A port of 0 leaves that
// transport out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using UpdateService;

namespace Simulator3G
{
	public sealed class SimulatorHost : IDisposable
	{
		private const string ApiPath = "/api/";
		private const BindingFlags Operations = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		private readonly Simulator _simulator;
		private readonly HttpListener _listener;
		private readonly TcpServerChannel _channel;

		public SimulatorHost(Simulator simulator, IPAddress address, int httpPort, int remotingPort)
		{
			_simulator = simulator;
			if (httpPort != 0)
			{
				_listener = new HttpListener();
				_listener.Prefixes.Add(string.Format("http://{0}:{1}/", address, httpPort));
				_listener.Start();
				Task.Run(Serve);
			}

			if (remotingPort != 0)
			{
				var properties = new Hashtable { ["name"] = "Simulator3G:" + remotingPort, ["port"] = remotingPort, ["bindTo"] = address.ToString() };
				_channel = new TcpServerChannel(properties, null);
				ChannelServices.RegisterChannel(_channel, false);
				RemotingServices.Marshal(simulator, "UpdateService");
			}
		}

		public void Dispose()
		{
			_listener?.Close();
			if (_channel != null)
			{
				RemotingServices.Disconnect(_simulator);
				ChannelServices.UnregisterChannel(_channel);
			}
		}

		private async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				Answer(context);
			}
		}

		/// <summary>
		/// The operation is one of the remote object's, else one of the service-user API's.
		/// </summary>
		private void Answer(HttpListenerContext context)
		{
			var json = new JavaScriptSerializer();
			string path = context.Request.Url.AbsolutePath;
			string operation = path.StartsWith(ApiPath) ? path.Substring(ApiPath.Length) : string.Empty;
			object target = _simulator;
			MethodInfo method = typeof(ServerObject).GetMethod(operation, Operations);
			if (method == null)
			{
				target = _simulator.ServiceUser;
				method = typeof(ServiceUserAccount).GetMethod(operation, Operations);
			}

			int status = 200;
			string text;
			if (method == null || method.IsSpecialName || context.Request.HttpMethod != "POST")
			{
				status = 404;
				text = "No operation " + context.Request.HttpMethod + " " + path;
			}
			else
			{
				try
				{
					string body;
					using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						body = reader.ReadToEnd();
					}
					object[] args = json.Deserialize<object[]>(body);
					object[] values = method.GetParameters().Select((parameter, i) => json.ConvertToType(args[i], parameter.ParameterType)).ToArray();
					text = json.Serialize(new Dictionary<string, object> { { "Value", method.Invoke(target, values) } });
				}
				catch (Exception ex)
				{
					status = 500;
					text = (ex.InnerException ?? ex).Message;
				}
			}

			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.StatusCode = status;
			context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
