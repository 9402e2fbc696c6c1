/*
 * Wraps a Stopwatch for timing. Stop shows the running total in a message box, while AddList
 * records one lap and zeroes the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace TORNETIA
{
    public class StopWatch
    {
        Stopwatch sw = new Stopwatch();
        List<TimeSpan> tslist = new List<TimeSpan>();

        public void Start()
        {
            sw.Start();
        }

        public void Stop()
        {
            sw.Stop();
            MessageBox.Show(sw.Elapsed.ToString());
        }


        public void AddList()
        {
            sw.Stop();

            tslist.Add(sw.Elapsed);

            // After this reset each listed entry covers one interval, but Start must be called
            // again before the next lap.
            sw.Reset();

        }

        public void ClearList()
        {
            tslist.Clear();
        }

    }
}
