/*
 * Wraps a socket that is held only as an object, and reaches its receive methods and its
 * ReceiveTimeout and Blocking properties through reflection. The constructor finds the Socket type
 * by name once and caches the method and property handles. After that, each member is a single
 * Invoke or GetValue/SetValue on the wrapped instance. Instances are made only through FromObject.
 */
using System;
using System.Reflection;

namespace __livexaml
{
	internal class ReflectedSocket
	{
		readonly MethodInfo beginReceiveMethod;
		readonly MethodInfo endReceiveMethod;
		readonly MethodInfo receiveMethod;

		readonly PropertyInfo receiveTimeoutProperty;
		readonly PropertyInfo blockingProperty;

		public object Object { get; }

		public int ReceiveTimeout
		{
			get { return (int)receiveTimeoutProperty.GetValue(Object); }
			set { receiveTimeoutProperty.SetValue(Object, value); }
		}

		public bool Blocking
		{
			get { return (bool)blockingProperty.GetValue(Object); }
			set { blockingProperty.SetValue(Object, value); }
		}

		/// <summary>
		/// The lookups use the type found by name, not the runtime type of socket, so the object
		/// passed in must be a Socket for the cached handles to apply to it.
		/// </summary>
		ReflectedSocket(object socket)
		{
			Object = socket;

			var socketType = ReflectionLookup.FindType("System.Net.Sockets.Socket");
			var socketFlagsType = ReflectionLookup.FindType("System.Net.Sockets.SocketFlags");

			receiveMethod = MethodLookup.GetMethod(socketType, "Receive", true, new[] { typeof(byte[]) });
			// SocketFlags is also found by name because the parameter types must match exactly to
			// select this BeginReceive overload.
			beginReceiveMethod = MethodLookup.GetMethod(socketType, "BeginReceive", true, new[] { typeof(byte[]), typeof(int), typeof(int), socketFlagsType, typeof(AsyncCallback), typeof(object) });
			endReceiveMethod = MethodLookup.GetMethod(socketType, "EndReceive", true, new[] { typeof(IAsyncResult) });

			receiveTimeoutProperty = socketType.GetRuntimeProperty("ReceiveTimeout");
			blockingProperty = socketType.GetRuntimeProperty("Blocking");
		}

		public static ReflectedSocket FromObject(object socket)
		{
			return new ReflectedSocket(socket);
		}

		public int Receive(byte[] buffer)
		{
			return (int)receiveMethod.Invoke(Object, new object[] { buffer });
		}

		public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, int socketFlags, AsyncCallback callback, object state)
		{
			return (IAsyncResult)beginReceiveMethod.Invoke(Object, new object[] { buffer, offset, size, socketFlags, callback, state });
		}

		public int EndReceive(IAsyncResult asyncResult)
		{
			return (int)endReceiveMethod.Invoke(Object, new object[] { asyncResult });
		}
	}
}
