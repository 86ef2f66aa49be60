/*
 * Keeps the PIN for each named CA and an enabled flag for each regional source type in one
 * protected file, "ca.state", inside the given data directory. Every public read and write takes
 * the same static lock and rereads the file, so each change is a read-modify-write of the whole
 * state that is then serialized to JSON, protected with LocalSecretProtector and written through a
 * temporary file. A missing file reads as an empty state, while a file that is not protected or
 * has a version other than 1 makes reads throw InvalidDataException. CA names and source types are
 * validated before use, and they are the only accepted keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace AutoBidShared
{
    public sealed class RegionalCaCredentialStore
    {
        public const string BrareliaCaName = "brarelia_ca";
        public const string BrareliaSigningCaName = "brarelia_signing_ca";
        public const string NorravikCaName = "norravik_ca";
        public const string ValtatoCaName = "valtato_ca";
        public const string ValtatoSigningCaName = "valtato_signing_ca";
        public const string SelsarixCaName = "selsarix_ca";
        public const string BrareliaSourceType = "XSXEJY";
        public const string NorravikSourceType = "YHXEJY";
        public const string ValtatoSourceType = "BJXEJY";
        public const string SelsarixSourceType = "LPXEJY";
        public const string StoreFileName = "ca.state";

        /// <summary>
        /// Static, so every instance in the process shares one lock, even instances pointing at
        /// different data directories.
        /// </summary>
        private static readonly object Sync = new object();
        private readonly string _path;

        /// <summary>
        /// The directory is made absolute once here, so later changes to the current directory do
        /// not move the store.
        /// </summary>
        public RegionalCaCredentialStore(string dataDirectory)
        {
            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                throw new ArgumentException("Data directory is required.", "dataDirectory");
            }

            _path = Path.Combine(Path.GetFullPath(dataDirectory), StoreFileName);
        }

        public string StorePath
        {
            get { return _path; }
        }

        /// <summary>
        /// True only for a non-blank stored PIN; like LoadPin it throws for an invalid name or an
        /// unreadable state file.
        /// </summary>
        public bool IsConfigured(string caName)
        {
            return LoadPin(caName).Length > 0;
        }

        /// <summary>
        /// Moves a PIN stored under the legacy brarelia_ca name to brarelia_signing_ca, unless a
        /// signing PIN already exists, in which case the legacy PIN is dropped. Returns true and
        /// rewrites the file only when a non-blank legacy PIN was found; calling it again after
        /// that returns false.
        /// </summary>
        public bool MigrateLegacyBrareliaCaPin()
        {
            lock (Sync)
            {
                var state = ReadState();
                string legacyPin;
                if (!state.Pins.TryGetValue(BrareliaCaName, out legacyPin) || string.IsNullOrWhiteSpace(legacyPin))
                {
                    return false;
                }

                string signingPin;
                if (!state.Pins.TryGetValue(BrareliaSigningCaName, out signingPin) || string.IsNullOrWhiteSpace(signingPin))
                {
                    state.Pins[BrareliaSigningCaName] = legacyPin.Trim();
                }

                state.Pins.Remove(BrareliaCaName);
                WriteAtomically(SerializeAndProtect(state));
                return true;
            }
        }

        /// <summary>
        /// Returns "" for a CA with no PIN; the name is validated first, so a badly formed name
        /// throws instead of returning "".
        /// </summary>
        public string LoadPin(string caName)
        {
            caName = ValidateCaName(caName);
            lock (Sync)
            {
                string value;
                return ReadState().Pins.TryGetValue(caName, out value) ? value ?? "" : "";
            }
        }

        /// <summary>
        /// The PIN is trimmed and an empty PIN throws before the lock is taken, so nothing is
        /// written for it; an existing PIN for the same CA is overwritten.
        /// </summary>
        public void SavePin(string caName, string pin)
        {
            caName = ValidateCaName(caName);
            pin = (pin ?? "").Trim();
            if (pin.Length == 0)
            {
                throw new ArgumentException("CA PIN is required.", "pin");
            }

            lock (Sync)
            {
                var directory = Path.GetDirectoryName(_path);
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                var state = ReadState();
                state.Pins[caName] = pin;
                WriteAtomically(SerializeAndProtect(state));
            }
        }

        /// <summary>
        /// A region that has never been saved counts as disabled.
        /// </summary>
        public bool IsRegionEnabled(string sourceType)
        {
            sourceType = ValidateSourceType(sourceType);
            lock (Sync)
            {
                bool enabled;
                return ReadState().EnabledRegions.TryGetValue(sourceType, out enabled) && enabled;
            }
        }

        /// <summary>
        /// Every PIN is validated before the file is written, so one invalid name or blank PIN
        /// throws with the file unchanged. The enabled flag is saved even when pins is null, and
        /// CAs not listed keep their stored PINs.
        /// </summary>
        public void SaveRegionSettings(string sourceType, bool enabled, IDictionary<string, string> pins)
        {
            sourceType = ValidateSourceType(sourceType);
            lock (Sync)
            {
                var directory = Path.GetDirectoryName(_path);
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                var state = ReadState();
                if (pins != null)
                {
                    foreach (var item in pins)
                    {
                        var caName = ValidateCaName(item.Key);
                        var pin = (item.Value ?? "").Trim();
                        if (pin.Length == 0)
                        {
                            throw new ArgumentException("CA PIN is required.", "pins");
                        }
                        state.Pins[caName] = pin;
                    }
                }
                state.EnabledRegions[sourceType] = enabled;
                WriteAtomically(SerializeAndProtect(state));
            }
        }

        /// <summary>
        /// Callers must hold Sync. Both dictionaries are rebuilt with an ordinal comparer, and null
        /// ones become empty, so callers can index them without null checks.
        /// </summary>
        private RegionalCaState ReadState()
        {
            if (!File.Exists(_path))
            {
                return new RegionalCaState();
            }

            // The write appends a newline, so the text is trimmed before the protection check.
            var stored = File.ReadAllText(_path, Encoding.UTF8).Trim();
            if (!LocalSecretProtector.IsProtected(stored))
            {
                throw new InvalidDataException("CA state is not protected.");
            }

            var serializer = new JavaScriptSerializer();
            var protectedPayload = LocalSecretProtector.UnprotectIfProtected(stored);
            var state = serializer.Deserialize<RegionalCaState>(protectedPayload);
            if (state == null || state.Version != 1)
            {
                throw new InvalidDataException("CA state version is not supported.");
            }
            state.Pins = state.Pins == null
                ? new Dictionary<string, string>(StringComparer.Ordinal)
                : new Dictionary<string, string>(state.Pins, StringComparer.Ordinal);
            state.EnabledRegions = state.EnabledRegions == null
                ? new Dictionary<string, bool>(StringComparer.Ordinal)
                : new Dictionary<string, bool>(state.EnabledRegions, StringComparer.Ordinal);
            return state;
        }

        private static string SerializeAndProtect(RegionalCaState state)
        {
            var serializer = new JavaScriptSerializer();
            return LocalSecretProtector.Protect(serializer.Serialize(state));
        }

        /// <summary>
        /// The temporary file gets a unique name in the same directory, and File.Replace or
        /// File.Move then puts it in place of the store file. The finally block deletes the
        /// temporary file when a step fails and leaves it behind.
        /// </summary>
        private void WriteAtomically(string protectedValue)
        {
            var temp = _path + ".tmp." + Guid.NewGuid().ToString("N");
            try
            {
                File.WriteAllText(temp, protectedValue + Environment.NewLine, Encoding.UTF8);
                if (File.Exists(_path))
                {
                    File.Replace(temp, _path, null);
                }
                else
                {
                    File.Move(temp, _path);
                }
            }
            finally
            {
                try
                {
                    if (File.Exists(temp))
                    {
                        File.Delete(temp);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Accepts only lowercase ASCII letters, digits and underscores after trimming; unlike
        /// source types, names are not lower-cased, so "Brarelia_ca" throws.
        /// </summary>
        private static string ValidateCaName(string caName)
        {
            caName = (caName ?? "").Trim();
            if (caName.Length == 0)
            {
                throw new ArgumentException("CA name is required.", "caName");
            }
            foreach (var ch in caName)
            {
                if (!((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_'))
                {
                    throw new ArgumentException("CA name must contain only lowercase letters, digits, or underscores.", "caName");
                }
            }
            return caName;
        }

        /// <summary>
        /// Trims and upper-cases before comparing, so a lowercase form of one of the four source
        /// type constants is accepted and stored in its upper-case form; anything else throws.
        /// </summary>
        private static string ValidateSourceType(string sourceType)
        {
            sourceType = (sourceType ?? "").Trim().ToUpperInvariant();
            if (sourceType != BrareliaSourceType &&
                sourceType != NorravikSourceType &&
                sourceType != ValtatoSourceType &&
                sourceType != SelsarixSourceType)
            {
                throw new ArgumentException("Unsupported regional source_type: " + sourceType, "sourceType");
            }
            return sourceType;
        }

        /// <summary>
        /// Public fields give the JSON form of the stored state; ReadState rejects any Version
        /// other than 1.
        /// </summary>
        private sealed class RegionalCaState
        {
            public int Version = 1;
            public Dictionary<string, string> Pins = new Dictionary<string, string>(StringComparer.Ordinal);
            public Dictionary<string, bool> EnabledRegions = new Dictionary<string, bool>(StringComparer.Ordinal);
        }
    }
}
