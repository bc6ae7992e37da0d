/*
 * An exception carrying HTTP status 412 Precondition Failed and the message "Already processing."
 */
using System.Net;

namespace Com.Pelvitia.Bspf.Lib.Exceptions {
	public class BspfAlreadyProcessingException : BspfWebException {
		public BspfAlreadyProcessingException()
			: base((int) HttpStatusCode.PreconditionFailed, "Already processing.") {
		}
	}
}
