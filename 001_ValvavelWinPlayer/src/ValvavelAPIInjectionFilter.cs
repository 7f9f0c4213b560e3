/*
 * A response filter that adds a piece of markup to an HTML page: it reads the whole page, puts the
 * markup right after the opening head tag (at the start when the page has none) and writes the
 * result out in the pieces the browser asks for.
 */
using System;
using System.IO;
using System.Text;
using CefSharp;

namespace Valvavel.WinPlayer
{
    public class ValvavelAPIInjectionFilter : IResponseFilter
    {
        public enum Locations
        {
            head
        }

        private readonly string injection;
        private readonly Locations location;
        private readonly MemoryStream input = new MemoryStream();
        private byte[] output;
        private int written;

        public ValvavelAPIInjectionFilter(string injection, Locations location)
        {
            this.injection = injection;
            this.location = location;
        }

        public bool InitFilter()
        {
            return true;
        }

        public FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten)
        {
            dataOutWritten = 0;
            if (dataIn != null)
            {
                // The page is only changed once all of it has arrived: the browser passes a null
                // dataIn when there is no more.
                dataInRead = dataIn.Length;
                dataIn.CopyTo(input);
                return FilterStatus.NeedMoreData;
            }
            dataInRead = 0;

            if (output == null)
            {
                string page = Encoding.UTF8.GetString(input.ToArray());
                int at = 0;
                int tag = page.IndexOf("<" + location, StringComparison.OrdinalIgnoreCase);
                if (tag >= 0 && page.IndexOf('>', tag) > 0)
                {
                    at = page.IndexOf('>', tag) + 1;
                }
                output = Encoding.UTF8.GetBytes(page.Insert(at, injection));
            }

            int count = (int)Math.Min(dataOut.Length, output.Length - written);
            dataOut.Write(output, written, count);
            written += count;
            dataOutWritten = count;
            return written < output.Length ? FilterStatus.NeedMoreData : FilterStatus.Done;
        }

        public void Dispose()
        {
            input.Dispose();
        }
    }
}
