/*
 * Singleton created on first access, whose Start and Stop do no work and always return true; Init,
 * called from the private constructor, is empty.
 */
using Valvavel.WinPlayer.Logger;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Audit;

namespace Valvavel.WinPlayer.Handlers
{
	public class LogHandler
	{
		private static LogHandler _handler = null;

		private LogHandler()
		{
			Init();

		}

		public static LogHandler Instance {
			get {
				if (_handler == null) {
					_handler = new LogHandler();
				}
				return _handler;
			}
		}

		private void Init()
		{

		}

		public bool Start()
		{
			return true;
		}

		public bool Stop()
		{
			return true;
		}
	}
}
