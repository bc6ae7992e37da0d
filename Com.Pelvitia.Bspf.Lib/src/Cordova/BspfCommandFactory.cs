/*
 * Creates Cordova commands, giving every AbsBspfPlugin subclass the shared NativeScriptInterface,
 * and at construction resolves one command from a fixed call string, keeping it as BspfPlugin.
 */
using System;

using Com.Pelvitia.Cordova.Lib;
using Com.Pelvitia.Cordova.Lib.Commands;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;

namespace Com.Pelvitia.Bspf.Lib.Cordova
{
	public class BspfCommandFactory : CommandFactory
	{
		public readonly NativeScriptInterface NativeInterface;
		public readonly BspfPlugin BspfPlugin;

		public BspfCommandFactory(NativeScriptInterface nsif) : base()
		{
			// Assigned before the lookup below so a plug-in built there through CreateInstance is
			// initialized with this interface.
			NativeInterface = nsif;
			CordovaCommandCall cc = CordovaCommandCall.Parse("Bspf/login/Bspf259103908");
			BaseCommand c = CreateByServiceName(cc.Service, cc.Namespace);
			BspfPlugin = c as BspfPlugin;
		}
		
		public override BaseCommand CreateInstance(Type t, string service, string alias)
		{
			if (!t.IsSubclassOf(typeof(AbsBspfPlugin)))
			{
				return base.CreateInstance(t, service, alias);
			}

			AbsBspfPlugin p = Activator.CreateInstance(t) as AbsBspfPlugin;
			p.Initialize(NativeInterface);

			return p;
		}
	}
}
