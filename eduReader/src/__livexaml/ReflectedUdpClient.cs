/*
 * Creates a UdpClient bound to a given port through reflection and exposes its callback-based
 * receive pair. The callback passed to BeginReceive calls EndReceive to get the datagram and its
 * sender.
 */
using System;
using System.Reflection;

namespace __livexaml
{
	class ReflectedUdpClient
	{
		readonly MethodInfo beginReceiveMethod;
		readonly MethodInfo endReceiveMethod;

		public object Object { get; }

		public ReflectedUdpClient(int port)
		{
			var udpClientType = ReflectionLookup.FindType("System.Net.Sockets.UdpClient");
			var constructor = ReflectionLookup.GetConstructor(udpClientType, new[] { typeof(int) });

			var endPointType = ReflectionLookup.FindType("System.Net.IPEndPoint");

			beginReceiveMethod = MethodLookup.GetMethod(udpClientType, "BeginReceive", true, new[] { typeof(AsyncCallback), typeof(object) });
			// EndReceive takes its IPEndPoint by reference, so the lookup needs the by-ref type to
			// match that overload.
			endReceiveMethod = MethodLookup.GetMethod(udpClientType, "EndReceive", true, new[] { typeof(IAsyncResult), endPointType.MakeByRefType() });

			Object = constructor.Invoke(new object[] { port });
		}

		public void BeginReceive(AsyncCallback callback, object state)
		{
			beginReceiveMethod.Invoke(Object, new object[] { callback, state });
		}

		public byte[] EndReceive(IAsyncResult asyncResult, ref object remoteEndPoint)
		{
			var arguments = new object[] { asyncResult, remoteEndPoint };
			var data = (byte[])endReceiveMethod.Invoke(Object, arguments);
			// Invoke writes the by-ref output back into the arguments array, so the sender is
			// copied from there to the caller's ref parameter.
			remoteEndPoint = arguments[1];
			return data;
		}
	}
}
