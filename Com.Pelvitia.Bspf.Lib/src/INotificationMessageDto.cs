namespace Com.Pelvitia.Bspf.Lib
{
    /// <summary>
    /// 　App->WebView
    /// </summary>
    public interface INotificationMessageDto
    {
        /// <summary>
        /// Tells the WebView side how to interpret the rest of the message.
        /// </summary>
        NotificationMessageType MessageType { get; }
    }

    /// <summary>
    /// ダイアログ等で出力するメッセージの種別
    /// </summary>
    public enum NotificationMessageType
    {
        /// <summary>
        /// Values start at 1, so a default of 0 matches no defined type.
        /// </summary>
        TextFromResource = 1,
        PlainText = 2,
        Toast = 3, // Web向け
        /// <summary>
        /// The numeric values may be serialized to the WebView, so existing numbers should not be
        /// renumbered.
        /// </summary>
        TabStatus = 4, // 引越し完了ダイアログ用情報
    }
}
