/*
 * Base for logic classes, holding the context given at construction.
 */
namespace Com.Pelvitia.Bspf.Lib.Logic {
	public class AbsBspfLogic {
		public readonly IBspfContext Context;

		protected AbsBspfLogic(IBspfContext context) {
			Context = context;
		}
	}
}
