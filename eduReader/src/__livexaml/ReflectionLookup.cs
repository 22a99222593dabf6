/*
 * Finds framework types by full name among the loaded assemblies (or the assembly named after their
 * namespace) and their constructors, for the reflected socket wrappers beside this file.
 */
using System;
using System.Linq;
using System.Reflection;

namespace __livexaml
{
	static class ReflectionLookup
	{
		/// <summary>
		/// Returns null when no assembly holds the type.
		/// </summary>
		public static Type FindType(string fullName)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies()
				.Select(assembly => assembly.GetType(fullName, false))
				.FirstOrDefault(found => found != null);

			return type ?? Type.GetType(fullName + ", " + fullName.Substring(0, fullName.LastIndexOf('.')), false);
		}

		public static ConstructorInfo GetConstructor(Type type, Type[] parameterTypes)
		{
			return type.GetConstructor(parameterTypes);
		}
	}

	static class MethodLookup
	{
		/// <summary>
		/// The instance method with exactly these parameter types; public ones only when isPublic.
		/// </summary>
		public static MethodInfo GetMethod(Type type, string name, bool isPublic, Type[] parameterTypes)
		{
			var flags = BindingFlags.Instance | BindingFlags.Public | (isPublic ? 0 : BindingFlags.NonPublic);
			return type.GetMethod(name, flags, null, parameterTypes, null);
		}
	}

	static class DiagnosticLog
	{
		public static void t(string message)
		{
			System.Diagnostics.Debug.WriteLine(message);
		}
	}
}
