/*
 * Keeps this machine's device identity and the authentication state around it.
 * AuthenticationCrypto supplies hashing, hex encoding, HMAC request signatures and JWT expiry
 * parsing, and HardwareIdentityProvider hashes a fingerprint built from registry and WMI values.
 * DeviceIdentityManager reuses or creates the DeviceIdentity inside an
 * AuthenticationPersistentState, copies its DeviceId into ServiceConfig and saves new state
 * through AuthenticationStateStore. The store turns the state into JSON, encrypts it with
 * machine-scope DPAPI through PurposeBoundDpapi, and writes it by temp file plus replace. Under
 * one lock per store instance it checks reparse points, owners and ACLs on the way.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web.Script.Serialization;

namespace AutoBidService.Auth
{
    /// <summary>
    /// Stateless helpers shared by the other classes. Every hash or random output goes through
    /// ToLowerHex, so all hex strings here are lowercase, two characters per byte.
    /// </summary>
    internal static class AuthenticationCrypto
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of the password and returns 32 lowercase hex characters; a null
        /// password hashes as the empty string.
        /// </summary>
        public static string ComputePasswordMd5(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToLowerHex(md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
            }
        }

        /// <summary>
        /// Builds one canonical string and signs it with HMAC-SHA256 keyed by the UTF-8 device
        /// secret, returning 64 lowercase hex characters. Null deviceId, hardwareIdHash or nonce
        /// concatenate as empty text, and a null secret becomes an empty key.
        /// </summary>
        public static string ComputeSignature(
            string deviceSecret,
            string method,
            string pathOnly,
            string deviceId,
            string hardwareIdHash,
            long timestamp,
            string nonce)
        {
            // Fields are joined with no separators in a fixed order, so changing the order, the
            // casing of the method or the number format changes every signature. Example: "post",
            // "api/x?y=1", "D", "H", 1700000000, "n" gives "POST/api/xDH1700000000n".
            string canonical =
                (method ?? "").ToUpperInvariant() +
                NormalizePath(pathOnly) +
                deviceId +
                hardwareIdHash +
                timestamp.ToString(CultureInfo.InvariantCulture) +
                nonce;

            // The key is the secret's UTF-8 bytes, not a decoded hex value, so a 64-character hex
            // secret becomes a 64-byte key.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(deviceSecret ?? "")))
            {
                return ToLowerHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical)));
            }
        }

        /// <summary>
        /// Base for turning the JWT "exp" seconds into a UTC DateTime in TryGetJwtExpirationUtc.
        /// </summary>
        internal static readonly DateTime UnixEpoch =
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Reads the "exp" claim from the middle segment of a three-part token and returns false,
        /// never throwing, for any malformed input. The token's header and signature segments are
        /// not examined here.
        /// </summary>
        public static bool TryGetJwtExpirationUtc(string token, out DateTime expirationUtc)
        {
            expirationUtc = DateTime.MinValue;
            // A null token splits as "" into one part, so it fails the three-part check without an
            // exception.
            string[] parts = (token ?? "").Split('.');
            if (parts.Length != 3 || parts[1].Length == 0)
            {
                return false;
            }

            try
            {
                // Base64Url padding is restored first; a segment whose length leaves remainder 1
                // throws FormatException, which the catch below turns into false.
                byte[] payload = DecodeBase64Url(parts[1]);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Invalid JSON makes JavaScriptSerializer throw ArgumentException, and JSON that
                // is not an object fails the conversion with InvalidOperationException; both end
                // as false.
                var claims = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(
                    Encoding.UTF8.GetString(payload));
                object expValue;
                if (claims == null || !claims.TryGetValue("exp", out expValue) || expValue == null)
                {
                    return false;
                }

                long expUnix;
                // The claim arrives as a boxed number or string. It is printed invariantly and
                // parsed as an integer first, so "1700000000" and 1700000000 both pass.
                if (!long.TryParse(
                    Convert.ToString(expValue, CultureInfo.InvariantCulture),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out expUnix))
                {
                    // Fractional values such as 1700000000.9 fail the integer parse and are read
                    // here as a double instead.
                    double expDouble;
                    if (!double.TryParse(
                        Convert.ToString(expValue, CultureInfo.InvariantCulture),
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out expDouble))
                    {
                        return false;
                    }

                    // The cast truncates toward zero, so 1700000000.9 becomes 1700000000. A huge
                    // double may overflow the cast, and the range check below then rejects it.
                    expUnix = (long)expDouble;
                }

                // Reject values outside the range DateTime can represent
                // (after 9999-12-31 23:59:59 UTC).
                if (expUnix <= 0 || expUnix > 253402300799L)
                {
                    return false;
                }

                // Cannot overflow, because the bound above keeps the result inside DateTime's
                // range.
                expirationUtc = UnixEpoch.AddSeconds(expUnix);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills byteCount bytes from the cryptographic generator and hex-encodes them, so 16 bytes
        /// give 32 characters. Zero or negative counts throw instead of returning an empty string.
        /// </summary>
        public static string GenerateRandomHex(int byteCount)
        {
            if (byteCount <= 0)
            {
                throw new ArgumentOutOfRangeException("byteCount");
            }

            byte[] bytes = new byte[byteCount];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }

            return ToLowerHex(bytes);
        }

        /// <summary>
        /// Returns 64 lowercase hex characters, the length DeviceIdentityManager requires of a
        /// hardware hash.
        /// </summary>
        public static string Sha256Hex(string value)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return ToLowerHex(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? "")));
            }
        }

        /// <summary>
        /// Null input gives "", not an exception. Example: bytes {0x0A, 0xFF} give "0aff".
        /// </summary>
        public static string ToLowerHex(byte[] bytes)
        {
            // Capacity is exactly two characters per byte, so the builder never grows.
            StringBuilder sb = new StringBuilder(bytes == null ? 0 : bytes.Length * 2);
            if (bytes != null)
            {
                foreach (byte item in bytes)
                {
                    sb.Append(item.ToString("x2", CultureInfo.InvariantCulture));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, dropping everything else, so "AB-12 x" becomes
        /// "AB12x". ResolveOrCreate rejects any code this changes.
        /// </summary>
        public static string SanitizeCompanyCode(string companyCode)
        {
            StringBuilder sb = new StringBuilder();
            string value = companyCode ?? "";
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                if ((ch >= 'a' && ch <= 'z') ||
                    (ch >= 'A' && ch <= 'Z') ||
                    (ch >= '0' && ch <= '9'))
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reduces a request target to the path used in the signature: empty gives "/", an absolute
        /// URI gives its AbsolutePath, and otherwise the query is cut and a leading slash ensured.
        /// </summary>
        private static string NormalizePath(string value)
        {
            value = (value ?? "").Trim();
            if (value.Length == 0)
            {
                return "/";
            }

            Uri uri;
            // An absolute URI loses scheme, host and query here, so only its path reaches the
            // canonical string.
            if (Uri.TryCreate(value, UriKind.Absolute, out uri))
            {
                return uri.AbsolutePath;
            }

            // Example: "api/login?x=1" is cut to "api/login" and then gets "/" prepended.
            int q = value.IndexOf('?');
            if (q >= 0)
            {
                value = value.Substring(0, q);
            }

            if (!value.StartsWith("/", StringComparison.Ordinal))
            {
                return "/" + value;
            }

            return value;
        }

        /// <summary>
        /// Maps the URL-safe alphabet back to standard Base64 and re-adds the padding that JWT
        /// segments omit.
        /// </summary>
        private static byte[] DecodeBase64Url(string value)
        {
            string normalized = (value ?? "").Replace('-', '+').Replace('_', '/');
            // Example: a 6-character segment has remainder 2 and gains "==" to reach 8. Remainder
            // 1 can never come from valid Base64.
            int mod = normalized.Length % 4;
            if (mod == 2)
            {
                normalized += "==";
            }
            else if (mod == 3)
            {
                normalized += "=";
            }
            else if (mod == 1)
            {
                throw new FormatException("Invalid Base64Url payload.");
            }

            return Convert.FromBase64String(normalized);
        }
    }

    /// <summary>
    /// Derives a stable machine fingerprint from a fixed list of registry and WMI properties and
    /// hashes it with SHA-256.
    /// </summary>
    internal static class HardwareIdentityProvider
    {
        /// <summary>
        /// Used as the default hardware hash factory of DeviceIdentityManager, whose 64-character
        /// check this output always meets.
        /// </summary>
        public static string BuildHardwareIdHash()
        {
            return AuthenticationCrypto.Sha256Hex(BuildHardwareSource());
        }

        /// <summary>
        /// Produces entries like "Name|VALUE" joined by ";" in a fixed order, skipping sources that
        /// are missing or hold placeholder values. The hash stays the same only while every source
        /// keeps returning the same value.
        /// </summary>
        internal static string BuildHardwareSource()
        {
            var values = new System.Collections.Generic.List<string>();
            Add(values, "MachineGuid", ReadMachineGuid());
            Add(values, "ComputerSystemProduct.UUID", ReadWmiValue("Win32_ComputerSystemProduct", "UUID"));
            Add(values, "BIOS.SerialNumber", ReadWmiValue("Win32_BIOS", "SerialNumber"));
            Add(values, "BaseBoard.SerialNumber", ReadWmiValue("Win32_BaseBoard", "SerialNumber"));
            Add(values, "Processor.ProcessorId", ReadWmiValue("Win32_Processor", "ProcessorId"));

            // Reached only when every source was unreadable or filtered out; the upper-cased
            // machine name keeps the source non-empty.
            if (values.Count == 0)
            {
                values.Add("Fallback|" + Environment.MachineName.ToUpperInvariant());
            }

            return string.Join(";", values.ToArray());
        }

        /// <summary>
        /// The label keeps each value tied to its source, so a value moving from one source to
        /// another still changes the fingerprint.
        /// </summary>
        private static void Add(
            System.Collections.Generic.ICollection<string> values,
            string name,
            string value)
        {
            string normalized = NormalizeHardwareValue(value);
            if (normalized.Length > 0)
            {
                values.Add(name + "|" + normalized);
            }
        }

        /// <summary>
        /// Any failure, such as a missing key or denied access, yields "", which Add then drops.
        /// </summary>
        private static string ReadMachineGuid()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Cryptography"))
                {
                    object value = key == null ? null : key.GetValue("MachineGuid");
                    return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the first instance with a non-null property, so on a machine with several
        /// processors only one ProcessorId is used.
        /// </summary>
        private static string ReadWmiValue(string className, string propertyName)
        {
            try
            {
                using (var searcher = new System.Management.ManagementObjectSearcher(
                    "SELECT " + propertyName + " FROM " + className))
                using (var items = searcher.Get())
                {
                    // Each instance is disposed as it is visited, including after an early return.
                    foreach (System.Management.ManagementObject item in items)
                    {
                        using (item)
                        {
                            object value = item[propertyName];
                            if (value != null)
                            {
                                return Convert.ToString(value, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            catch
            {
                // WMI may be disabled. The remaining identity sources still
                // provide a stable fingerprint for normal desktop devices.
            }

            return "";
        }

        /// <summary>
        /// Returns "" for blanks, for known firmware placeholder strings compared ignoring case,
        /// and for values made only of zeros, dashes and spaces. Anything else is trimmed and
        /// upper-cased.
        /// </summary>
        private static string NormalizeHardwareValue(string value)
        {
            string result = (value ?? "").Trim();
            if (result.Length == 0 ||
                string.Equals(result, "To Be Filled By O.E.M.", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(result, "Default string", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(result, "None", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(result, "Unknown", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(result, "System Serial Number", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            // Example: "00000000-0000-0000-0000-000000000000" compacts to "", while "00AB"
            // compacts to "AB" and is kept as "00AB".
            string compact = result.Replace("-", "").Replace(" ", "").Replace("0", "");
            if (compact.Length == 0)
            {
                // Provider-shaped all-zero UUIDs are considered unavailable.
                return "";
            }

            return result.ToUpperInvariant();
        }
    }

    /// <summary>
    /// Reads and writes the single encrypted state file. On Windows it also holds the directory and
    /// file to SYSTEM ownership with a fixed ACL.
    /// </summary>
    internal sealed class AuthenticationStateStore
    {
        // Guard against a replaced NTFS reparse point, oversized file, unsafe
        // ACL or malformed JSON. No other service thread may hold the
        // singleton lock while this file I/O is in progress.
        private const int MaximumStateFileBytes = 1024 * 1024;

        /// <summary>
        /// Passed as DPAPI optional entropy on both Protect and Unprotect, so changing it makes
        /// existing state files undecryptable.
        /// </summary>
        private static readonly byte[] StateEntropy =
            Encoding.UTF8.GetBytes("AutoBid.Authentication.State.v1");

        private readonly string _directory;
        private readonly string _path;
        private readonly bool _enforceMachineAcl;
        /// <summary>
        /// Serializes Load and Save within one instance only; separate instances pointing at the
        /// same directory do not share this lock.
        /// </summary>
        private readonly object _sync = new object();

        // Mono mend: file ACLs and owners are Windows-only (PlatformNotSupportedException off Windows).
        public AuthenticationStateStore()
            : this(GetDefaultDirectory(), Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
        }

        /// <summary>
        /// The directory is made absolute once, so a relative path resolves against the current
        /// directory at construction time, not later.
        /// </summary>
        internal AuthenticationStateStore(string directory, bool enforceMachineAcl)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentException("State directory is required.", "directory");
            }

            // Blank paths are rejected above, so _directory and _path are never empty.
            _directory = Path.GetFullPath(directory);
            _path = Path.Combine(_directory, "authentication.state");
            _enforceMachineAcl = enforceMachineAcl;
        }

        internal string StateDirectory
        {
            get { return _directory; }
        }

        /// <summary>
        /// Returns null when no state file exists yet; every other failure (reparse point, wrong
        /// owner, empty, oversized, undecryptable or unsupported data) throws.
        /// </summary>
        public AuthenticationPersistentState Load()
        {
            lock (_sync)
            {
                EnsureSecureDirectory();
                // EnsureSecureDirectory runs first, so even a first-run load creates and secures
                // the directory.
                if (!File.Exists(_path))
                {
                    return null;
                }

                // Checked before the owner test and the read, so a link placed at the state path
                // is rejected rather than followed.
                RejectReparsePoint(_path, "认证状态文件");
                ValidateStateFileOwner(_path);
                // The ACL is rewritten on each load, so rules added to the file since the last
                // save are replaced.
                ApplySecureFileAcl(_path);
                byte[] encrypted = ReadStateFile();
                // A zero-length file is treated as corrupt rather than as "no state", unlike a
                // missing file.
                if (encrypted.Length == 0)
                {
                    throw new InvalidDataException("认证状态文件为空。");
                }

                try
                {
                    // DPAPI failures surface as CryptographicException, mapped below to
                    // InvalidDataException so callers handle one exception type for bad data.
                    byte[] plain = PurposeBoundDpapi.Unprotect(encrypted, StateEntropy);
                    try
                    {
                        string json = Encoding.UTF8.GetString(plain);
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        AuthenticationPersistentState state =
                            serializer.Deserialize<AuthenticationPersistentState>(json);
                        // Only Version 1 is accepted. The InvalidDataException thrown here is not
                        // one of the caught types, so it leaves the method unchanged.
                        if (state == null || state.Version != 1)
                        {
                            throw new InvalidDataException("认证状态版本不受支持。");
                        }

                        return state;
                    }
                    finally
                    {
                        // Wipes the decrypted bytes whether deserialization succeeds or fails; the
                        // returned object and the json string still hold the data.
                        Array.Clear(plain, 0, plain.Length);
                    }
                }
                catch (CryptographicException ex)
                {
                    throw new InvalidDataException("无法解密本机认证状态。", ex);
                }
                catch (ArgumentException ex)
                {
                    throw new InvalidDataException("认证状态格式无效。", ex);
                }
                catch (InvalidOperationException ex)
                {
                    throw new InvalidDataException("认证状态格式无效。", ex);
                }
            }
        }

        /// <summary>
        /// Encrypts the state and writes it through a uniquely named temp file, so a failed write
        /// leaves the previous file at _path untouched.
        /// </summary>
        public void Save(AuthenticationPersistentState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            lock (_sync)
            {
                EnsureSecureDirectory();
                // An existing file must pass the same reparse and owner checks as in Load before
                // it is replaced; a missing file needs none.
                if (File.Exists(_path))
                {
                    RejectReparsePoint(_path, "认证状态文件");
                    ValidateStateFileOwner(_path);
                }

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                byte[] plain = Encoding.UTF8.GetBytes(serializer.Serialize(state));
                byte[] encrypted;
                try
                {
                    // The plaintext is cleared even when Protect throws, for example with
                    // PlatformNotSupportedException where DPAPI is unavailable.
                    encrypted = PurposeBoundDpapi.Protect(plain, StateEntropy);
                }
                finally
                {
                    Array.Clear(plain, 0, plain.Length);
                }

                // A new GUID per save keeps the temp name unique, and CreateNew below fails rather
                // than reusing a file that already exists.
                string temp = Path.Combine(
                    _directory,
                    ".authentication.state." + Guid.NewGuid().ToString("N") + ".tmp");
                string backup = Path.Combine(_directory, ".authentication.state.backup");

                try
                {
                    // A leftover backup from an interrupted save goes through the same checks
                    // before deletion, so a link at that name throws instead of being deleted.
                    if (File.Exists(backup))
                    {
                        RejectReparsePoint(backup, "认证状态备份文件");
                        ValidateStateFileOwner(backup);
                        File.Delete(backup);
                    }

                    // WriteThrough plus Flush(true) push the ciphertext to disk before the rename,
                    // so the replace never exposes a half-written file.
                    using (var fs = new FileStream(
                        temp,
                        FileMode.CreateNew,
                        FileAccess.Write,
                        FileShare.None,
                        4096,
                        FileOptions.WriteThrough))
                    {
                        fs.Write(encrypted, 0, encrypted.Length);
                        fs.Flush(true);
                    }

                    // The temp file gets the final ACL before it takes the primary name, so the
                    // state never appears at _path with looser rules.
                    ApplySecureFileAcl(temp);
                    if (File.Exists(_path))
                    {
                        // The replace is atomic at the NTFS level. If the
                        // process died earlier, the previous generation remains
                        // at the primary path instead of being destroyed by
                        // File.Delete followed by File.Move.
                        File.Replace(temp, _path, backup, true);
                        if (File.Exists(backup))
                        {
                            File.Delete(backup);
                        }
                    }
                    else
                    {
                        // First save: a plain move, since there is no previous generation to keep.
                        File.Move(temp, _path);
                    }

                    // Applied again after the rename so the final file has exactly the SYSTEM and
                    // Administrators rules.
                    ApplySecureFileAcl(_path);
                }
                finally
                {
                    // Runs on success and failure. After a successful move or replace the temp
                    // file no longer exists, so TryDelete finds nothing.
                    Array.Clear(encrypted, 0, encrypted.Length);
                    TryDelete(temp);
                    TryDelete(backup);
                }
            }
        }

        /// <summary>
        /// Creates the directory if needed and, when ACLs are enforced, resets its owner and access
        /// rules. Throws InvalidDataException if the path is a plain file, a reparse point or has
        /// an owner other than SYSTEM or Administrators.
        /// </summary>
        private void EnsureSecureDirectory()
        {
            // Without this, CreateDirectory would fail with a less specific IOException when a
            // file holds the name.
            if (File.Exists(_directory) && !Directory.Exists(_directory))
            {
                throw new InvalidDataException("认证状态目录路径被普通文件占用。");
            }

            if (Directory.Exists(_directory))
            {
                RejectReparsePoint(_directory, "认证状态目录");
                ValidateStateDirectoryOwner(_directory);
            }

            // The existing-directory checks run before this call, and the reparse check is
            // repeated after it because the directory may only now exist.
            Directory.CreateDirectory(_directory);
            RejectReparsePoint(_directory, "认证状态目录");
            if (!_enforceMachineAcl)
            {
                return;
            }

            // The background service runs as LocalSystem. The token cache
            // must not be readable or replaceable by an ordinary desktop
            // account that can otherwise send requests as this computer.
            var security = new DirectorySecurity();
            // true, false drops inherited rules without copying them, so only the three rules
            // below remain.
            security.SetAccessRuleProtection(true, false);
            var system = new SecurityIdentifier(
                WellKnownSidType.LocalSystemSid,
                null);
            security.SetOwner(system);
            security.AddAccessRule(new FileSystemAccessRule(
                system,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            // Ordinary users may only traverse the directory and read its
            // attributes; the rule is not inherited by the files below.
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.ReadAttributes | FileSystemRights.ReadPermissions | FileSystemRights.ExecuteFile,
                InheritanceFlags.None,
                PropagationFlags.None,
                AccessControlType.Allow));
            // Setting SYSTEM as owner and a protected ACL generally needs the rights of the
            // service account; without them this throws on every Load and Save.
            new DirectoryInfo(_directory).SetAccessControl(security);
        }

        /// <summary>
        /// Opens with read sharing only, so a concurrent writer cannot open the file for writing
        /// while it is read.
        /// </summary>
        private byte[] ReadStateFile()
        {
            using (var fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long length = fs.Length;
                if (length <= 0)
                {
                    return new byte[0];
                }
                if (length > MaximumStateFileBytes)
                {
                    throw new InvalidDataException("认证状态文件超过 1 MiB 上限。");
                }

                // The cast is in range because lengths above 1 MiB were rejected above.
                byte[] result = new byte[(int)length];
                int offset = 0;
                // Read may return fewer bytes than asked, so it loops; a zero return before the
                // end means the file shrank and is reported as incomplete.
                while (offset < result.Length)
                {
                    int read = fs.Read(result, offset, result.Length - offset);
                    if (read <= 0)
                    {
                        throw new InvalidDataException("认证状态文件读取不完整。");
                    }
                    offset += read;
                }

                return result;
            }
        }

        /// <summary>
        /// Accepts SYSTEM or Administrators as directory owner; files are held to the stricter
        /// SYSTEM-only rule in ValidateStateFileOwner.
        /// </summary>
        private void ValidateStateDirectoryOwner(string path)
        {
            if (!_enforceMachineAcl)
            {
                return;
            }

            var owner = new DirectoryInfo(path)
                .GetAccessControl(AccessControlSections.Owner)
                .GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
            var local = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            var administrators = new SecurityIdentifier(
                WellKnownSidType.BuiltinAdministratorsSid,
                null);
            // A null owner, when the SID cannot be read as a SecurityIdentifier, is treated the
            // same as an untrusted one.
            if (owner == null || (!owner.Equals(local) && !owner.Equals(administrators)))
            {
                throw new InvalidDataException("认证状态目录所有者不可信。");
            }
        }

        /// <summary>
        /// Only SYSTEM may own a state or backup file. Both Load and Save check it before touching
        /// an existing file.
        /// </summary>
        private void ValidateStateFileOwner(string path)
        {
            if (!_enforceMachineAcl)
            {
                return;
            }

            var owner = File.GetAccessControl(path, AccessControlSections.Owner)
                .GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
            var local = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            if (owner == null || !owner.Equals(local))
            {
                throw new InvalidDataException("认证状态文件所有者必须为 SYSTEM。");
            }
        }

        /// <summary>
        /// Gives SYSTEM and Administrators full control and nobody else; with no inheritance flags
        /// this is a file ACL only.
        /// </summary>
        private void ApplySecureFileAcl(string path)
        {
            if (!_enforceMachineAcl)
            {
                return;
            }

            var security = new FileSecurity();
            // Protection without copying removes the rules the file would inherit from the
            // directory.
            security.SetAccessRuleProtection(true, false);
            var system = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            security.SetOwner(system);
            security.AddAccessRule(new FileSystemAccessRule(
                system,
                FileSystemRights.FullControl,
                AccessControlType.Allow));
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                AccessControlType.Allow));
            File.SetAccessControl(path, security);
        }

        /// <summary>
        /// File.GetAttributes works for directories too, so the same check covers the state
        /// directory. A missing path throws from GetAttributes.
        /// </summary>
        private static void RejectReparsePoint(string path, string description)
        {
            FileAttributes attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException((description ?? "路径") + "不能是重解析点。");
            }
        }

        /// <summary>
        /// When the data-directory environment variable is set, auth moves under
        /// RuntimePaths.DefaultDataDirectory; otherwise it is CommonApplicationData\AutoBid\auth.
        /// </summary>
        private static string GetDefaultDirectory()
        {
            // The auth folder is <CommonAppData>\AutoBid\auth, the machine-wide data folder's; it follows
            // that folder when AUTOBID_DATA_DIR moves it (runs and tests here).
            if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(AutoBidShared.RuntimePaths.DataDirectoryVariable)))
                return Path.Combine(AutoBidShared.RuntimePaths.DefaultDataDirectory, "auth");
            // CommonApplicationData can come back empty on some platforms, which the fallback
            // below covers.
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrWhiteSpace(common))
            {
                // Fallback: the root of the executable's drive plus ProgramData, or C:\ when that
                // root cannot be determined.
                string root = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
                common = Path.Combine(string.IsNullOrWhiteSpace(root) ? "C:\\" : root, "ProgramData");
            }

            return Path.Combine(common, "AutoBid", "auth");
        }

        /// <summary>
        /// Swallows every failure so cleanup in Save's finally block cannot replace the operation's
        /// own exception.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                // Temporary files contain encrypted material only. Cleanup can
                // be retried on the next operation and never blocks service use.
            }
        }
    }

    /// <summary>
    /// Calls ProtectedData by reflection with LocalMachine scope, so this code has no compile-time
    /// reference to that type.
    /// </summary>
    internal static class PurposeBoundDpapi
    {
        public static byte[] Protect(byte[] value, byte[] entropy)
        {
            return Invoke("Protect", value, entropy);
        }

        public static byte[] Unprotect(byte[] value, byte[] entropy)
        {
            return Invoke("Unprotect", value, entropy);
        }

        /// <summary>
        /// Looks up both types by assembly-qualified name each call; if either is missing it throws
        /// PlatformNotSupportedException rather than a type-load error.
        /// </summary>
        private static byte[] Invoke(string methodName, byte[] value, byte[] entropy)
        {
            Type protectedData = Type.GetType(
                "System.Security.Cryptography.ProtectedData, System.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
                false);
            Type scope = Type.GetType(
                "System.Security.Cryptography.DataProtectionScope, System.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
                false);
            if (protectedData == null || scope == null)
            {
                throw new PlatformNotSupportedException("当前系统不支持 Windows DPAPI。");
            }

            // LocalMachine scope lets any account on this machine decrypt the data, so the entropy
            // bytes and the file's ACL limit who can read the state.
            object localMachine = Enum.Parse(scope, "LocalMachine");
            // Binds the exact (byte[], byte[], DataProtectionScope) overload, so a method with
            // that name but another signature is not picked.
            var method = protectedData.GetMethod(
                methodName,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                null,
                new Type[] { typeof(byte[]), typeof(byte[]), scope },
                null);
            if (method == null)
            {
                throw new PlatformNotSupportedException("当前系统不支持 Windows DPAPI。");
            }

            // Reflection wraps exceptions thrown by the target in TargetInvocationException.
            try
            {
                return (byte[])method.Invoke(null, new object[] { value, entropy, localMachine });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // Rewrapping the inner CryptographicException lets Load's catch turn decryption
                // failures into InvalidDataException.
                CryptographicException crypto = ex.InnerException as CryptographicException;
                if (crypto != null)
                {
                    throw new CryptographicException(crypto.Message, crypto);
                }
                // Other inner exceptions propagate still wrapped in TargetInvocationException.
                throw;
            }
        }
    }

    /// <summary>
    /// Chooses the device identity for the authenticated company, migrating an older device ID when
    /// one matches. It keeps ServiceConfig.DeviceId equal to the identity in use.
    /// </summary>
    internal sealed class DeviceIdentityManager
    {
        // AutoBid_<ASCII-safe-company>_<hex> is short in normal use. Keep
        // the accepted length bounded so an invalid legacy ini cannot block
        // startup or become an oversized protocol field.
        private const int MaximumLegacyDeviceIdLength = 256;

        /// <summary>
        /// Folder searched for the AutoBidService.ini fallback; null becomes "", so Path.Combine
        /// then resolves that file against the current directory.
        /// </summary>
        private readonly string _baseDir;
        private readonly ServiceConfig _config;
        private readonly AuthenticationStateStore _store;
        private readonly IAuthenticationRandom _random;
        /// <summary>
        /// Supplies the 64-character hardware hash; the public constructor binds it to
        /// HardwareIdentityProvider.BuildHardwareIdHash, and other values let the hash be swapped.
        /// </summary>
        private readonly Func<string> _hardwareHashFactory;

        public DeviceIdentityManager(string baseDir, ServiceConfig config, AuthenticationStateStore store)
            : this(baseDir, config, store, new CryptographicAuthenticationRandom(),
                HardwareIdentityProvider.BuildHardwareIdHash)
        {
        }

        /// <summary>
        /// Validates every dependency except baseDir, so no member later needs to null-check them.
        /// </summary>
        internal DeviceIdentityManager(
            string baseDir,
            ServiceConfig config,
            AuthenticationStateStore store,
            IAuthenticationRandom random,
            Func<string> hardwareHashFactory)
        {
            _baseDir = baseDir ?? "";
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (random == null)
            {
                throw new ArgumentNullException("random");
            }
            if (hardwareHashFactory == null)
            {
                throw new ArgumentNullException("hardwareHashFactory");
            }

            _config = config;
            _store = store;
            _random = random;
            _hardwareHashFactory = hardwareHashFactory;
        }

        /// <summary>
        /// Returns the stored identity when it is complete and matches the company, otherwise
        /// builds, saves and returns a new one. The stored identity's hardware hash is refreshed in
        /// memory; only the new-identity path writes the store.
        /// </summary>
        public DeviceIdentity ResolveOrCreate(AuthenticationPersistentState state, CompanyInfoResult company)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            if (company == null || string.IsNullOrWhiteSpace(company.CompanyCode))
            {
                throw new AuthenticationApiException("公司信息响应缺少 company_code", 0, false);
            }

            // Trimmed once, so later comparisons and the saved CompanyCode never carry surrounding
            // spaces.
            string companyCode = company.CompanyCode.Trim();

            // An incomplete stored identity is ignored and replaced by a new one below.
            DeviceIdentity existing = state.Identity;
            if (existing != null && existing.IsComplete())
            {
                // A bound identity may only return to the same company; an unbound one for another
                // company falls through and is replaced.
                if (existing.Bound &&
                    !string.Equals(existing.CompanyCode, companyCode, StringComparison.OrdinalIgnoreCase))
                {
                    throw new AuthenticationApiException("此设备已绑定其他公司，当前版本不支持换绑。", 0, false);
                }

                // The comparison ignores case, so stored "acme" matches "ACME" and takes the
                // server's current casing and name.
                if (string.Equals(existing.CompanyCode, companyCode, StringComparison.OrdinalIgnoreCase))
                {
                    existing.CompanyCode = companyCode;
                    existing.CompanyName = company.CompanyName ?? "";
                    UpdateHardwareHash(existing);
                    // Keeps the service configuration using the same ID as the returned identity.
                    _config.DeviceId = existing.DeviceId;
                    return existing;
                }
            }

            // The code must already be plain ASCII letters and digits; "ACME-1" sanitizes to
            // "ACME1", differs, and is rejected.
            string safeCompanyCode = AuthenticationCrypto.SanitizeCompanyCode(companyCode);
            if (safeCompanyCode.Length == 0 || !string.Equals(safeCompanyCode, companyCode, StringComparison.Ordinal))
            {
                throw new AuthenticationApiException("公司编码格式无效", 0, false);
            }

            // First authentication migration: reuse the exact legacy device
            // ID when present, including a never-bound device.ini.
            // This preserves an existing enrolled device instead of
            // creating a new identity for it.
            string migratedDeviceId = FindMatchingLegacyDeviceId(safeCompanyCode);
            // A new identity starts unbound with a fresh random secret. Its ID is a matching
            // legacy ID when found, otherwise AutoBid_<code>_ followed by the random hex from
            // _random.Hex(12).
            DeviceIdentity identity = new DeviceIdentity
            {
                CompanyCode = companyCode,
                CompanyName = company.CompanyName ?? "",
                DeviceId = migratedDeviceId.Length > 0
                    ? migratedDeviceId
                    : "AutoBid_" + safeCompanyCode + "_" + _random.Hex(12),
                DeviceSecret = _random.Hex(32),
                HardwareIdHash = (_hardwareHashFactory() ?? "").ToLowerInvariant(),
                Bound = false
            };
            // 64 hex characters is the length of a SHA-256 digest, which a fallback or substitute
            // factory might not return.
            if (identity.HardwareIdHash == null || identity.HardwareIdHash.Length != 64)
            {
                throw new InvalidOperationException("无法生成完整的硬件 SHA-256 标识。");
            }

            // Tokens are cleared because they belonged to any previous identity, and the state is
            // saved before returning so the new secret persists.
            state.Identity = identity;
            state.AccessToken = "";
            state.RefreshToken = "";
            _config.DeviceId = identity.DeviceId;
            _store.Save(state);
            return identity;
        }

        /// <summary>
        /// Recomputes the hardware hash of a complete identity and saves only if it changed; a null
        /// or incomplete state is left alone.
        /// </summary>
        public void RefreshCurrentHardwareHash(AuthenticationPersistentState state)
        {
            if (state == null || state.Identity == null || !state.Identity.IsComplete())
            {
                return;
            }

            string old = state.Identity.HardwareIdHash;
            UpdateHardwareHash(state.Identity);
            _config.DeviceId = state.Identity.DeviceId;
            // The comparison is ordinal on lowercase hex, so any byte change in the fingerprint
            // triggers a save.
            if (!string.Equals(old, state.Identity.HardwareIdHash, StringComparison.Ordinal))
            {
                _store.Save(state);
            }
        }

        /// <summary>
        /// Throws instead of storing a short or empty hash; the value is lowercased to match
        /// ToLowerHex output.
        /// </summary>
        private void UpdateHardwareHash(DeviceIdentity identity)
        {
            string value = _hardwareHashFactory() ?? "";
            if (value.Length != 64)
            {
                throw new InvalidOperationException("无法生成完整的硬件 SHA-256 标识。");
            }

            identity.HardwareIdHash = value.ToLowerInvariant();
        }

        /// <summary>
        /// Tries three sources in order (device.ini in the state folder, the configured DeviceId,
        /// then AutoBidService.ini in baseDir) and returns the first that matches the company, or
        /// "".
        /// </summary>
        private string FindMatchingLegacyDeviceId(string safeCompanyCode)
        {
            // Example: for safe code "ACME", a stored "AutoBid_acme_9f" matches because the prefix
            // test ignores case.
            string candidate = ReadDeviceId(Path.Combine(_store.StateDirectory, "device.ini"));
            if (IsMatchingDeviceId(candidate, safeCompanyCode))
            {
                return candidate;
            }

            // Fall back to the device ID held in the service configuration
            // and AutoBidService.ini. Preserve it only when its exact
            // AutoBid_<safe company>_... prefix matches the authenticated
            // company. Other stale [Device] values fall back to a new ID:
            // copied or replaced files must not switch tenants.
            candidate = (_config.DeviceId ?? "").Trim();
            // Trimmed like the ini values, so surrounding spaces in configuration do not block a
            // match.
            if (IsMatchingDeviceId(candidate, safeCompanyCode))
            {
                return candidate;
            }

            // Last source; an empty result means ResolveOrCreate generates a new ID.
            candidate = ReadDeviceId(Path.Combine(_baseDir, "AutoBidService.ini"));
            return IsMatchingDeviceId(candidate, safeCompanyCode) ? candidate : "";
        }

        /// <summary>
        /// Minimal INI reader returning the first DeviceId in a [Device] section; section and key
        /// names ignore case, and a missing or unreadable file gives "".
        /// </summary>
        private static string ReadDeviceId(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return "";
                }

                // Lines before the first section header belong to the "" section and are skipped.
                string section = "";
                foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[", StringComparison.Ordinal) &&
                        line.EndsWith("]", StringComparison.Ordinal))
                    {
                        // A line like "[Device]" sets the section to "Device"; every later key is
                        // judged by the most recent header.
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }

                    if (!string.Equals(section, "Device", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // separator > 0 skips lines without '=' and lines starting with '=', which
                    // have no key.
                    int separator = line.IndexOf('=');
                    if (separator > 0 &&
                        string.Equals(
                            line.Substring(0, separator).Trim(),
                            "DeviceId",
                            StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(separator + 1).Trim();
                    }
                }
            }
            catch
            {
                // A corrupt old ini must not prevent a new enrollment.
            }

            return "";
        }

        /// <summary>
        /// Accepts only IDs with the exact AutoBid_&lt;safe code&gt;_ prefix, a non-empty suffix,
        /// at most 256 characters in total and no line breaks.
        /// </summary>
        private static bool IsMatchingDeviceId(string value, string safeCompanyCode)
        {
            value = (value ?? "").Trim();
            string prefix = "AutoBid_" + safeCompanyCode + "_";
            if (!value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            string suffix = value.Substring(prefix.Length);
            // Example: "AutoBid_ACME_" has an empty suffix and is rejected, as is any value longer
            // than 256 characters.
            if (suffix.Length == 0 || value.Length > MaximumLegacyDeviceIdLength)
            {
                return false;
            }

            // Trim removes only line breaks at the ends, so this catches ones left inside the
            // value.
            return value.IndexOf('\r') < 0 && value.IndexOf('\n') < 0;
        }
    }
}
