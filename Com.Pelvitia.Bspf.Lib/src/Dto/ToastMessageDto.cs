using System;
using System.Runtime.InteropServices.ComTypes;

namespace Com.Pelvitia.Bspf.Lib.Dto {
	/// <summary>
	/// Describes a toast notice; its type is always Toast.
	/// </summary>
	public class ToastMessageDto: INotificationMessageDto {
		public NotificationMessageType MessageType { get { return NotificationMessageType.Toast; } }

		public string Title { get; set; }
		public string Message { get; set; }
		
		//Don't use this property now.
		public Object Launch { get; set; }
		
		public int Length { get; set; }

		public ToastMessageDto() {
			// Display length defaults to 5000, assumed to be milliseconds.
			this.Length = 5000;
		}

		/// <summary>
		/// The message text, which the main window shows.
		/// </summary>
		public override string ToString() {
			return Message;
		}
	}
}
