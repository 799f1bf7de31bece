// Stand-in for the OMSI module's progress reports (Nokia.Omsi).
using System;

namespace Nokia.Omsi
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int totalActionProgress, string activityName)
        {
            TotalActionProgress = totalActionProgress;
            ActivityName = activityName;
        }

        public int TotalActionProgress { get; }
        public string ActivityName { get; }
    }
}
