/*
 * Carries a script string as event data, set once at construction.
 */
using System;

using Com.Pelvitia.Bspf.Lib.Dto;

namespace Com.Pelvitia.Bspf.Lib {
	public class BspfJavaScriptEventArgs : EventArgs {
		public readonly string Script;

		public BspfJavaScriptEventArgs(string s) {
			this.Script = s;
		}
	}
}
