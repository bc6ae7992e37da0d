/*
 * Carries a message string tagged TextFromResource; ToString returns that string.
 */
using System;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// 任意のメッセージを表現します
    /// </summary>
    public class StringMessageDto : INotificationMessageDto
    {
        public NotificationMessageType MessageType { get; set; }
        public String Message { get; set; }

        public StringMessageDto() : this(String.Empty) { }
        public StringMessageDto(String msg)
        {
            // The type is set to TextFromResource no matter what text is given; callers change it
            // afterwards if needed.
            this.MessageType = NotificationMessageType.TextFromResource;
            this.Message = msg;
        }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
