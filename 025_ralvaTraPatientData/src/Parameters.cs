/*
 * Stores string settings in the patient database, keyed by fixed Guids, with extension methods
 * that read them and insert or update them, plus a name table for the ids that have one.
 * GetParameter returns null when no row exists; SetParameter creates the row with its name or
 * updates its value, then saves the context. PasswordPolicyParameters round-trips a password
 * policy through an XML string in Value and falls back to built-in defaults on null or unreadable
 * input. IsValid checks a password against that policy with regular expressions.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Configuration;

namespace ralvaTra.Patient.Data
{
    public static class Parameters
    {
        /// <summary>
        /// SingleOrDefault throws if two rows share the id; a null result can mean either that no
        /// row exists or that the stored value is null.
        /// </summary>
        public static string GetParameter(this PatientEntities context, Guid id)
        {
            var p = context.Parameters.SingleOrDefault(x => x.ParameterId == id);
            if (p != null)
                return p.Value;
            else return null;
        }

        public static void SetParameter(this PatientEntities context, Guid id, string value)
        {
            // Looks up the row the same way as GetParameter, so duplicate ids throw here as well.
            var p = context.Parameters.SingleOrDefault(x => x.ParameterId == id);
            if (p == null)
            {
                p = new Parameter();
                p.ParameterId = id;
                // The name is set only when the row is created; updating an existing row keeps
                // whatever name it already has.
                p.Name = _GetName(id); 
                p.Value = value; 
                context.Parameters.AddObject(p);
            }
            else
                p.Value = value;
            // SaveChanges commits every pending change tracked by this context, not only this
            // parameter.
            context.SaveChanges();
        }

        /// <summary>
        /// Ids without an entry here, such as MaxIdleTime or ServerId, get an empty string as their
        /// stored name.
        /// </summary>
        static string _GetName(Guid id)
        {
            if (id == HL7Licence) return "HL7License";
            if (id == HL7ConnectionString) return "HL7ConnectionString";
            if (id == PasswordPolicyString) return "PasswordPolicyString";
            if (id == ExternalReportType) return "ExternalReportType";
            if (id == LicenseSchema) return "LicenseSchema";
            if (id == SerialNumber) return "SerialNumber";
            if (id == RecorderID) return "RecorderID";
            if (id == LicenseSignature) return "LicenseSignature";
            if (id == UnchargedUnits) return "UnchargedUnits";
            if (id == LicenseStatus) return "LicenseStatus";
            if (id == MajorVersion) return "MajorVersion";
            if (id == MinorVersion) return "MinorVersion";


            if (id == McModule) return "McModule";
            if (id == McApp) return "McApp";
            if (id == SyncServerAddress) return "SyncServerAddress";
            if (id == SyncServerPort) return "SyncServerPort";
            if (id == SyncServerId) return "SyncServerId";
            // The stored name here is "LastSynced", which differs from the field name.
            if (id == LastServerSyncTimeStamp) return "LastSynced";
            if (id == SyncServerScheme) return "SyncServerScheme";

            if (id == DatabaseBackupEveryXmins) return "DatabaseBackupEveryXmins";

            if (id == IsServerSideDatabase) return "IsServerSideDatabase";
            return string.Empty;
        }

        public static readonly Guid HL7Licence = new Guid("D926CF5F-9790-42F3-9E9E-75F2FC4F4337");
        public static readonly Guid HL7ConnectionString = new Guid("2CE8047D-92A1-4B38-9EB6-7B1805530AE2");
        public static readonly Guid PasswordPolicyString = new Guid("EAA4F36D-E1A5-4B2E-B2DA-31EA711F3FC6");
        public static readonly Guid ExternalReportType = new Guid("1bd28d90-484f-4828-a7db-0ffb04b58a31");
        public static readonly Guid LicenseSchema = new Guid("112CE27A-1505-4F87-B1C8-FF31705F3AFE");
        public static readonly Guid SerialNumber = new Guid("EB35FFDD-C16F-4494-BB4C-AF8EAF183428");
        public static readonly Guid RecorderID = new Guid("B43EB79B-F7BB-4611-8BB2-1D67B4498BAD");
        public static readonly Guid LicenseSignature = new Guid("F69ED733-92EC-45AF-A77C-08118DF71102");
        public static readonly Guid UnchargedUnits = new Guid("E2FEB16C-29F5-44AC-A8B6-E59A36BDFC7C");
        /// <summary>
        /// This id differs from UnchargedUnits only in its last character.
        /// </summary>
        public static readonly Guid LicenseStatus = new Guid("E2FEB16C-29F5-44AC-A8B6-E59A36BDFC71");
        public static readonly Guid LastConfirmFromLicenseServer = new Guid("5C3258EE-FB9A-4E43-AA02-3EFB0833EA2F");
        public static readonly Guid MaxTimeDifferenceBetweenClientAndServer = new Guid("F8024C07-D82B-444A-8B7E-C83018569BDE");
        
        public static readonly Guid MajorVersion = new Guid("0181184F-64DE-417D-9876-DC176C56867D");
        public static readonly Guid MinorVersion = new Guid("9C3E9933-7A36-4953-911C-952B7AA66432");
        public static readonly Guid RevisionVersion = new Guid("30402eb2-a8c2-4cae-8b4a-876a9078f137");
        
        public static readonly Guid ChargeForDiskArchive = new Guid("65DE4E00-E48B-49B6-9361-22732C13384A");
        public static readonly Guid McModule = new Guid("585AACCB-2E77-44BE-A7DC-68A6EC362BFF");
        public static readonly Guid McApp = new Guid("A03D3A3D-A80F-4E36-B7DF-EF7FCDA42C12");
        /// <summary>
        /// ServerId has no entry in _GetName, while SyncServerId, also obsolete, still maps to a
        /// name.
        /// </summary>
        [Obsolete]
        public static readonly Guid ServerId = new Guid("850E60B2-9B43-4CCF-8C5F-A9D2EE511E08");
        public static readonly Guid LastServerSyncTimeStamp = new Guid("A16D54A2-78B2-4501-8F1F-16A9169B5D71");
        [Obsolete]
        public static readonly Guid SyncServerId = new Guid("35B9B030-2DB6-4A23-8D30-9B93770D080F");
        public static readonly Guid SyncServerAddress = new Guid("B94782F4-FEE2-454E-8320-D35839A8D474");
        public static readonly Guid SyncServerPort = new Guid("0295EB25-DF97-4756-8A69-0F93C101D7E3");
        public static readonly Guid SyncServerScheme = new Guid("0B1A872A-AD91-41D6-A5ED-A3E5C463AE59");
        public static readonly Guid SyncServerCertificateThumbprint = new Guid("D3263397-9BC0-4C43-BF44-9C4E6B6F921F");
        
        public static readonly Guid MaxIdleTime = new Guid("F73E9637-5C39-4FC6-AE65-35A8ADC33293");
        public static readonly Guid TeamMonitorMaxIdleTime = new Guid("2AF953DB-A609-4F55-9323-10CA9AD80A07");
        public static readonly Guid CheckIdleTimeFrequency = new Guid("9F503BC0-5919-4D8F-A774-7A5DA2823DF2");
        public static readonly Guid CountdownBeforeCloseAfterIdle = new Guid("7351262B-E397-49C6-9E60-A5264F2EEEC1");
        public static readonly Guid DefaultLayoutId = new Guid("C2FBA624-4F74-4BA9-B14D-5F1D6ED40C36");
        public static readonly Guid DefaultSpikeAndSeizureTaskTypeId = new Guid("3497AAD0-7858-4B44-A843-60D8E4D0E169");
        public static readonly Guid TotalSimultaneousRunningTasks = new Guid("3D3870DA-B85C-43AF-A14A-6969CAC14E11");
        public static readonly Guid DeleteUnusedExamsVisitsAndPatientsOlderThanDays = new Guid("0C306A14-8C00-4251-89A7-F7B92F2D42BE");
        public static readonly Guid DeleteUnusedExamsVisitsAndPatientsOneTimeRun = new Guid("BBE512C7-3076-4794-95C1-1D35551C549F");
        public static readonly Guid DatabaseBackupEveryXmins = new Guid("99DF0C73-8990-4856-AD0D-ACE2518AA46D");

        public static readonly Guid IsServerSideDatabase = new Guid("2DA378BD-3875-4FDF-A830-16A967103C9A");
        public static readonly Guid AutomaticTransferOfflineExams = new Guid("84BEAFDA-6A9E-4D7B-84FF-FD54BB732E1E");

        public static readonly Guid ConvertVideoParameters = new Guid("FAE7676B-5AD0-4D55-A46F-A0013899211B");

        public static readonly Guid PDRAlphaMedian = new Guid("21845DFE-2CFB-4F2C-AC1B-ADA82F6CF02D");
        public static readonly Guid PDRPowerThreshold = new Guid("0C645F9D-99BA-4055-9101-9DE10AC8A99B");

        public static readonly Guid ABMsStatDevcieManager = new Guid("fb9e4465-2dbe-4f86-a878-fae31441f9ca");
        public static readonly Guid ABMsDataLocation = new Guid("70cff944-4500-4ecf-8b8c-506efa9b30ca");

        public static readonly Guid StartRecordingFENVEZAParameter = new Guid("D654B48D-AEA4-4657-B2DB-6425A5CAD107");

        /// <summary>
        /// This id differs from StartRecordingFENVEZAParameter only in the last digit.
        /// </summary>
        public static readonly Guid QuickPatientAllowed = new Guid("D654B48D-AEA4-4657-B2DB-6425A5CAD108");

        public static readonly Guid NotchType = new Guid("76CE6902-D61D-46B5-8ACA-77DDE41D8A2A");
        public static readonly Guid NotchHarmonicMax = new Guid("C7EB3FAF-CED5-4379-AEF9-BBA5311569F3");
        public static readonly Guid SixthOrderButterworthIIRWidth = new Guid("4D4CD6AD-822A-4F04-B1C6-E54DD67C938A");

        public static readonly Guid RCBackwardsCompatible = new Guid("5744CB36-8F03-4AC8-A9BD-5B0C55F5E958");

        public static readonly Guid CertificateSubject = new Guid("B53166FD-D11B-4DBD-92B3-B67B897C1C04");
        public static readonly Guid BillingPeriodsMaxGapMinutes = new Guid("5407C50A-4D88-4AC3-AF14-A282B0A82B97");

        public static readonly Guid UseGrpcWebHandler = new Guid("99C00C69-9DC6-4FDD-A08E-8753865C09C5");
    }

    /// <summary>
    /// The six int properties form the policy; Value turns them into an XML string and back.
    /// </summary>
    [Serializable]
    public class PasswordPolicyParameters
    {
        /// <summary>
        /// XmlIgnore keeps Value itself out of the XML; without it, serializing would read Value,
        /// whose getter serializes this object again.
        /// </summary>
        [XmlIgnore]
        public string Value
        {
            get
            {
                try
                {
                    XmlSerializer s = new XmlSerializer(typeof(PasswordPolicyParameters));
                    XmlTextWriter w = new XmlTextWriter(new MemoryStream(), Encoding.UTF8);
                    s.Serialize(w, this);
                    MemoryStream ms = (MemoryStream)w.BaseStream;
                    UTF8Encoding enc = new UTF8Encoding();
                    // Exactly Length bytes are copied because GetBuffer can carry unused trailing
                    // bytes; any exception along the way makes the getter return null.
                    var buffer = ms.GetBuffer();
                    var bytes = new byte[ms.Length];
                    Buffer.BlockCopy(buffer, 0, bytes, 0, bytes.Length);
                    return enc.GetString(bytes);
                }
                catch { }
                return null;
            }
            set
            {
                try
                {
                    UTF8Encoding enc = new UTF8Encoding();
                    XmlSerializer s = new XmlSerializer(typeof(PasswordPolicyParameters));
                    // A null value resets every limit to its default instead of keeping the
                    // previous values.
                    if (value == null)
                    {
                        _ResetToDefault();
                        return;
                    }
                    MemoryStream ms = new MemoryStream(enc.GetBytes(value));
                    
                    // Malformed XML throws here, and the catch resets all six values; for example,
                    // setting Value to "<bad" leaves a minimum of 6 characters, 3 wrong entries
                    // and 9999 days.
                    PasswordPolicyParameters p = s.Deserialize(ms) as PasswordPolicyParameters;
                    MinimumNumberOfCapitalLetters = p.MinimumNumberOfCapitalLetters;
                    MinimumNumberOfCharacters =     p.MinimumNumberOfCharacters;
                    MinimumNumberOfNumericalDigits = p.MinimumNumberOfNumericalDigits;
                    MinimumNumberOfSpecialCharacters = p.MinimumNumberOfSpecialCharacters;
                    MaximumPasswordAgeInDays = p.MaximumPasswordAgeInDays;
                    NumberOfWrongPasswordEntries = p.NumberOfWrongPasswordEntries;
                }
                catch
                {
                    _ResetToDefault();
                }
            }
        }

        /// <summary>
        /// These defaults apply only through Value; a newly constructed object has every limit at 0
        /// until Value is set.
        /// </summary>
        private void _ResetToDefault()
        {
            MinimumNumberOfCapitalLetters = 0;
            MinimumNumberOfCharacters = 6;
            MinimumNumberOfNumericalDigits = 0;
            MinimumNumberOfSpecialCharacters = 0;
            MaximumPasswordAgeInDays = 9999;
            NumberOfWrongPasswordEntries = 3;
        }
        public int MinimumNumberOfCharacters { get; set; }
        public int MinimumNumberOfNumericalDigits { get; set; }
        public int MinimumNumberOfCapitalLetters { get; set; }
        public int MinimumNumberOfSpecialCharacters { get; set; }
        public int MaximumPasswordAgeInDays { get; set; }
        public int NumberOfWrongPasswordEntries { get; set; }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: whitespace, then length, then
        /// digits, capitals and special characters, each only when its minimum is above 0.
        /// RegexStringValidator reports a mismatch by throwing ArgumentException, so each try block
        /// reads inverted compared with a normal boolean test.
        /// </summary>
        public bool IsValid(string password)
        {
            string p = @"[ \t\r\n\u000B\u000C]";
            var v = new RegexStringValidator(p);
            try
            {
                // A match means the password contains a space, tab, line break, vertical tab or
                // form feed, so it is rejected; no match throws, and checking continues after the
                // catch.
                v.Validate(password);
                return false;
            }
            catch (ArgumentException)
            {
            }

            // With the default minimum of 6, "abc12" fails here.
            if (password.Length < MinimumNumberOfCharacters)
                return false;

            if (MinimumNumberOfNumericalDigits > 0)
            {
                // The digits are counted anywhere in the password: with a minimum of 2, both
                // "a12b" and "1a2b" pass.
                p = @"(?:[0-9][^0-9]*){" + MinimumNumberOfNumericalDigits + "," + password.Length + "}";
                try
                {
                    // If the minimum exceeds the password length, the quantifier becomes something
                    // like {4,3}, which is an invalid pattern; the constructor's ArgumentException
                    // is caught the same way and returns false.
                    v = new RegexStringValidator(p);
                    // With a minimum of 2, "ab1" fails because only one digit can be found.
                    v.Validate(password);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            if (MinimumNumberOfCapitalLetters > 0)
            {
                // As with digits, the capitals are counted anywhere: with a minimum of 2, both
                // "ABx" and "AxB" pass.
                p = @"(?:[A-Z][^A-Z]*){" + MinimumNumberOfCapitalLetters + "," + password.Length + "}";
                try
                {
                    // Only ASCII A to Z count, so accented capitals do not help meet the minimum.
                    v = new RegexStringValidator(p);
                    v.Validate(password);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            if (MinimumNumberOfSpecialCharacters > 0)
            {
                // Special characters are also counted anywhere; the set covers ASCII punctuation except
                // the square brackets.
                p = @"(?:[!""#$%&'()*+,./:;<=>?@\^_`{|}~-][^!""#$%&'()*+,./:;<=>?@\^_`{|}~-]*){" + MinimumNumberOfSpecialCharacters + "," + password.Length + "}";
                try
                {
                    // Handled like the other counts: a minimum larger than the password length
                    // gives an invalid pattern and returns false.
                    v = new RegexStringValidator(p);
                    v.Validate(password);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            // Reached only when every enabled check passed; MaximumPasswordAgeInDays and
            // NumberOfWrongPasswordEntries are not read here.
            return true;
        }
    }
}
