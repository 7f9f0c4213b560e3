/*
 * Stand-in for Windows PowerShell's System.Management.Automation, a host program no package serves
 * for net48, with only the members the player's ScriptUtils uses. Invoke runs the script text with
 * "pwsh -NoProfile -Command -" when a pwsh is on the PATH and gives its output lines; without one it
 * gives none and adds an information record saying that no PowerShell is here.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private readonly StringBuilder _script = new StringBuilder();

        private PowerShell()
        {
        }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            _script.AppendLine(script);
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            var results = new Collection<PSObject>();
            var start = new ProcessStartInfo("pwsh", "-NoProfile -Command -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            Process process;
            try
            {
                process = Process.Start(start);
            }
            catch (Win32Exception)
            {
                Streams.Information.Add(new InformationRecord("No PowerShell is here: pwsh is not on the PATH", "PowerShell"));
                return results;
            }
            using (process)
            {
                process.StandardInput.Write(_script.ToString());
                process.StandardInput.Close();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    results.Add(new PSObject(line));
                }
                process.WaitForExit();
            }
            return results;
        }

        // Each Invoke's process is released when it ends, so there is nothing left to dispose.
        public void Dispose()
        {
        }
    }

    public sealed class PSDataStreams
    {
        // Nothing here writes debug or verbose records; the streams are there to be listened to.
        public PSDataCollection<string> Debug { get; } = new PSDataCollection<string>();
        public PSDataCollection<InformationRecord> Information { get; } = new PSDataCollection<InformationRecord>();
        public PSDataCollection<string> Verbose { get; } = new PSDataCollection<string>();
    }

    public class PSDataCollection<T> : Collection<T>
    {
        public event EventHandler<DataAddedEventArgs> DataAdded;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            DataAdded?.Invoke(this, new DataAddedEventArgs(index));
        }
    }

    public sealed class DataAddedEventArgs : EventArgs
    {
        public DataAddedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    public class InformationRecord
    {
        public InformationRecord(object messageData, string source)
        {
            MessageData = messageData;
            Source = source;
        }

        public object MessageData { get; }
        public string Source { get; }

        public override string ToString()
        {
            return MessageData?.ToString() ?? "";
        }
    }

    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; }

        public override string ToString()
        {
            return BaseObject?.ToString() ?? "";
        }
    }
}
