/*
 * Event data for saving a task schedule: two integer counts, SubmitHours and ClarificationDays,
 * and SignInTime kept as a plain string, all set only by the constructor.
 */
using System;

namespace AutoBidLauncher
{
    internal sealed class TaskScheduleSaveRequestedEventArgs : EventArgs
    {
        public TaskScheduleSaveRequestedEventArgs(int submitHours, int clarificationDays, string signInTime)
        {
            SubmitHours = submitHours;
            ClarificationDays = clarificationDays;
            SignInTime = signInTime;
        }

        public int SubmitHours { get; private set; }

        public int ClarificationDays { get; private set; }

        public string SignInTime { get; private set; }
    }
}
