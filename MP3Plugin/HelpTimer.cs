/*
 * One-shot timer on the WPF dispatcher: each tick stops the timer, then passes the stored data
 * object to the OnTimerEvent handlers. The four-argument constructor subscribes the action and
 * starts counting immediately.
 */
using System;
using System.Windows.Threading;

namespace MP3Plugin
{
    public class HelpTimer : DispatcherTimer
    {
        public HelpTimer(onTimer action, object data, double time)
        {
            Tick += hTimer_Tick;
            OnTimerEvent += action;
            this.data = data;
            Interval = TimeSpan.FromMilliseconds(time);
            Start();
        }

        /// <summary>
        /// Sets no interval or handler, so callers set Interval and OnTimerEvent before calling
        /// Start(data).
        /// </summary>
        public HelpTimer()
        {
            Tick += hTimer_Tick;
        }

        public event onTimer OnTimerEvent;

        public void Start(object data)
        {
            this.data = data;
            Start();
        }

        private void hTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each Start fire once, and a handler may restart it.
            Stop();
            if (OnTimerEvent != null)
                OnTimerEvent(data);
        }

        public object data = null;
    }
}
