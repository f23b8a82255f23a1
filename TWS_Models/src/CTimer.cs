/*
 * Plain data for timing a call: a reference string set at construction, a start time and a
 * duration, none of them computed here.
 */
using System;

namespace TWS_Models
{
    public class CTimer
    {
        public String RefCallTimer;

        public DateTime Start;
        
        private TimeSpan _timeSpanCall;
        public TimeSpan TimeSpanCall
        {
            get { return _timeSpanCall; }
            set
            {
                _timeSpanCall = value;
            }
        }

        public CTimer(String refCallTimer)
        {
            RefCallTimer = refCallTimer;
        }
    }
}
