/*
 * Disposable database lock exposing its state, a user message, and explicit release.
 */
using System;

namespace SOLVOVIO.Model
{
	public interface IDbLock : IDisposable
	{
		LockState LockState { get; }

		void ShowUserMessage();

		void Release();

		string GetUserMessage();
	}
}
