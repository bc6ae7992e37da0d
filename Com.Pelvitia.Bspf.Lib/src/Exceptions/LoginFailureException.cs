namespace Com.Pelvitia.Bspf.Lib.Exceptions {
	/// <remarks>
	/// ステータスコードは、サーバーからの値と同一
	/// 401 ユーザー名又はパスワードが不一致。ログイン失敗。→ログイン画面へ遷移する
	/// 403 このユーザー名での同時ログインは不可のため、認証失敗。 →⑤同時ログイン（エラーポップアップ＆ログイン画面へ）
	/// 500 サーバー内エラー 
	/// 502 Bad Gateway
	/// 503 サーバー過負荷・メンテナンス中のときなど。
	/// </remarks>
	public class LoginFailureException : BspfException {
		public bool IsExpired {
			// A 403 from the server means the same user name is already logged in elsewhere, so
			// the login is treated as expired.
			get { return StatusCode == 403; }
		}
		public LoginFailureException(string msg = null, int? code = null)
			: base(msg, null, code) {
		}
	}
}
