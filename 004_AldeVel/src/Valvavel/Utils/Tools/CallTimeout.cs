/*
 * Declares an empty public class in the tools namespace.
 */
using log4net;

namespace Valvavel.Utils.Tools
{
    public class CallTimeout
    {

    }
}
