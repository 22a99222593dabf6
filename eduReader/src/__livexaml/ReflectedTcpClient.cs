/*
 * Creates a TcpClient through reflection with its parameterless constructor, and exposes its
 * ConnectAsync and its underlying socket. The socket wrapper is built on the first read of Socket
 * and then reused.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace __livexaml
{
	class ReflectedTcpClient
	{
		MethodInfo connectAsyncMethod;
		PropertyInfo clientProperty;
		ReflectedSocket socket;

		object TcpClientObject { get; }

		public ReflectedSocket Socket
		{ 
			get 
			{
				// TcpClientObject is set in the constructor, so this check fails only if
				// construction stored null.
				if (TcpClientObject == null)
					throw new InvalidOperationException("Object is not initialized yet");
				
				return socket ?? (socket = ReflectedSocket.FromObject(clientProperty.GetValue(TcpClientObject)));
			}
		}

		public ReflectedTcpClient()
		{
			var tcpClientType = ReflectionLookup.FindType("System.Net.Sockets.TcpClient");

			if (tcpClientType == null) DiagnosticLog.t("Couldn't find TcpClient type. Please make sure linking is disabled for iOS/Android project.");

			var constructor = ReflectionLookup.GetConstructor(tcpClientType, new Type[0]);

			connectAsyncMethod = MethodLookup.GetMethod(tcpClientType, "ConnectAsync", true, new[] { typeof(string), typeof(int) });
			clientProperty = tcpClientType.GetRuntimeProperty("Client");

			TcpClientObject = constructor.Invoke(new object[0]);
		}

		internal Task ConnectAsync(string host, int port)
		{
			// The Task returned is the one from the reflected call, so awaiting it waits on the
			// real connection attempt.
			return (Task)connectAsyncMethod.Invoke(TcpClientObject, new object[] { host, port });
		}
	}
}
