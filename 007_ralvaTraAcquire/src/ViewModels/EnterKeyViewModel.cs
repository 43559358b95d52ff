/*
 * A PIN-entry view model reused to take a free-text key of up to 50 characters. On validation the
 * secure input goes through the base class helper into bytes, is decoded as UTF-16 text and is
 * kept in Key, and every entry is accepted.
 */
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using Unity;
using Microsoft.Win32;
using Toolbox.Utils;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Acquire.ViewModels
{
    public class EnterKeyViewModel : PinViewModel
    {
        public EnterKeyViewModel()
        {

        }
        public string Key { get; set; }
        public override int MaximumDigitsCount
        {
            get
            {
                return 50;
            }
        }

        public override string PinBoxLabel
        {
            get
            {
                return "Enter Key";
            }
        }

        public override bool ValidatePin(SecureString pin)
        {
            byte[] val = _SecureStringToBytes(pin);
            // Key is plain text only after ValidatePin has run; before that it is null.
            this.Key = Encoding.Unicode.GetString(val);
            return true;
        }

        public override int DisplayEnteredPasswordIndication
        {
            get
            {
                return 8;
            }
        }
    }
}
