using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Com.Pelvitia.Cordova.Lib.Commands;

namespace Com.Pelvitia.Cordova.Lib
{
	/// <summary>
	/// Creates the commands of one browser. Each is created once and kept, because plugins keep
	/// state between calls.
	/// </summary>
	public class CommandFactory
	{
		private readonly IDictionary<Type, BaseCommand> Commands = new Dictionary<Type, BaseCommand>();

		/// <summary>
		/// The command for a service: the type "namespace.service", else a command type named
		/// service or service + "Plugin" in the loaded assemblies; null when none exists.
		/// </summary>
		public BaseCommand CreateByServiceName(string service, string ns)
		{
			Type t = FindType(service, ns);
			if (t == null)
			{
				return null;
			}
			lock (Commands)
			{
				if (!Commands.TryGetValue(t, out BaseCommand c))
				{
					c = CreateInstance(t, service, service);
					Commands[t] = c;
				}
				return c;
			}
		}

		public virtual BaseCommand CreateInstance(Type t, string service, string alias)
		{
			return Activator.CreateInstance(t) as BaseCommand;
		}

		/// <summary>
		/// The commands created so far.
		/// </summary>
		public IList<BaseCommand> List()
		{
			lock (Commands)
			{
				return Commands.Values.ToList();
			}
		}

		private static Type FindType(string service, string ns)
		{
			var types = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types; } })
				.Where(x => x != null)
				.ToList();
			// Names are compared first, so that only the candidates are loaded to check their base.
			foreach (var name in new[] { ns + "." + service, service, service + "Plugin" })
			{
				var found = types.FirstOrDefault(x => (x.FullName == name || x.Name == name)
					&& x.IsClass && !x.IsAbstract && typeof(BaseCommand).IsAssignableFrom(x));
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
