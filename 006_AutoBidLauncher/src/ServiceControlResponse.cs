using System;
using System.Collections.Generic;
using AutoBidShared;

namespace AutoBidLauncher
{
    /// <summary>One reply line of the service control pipe; the field names are the keys the service writes.</summary>
    internal sealed class ServiceControlResponse
    {
        public bool success;
        public string state;
        public string status;
        public string message;
        public int code;
        public string companyName;
        public string registerUrl;
        public bool brareliaEnabled;
        public bool norravikEnabled;
        public bool valtatoEnabled;
        public bool selsarixEnabled;
        public bool brareliaCaConfigured;
        public bool brareliaSigningCaConfigured;
        public bool norravikCaConfigured;
        public bool valtatoCaConfigured;
        public bool valtatoLoginCaConfigured;
        public bool valtatoSigningCaConfigured;
        public bool selsarixCaConfigured;
        public int submitHours;
        public int clarificationDays;
        public string signInTime;
        public bool softLockConfigured;
        public string softLockCode;
        public string softLockValidFrom;
        public string softLockValidUntil;
        public string softLockState;
        public List<ProjectQueueItem> projects;

        /// <summary>The authentication state: <c>state</c>, or <c>status</c> where a reply carries only that.</summary>
        public string EffectiveState
        {
            get { return String.IsNullOrWhiteSpace(state) ? (status ?? "").Trim() : state.Trim(); }
        }
    }
}
