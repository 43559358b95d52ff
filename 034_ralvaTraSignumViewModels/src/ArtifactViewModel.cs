/*
 * Keeps the artifact-removal settings for signal review and sends each change to the review
 * display. One RemoveArtifactsInfo instance holds the state shared by every member. The on/off
 * switch and the four artifact flags write into it, stamp it with the current model id, then pass
 * a clone to State.ReviewDisplay.InfoManager. The pager is reloaded only when removal is active.
 * For the switch it is also reloaded when removal is turned off, but not when it is turned on with
 * no artifact type chosen. Failures in these steps go to State.Error instead of reaching the
 * binding.
 */
using System;
using System.Collections.Generic;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    using ralvaTra.Patient.Data;
    using ralvaTra.Patient.ViewModels;
    using ralvaTra.Signum.Data;

    /// <summary>
    /// Gets State and change notification from SignumViewModelBase; the handlers attached in the
    /// constructor are detached in Dispose, so the two must stay paired.
    /// </summary>
    public class ArtifactViewModel : SignumViewModelBase
    {
        #region Field Declarations
        private RemoveArtifactsInfo _artifactInfo;
        private ReaderStateManager _readerState;
        private Model _selectedModel;
        #endregion

        #region ClassLifeCycle & Disposer
        public ArtifactViewModel(SignumStateManager state
            , PatientStateManager patientState)
            : base(state, patientState)
        {
            // These handlers stay registered on the state manager until Dispose removes them.
            state.ExamOpened += _StateExamOpened;
            state.ExamClosed += _ExamClosed;

            // Null when the state manager is not a ReaderStateManager; the as-cast does not throw.
            _readerState = state as ReaderStateManager;
            _artifactInfo = new RemoveArtifactsInfo();
            // Default model id, used whenever SelectedModel is null (see _SelectedModelId).
            _artifactInfo.ModelId = Guid.Parse("F39718B4-19D6-4143-ADFC-ECB5001873A0");
            Models = new List<Model>();
            // The only entry in Models carries the same id as the default, so choosing it or
            // leaving the selection empty sends the same model id.
            Models.Add(new Model("Class3 Artifact*", "F39718B4-19D6-4143-ADFC-ECB5001873A0"));
        }

        private void _ExamClosed()
        {
        }

        public override void Dispose()
        {
            State.ExamOpened -= _StateExamOpened;
            State.ExamClosed -= _ExamClosed;

            // Once _artifactInfo is null, _SetIsRemovalOn returns false from its first check.
            _readerState = null;
            _artifactInfo = null;
            _selectedModel = null;

            base.Dispose();
        }
        #endregion

        #region Properties
        public List<Model> Models { get; set; }

        public bool IsArtifactAllowed
        {
            // Evaluated on every get; nothing is cached.
            get { return State.LicenseClient.IsAllowed(Features.Artifact); }
        }

        public Model SelectedModel
        {
            get { return _selectedModel; }
            set
            {
                _selectedModel = value;
                // Changing the selection does not push settings by itself; the new id is picked up
                // at the next switch or flag change through _SelectedModelId.
                _SendPropertyChanged("SelectedModel");
            }
        }

        private Guid _SelectedModelId
        {
            get
            {
                // Falls back to the id held in the settings, which starts as the constructor's
                // default and later holds whichever id was last applied.
                if (SelectedModel == null)
                {
                    return _artifactInfo.ModelId;
                }
                return SelectedModel.ModelId;
            }
        }

        public bool IsRemovalOn
        {
            get { return _artifactInfo.On; }
            set
            {
                try
                {
                    // False means nothing changed: the value was the same, the license disallows
                    // it, or the object is disposed. In each case the pager is left alone.
                    if (!_SetIsRemovalOn(value))
                    {
                        return;
                    }

                    if (_artifactInfo.On) //Reload the Pager only if Removal is ON
                    {
                        // Turning removal on with all four flags cleared skips the reload, because
                        // nothing would be removed; turning it off always reaches the reload.
                        if (!_artifactInfo.RemoveECG && !_artifactInfo.RemoveSlowWave
                            && !_artifactInfo.RemoveTransient && !_artifactInfo.RemoveHz50)
                        {
                            return; //When remove is on and none of the Artifacts selected, return without reloading Pager
                        }
                    }
                    State.PagerManager.Reload();
                }
                catch (Exception ex)
                {
                    // Rolls the switch back so the bound toggle shows off after any failure,
                    // including one thrown by the pager reload.
                    _artifactInfo.On = false;
                    _SendPropertyChanged("IsRemovalOn");
                    State.Error = ex;
                }
            }
        }

        /// <summary>
        /// Switches removal off through the same checks as the property, but never reloads the
        /// pager and does not roll back on failure.
        /// </summary>
        public void TurnOffArtifactRemoval()
        {
            try
            {
                _SetIsRemovalOn(false);
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        // returns true if IsRemovalOn property has changed
        private bool _SetIsRemovalOn(bool value)
        {
            if (_artifactInfo == null)
            {
                return false;
            }

            // A request for the current value returns before playback is stopped or settings are
            // resent.
            if (value == _artifactInfo.On)
            {
                return false;
            }

            if (!State.LicenseClient.IsAllowed(Features.Artifact))
            {
                return false;
            }

            // Playback is stopped before the settings change.
            if (State.PlayerManager.IsPlaying)
            {
                State.PlayerManager.CurrentPlayer.StopPlay();
            }

            // Order: flag, notification, model id, then a clone (not the field itself) handed to
            // the display's InfoManager.
            _artifactInfo.On = value;
            _SendPropertyChanged("IsRemovalOn");
            _artifactInfo.ModelId = _SelectedModelId;
            State.ReviewDisplay.InfoManager.SetInfo(_artifactInfo.Clone() as ISettingsInfo);
            return true;
        }

        public bool RemoveECG
        {
            get { return _artifactInfo.RemoveECG; }
            set
            {
                try
                {
                    // The flag is stored and pushed even while removal is off, so it is already
                    // part of the settings when removal is switched on; only an active removal
                    // reloads the pager.
                    _artifactInfo.RemoveECG = value;
                    _SendPropertyChanged("RemoveECG");
                    _artifactInfo.ModelId = _SelectedModelId;
                    State.ReviewDisplay.InfoManager.SetInfo(_artifactInfo.Clone() as ISettingsInfo);
                    if (!_artifactInfo.On)
                    {
                        return;
                    }
                    State.PagerManager.Reload();
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        public bool RemoveHz50
        {
            get { return _artifactInfo.RemoveHz50; }
            set
            {
                try
                {
                    _artifactInfo.RemoveHz50 = value;
                    _SendPropertyChanged("RemoveHz50");
                    _artifactInfo.ModelId = _SelectedModelId;
                    State.ReviewDisplay.InfoManager.SetInfo(_artifactInfo.Clone() as ISettingsInfo);
                    if (!_artifactInfo.On)
                    {
                        return;
                    }
                    State.PagerManager.Reload();
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        public bool RemoveSlowWave
        {
            get { return _artifactInfo.RemoveSlowWave; }
            set
            {
                try
                {
                    _artifactInfo.RemoveSlowWave = value;
                    _SendPropertyChanged("RemoveSlowWave");
                    _artifactInfo.ModelId = _SelectedModelId;
                    State.ReviewDisplay.InfoManager.SetInfo(_artifactInfo.Clone() as ISettingsInfo);
                    if (!_artifactInfo.On)
                    {
                        return;
                    }
                    State.PagerManager.Reload();
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }

        public bool RemoveTransient
        {
            get { return _artifactInfo.RemoveTransient; }
            set
            {
                try
                {
                    _artifactInfo.RemoveTransient = value;
                    _SendPropertyChanged("RemoveTransient");
                    _artifactInfo.ModelId = _SelectedModelId;
                    State.ReviewDisplay.InfoManager.SetInfo(_artifactInfo.Clone() as ISettingsInfo);
                    if (!_artifactInfo.On)
                    {
                        return;
                    }
                    State.PagerManager.Reload();
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
            }
        }
        #endregion

        #region Delegate Implementations
        private void _StateExamOpened()
        {
            // Makes bindings read the switch again once an exam is open.
            _SendPropertyChanged("IsRemovalOn");
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Pairs a display name with a model id for the Models list.
        /// </summary>
        public class Model
        {
            public Model(string name, Guid id)
            {
                ModelName = name;
                ModelId = id;
            }

            /// <summary>
            /// new Guid(string) throws FormatException when the text is not a GUID.
            /// </summary>
            public Model(string name, string id)
            {
                ModelName = name;
                ModelId = new Guid(id);
            }

            public Guid ModelId { get; set; }
            public string ModelName { get; set; }
        }
        #endregion
    }
}
