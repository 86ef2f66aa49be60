/*
 * Reads the signing CA PIN from the credential store in the app's data directory, first migrating
 * any legacy stored PIN. Any exception is logged and returned as an empty string, so callers
 * cannot tell a failure apart from an unset PIN.
 */
using System;
using AutoBidShared;

namespace AutoBidTool.Brarelia
{
    internal static class CaClientOptions
    {
        public static string GetBrareliaSigningPin(string baseDir)
        {
            var configDir = RuntimePaths.GetDataDirectory(baseDir);
            return GetBrareliaSigningPinFromDataDirectory(configDir);
        }

        internal static string GetBrareliaSigningPinFromDataDirectory(string dataDirectory)
        {
            try
            {
                var store = new RegionalCaCredentialStore(dataDirectory);
                store.MigrateLegacyBrareliaCaPin();
                return store.LoadPin("brarelia_signing_ca");
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to read brarelia_signing_ca PIN: " + ex.Message);
                return "";
            }
        }
    }
}
