/*
 * Log severity levels, numbered in order from DEBUG (0) to FATAL (4).
 */
using Valvavel.WinPlayer.Logger;

namespace Valvavel.WinPlayer.Logger
{
	enum LogLevels
	{
		DEBUG,
		INFO,
		WARN,
		ERROR,
		FATAL
	}
}
