/*
 * A setup-wizard step that lets the user pick one desktop system variant and optional features,
 * then licenses the installation and prepares the local database for recording. Variants and
 * features come from the license purchaser service. Whether the form can be edited depends on the
 * shared `NotActivated` and `IsEvaluating` state. `_OnNext` takes one of three paths: order a
 * schema (which sets `IsEvaluating`), activate the current schema while evaluating, or refresh
 * schema, signature and timestamp when already activated. Any stored schema change re-runs
 * `_SetExamSpace`, which makes sure a local bed exists with an exam type that matches the licensed
 * variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Customers.Data;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Patient.Desktop.Logics;
using ralvaTra.Patient.ViewModels.Admin.FeatureViewModels;
using ralvaTra.Patient.ViewModels.Admin;
using ralvaTra.Patient.Server.Logics.License;
using ralvaTra.Patient.Server;
using ralvaTra.Server.Config.Wizard.ViewModels;
using System.Data.Objects;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;
using ralvaTra.Server.DbVersionHelper;
using ralvaTra.Signum.Data;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
    public class DesktopActivateStepViewModel : ActivateStepViewModel
    {
        public override Uri ViewPath { get { return new Uri("pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/DesktopActivateStepPage.xaml"); } }

        public override string NextButtonText { get { return _LoadString("NextString"); } }

        /// <summary>
        /// Only features that are both selected and enabled count as new. Features already in the
        /// license are disabled when the form is locked, so they are never ordered again.
        /// </summary>
        public IEnumerable<FeatureViewModel> NewFeatures
        {
            get
            {
                return Features.Where(f => f.IsSelected && f.IsEnabled);
            }
        }

        /// <summary>
        /// Variant price plus the price of each new feature. For example, a variant at 1000 with
        /// new features at 200 and 300 totals 1500.
        /// </summary>
        public override decimal OrderTotal
        {
          get { return SelectedSystemVariant.Price + NewFeatures.Sum(f =>f.Price); }
        }

        /// <summary>
        /// Editing is allowed only before activation and before an evaluation has been started.
        /// </summary>
        public bool IsFormEnabled { get { return NotActivated && !IsEvaluating; } }

        public DesktopActivateStepViewModel(ServerConfigWizardStateManager state)
            : base(state)
        {
            // The currency stays 0 until `_LoadProductAndFeatures` takes it from the first active
            // variant.
            _currencyId = 0;
        }
        protected override void _LoadProductAndFeatures()
        {
            _UpdateEvaluationMessage();
            // Only the first active variant sets `_currencyId`; later variants do not change it.
            bool setNextCurrencyDefault = true;
            using (var purchaser = new LicensePurchaserWrapper())
            {
                foreach (
                    var variant in
                        purchaser.GetSystemVariants().Where(s => s.Active))
                {
                    if (setNextCurrencyDefault)
                    {
                        _currencyId = variant.CurrencyId;
                        setNextCurrencyDefault = false;
                    }
                    // Variants start unselected. Each is enabled only while the form is editable
                    // and the variant is active.
                    SystemVariants.Add(new FeatureViewModel(variant.ProductName, variant.ProductCode,
                                                            Currency.GetFormatProvider(
                                                                (Currencies)variant.CurrencyId), variant.Price,
                                                            false, IsFormEnabled && variant.Active, IsFormEnabled));
                }
                
                // When evaluating or activated, the variant named in the current license is
                // reselected, and this is null if no loaded variant matches. Otherwise the first
                // variant is used, and `First` throws when no active variant was returned.
                if (IsEvaluating || !NotActivated)
                {
                    SelectedSystemVariant = SystemVariants.FirstOrDefault(s => s.ProductCode == LicenseSchemaLogic.GetInstance().GetSystemVariantProductCode());
                }
                else
                {
                    SelectedSystemVariant = SystemVariants.First();
                }
                foreach (var f in purchaser.GetFeatures())
                {
                    // When locked, a feature shows as selected if the license already includes it
                    // and is enabled only if it does not. When editable, both flags follow the
                    // server's `Active` value. For example, a locked form with an included feature
                    // gives selected=true, enabled=false.
                    Features.Add(new FeatureViewModel(f.ProductName, f.ProductCode, Currency.GetFormatProvider((Currencies)f.CurrencyId), f.Price,
                                 !IsFormEnabled ? LicenseSchemaLogic.GetInstance().IncludesFeature(f.ProductCode) : f.Active,
                                 IsFormEnabled ? f.Active : !LicenseSchemaLogic.GetInstance().IncludesFeature(f.ProductCode), 
                                 IsFormEnabled));
                }
                _UpdateOrderTotal();
            }
        }

        /// <summary>
        /// Three cases: evaluation just started, not yet activated and not evaluating, or already
        /// activated.
        /// </summary>
        private void _UpdateEvaluationMessage()
        {
            if (NotActivated)
            {
                if (IsEvaluating)
                    EvaluationMessageString = _LoadString("EvaluationStartedDescriptionString");
                else
                    EvaluationMessageString = _LoadString("EvaluationPeriodDescriptionString");
            }
            else EvaluationMessageString = _LoadString("SoftwareAlreadyActivatedString");
        }

        protected override void _UpdateOrderTotal()
        {
            // Produces "<label> <amount>", using the base class's `OrderTotalString`.
            OrderTotalText = String.Format("{0} {1}", _LoadString("OrderTotalString"), OrderTotalString);
        }

        protected override string _GetOrderTotalPostfix()
        {
            // Desktop totals carry no postfix after the amount.
            return string.Empty;
        }

        public override void SkipActivationViewOnNext()
        {
            // Loads the step's values before running the Next logic, so the step can complete
            // without its page being shown.
            _LoadValues();
            this._OnNext();
        }

        protected override void _OnNext()
        {
            using (var purchaser = new LicensePurchaserWrapper())
            {
                //Create exam space
                try
                {
                    // The exam space is prepared first. A failure here is only logged, so
                    // licensing still proceeds.
                    _SetExamSpace();
                }
                catch (Exception exc)
                {
                    _Logger.Error(exc);
                }

                if (!State.Activated)
                {
                    // Throws if the admin user is missing. This call is outside any try block, so
                    // the exception leaves `_OnNext`.
                    _CreateUser();

                    LicenseSchemaLogic _CurrentLicenseSchemaLogic = null;
                    try
                    {
                        _CurrentLicenseSchemaLogic = LicenseSchemaLogic.GetInstance();
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error(exc);
                        // If the license logic cannot be loaded, the step stops after logging and
                        // no license is ordered or activated.
                        return;
                    }
                    // First pass: order a schema with the chosen variant and features, store it,
                    // and set `IsEvaluating` so that the next call takes the activation branch.
                    if (!IsEvaluating)
                    {
                        try
                        {
                            // `_SetLicenseSchema` also re-runs `_SetExamSpace`, so on this path
                            // the exam space is set twice, the second time for the newly ordered
                            // variant.
                            var licenseSchema = purchaser.OrderDesktop(this._UpdateSchemaForActivation(_CurrentLicenseSchemaLogic.Schema));
                            _SetLicenseSchema(licenseSchema);
                            IsEvaluating = true;
                        }
                        catch (Exception exc)
                        {
                            _Logger.Error(exc);
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Second pass: activates and saves the schema that is currently
                            // loaded.
                            this._ActivateAndSave(_CurrentLicenseSchemaLogic.Schema);
                        }
                        catch (Exception exc)
                        {
                            _Logger.Error(exc);
                            return;
                        }
                    }
                }
                else
                {
                    // Declared outside the try block so the catch can log whatever schema was
                    // returned before the failure.
                    ActivationReturnMessage result = null; 
                    try
                    { 
                        // Already activated: the server returns an updated schema, an activation
                        // key and a timestamp, and each is stored in turn.
                        result = purchaser.ActivateDesktop2(Tools.GetThisProcessVersion());
                        _SetLicenseSchema(result.UpdatedLicenseSchema);
                        _SetLicenseSignature(result.ActivationKey);
                        _SetLastConfirmFromLicenseServer(result.Timestamp);
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error("UpdatedLicenseSchema: " + result?.UpdatedLicenseSchema);
                        _Logger.Error(exc);
                        // Unlike the other branches, this failure is rethrown to the caller after
                        // logging.
                        throw;
                    }
                }
            }
        }

        private void _SetLastConfirmFromLicenseServer(DateTime? now)
        {
            // A missing timestamp leaves the stored confirmation time unchanged.
            if (!now.HasValue) return;
            using (var pdb = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                using (var license = new LicenseLastUpdatedFromLicenseServer(pdb))
                {
                    license.LastConfirmFromLicenseServer = now.Value;
                }
            }
        }

        private void _SetLicenseSignature(string value)
        {
            using (var pdb = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // The signature is written only if its parameter row exists. Otherwise
                // `SaveChanges` runs with nothing changed.
                var kd = pdb.Parameters.FirstOrDefault(p => p.ParameterId == Parameters.LicenseSignature);
                if (kd != null) kd.Value = value;
                pdb.SaveChanges();
            }
        }

        private void _SetLicenseSchema(string updatedSchema)
        {
            using (var pdb = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // The local server row must exist, or an `ArgumentNullException` is thrown before
                // the schema is stored.
                var server = pdb.Servers.FirstOrDefault(s => s.ServerTypeId == ServerTypes.Local);
                if (server == null)
                    throw new ArgumentNullException("server", "Local server not found in db!");
                server.LicenseSchema = updatedSchema;
                pdb.SaveChanges();
            }

            // A stored schema can change the variant, so the exam space is recomputed right after
            // saving.
            this._SetExamSpace();
        }

        private void _SetExamSpace()
        {
            // `RefreshInstance` re-reads the license, so the variant code reflects the schema that
            // was just saved.
            var systemVariant = LicenseSchemaLogic.RefreshInstance().GetSystemVariantProductCode(); //new license
            // The ER database scripts run before the bed mapping below, so the ER exam type exists
            // when the bed is pointed at it.
            if (systemVariant == "ERAcquisition")
            {
                using (new WaitCursor(false))
                {
                    _ModifyDBsForERAcquisition();
                }
            }

            using (var pdb = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // Unknown variants fall back to ClinicalFENVEZA; the VideoAmbulatory start value is
                // always overwritten.
                var newExamSpaceId = DefaultExamTypes.VideoAmbulatory;
                switch (systemVariant)
                {
                    case "VideoAcquisition":
                        newExamSpaceId = DefaultExamTypes.VideoAmbulatory;
                        break;
                    case "ClinicalAcquisition":
                        newExamSpaceId = DefaultExamTypes.ClinicalFENVEZA;
                        break;
                    case "ERAcquisition":
                        newExamSpaceId = DefaultExamTypes.ER;
                        break;
                    default:
                        newExamSpaceId = DefaultExamTypes.ClinicalFENVEZA;
                        break;
                }
                // If no bed exists for this computer, one is created under the host's FQDN and its
                // id is stored as `RecorderID`. An existing bed gets the variant's exam type only
                // if it has none (`Guid.Empty`).
                Bed bed = pdb.GetLocalBedForComputer();
                if (bed == null) 
                {
                    string domain = Tools.GetLocalhostFQDN();
                    bed = Bed.CreateBed(Guid.NewGuid(), domain, newExamSpaceId);
                    bed.ComputerName = domain;
                    bed.Deleted = false;
                    pdb.Beds.AddObject(bed);
                    pdb.SetParameter(Parameters.RecorderID, bed.BedId.ToString());
                }
                else if (bed.DefaultExamTypeId == Guid.Empty)
                {
                    bed.DefaultExamTypeId = newExamSpaceId;
                }
                pdb.SaveChanges();
            }
        }

        protected override LicenseActivator _GetLicenseActivator()
        {
            return new DesktopLicenseActivator();
        }

        private void _CreateUser()
        {
            using (var pdb = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                // Opening the connection loads the entity objects with their database parameters
                // before the query runs.
                pdb.Connection.Open(); //this is to load entityobjects with db parameters
                // `SingleOrDefault` also throws if more than one admin row exists. With exactly
                // one, a database user is then created for the current wizard login.
                var admin = pdb.Users.SingleOrDefault(u => u.Login == "admin");
                if (admin == null)
                    throw new InvalidOperationException("Admin user was not found in database!");
            }
            DesktopDatabaseHelper.CreateDbUser(State.CurrentUserLogin, true);
        }

        /// <summary>
        /// The variant is written into the schema first, then the codes of the new features are
        /// added.
        /// </summary>
        protected override string _UpdateSchemaForActivation(string schema)
        {
            //Add systemvariant
            schema = LicenseSchemaLogic.GetUpdatedLicenseSchemaSystemVariant(schema, SelectedSystemVariant.ProductCode);
            //Add activated features
            schema = LicenseSchemaLogic.GetUpdatedLicenseSchema(schema, NewFeatures.Select(f => f.ProductCode).ToArray());
            return schema;
        }

        /// <summary>
        /// Clears the config database, recreates the ER perspective in it, then adds the ER exam
        /// type to the patient database. Clearing must run before the perspective script, or the
        /// new perspective would be deleted.
        /// </summary>
        protected void _ModifyDBsForERAcquisition()
        {
            var server = ralvaTra.Signum.Server.Data.DatabaseSettings.Current.ConfigServerName;
            var database = ralvaTra.Signum.Server.Data.DatabaseSettings.Current.ConfigDatabaseName;
            _Logger.Info("Running ClearCfgDb.sql script on database " + database);
            DbVersionHelper.ExecuteScript(@"Databases\SignumConfig\Version 2.1\ClearCfgDb.sql", server, database); //delete all items in config db
            _Logger.Info("Running ERPerspective.sql script on database " + database);
            DbVersionHelper.ExecuteScript(@"Databases\SignumConfig\Version 2.1\ERPerspective.sql", server, database); //create perspective

            server = ralvaTra.Patient.Server.Data.DatabaseSettings.Current.ServerName;
            var patientDatabase = ralvaTra.Patient.Server.Data.DatabaseSettings.Current.DatabaseName;
            _Logger.Info("Running ERExamType.sql script on database " + patientDatabase);
            DbVersionHelper.ExecuteScript(@"Databases\Patient\Version 2.1\ERExamType.sql", server, patientDatabase); //create ER examtype

            //exam mapping is done in _SetExamSpace()
        }
    }
}
