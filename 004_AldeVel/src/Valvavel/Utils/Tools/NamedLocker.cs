using System;
using System.Collections.Concurrent;

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// See https://stackoverflow.com/questions/15317605/c-sharp-lock-per-resource
    /// Usage:
    /// 1. Blocking call that returns a result:
    ///     <code>
    ///     var resolution = _namedLocker.RunWithLock(uri, () => Resolution_or_FuncToInjectAsActive());
    ///     </code>
    /// 2. Blocking call that does not return a result:
    ///     <code>
    ///     _namedLocker.RunWithLock(uri, () => Resolution_or_FuncToInjectAsActive());
    ///     </code>
    /// 3. Obtaining lock with usage in lock statement:
    ///     <code>
    ///     lock (_namedLocker.GetLock(uri))
    ///     {
    ///     //do stuff here
    ///     }
    ///     </code>
    /// </summary>
    public class NamedLocker
    {
        private readonly ConcurrentDictionary<string, object> _lockDict = new ConcurrentDictionary<string, object>();

        public object GetLock(string name)
        {
            return _lockDict.GetOrAdd(name, new Func<string, object>(s => new object()));
        }

        public TResult RunWithLock<TResult>(string name, Func<TResult> body)
        {
            var lockObj = _lockDict.GetOrAdd(name, new Func<string, object>(s => new object()));
            lock (lockObj)
            {
                return body();
            }
        }
        public void RunWithLock(string name, Action body)
        {
            var lockObj = _lockDict.GetOrAdd(name, new Func<string, object>(s => new object()));
            lock (lockObj)
            {
                body();
            }
        }

        public void RemoveLock(string name)
        {
            object _;
            _lockDict.TryRemove(name, out _);
        }
    }
}
