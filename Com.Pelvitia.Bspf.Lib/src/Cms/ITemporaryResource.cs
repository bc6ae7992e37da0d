/*
 * Disposable resource that exposes the string key it is stored under.
 */
using System;
using System.Collections.Concurrent;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
	/// <summary>
	/// アプリケーション共有プロパティに格納される一時的なリソースのためのインターフェースです。
	/// </summary>
	public interface ITemporaryResource : IDisposable
	{
		string ResourceKey { get; }
	}
}
