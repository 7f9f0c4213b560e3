/*
 * Counts requests inside a fixed time window and blocks the calling thread once the count reaches
 * the limit. AddRequest opens a new window when the old one has ended, and SleepIfNeeded waits
 * until that window's end. The two calls share RequestCount and Timestamp.
 */
using System;
using System.Threading;

namespace Valvavel.Utils.Client {
    class ServerConnectionRateLimit
    {
       public int RequestCount;
       /// <summary>
       /// MinValue makes the very first AddRequest find the window already ended, so it opens a
       /// fresh window with a count of 1.
       /// </summary>
       public DateTime Timestamp = DateTime.MinValue;
       public int MaxRequestCount;
       public TimeSpan RatePeriod;

       public ServerConnectionRateLimit(int MaxRequestCount, TimeSpan RatePeriod)
       {
           this.MaxRequestCount = MaxRequestCount;
           this.RatePeriod = RatePeriod;
       }

       public void AddRequest()
       {
           if (Timestamp.Add(RatePeriod) <= DateTime.UtcNow)
           {
               RequestCount = 1;
               Timestamp = DateTime.UtcNow;
           }
           else
              RequestCount ++;
       }

       public void SleepIfNeeded()
       {
           if (RequestCount >= MaxRequestCount)
           {
             // Sleeps for what remains of the window, with a 10 ms floor. For example, with a
             // limit of 5 per second and the fifth request 300 ms into the window, it sleeps about
             // 700 ms. The count is not reset here; the next AddRequest after the window ends
             // resets it.
             TimeSpan ts = Timestamp.Add(RatePeriod) - DateTime.UtcNow;

             if (ts.TotalMilliseconds <=0)
                ts = new TimeSpan(0,0,0,0,10);

             Thread.Sleep(ts);
           }
       }

    }
}
