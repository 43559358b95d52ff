using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// The Acquire keyboard PIN: kept as a SHA-256 hash in a file; with no PIN stored no entry is valid.
    /// </summary>
    public class PinViewModel : ViewModelBase
    {
        private bool _matching;

        internal static string PinFilePath = Path.Combine(CommonPaths.CommonAppData, "Acquire.pin");

        public virtual int MaximumDigitsCount { get { return 4; } }

        public virtual string PinBoxLabel { get { return "PIN"; } }

        /// <summary>
        /// Number of placeholder characters the PIN box shows; 0 shows none.
        /// </summary>
        public virtual int DisplayEnteredPasswordIndication { get { return 0; } }

        public bool Matching
        {
            get { return _matching; }
            set { _matching = value; _SendPropertyChanged(nameof(Matching)); }
        }

        public virtual bool ValidatePin(SecureString pin)
        {
            if (pin == null || !File.Exists(PinFilePath))
                return false;
            var stored = File.ReadAllText(PinFilePath).Trim();
            return stored.Length > 0 && stored == _Hash(pin);
        }

        public bool AreEqual(SecureString first, SecureString second)
        {
            return first != null && second != null && first.Length > 0 && _Hash(first) == _Hash(second);
        }

        /// <summary>
        /// Stores the PIN the create dialog holds while both entries match; null (entries that do not match)
        /// clears it, so an earlier match is not kept. The dialog's OK only closes it, so this is where the PIN is kept.
        /// </summary>
        public void SetPin(SecureString pin)
        {
            File.WriteAllText(PinFilePath, pin == null ? string.Empty : _Hash(pin));
        }

        /// <summary>
        /// Creates the PIN file with no PIN in it when there is none yet.
        /// </summary>
        public void CreateDefaultPinFile()
        {
            if (!File.Exists(PinFilePath))
                File.WriteAllText(PinFilePath, string.Empty);
        }

        protected byte[] _SecureStringToBytes(SecureString value)
        {
            var bytes = new byte[value.Length * 2];
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                Marshal.Copy(ptr, bytes, 0, bytes.Length);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
            return bytes;
        }

        private string _Hash(SecureString value)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(_SecureStringToBytes(value)));
        }
    }
}
