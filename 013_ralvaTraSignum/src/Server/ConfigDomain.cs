/*
 * Reads and writes configuration records through an Entity Framework object context, exposed as a
 * RIA domain service. Read methods run their query inside _ErrorHandler, which logs and rethrows.
 * Save takes a batch of cache items and orders them by state and type. It hands each item to a
 * per-type routine that maps the model object onto Cfg entities, then calls SaveChanges after
 * every item, so each item commits on its own. Global settings are name/value rows in the
 * Parameters set, read with fallback defaults and written by upsert; event palette ordering is
 * written by a stored procedure on its own SQL connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel.DomainServices.EntityFramework;
using System.ServiceModel.DomainServices.Hosting;
using System.ServiceModel.DomainServices.Server;
using System.Windows;
using System.Xml.Linq;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Config.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Server.Data;
using Label = ralvaTra.Signum.Data.Label;
using LabelCombination = ralvaTra.Signum.Data.LabelCombination;
using Montage = ralvaTra.Signum.Data.Montage;
using Overview = ralvaTra.Signum.Data.Overview;
using OverviewSetup = ralvaTra.Signum.Data.OverviewSetup;
using EventType = ralvaTra.Signum.Data.EventType;
using Parameter = ralvaTra.Signum.Config.Data.Parameter;

namespace ralvaTra.Signum.Server
{
	/// <summary>
	/// Each instance keeps one connection string and builds its object context from it. The
	/// per-type save helpers only stage entity changes and leave SaveChanges to Save;
	/// _UpdateAmplifierInputTypes is the exception and saves each new input type at once.
	/// </summary>
	public class ConfigDomain : LinqToEntitiesDomainService<ConfigEntities>
	{
#region privates

		/// <summary>
		/// Set once by the constructor and read by CreateObjectContext each time a context is
		/// built.
		/// </summary>
		private readonly string _connectionString;

		private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ConfigDomain));

		/// <summary>
		/// Rank used by _GetItemsInCorrectOrderForSave. Index 0 (series descriptions) is added
		/// first and deleted last; index 11 (global parameters) is added last and deleted first. A
		/// type missing from the list gets IndexOf -1, so it sorts before every listed type among
		/// adds and modifies, and after them among deletes.
		/// </summary>
		private readonly List<Guid> _cacheItemsOrders = new List<Guid>
			{	InfoTypes.SeriesDescriptionInfo,
				InfoTypes.LabelInfo, InfoTypes.LabelCombinationInfo, InfoTypes.LabelSystemInfo,
				InfoTypes.MontageInfo,
				InfoTypes.TransformationInfo,
				InfoTypes.OverviewSetupInfo,
				InfoTypes.LayoutInfo,
				InfoTypes.EventTypeInfo, InfoTypes.EventPaletteInfo,
				InfoTypes.PerspectiveInfo,
				InfoTypes.GlobalParameters
			};
#endregion

		/// <summary>
		/// Creates ConfigDomain with the given connection string
		/// </summary>
		/// <param name="connectionString">Connection string</param>
		public ConfigDomain(string connectionString)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// Called by the domain service base to create the context behind ObjectContext; every
		/// query and SaveChanges in this class goes through that context.
		/// </summary>
		protected override ConfigEntities CreateObjectContext()
		{
			return new ConfigEntities(_connectionString);
		}

		public CfgEventType[] GetCfgEventTypes()
		{
			// Like the other getters, the query runs inside _ErrorHandler, so a database error is
			// logged and then rethrown to the caller with its original stack trace.
			return _ErrorHandler(() => ObjectContext.CfgEventTypes.ToArray());
		}

		public CfgPerspective[] GetCfgPerspectives()
		{
            // Eager-loads the user-group links, each link's perspective and the all-channel
            // control, so they can be read from the returned array.
            return _ErrorHandler(() => ObjectContext.CfgPerspectives.Include("CfgPerspective2UserGroup").Include("CfgPerspective2UserGroup.CfgPerspective").Include("CfgAllChannelControl").ToArray());
		}

		public CfgLabelSystem[] GetCfgLabelSystems()
		{
			return _ErrorHandler(() => ObjectContext.CfgLabelSystems.ToArray());
		}

		public CfgCameraSetting[] GetCfgCameraSettings()
		{
			return _ErrorHandler(() => ObjectContext.CfgCameraSettings.ToArray());
		}

		public CameraSetting[] GetCameraSettings()
		{
			// Loads the stored settings through GetCfgCameraSettings and converts each one to the
			// model type; an error is logged by both _ErrorHandler layers before it reaches the
			// caller.
			return _ErrorHandler(() => GetCfgCameraSettings().ToArray().Select(c => c.ConvertToCameraSetting()).ToArray());
		}

		public void WriteCameraSettings(CameraSetting[] settingsToWrite)
		{
			// Writes each setting in turn; _AddOrUpdateCameraSetting saves after every item, so a
			// failure part way leaves the earlier settings committed.
			_ErrorHandler(() =>
			{
				foreach (var c in settingsToWrite)
				{
					_AddOrUpdateCameraSetting(c);
				}
			});
		}

		public void WriteCameraSettings(CameraSetting[] settingsToWrite, CameraSetting[] settingsToDelete = null)
		{
			_ErrorHandler(() =>
			{
				// Deletions run before writes, and a null deletion array just skips that step.
				if (settingsToDelete != null)
				{
					foreach (var c in settingsToDelete)
					{
						_DeleteCameraSetting(c);
					}
				}

				foreach (var c in settingsToWrite)
				{
					_AddOrUpdateCameraSetting(c);
				}
			});
		}

		private void _AddOrUpdateCameraSetting(CameraSetting item)
		{
			// Matching compares the entity's CameraGuid text with UniqueId after loading every
			// stored setting into memory; SingleOrDefault throws if two stored settings share that
			// id.
			var settingToSave = GetCfgCameraSettings().ToList().SingleOrDefault(s => s.CameraGuid.ToString() == item.UniqueId);
			// No match means a new row is built from the model; otherwise Apply updates the
			// existing entity in place.
			if (settingToSave == null)
			{
				ObjectContext.CfgCameraSettings.AddObject(new CfgCameraSetting(item));
			}
			else
			{
				settingToSave.Apply(item);
			}

			// Commits once per setting, unlike the Save path, which commits once per cache item.
			ObjectContext.SaveChanges();
		}

		private void _DeleteCameraSetting(CameraSetting item)
		{
			var settingToSave = GetCfgCameraSettings().ToList().SingleOrDefault(s => s.CameraGuid.ToString() == item.UniqueId);
			// A missing setting is skipped rather than treated as an error; SaveChanges still runs
			// and commits whatever else is staged.
			if (settingToSave != null)
			{
				ObjectContext.CfgCameraSettings.DeleteObject(settingToSave);
			}

			ObjectContext.SaveChanges();
		}

		public IEnumerable<ICfgBase> GetAmplifierUnitInfos()
		{
			return _ErrorHandler(() => ObjectContext.CfgAmplifierUnitInfoes.ToArray());
		}

		public CfgPhoticProgram[] GetCfgPhoticPrograms()
		{
			// Includes the program items so each program comes back with its steps.
			return _ErrorHandler(() => ObjectContext.CfgPhoticPrograms.Include("CfgPhoticProgramItems").ToArray());
		}

		/// <summary>
		/// Entry point for batched cache writes. Items are reordered first, then each is dispatched
		/// by InfoType to its save routine and committed with its own SaveChanges. An exception
		/// from any item is logged and rethrown, which leaves earlier items committed and later
		/// ones unprocessed.
		/// </summary>
		internal void Save(IEnumerable<CacheItem> items)
		{
			_ErrorHandler(() =>
			{
				_logger.Info("Save - item count=" + items.Count());

				// Items whose state is not Added, Modified or Deleted are dropped by the ordering
				// step and never reach this loop.
				foreach (var item in _GetItemsInCorrectOrderForSave(items))
				{
					if (item.info.InfoType == InfoTypes.MontageInfo)
					{
						_SaveMontage(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.LabelInfo)
					{
						_SaveLabels(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.LabelCombinationInfo)
					{
						_SaveLabelCombination(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.LabelSystemInfo)
					{
						_SaveLabelSystem(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.EventPaletteInfo)
					{
						_SaveEventPaletteInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.EventTypeInfo)
					{
						_SaveEventTypeInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.PerspectiveInfo)
					{
						_SavePerspectiveInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.AmplifierSetup)
					{
						_SaveAmplifierSetupInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.OverviewSetupInfo)
					{
						_SaveOverviewSetupInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.LayoutInfo)
					{
						_SaveLayoutInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.OverviewInfo)
					{
						_SaveOverviewInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.PhoticProgram)
					{
						_SavePhoticProgramInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.GlobalParameters)
					{
						_SaveGlobalParametersInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.AmplifierDescription)
					{
						_SaveAmplifierInfo(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.SensorTypeInfo)
					{
						_SaveSeriesDescriptions(item.info, item.state);
					}
					else if (item.info.InfoType == InfoTypes.AmplifierUnitInfo)
					{
						_SaveAmplifierUnitInfo(item.info, item.state);
					}

					// Commits this one item before post-processing, so later items in the batch
					// can query what it wrote. An InfoType with no matching branch still reaches
					// this call, with nothing staged by the loop.
					ObjectContext.SaveChanges();

					// Runs after the commit because the palette-order procedure uses a separate
					// connection and needs the palette row to exist already.
					_PostSave2DBprocessing(item);
				}
			});
		}

		private void _PostSave2DBprocessing(CacheItem item)
		{
			// Only event palettes need extra work, and the order is written only when
			// EventTypeOrder is non-null.
			if (item.info.InfoType == InfoTypes.EventPaletteInfo)
			{
				EventPalette pale = item.info as EventPalette;
				if (pale.EventTypeOrder != null)
				{
					SaveEventPaletteOrder(pale.EventPaletteId, pale.EventTypeOrder.ToList());
				}
			}
		}

		/// <summary>
		/// Only Modified and Added are handled; a deleted series description does nothing here.
		/// </summary>
		internal void _SaveSeriesDescriptions(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var seriesDescription = item as SeriesDescription;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateSeriesDescription(seriesDescription);
					break;
				case CacheItemState.Added:
					_AddSeriesDescription(seriesDescription);
					break;
			}
		}

		private void _AddSeriesDescription(SeriesDescription seriesDescription)
		{
			_logger.Info("_AddSeriesDescription - " + seriesDescription.Name);

			var cfg = new CfgSeriesDescription(seriesDescription);

			ObjectContext.CfgSeriesDescriptions.AddObject(cfg);
		}

		private void _UpdateSeriesDescription(SeriesDescription seriesDescription)
		{
			_logger.Info("_UpdateSeriesDescription - " + seriesDescription.Name);
			// Single throws when no stored row has this id, and that aborts the rest of the Save
			// batch.
			ObjectContext.CfgSeriesDescriptions.Single(s => s.SeriesDescriptionId == seriesDescription.SeriesDescriptionId).CopyFrom(seriesDescription);
		}

		internal ISettingsInfo GetGlobalParameters()
		{
			// Combines four separate parameter reads; each getter logs its own errors and falls
			// back to a default instead of throwing.
			return new ralvaTra.Signum.Data.Parameters.GlobalParameters(GetOnlineImportBehavior(), GetNotchFrequency(), GetLockedModeVisibility(),GetSpikeAndSeizureEnabled());
		}

		private void _SaveGlobalParametersInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var globalParameters = item as ralvaTra.Signum.Data.Parameters.GlobalParameters;

			// Added and Modified are handled alike because the parameters are written by upsert;
			// Deleted is ignored.
			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateGlobalParameters(globalParameters);
					break;
				case CacheItemState.Added:
					_UpdateGlobalParameters(globalParameters);
					break;
			}
		}

		private void _UpdateGlobalParameters(ralvaTra.Signum.Data.Parameters.GlobalParameters globalParameters)
		{
			_logger.Info("_UpdateGlobalParameters");
			// The enum is stored as its integer text, which GetOnlineImportBehavior parses back
			// with Int32.Parse. SetParameter commits each value on its own.
			SetParameter(ParameterIds.OnlineImportBehaviour, "OnlineImportBehaviour", ((int)globalParameters.OnlineImportBehaviour).ToString());
			SetParameter(ParameterIds.NotchFrequency, "NotchFrequency", ((int)globalParameters.NotchFrequency).ToString());
			// SetLockedModeVisibility only stages its change. The SaveChanges that Save runs after
			// this item commits it, while the SetParameter calls around it commit at once.
			SetLockedModeVisibility(globalParameters.LockedModeVisibility);
			SetParameter(ParameterIds.IsEncevisActive, "IsEncevisActive", globalParameters.SpikeAndSeizureDetectionEnabled.ToString());
		}

		private void _SavePhoticProgramInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var photicprogram = item as PhoticProgram;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdatePhoticProgram(photicprogram);
					break;
				case CacheItemState.Added:
					_AddPhoticProgram(photicprogram);
					break;
				case CacheItemState.Deleted:
					_DeletePhoticProgram(photicprogram);
					break;
			}
		}

		private void _UpdatePhoticProgram(PhoticProgram modifiedPhoticProgram)
		{
			_logger.Info("_UpdatePhoticProgram - " + modifiedPhoticProgram.Name);
			// Updates look the program up by PhoticProgramId, while deletes match on UniqueId
			// parsed as a Guid; Single throws when the program is missing.
			ObjectContext.CfgPhoticPrograms.Single(p => p.PhoticProgramId == modifiedPhoticProgram.PhoticProgramId).Update(modifiedPhoticProgram);
		}

		private void _DeletePhoticProgram(PhoticProgram photicProgram)
		{
			_logger.Info("_DeletePhoticProgram - " + photicProgram.Name);
			// new Guid throws FormatException when UniqueId is not a Guid string.
			var foundPhoticProgram = ObjectContext.CfgPhoticPrograms.SingleOrDefault(p => p.PhoticProgramId == new Guid(photicProgram.UniqueId));

			// A program that is already gone returns quietly.
			if (foundPhoticProgram == null)
			{
				return;
			}

			// To delete PhoticProgram we first delete PhoticPrograms items
			foreach (var cfgPhoticProgramItem in ObjectContext.CfgPhoticProgramItems.Where(p => p.PhoticProgramId == new Guid(photicProgram.UniqueId)).ToArray())
			{
				ObjectContext.DeleteObject(cfgPhoticProgramItem);
			}

			ObjectContext.DeleteObject(foundPhoticProgram);
		}

		protected void _AddPhoticProgram(PhoticProgram photicProgram)
		{
			_logger.Info("_AddPhoticProgram - " + photicProgram.Name);

			// Validation runs before anything is staged, so the exception leaves the context
			// unchanged for this item and aborts the rest of the batch.
			if (photicProgram.Items.Any(i => i.PauseDurationTooLong))
			{
				throw new NotSupportedException("Pauses cannot be longer than 60 seconds");
			}

			var cfgPhoticProgram = new CfgPhoticProgram(photicProgram);

			ObjectContext.CfgPhoticPrograms.AddObject(cfgPhoticProgram);
		}

		private void _SaveOverviewInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var overview = item as Overview;
			_logger.Info("_SaveOverviewInfo - " + overview.Name);
			// Only additions are persisted; the Original, Modified and Deleted states do nothing
			// here.
			switch (cacheItemState)
			{
				case CacheItemState.Original:
				case CacheItemState.Modified:
				case CacheItemState.Deleted:
					break;
				case CacheItemState.Added:
					// If no stored montage has the overview's montage id, the montage is added
					// first so the new overview row has a montage to reference.
					if (ObjectContext.CfgMontages.FirstOrDefault(x => x.MontageId == overview.Montage.MontageId) == null)
					{
						_AddMontage(overview.Montage);
					}
					var cfgOverview = new CfgOverview(overview);
					ObjectContext.CfgOverviews.AddObject(cfgOverview);
					break;
				default:
					break;
			}
		}

		private void _SaveOverviewSetupInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var overviewSetup = item as OverviewSetup;
			_logger.Info("_SaveOverviewSetupInfo - " + overviewSetup.Name);
			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateOverviewSetup(overviewSetup);
					break;
				case CacheItemState.Added:
					_AddOverviewSetup(overviewSetup);
					break;
				case CacheItemState.Deleted:
					_DeleteOverviewSetup(overviewSetup);
					break;
			}
		}

		/// <summary>
		/// Removes the setup's stored overview rows, then each montage of the model's overviews
		/// through the DeleteMontage procedure, then the setup itself; a missing setup returns
		/// without changes.
		/// </summary>
		private void _DeleteOverviewSetup(OverviewSetup overviewSetup)
		{
			_logger.Info("_DeleteOverviewSetup - " + overviewSetup.Name);

			var foundOverviewSetup =
				ObjectContext.CfgOverviewSetups.SingleOrDefault(s => s.OverviewSetupId == overviewSetup.OverviewSetupId);
			if (foundOverviewSetup == null)
			{
				return;
			}

			ObjectContext.CfgOverviews.DeleteAll(foundOverviewSetup.CfgOverviews);


			// delete linked montages
			foreach (var overview in overviewSetup.Overviews)
			{
				// Montages come from the model overviews, not from the stored rows; _DeleteMontage
				// throws when the procedure reports an error.
				_DeleteMontage(overview.Montage);
			}

			ObjectContext.DeleteObject(foundOverviewSetup);
		}

		private void _UpdateOverviewSetup(OverviewSetup overviewSetup)
		{
			_logger.Info("_UpdateOverviewSetup - " + overviewSetup.Name);
			// Single throws when the setup is not stored. The scalar fields are copied first, then
			// the overview list is reconciled by id with three set operations.
			var dbOverviewSetup = ObjectContext.CfgOverviewSetups.Single(o => o.OverviewSetupId == overviewSetup.OverviewSetupId);

			dbOverviewSetup.LastUpdated = overviewSetup.LastUpdated;
			dbOverviewSetup.OverviewDurationSeconds = overviewSetup.OverviewDurationSeconds;
			dbOverviewSetup.DisplayNumericalValues = overviewSetup.DisplayNumericalValues;
			dbOverviewSetup.UserId = overviewSetup.UserId;

			// Web transformations are excluded on both sides, so such overviews are never added,
			// removed or updated here. Model overviews with no Transformation are left out too,
			// while stored ones are kept whatever their transformation id.
			var overviewSetupOverviews = overviewSetup.Overviews.Where(o => o.Transformation != null && !o.Transformation.IsWebTransformation()).ToList();
			var dbOverviewSetupOverviews = dbOverviewSetup.CfgOverviews.Where(o => !Transformation.IsWebTransformation(o.TransformationId)).ToList();

			var dbCfgOverviewIds = dbOverviewSetupOverviews.Select(o => o.OverviewId).ToList();
			var overviewSetupOverviewIds = overviewSetupOverviews.Select(o => o.OverviewId).ToList();

			// Example: stored ids {A, B} and model ids {B, C} give remove {A}, add {C} and update
			// {B}.
			var overviewIdsToRemove = dbCfgOverviewIds.Except(overviewSetupOverviewIds).ToList();
			var overviewIdsToAdd = overviewSetupOverviewIds.Except(dbCfgOverviewIds).ToList();
			var overviewIdsToUpdate = overviewSetupOverviewIds.Intersect(dbCfgOverviewIds).ToList();

			var montageIdsToDelete = new List<Guid>();

			foreach (var id in overviewIdsToRemove)
			{
				var cfgOverview = dbOverviewSetup.CfgOverviews.Single(o => o.OverviewId == id);
				// The row is both marked deleted and detached from the setup's collection, so the
				// collection matches the new list.
				ObjectContext.CfgOverviews.DeleteObject(cfgOverview);

				dbOverviewSetup.CfgOverviews.Remove(cfgOverview);

				montageIdsToDelete.Add(cfgOverview.MontageId);
			}
			foreach (var id in overviewIdsToAdd)
			{
				// Single needs exactly one model overview with this id; a duplicate in the model
				// throws.
				var cfgOverview = new CfgOverview(overviewSetup.Overviews.Single(o => o.OverviewId == id));

				dbOverviewSetup.CfgOverviews.Add(cfgOverview);
			}
			foreach (var id in overviewIdsToUpdate)
			{
				// Overviews present on both sides get their fields copied from the model.
				dbOverviewSetup.CfgOverviews.Single(o => o.OverviewId == id).CopyFrom(overviewSetup.Overviews.Single(o => o.OverviewId == id));
			}
		}

		private void _SaveLayoutInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var layout = item as Layout;
			_logger.Info("_SaveOverviewSetupInfo - " + layout.Name);
			// Only Modified and Added act; a deleted layout is ignored.
			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateLayout(layout);
					break;
				case CacheItemState.Added:
					_AddLayout(layout);
					break;
			}
		}

		private void _UpdateLayout(Layout layout)
		{
			_logger.Info("_UpdateLayout - " + layout.Name);
			// Update copies the model layout onto the stored row; Single throws when the layout id
			// is not stored.
			ObjectContext.CfgLayouts.Single(l => l.LayoutId == layout.LayoutId).Update(layout);
		}

		private void _AddLayout(Layout layout)
		{
			_logger.Info("_AddLayout - " + layout.Name);
			var cfg = new CfgLayout(layout);
			ObjectContext.CfgLayouts.AddObject(cfg);
		}

		/// <summary>
		/// Builds the commit sequence: all adds, then all modifies, then all deletes. Adds and
		/// modifies follow _cacheItemsOrders rank and deletes follow it in reverse. Example: adding
		/// a perspective (rank 10) and a montage (rank 4) saves the montage first, while deleting
		/// both removes the perspective first. OrderBy is stable, so items of equal rank keep their
		/// input order.
		/// </summary>
		private IEnumerable<CacheItem> _GetItemsInCorrectOrderForSave(IEnumerable<CacheItem> items)
		{
			var order_added = items.Where(item => item.state == CacheItemState.Added).OrderBy(c => _cacheItemsOrders.IndexOf(c.info.InfoType));
			var order_modified = items.Where(item => item.state == CacheItemState.Modified).OrderBy(c => _cacheItemsOrders.IndexOf(c.info.InfoType));
			var order_delete = items.Where(item => item.state == CacheItemState.Deleted).OrderByDescending(c => _cacheItemsOrders.IndexOf(c.info.InfoType));
			// The sequence is lazy and is evaluated against items when Save enumerates it.
			return order_added.Concat(order_modified).Concat(order_delete);
		}

		private void _SaveAmplifierInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var amplifier = item as AmplifierDescription;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateAmplifier(amplifier);
					break;
				case CacheItemState.Added:
					_AddAmplifier(amplifier);
					break;
				case CacheItemState.Deleted:
					_DeleteAmplifier(amplifier);
					break;
			}
		}

		private void _DeleteAmplifier(AmplifierDescription amplifier)
		{
			_logger.Info("_DeleteAmplifier - " + amplifier.Name);
			var cfgAmplifier = ObjectContext.CfgAmplifiers.SingleOrDefault(a => a.AmplifierId == amplifier.AmplifierDescriptionId);

			ObjectContext.DeleteObject(cfgAmplifier);
		}

		private void _AddAmplifier(AmplifierDescription amplifier)
		{
			_logger.Info("_AddAmplifier - " + amplifier.Name);
			// Missing input types are created and committed before the amplifier entity is staged,
			// so its inputs can refer to them.
			_UpdateAmplifierInputTypes(amplifier);
			// CreateCfgAmplifier sets the key and header fields; Update then copies the rest of
			// the model onto the newly added entity.
			var cfg = CfgAmplifier.CreateCfgAmplifier(
				amplifier.AmplifierDescriptionId,
				amplifier.Name,
				amplifier.AmplifierNode,
				(int)amplifier.SupportedRecordingModes,
				amplifier.AmplifierOptions);

			ObjectContext.CfgAmplifiers.AddObject(cfg);
			cfg.Update(amplifier);
		}

		private void _UpdateAmplifier(AmplifierDescription amplifier)
		{
			_logger.Info("_UpdateAmplifier - " + amplifier.Name);
			_UpdateAmplifierInputTypes(amplifier);
			ObjectContext.CfgAmplifiers.Single(a => a.AmplifierId == amplifier.AmplifierDescriptionId).Update(amplifier);
		}

		private void _UpdateAmplifierInputTypes(AmplifierDescription amplifier)
		{
			// Each input whose type id is not stored yet gets its type added and saved at once.
			// Because the save happens inside the loop, a type shared by two inputs is found by
			// the second lookup rather than added twice.
			foreach (var input in amplifier.AmplifierInputs)
			{
				// add missing AmplifierInputTypes
				var type = ObjectContext.CfgAmplifierInputTypes.SingleOrDefault(ait => ait.AmplifierInputTypeId == input.Type.AmplifierInputTypeId);
				if (type == null)
				{
					_logger.Info("_UpdateAmplifierInputTypes - add missing input type: " + input.Type.Name);
					var cfgAmpType = new CfgAmplifierInputType(input.Type);
					ObjectContext.CfgAmplifierInputTypes.AddObject(cfgAmpType);
					// This SaveChanges also commits anything else already staged in the context.
					ObjectContext.SaveChanges();
				}
			}
		}

		private void _SaveAmplifierSetupInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var setup = item as AmplifierSetup;
			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateAmplifierSetup(setup);
					break;
				case CacheItemState.Added:
					_AddAmplifierSetup(setup);
					break;
				case CacheItemState.Deleted:
					_DeleteAmplifierSetup(setup);
					break;
			}
		}

		private void _DeleteAmplifierSetup(AmplifierSetup setup)
		{
			_logger.Info("_DeleteAmplifierSetup - " + setup.Name);
			var foundSetup = ObjectContext.CfgAmplifierSetups.SingleOrDefault(d => d.AmplifierSetupId == setup.AmplifierSetupId);

			ObjectContext.DeleteObject(foundSetup);
		}

		private void _AddAmplifierSetup(AmplifierSetup setup)
		{
			_logger.Info("_AddAmplifierSetup - " + setup.Name);

			var cfg = CfgAmplifierSetup.CreateCfgAmplifierSetup(setup.AmplifierSetupId, setup.AmplifierId, setup.Name, (int)setup.CommonSamplingRate, (int)setup.RecordingMode, 0, false, setup.TemplateFlags, setup.ContinuousImpedanceOn, setup.ImpedanceThreshold);
			ObjectContext.CfgAmplifierSetups.AddObject(cfg);

			// The setup's channel label names are set to the stored spelling before Update copies
			// them into the entity.
			_CheckLabelNames(setup);
			cfg.Update(setup);
		}

		private void _UpdateAmplifierSetup(AmplifierSetup setup)
		{
			_logger.Info("_UpdateAmplifierSetup - " + setup.Name);

			var cfg = ObjectContext.CfgAmplifierSetups.Single(d => d.AmplifierSetupId == setup.AmplifierSetupId);

			_CheckLabelNames(setup); 
			cfg.Update(setup);
		}

		/// <summary>
		/// For each channel, a case-insensitive match against the stored labels replaces the
		/// channel's label name with the stored spelling; for example, CZ becomes Cz when the
		/// stored label is Cz. Unmatched names stay as given. The model object itself is changed,
		/// and each channel costs one query.
		/// </summary>
		private void _CheckLabelNames(AmplifierSetup setup)
		{
			foreach (var channel in setup.Channels)
			{
				var lblName = ObjectContext.CfgLabels.FirstOrDefault(x => x.Name.Equals(channel.LabelName, StringComparison.OrdinalIgnoreCase))?.Name;
				if (lblName != null)
				{
					channel.LabelName = lblName;
				}
			}
		}

		/// <summary>
		/// Same spelling alignment for a single combination item.
		/// </summary>
		private void _CheckLabelNames(LabelCombinationItem comb)
		{
			var lblName = ObjectContext.CfgLabels.FirstOrDefault(x => x.Name.Equals(comb.LabelName, StringComparison.OrdinalIgnoreCase))?.Name;
			if (lblName != null)
			{
				comb.LabelName = lblName;
			}
		}

		/// <summary>
		/// Applies the same alignment to every combination of every trace in the montage.
		/// </summary>
		private void _CheckLabelNames(Montage montage)
		{
			foreach (var trace in montage.Traces)
			{
				foreach (var comb in trace.Combinations)
				{
					var lblName = ObjectContext.CfgLabels.FirstOrDefault(x => x.Name.Equals(comb.LabelName, StringComparison.OrdinalIgnoreCase))?.Name;
					if (lblName != null)
					{
						comb.LabelName = lblName;
					}
				}
			}
		}

		private void _SaveAmplifierUnitInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var ampUnit = item as AmplifierUnitInfo;
			switch (cacheItemState)
			{
				case CacheItemState.Added:
					_logger.Info("Add CfgAmplifierUnitInfo - " + ampUnit.SerialNumber + ", " + ampUnit.AmplifierUnitId);
					// The new entity gets its key and is added to the context before UpdateOrAdd
					// copies the remaining unit data.
					var cfg = new CfgAmplifierUnitInfo { AmplifierUnitId = ampUnit.AmplifierUnitId };
					ObjectContext.CfgAmplifierUnitInfoes.AddObject(cfg);
					cfg.UpdateOrAdd(ampUnit);
					break;
				case CacheItemState.Modified:
					_logger.Info("Update CfgAmplifierUnitInfo - " + ampUnit.SerialNumber + ", " + ampUnit.AmplifierUnitId);
					var ampUnitInfo = ObjectContext.CfgAmplifierUnitInfoes.SingleOrDefault(a => a.AmplifierUnitId == ampUnit.AmplifierUnitId);
					ampUnitInfo.UpdateOrAdd(ampUnit);
					break;
				case CacheItemState.Deleted:
					_logger.Info("Delete CfgAmplifierUnitInfo - " + ampUnit.SerialNumber + ", " + ampUnit.AmplifierUnitId);
					var deleteAmpUnitInfo = ObjectContext.CfgAmplifierUnitInfoes.SingleOrDefault(a => a.AmplifierUnitId == ampUnit.AmplifierUnitId);
					ObjectContext.DeleteObject(deleteAmpUnitInfo);
					break;

			}
		}

		private void _SavePerspectiveInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var perspective = item as Perspective;
			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdatePerspective(perspective);
					break;
				case CacheItemState.Added:
					_AddPerspective(perspective);
					break;
				case CacheItemState.Deleted:
					_DeletePerspective(perspective);
					break;
			}
		}

		private void _DeletePerspective(Perspective perspective)
		{
			_logger.Info("_DeletePerspective - " + perspective.Name);
			// A perspective that is already gone returns quietly. Otherwise dependents go before
			// the perspective: the all-channel control's filters, its filter group, the control
			// itself, panel items, user-group links, then the perspective row.
			var cfgPerspective = ObjectContext.CfgPerspectives.SingleOrDefault(p => p.PerspectiveId == perspective.PerspectiveId);
			if (cfgPerspective == null)
			{
				return;
			}

			// delete all channel filter info
			ObjectContext.CfgFilters.DeleteAll(cfgPerspective.CfgAllChannelControl.CfgFilterGroup.CfgFilters);
			ObjectContext.CfgFilterGroups.DeleteObject(cfgPerspective.CfgAllChannelControl.CfgFilterGroup);
			ObjectContext.CfgAllChannelControls.DeleteObject(cfgPerspective.CfgAllChannelControl);

			ObjectContext.CfgPanelItems.DeleteAll(ObjectContext.CfgPanelItems.Where(p => p.PerspectiveId == cfgPerspective.PerspectiveId));

			ObjectContext.CfgPerspective2UserGroup.DeleteAll(cfgPerspective.CfgPerspective2UserGroup);

			ObjectContext.CfgPerspectives.DeleteObject(cfgPerspective);
		}

		private void _AddPerspective(Perspective perspective)
		{
			_logger.Info("_AddPerspective - " + perspective.Name);

			// Optional foreign keys given as Guid.Empty are stored as null. The operator-view and
			// patient-view palette ids and the photic program id are copied as given.
			var cfgPerspective = CfgPerspective.CreateCfgPerspective(
				perspective.PerspectiveId,
				perspective.Name,
				perspective.MontageId,
				perspective.EventPaletteId,
				(int)perspective.Timebase.TimebaseUnitType,
				perspective.Timebase.Value);
			cfgPerspective.OverviewSetupId = perspective.OverviewSetupId == Guid.Empty ? (Guid?)null : perspective.OverviewSetupId;
			cfgPerspective.LayoutId = perspective.LayoutId == Guid.Empty ? (Guid?)null : perspective.LayoutId;
			cfgPerspective.SecondLayoutId = perspective.SecondLayoutId == Guid.Empty ? (Guid?)null : perspective.SecondLayoutId;
			cfgPerspective.AlternativeEventPaletteId = perspective.OperatorViewEventPaletteId;
			cfgPerspective.ThirdEventPaletteId = perspective.PatientViewEventPaletteId;
			cfgPerspective.PhoticProgramId = perspective.PhoticProgramId;
			cfgPerspective.PerspectiveTypeId = perspective.PerspectiveTypeId;
			cfgPerspective.AmplifierSetupId = perspective.AmplifierSetupId == Guid.Empty ? (Guid?)null : perspective.AmplifierSetupId;
			cfgPerspective.LabelSystemId = perspective.LabelSystemId == Guid.Empty ? (Guid?)null : perspective.LabelSystemId;
				
			cfgPerspective.UserId = perspective.UserId;
			cfgPerspective.LastUpdated = perspective.LastUpdated;
			cfgPerspective.LastUpdatedUserId = perspective.LastUpdatedUserId;

			// One link row per permitted user group, keyed by the perspective id.
			foreach (var permittedUserGroupId in perspective.PermittedUserGroupIds)
			{
				cfgPerspective.CfgPerspective2UserGroup.Add(CfgPerspective2UserGroup.CreateCfgPerspective2UserGroup(perspective.PerspectiveId, permittedUserGroupId));
			}

			// An all-channel control already stored for this perspective id is reused. Otherwise a
			// new one is built, and it reuses a stored filter group with the same id or creates
			// one from the model's filters.
			var cfgAcc = ObjectContext.CfgAllChannelControls.FirstOrDefault(f => f.PerspectiveId == perspective.PerspectiveId);
			if (cfgAcc == null)
			{
				cfgAcc = CfgAllChannelControl.CreateCfgAllChannelControl(
					cfgPerspective.PerspectiveId,
					perspective.AllChannelControl.FilterGroupId,
					perspective.AllChannelControl.Sensitivity,
					perspective.AllChannelControl.Deflection);

				var cfgFilterGroup = ObjectContext.CfgFilterGroups.FirstOrDefault(f => f.FilterGroupId == cfgAcc.FilterGroupId);
				if (cfgFilterGroup == null)
				{
					cfgFilterGroup = new CfgFilterGroup(perspective.AllChannelControl.Filters, cfgAcc.FilterGroupId);
				}
				cfgAcc.CfgFilterGroup = cfgFilterGroup;
			}
			cfgPerspective.CfgAllChannelControl = cfgAcc;

			// First throws when a listed montage is not stored, which aborts the batch. When both
			// are added in one batch, montages (rank 4) are saved before perspectives (rank 10).
			foreach (var montageId in perspective.MontageIds)
			{
				cfgPerspective.CfgMontages.Add(ObjectContext.CfgMontages.First(m => m.MontageId == montageId));
			}

			// NOTE: no need to save each filter since we add them via AllChannelControl.FilterGroup

			ObjectContext.CfgPerspectives.AddObject(cfgPerspective);
		}

		/// <summary>
		/// Copies the scalar fields, then reconciles montages, user groups and filters by id. Each
		/// reconciliation step has its own try/catch that logs and goes on, so one failing montage,
		/// group or filter does not stop the rest of the update or the batch.
		/// </summary>
		private void _UpdatePerspective(Perspective perspective)
		{
			_logger.Info("_UpdatePerspective - " + perspective.Name);

			//--------------------------------------------------------------------
			// BASIC PERSPECTIVE INFO
			var cfgPerspective = ObjectContext.CfgPerspectives.Single(p => p.PerspectiveId == perspective.PerspectiveId);
			cfgPerspective.Name = perspective.Name;
			cfgPerspective.EventPaletteId = perspective.EventPaletteId;
			cfgPerspective.MontageId = perspective.MontageId;
			cfgPerspective.OverviewSetupId = perspective.OverviewSetupId == Guid.Empty ? (Guid?)null : perspective.OverviewSetupId;
			cfgPerspective.LayoutId = perspective.LayoutId == Guid.Empty ? (Guid?)null : perspective.LayoutId;
			cfgPerspective.SecondLayoutId = perspective.SecondLayoutId == Guid.Empty ? (Guid?)null : perspective.SecondLayoutId;
			cfgPerspective.TimebaseUnit = (int)perspective.Timebase.TimebaseUnitType;
			cfgPerspective.TimebaseValue = perspective.Timebase.Value;
			cfgPerspective.AlternativeEventPaletteId = perspective.OperatorViewEventPaletteId;
			cfgPerspective.ThirdEventPaletteId = perspective.PatientViewEventPaletteId;
			cfgPerspective.PerspectiveTypeId = perspective.PerspectiveTypeId;
			cfgPerspective.PhoticProgramId = perspective.PhoticProgramId;
			cfgPerspective.AmplifierSetupId = perspective.AmplifierSetupId == Guid.Empty ? (Guid?)null : perspective.AmplifierSetupId;
			cfgPerspective.LabelSystemId = perspective.LabelSystemId == Guid.Empty ? (Guid?)null : perspective.LabelSystemId;

			cfgPerspective.UserId = perspective.UserId;
			cfgPerspective.LastUpdated = perspective.LastUpdated;
			cfgPerspective.LastUpdatedUserId = perspective.LastUpdatedUserId;
			//--------------------------------------------------------------------

			// Check montages
			List<Guid> montagesToDelete = null;
			List<Guid> montagesToAdd = null;
			try
			{
				// Example: stored montages {M1, M2} and model {M2, M3} give delete {M1} and add
				// {M3}.
				montagesToDelete = cfgPerspective.CfgMontages.Select(m => m.MontageId).Except(perspective.MontageIds).ToList();
				montagesToAdd = perspective.MontageIds.Except(cfgPerspective.CfgMontages.Select(m => m.MontageId)).ToList();
			}
			catch (Exception e)
			{
				_logger.Error("_UpdatePerspective, get Montages to add/remove failed", e);
			}
			if (montagesToDelete != null)
			{
				foreach (Guid montageId in montagesToDelete)
				{
					try
					{
						cfgPerspective.CfgMontages.Remove(cfgPerspective.CfgMontages.First(m => m.MontageId == montageId));
					}
					catch (Exception e)
					{
						_logger.Error("_UpdatePerspective, remove Montage " + montageId + " failed", e);
					}
				}
			}

			if (montagesToAdd != null)
			{
				foreach (Guid montageId in montagesToAdd)
				{
					try
					{
						cfgPerspective.CfgMontages.Add(ObjectContext.CfgMontages.First(m => m.MontageId == montageId));
					}
					catch (Exception e)
					{
						_logger.Error("_UpdatePerspective, add Montage " + montageId + " failed", e);
					}
				}
			}

			// Check permitted ids
			List<Guid> permittedIdsToDelete = null;
			// Starts as an empty list, so when the perspective has a UserId no groups are added,
			// while groups the model no longer lists are still removed.
			List<Guid> permittedIdsToAdd = new List<Guid>();
			try
			{
				permittedIdsToDelete = cfgPerspective.CfgPerspective2UserGroup.Select(u => u.UserGroupId).Except(perspective.PermittedUserGroupIds).ToList();
				// New group links are computed only for perspectives without a UserId.
				if (perspective.UserId == null)
				{
					permittedIdsToAdd = perspective.PermittedUserGroupIds.Except(cfgPerspective.CfgPerspective2UserGroup.Select(u => u.UserGroupId)).ToList();
				}
			}
			catch (Exception e)
			{
				_logger.Error("_UpdatePerspective, get user groups to add/remove failed", e);
			}
			if (permittedIdsToDelete != null)
			{
				foreach (Guid userGroupId in permittedIdsToDelete)
				{
					try
					{
						cfgPerspective.CfgPerspective2UserGroup.Remove(cfgPerspective.CfgPerspective2UserGroup.Single(u => u.UserGroupId == userGroupId));
					}
					catch (Exception e)
					{
						_logger.Error("_UpdatePerspective, remove user group " + userGroupId + " failed", e);
					}
				}
			}
			if (permittedIdsToAdd != null)
			{
				foreach (Guid userGroupId in permittedIdsToAdd)
				{
					try
					{
						cfgPerspective.CfgPerspective2UserGroup.Add(CfgPerspective2UserGroup.CreateCfgPerspective2UserGroup(cfgPerspective.PerspectiveId, userGroupId));
					}
					catch (Exception e)
					{
						_logger.Error("_UpdatePerspective, add user group " + userGroupId + " failed", e);
					}
				}
			}

			// Check filters
			cfgPerspective.CfgAllChannelControl.Deflection = perspective.AllChannelControl.Deflection;
			cfgPerspective.CfgAllChannelControl.Sensitivity = perspective.AllChannelControl.Sensitivity;

			List<Guid> filtersToDelete = null;
			List<Guid> filtersToAdd = null;
			try
			{
				filtersToDelete = cfgPerspective.CfgAllChannelControl.CfgFilterGroup.CfgFilters.Select(f => f.FilterId).Except(perspective.AllChannelControl.Filters.Select(f => f.FilterId)).ToList();
				filtersToAdd = perspective.AllChannelControl.Filters.Select(f => f.FilterId).Except(cfgPerspective.CfgAllChannelControl.CfgFilterGroup.CfgFilters.Select(f => f.FilterId)).ToList();
			}
			catch (Exception e)
			{
				_logger.Error("_UpdatePerspective, get filters to add/remove failed", e);
			}
			if (filtersToDelete != null)
			{
				foreach (Guid filterId in filtersToDelete)
				{
					try
					{
						// The filter is detached from the group and marked deleted.
						var expr = ObjectContext.CfgFilters.First(f => f.FilterId == filterId);
						cfgPerspective.CfgAllChannelControl.CfgFilterGroup.CfgFilters.Remove(expr);
						ObjectContext.CfgFilters.DeleteObject(expr);
					}
					catch (Exception e)
					{
						_logger.Error("_UpdatePerspective, remove filter " + filterId + " failed", e);
					}
				}
			}

			if (filtersToAdd != null)
			{
				foreach (Guid filterId in filtersToAdd)
				{
					try
					{
						// A filter row already stored with this id is attached to the group;
						// otherwise a new one is built from the model filter under the control's
						// filter group id.
						var cfgFilter = ObjectContext.CfgFilters.FirstOrDefault(f => f.FilterId == filterId);
						if (cfgFilter == null)
						{
							cfgFilter = new CfgFilter(perspective.AllChannelControl.Filters.First(f => f.FilterId == filterId), cfgPerspective.CfgAllChannelControl.FilterGroupId);
						}
						cfgPerspective.CfgAllChannelControl.CfgFilterGroup.CfgFilters.Add(cfgFilter);
					}
					catch (Exception e)
					{
						_logger.Error("_UpdatePerspective, add filter " + filterId + " failed", e);
					}
				}
			}

			// After the add and remove passes, Update copies each model filter's parameters onto
			// its stored counterpart; a filter without exactly one match is logged and skipped.
			if (perspective.AllChannelControl?.Filters != null)
			{
				foreach (var filter in perspective.AllChannelControl.Filters)
				{
					try
					{
						// Check for Parameter Changes
						cfgPerspective.CfgAllChannelControl.CfgFilterGroup.CfgFilters.Single(f => f.FilterId == filter.FilterId).Update(filter);
					}
					catch (Exception e)
					{
						_logger.Error("_UpdatePerspective, update AllChannelControl filter " + filter.Name + " failed", e);
					}
				}
			}
		}

		private void _SaveEventTypeInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var eventType = item as EventType;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateEventType(eventType);
					break;
				case CacheItemState.Added:
					_AddEventType(eventType);
					break;
				case CacheItemState.Deleted:
					_DeleteEventType(eventType);
					break;
			}
		}

		private void _UpdateEventType(EventType eventType)
		{
			_logger.Info("_UpdateEventType - " + eventType.Name);
			// CopyFrom writes the model's fields onto the stored event type; Single throws when it
			// is missing.
			ObjectContext.CfgEventTypes.Single(e => e.EventTypeId == eventType.EventTypeId).CopyFrom(eventType);
		}

		private void _AddEventType(EventType eventType)
		{
			_logger.Info("_AddEventType - " + eventType.Name);
			var cfgEventType = new CfgEventType(eventType);

			ObjectContext.CfgEventTypes.AddObject(cfgEventType);
		}

		private void _DeleteEventType(EventType eventType)
		{
			_logger.Info("_DeleteEventType - " + eventType.Name);
			// Predefined event types are refused before anything is staged, and the exception
			// aborts the rest of the batch.
			if (EventTypes.IsPredefined(eventType.EventTypeId))
			{
				throw new InvalidOperationException("Cannot delete predefined event types!");
			}
			// Deletes every row with this id; if none is found, nothing is deleted.
			var cfgEventType = ObjectContext.CfgEventTypes.Where(e => e.EventTypeId == eventType.EventTypeId);

			ObjectContext.CfgEventTypes.DeleteAll(cfgEventType);
		}

		private void _SaveEventPaletteInfo(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var palette = item as EventPalette;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateEventPalette(palette);
					break;
				case CacheItemState.Added:
					_AddEventPalette(palette);
					break;
				case CacheItemState.Deleted:
					_DeleteEventPalette(palette);
					break;
			}
		}

		private void _UpdateEventPalette(EventPalette palette)
		{
			_logger.Info("_UpdateEventPalette - " + palette.Name);
			// Updates the scalar fields, then syncs the palette's event-type links by id.
			var cfgEventPalette = ObjectContext.CfgEventPalettes.Single(p => p.EventPaletteId == palette.EventPaletteId);

			cfgEventPalette.EventPaletteName = palette.Name;
			cfgEventPalette.OrderId = palette.Order;
			cfgEventPalette.UserId = palette.UserId;
			cfgEventPalette.LastUpdated = palette.LastUpdated;

			var existingEventTypeIds = cfgEventPalette.CfgEventTypes.Select(t => t.EventTypeId);
			var palleteEventTypeIds = palette.EventTypes.Select(t => t.EventTypeId);

			// Both id lists are copied into new Lists before the loops, so the loops work on a
			// snapshot taken before the lazy Select queries' collection is changed.
			var addIds = new List<Guid>(palleteEventTypeIds.Except(existingEventTypeIds));
			var deleteIds = new List<Guid>(existingEventTypeIds.Except(palleteEventTypeIds));

			foreach (var id in deleteIds)
			{
				var entityToDelete = cfgEventPalette.CfgEventTypes.FirstOrDefault(t => t.EventTypeId == id);
				cfgEventPalette.CfgEventTypes.Remove(entityToDelete);
			}

			foreach (var id in addIds)
			{
				// A stored event type is linked if present; otherwise a new entity is built from
				// the palette's own event type, and adding it to the tracked collection adds the
				// type along with the link.
				var entityToAdd = ObjectContext.CfgEventTypes.FirstOrDefault(t => t.EventTypeId == id) ?? new CfgEventType(palette.EventTypes.FirstOrDefault(t => t.EventTypeId == id));
				cfgEventPalette.CfgEventTypes.Add(entityToAdd);
			}
		}

		private void _AddEventPalette(EventPalette palette)
		{
			_logger.Info("_AddEventPalette - " + palette.Name);
			var paletteEventTypeIds = palette.EventTypes.Select(p => p.EventTypeId);

			var cfgPalette = new CfgEventPalette(palette);

			// Only event types already stored are linked, and palette types not yet in the
			// database are skipped. In one batch, event types (rank 8) are added before palettes
			// (rank 9).
			foreach (var cfgEventType in ObjectContext.CfgEventTypes.Where(e => paletteEventTypeIds.Contains(e.EventTypeId)))
			{
				cfgPalette.CfgEventTypes.Add(cfgEventType);
			}

			ObjectContext.CfgEventPalettes.AddObject(cfgPalette);
		}

		private void _DeleteEventPalette(EventPalette palette)
		{
			_logger.Info("_DeleteEventPalette - " + palette.Name);
			var cfgEventPalettes = ObjectContext.CfgEventPalettes.Where(e => e.EventPaletteId == palette.EventPaletteId);

			ObjectContext.CfgEventPalettes.DeleteAll(cfgEventPalettes);
		}

		private void _SaveLabelCombination(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var combination = item as LabelCombination;

			// A Modified combination is rewritten by deleting every stored row for its name and
			// adding its items again; Deleted is not handled.
			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_DeleteLabelCombination(item, combination);
					break;
				case CacheItemState.Added:
					_AddLabelCombination(combination);
					break;
			}
		}

		private void _AddLabelCombination(LabelCombination combination)
		{
			_logger.Info("_AddLabelCombination - " + combination.Name);
			// Each item becomes its own row, with its label name set to the stored spelling first.
			foreach (var item in combination.Items)
			{
				_CheckLabelNames(item);
				var cfgCombination = new CfgLabelCombination(item);

				ObjectContext.CfgLabelCombinations.AddObject(cfgCombination);
			}
		}

		private void _DeleteLabelCombination(ISettingsInfo item, LabelCombination combination)
		{
			_logger.Info("_DeleteLabelCombination - " + combination.Name);
			// Matches on the combination's name, ignoring case, then recreates one row per current
			// item.
			var combinations = ObjectContext.CfgLabelCombinations.Where(x => x.CombinationLabelName.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
			ObjectContext.CfgLabelCombinations.DeleteAll(combinations);
			foreach (var labelCombinationItem in combination.Items)
			{
				_CheckLabelNames(labelCombinationItem);
				var cfgCombination = new CfgLabelCombination(labelCombinationItem);
				ObjectContext.CfgLabelCombinations.AddObject(cfgCombination);
			}
		}

		private void _SaveLabelSystem(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var system = item as LabelSystem;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateLabelSystem(system);
					break;
				case CacheItemState.Added:
					_AddLabelSystem(system);
					break;
				case CacheItemState.Deleted:
					_DeleteLabelSystem(system);
					break;
			}
		}

		private void _DeleteLabelSystem(LabelSystem system)
		{
			_logger.Info("_DeleteLabelSystem - " + system.Name);
			// Predefined label systems are refused before anything is staged.
			if (LabelSystems.IsPredefined(system.LabelSystemId))
			{
				throw new InvalidOperationException("Cannot delete predefined label systems!");
			}
			var cfgSystem = ObjectContext.CfgLabelSystems.Where(x => x.LabelSystemId == system.LabelSystemId);

			ObjectContext.CfgLabelSystems.DeleteAll(cfgSystem);
		}

		private void _AddLabelSystem(LabelSystem system)
		{
			_logger.Info("_AddLabelSystem - " + system.Name);
			var cfgSystem = new CfgLabelSystem
			{
				LabelSystemId = system.LabelSystemId,
				LabelSystem = system.LabelSystemName,
				LastUpdated = system.LastUpdated
			};

			foreach (var labelName in system.SystemLabelNames)
			{
				// Single throws when a listed name has no stored label or matches more than one
				// ignoring case. In one batch, labels (rank 1) are added before label systems
				// (rank 3).
				var cfgLabel = ObjectContext.CfgLabels.Single(x => x.Name.Equals(labelName, StringComparison.OrdinalIgnoreCase));
				cfgSystem.CfgLabels.Add(cfgLabel);
			}

			ObjectContext.CfgLabelSystems.AddObject(cfgSystem);
		}

		private void _UpdateLabelSystem(LabelSystem system)
		{
			_logger.Info("_UpdateLabelSystem - " + system.Name);
			var cfgSystem = ObjectContext.CfgLabelSystems.Single(x => x.LabelSystemId == system.LabelSystemId);

			cfgSystem.LabelSystem = system.LabelSystemName;
			cfgSystem.LastUpdated = system.LastUpdated;

			// A null or empty name list leaves the system's label set unchanged; only the name and
			// timestamp are updated.
			if (system.SystemLabelNames != null && system.SystemLabelNames.Any())
			{
				//Remove old names
				var oldLabelNames = cfgSystem.CfgLabels.Select(l => l.Name).Except(system.SystemLabelNames).ToList();
				var newLabelNames = system.SystemLabelNames.Except(cfgSystem.CfgLabels.Select(l => l.Name)).ToList();
				foreach (var labelName in oldLabelNames)
				{
					var cfgLabel = cfgSystem.CfgLabels.FirstOrDefault(l => l.Name.Equals(labelName, StringComparison.OrdinalIgnoreCase));
					if (cfgLabel != null)
					{
						cfgSystem.CfgLabels.Remove(cfgLabel);
						_logger.Info("_UpdateLabelSystem - " + system.Name + " - " + cfgLabel.Name + " removed");
					}
				}
				foreach (var newLabelName in newLabelNames)
				{
					var newCfgLabel = ObjectContext.CfgLabels.Single(x => x.Name.Equals(newLabelName, StringComparison.OrdinalIgnoreCase));
					// Skips a label that is already in the set under a case-insensitive match.
					if (cfgSystem.CfgLabels.SingleOrDefault(ls => ls.Name.Equals(newLabelName, StringComparison.OrdinalIgnoreCase)) == null)
					{
						cfgSystem.CfgLabels.Add(newCfgLabel);
						_logger.Info("_UpdateLabelSystem - " + system.Name + " - " + newCfgLabel.Name + " added");
					}
				}
			}
		}

		private void _SaveLabels(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var label = item as Label;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateLabel(label);
					break;
				case CacheItemState.Added:
					_AddLabel(label);
					break;
				case CacheItemState.Deleted:
					_DeleteLabel(label);
					break;
			}
		}

		private void _DeleteLabel(Label label)
		{
			_logger.Info("_DeleteLabel - " + label.Name);
			// Predefined labels cannot be deleted.
			if (Labels.IsPredefined(label))
			{
				throw new InvalidOperationException(String.Format("Cannot delete the default label: {0}!", label.Name));
			}

			// Scans every montage's traces and refuses the delete if any trace combination for a
			// trace uses the label name, ignoring case; the message names the first montage found.
			var montages = ObjectContext.CfgMontages.ToList();
			foreach (var montage in montages)
			{
				var traces = montage.CfgTraces.ToList();
				foreach (var trace in traces)
				{
					if (ObjectContext.CfgTraceCombinations.FirstOrDefault(x => x.TraceId == trace.TraceId && x.Name.Equals(label.Name, StringComparison.OrdinalIgnoreCase)) != null)
					{
						throw new InvalidOperationException(String.Format("Cannot delete the label: {0}, it is in montage {1}!", label.Name, montage.Name));
					}
				}
			}


			// Combinations keyed by this label's name are removed before the label itself.
			if (label.LabelCombination != null)
			{
				var combinations = ObjectContext.CfgLabelCombinations.Where(e => e.CombinationLabelName.Equals(label.Name, StringComparison.OrdinalIgnoreCase));
				ObjectContext.CfgLabelCombinations.DeleteAll(combinations);
			}

			var cfgLabel = ObjectContext.CfgLabels.Where(e => e.Name.Equals(label.Name, StringComparison.OrdinalIgnoreCase));

			ObjectContext.CfgLabels.DeleteAll(cfgLabel);
		}

		private void _AddLabel(Label label)
		{
			_logger.Info("_AddLabel - " + label.Name);
			var cfgLabel = new CfgLabel(label);

			ObjectContext.CfgLabels.AddObject(cfgLabel);
		}

		private void _UpdateLabel(Label label)
		{
			_logger.Info("_UpdateLabel - " + label.Name);
			// The label is found by name ignoring case, so setting Name below can only change its
			// casing.
			var cfgLabel = ObjectContext.CfgLabels.Single(x => x.Name.Equals(label.Name, StringComparison.OrdinalIgnoreCase));

			cfgLabel.Azimuth = label.Azimuth;
			cfgLabel.DefaultColor = (int)label.DefaultColor;
			cfgLabel.Longitude = label.Longitude;
			cfgLabel.Name = label.Name;
			cfgLabel.Offset = label.Offset;
			cfgLabel.SeriesDescriptionId = label.SeriesDescriptionId;
			cfgLabel.UnitsPerMicroVolt = label.UnitsPerMicroVolt;
			cfgLabel.LabelFlags = (int)label.LabelFlag;
			cfgLabel.LastUpdated = label.LastUpdated;

			// Combinations are matched by combination name and label name. A match with the same
			// weight is kept, while a missing one or one with a different weight is replaced by a
			// new entity. Stored combinations not kept this way are removed and deleted after the
			// loop.
			if (label.LabelCombination != null)
			{
				var oldCombinations = cfgLabel.CfgLabelCombinations.ToList();
				foreach (var combination in label.LabelCombination.Items)
				{
					var cfgLabelCombination = ObjectContext.CfgLabelCombinations.FirstOrDefault(
						c => c.CombinationLabelName.Equals(combination.CombinationLabelName, StringComparison.OrdinalIgnoreCase) &&
							c.Name.Equals(combination.LabelName, StringComparison.OrdinalIgnoreCase));

					if (cfgLabelCombination == null)
					{
						cfgLabelCombination = new CfgLabelCombination(combination);
					}

					if (cfgLabelCombination.Weight != combination.Weight)
					{
						cfgLabelCombination = new CfgLabelCombination(combination);
					}
					cfgLabel.CfgLabelCombinations.Add(cfgLabelCombination);
					// Removing a newly built entity finds nothing, so a replaced combination stays
					// in oldCombinations and is deleted below. For example, a weight change from 1
					// to -1 adds a new row and deletes the old one.
					oldCombinations.Remove(cfgLabelCombination);
				}
				foreach (var oldCombination in oldCombinations)
				{
					cfgLabel.CfgLabelCombinations.Remove(oldCombination);
					ObjectContext.CfgLabelCombinations.DeleteObject(oldCombination);
				}
			}
		}

		private void _SaveMontage(ISettingsInfo item, CacheItemState cacheItemState)
		{
			var montage = item as Montage;

			switch (cacheItemState)
			{
				case CacheItemState.Modified:
					_UpdateMontage(montage);
					break;
				case CacheItemState.Added:
					_AddMontage(montage);
					break;
				case CacheItemState.Deleted:
					_DeleteMontage(montage);
					break;
			}
		}

		private void _DeleteMontage(Montage montage)
		{
			_logger.Info("_DeleteMontage - " + montage.Name);
			// Deletion goes through the DeleteMontage procedure; a missing or negative result code
			// throws and aborts the batch.
			var errCode = ObjectContext.DeleteMontage(montage.MontageId).FirstOrDefault();
			if (errCode == null || errCode.Value < 0)
			{
				throw new Exception("An error occurred and the montage was not deleted.");
			}
		}

		private void _AddMontage(Montage montage)
		{
			_logger.Info("_AddMontage - " + montage.Name);
			// Label names in the montage are set to the stored spelling before the entity is built
			// from it.
			_CheckLabelNames(montage);
			var cfgMontage = new CfgMontage(montage);
			ObjectContext.CfgMontages.AddObject(cfgMontage);
		}

		private void _AddOverviewSetup(OverviewSetup overviewsetup)
		{
			_logger.Info("_AddOverviewSetup - " + overviewsetup.Name);
			var cfgOverviewSetup = new CfgOverviewSetup(overviewsetup);
			ObjectContext.CfgOverviewSetups.AddObject(cfgOverviewSetup);

			// Overviews without a Transformation are skipped.
			foreach (var overview in overviewsetup.Overviews.Where(w => w.Transformation != null))
			{
				var cfgOverview = new CfgOverview(overview);
				ObjectContext.CfgOverviews.AddObject(cfgOverview);
			}
		}

		private void _UpdateMontage(Montage montage)
		{
			_logger.Info("_UpdateMontage - " + montage.Name);

			_CheckLabelNames(montage);

			var cfgMontage = ObjectContext.CfgMontages.Single(m => m.MontageId == montage.MontageId);

			// For the as-recorded and input montages, only the user-group links below are synced;
			// their fields and traces stay as stored.
			if (montage.MontageId != Montage.AsRecordedMontageId && montage.MontageId != Montage.InputMontageId)
			{
				cfgMontage.DisplayId = montage.DisplayId;
				cfgMontage.Index = montage.Index;
				cfgMontage.Name = montage.Name;
				cfgMontage.LastUpdated = montage.LastUpdated;
				cfgMontage.UserId = montage.UserId;
				cfgMontage.LabelSystemId = montage.LabelSystemId;
				cfgMontage.LastUpdatedUserId = montage.LastUpdatedUserId;

				var dbTraceIds = cfgMontage.CfgTraces.Select(t => t.TraceId).ToList();
				var montageTraceIds = montage.Traces.Select(t => t.TraceId).ToList();

				var traceIdsToDelete = dbTraceIds.Except(montageTraceIds).ToList();

				// Each removed trace takes its combinations, its filter group with filters and its
				// display parameter with it before the trace row is deleted and detached.
				foreach (var traceId in traceIdsToDelete)
				{
					var cfgTrace = ObjectContext.CfgTraces.First(t => t.TraceId == traceId);
					ObjectContext.CfgTraceCombinations.DeleteAll(cfgTrace.CfgTraceCombinations);

					if (cfgTrace.CfgFilterGroup != null)
					{
						ObjectContext.CfgFilters.DeleteAll(cfgTrace.CfgFilterGroup.CfgFilters);
						ObjectContext.CfgFilterGroups.DeleteObject(cfgTrace.CfgFilterGroup);
					}

					if (cfgTrace.CfgMontageDisplayParameter != null)
					{
						ObjectContext.CfgMontageDisplayParameters.DeleteObject(cfgTrace.CfgMontageDisplayParameter);
					}

					ObjectContext.CfgTraces.DeleteObject(cfgTrace);
					cfgMontage.CfgTraces.Remove(cfgTrace);
				}

				var traceIdsToAdd = montageTraceIds.Except(dbTraceIds).ToList();

				foreach (var traceId in traceIdsToAdd)
				{
					var montageTrace = montage.Traces.First(t => t.TraceId == traceId);
					var cfgTrace = ObjectContext.CfgTraces.FirstOrDefault(t => t.TraceId == traceId);
					if (cfgTrace == null)
					{
						cfgTrace = new CfgTrace(montageTrace, montage.MontageId);
					}
					else
					{
						_logger.InfoFormat("The trace {0} already exists in the database but is being re-added as a part of montage {1}.", cfgTrace.Name, montage.Name);
						// A trace id already stored under this montage is reattached; if it is
						// stored under another montage, NotSupportedException is thrown.
						if (cfgTrace.MontageId != montage.MontageId)
						{
							throw new NotSupportedException(String.Format("The trace {0} is being added to montage {1} but it already exists in the database belonging to montage with id {2}", cfgTrace.Name, montage.Name, cfgTrace.MontageId));
						}
					}
					cfgMontage.CfgTraces.Add(cfgTrace);
				}

				// After the add and remove passes, every stored trace id is in the model, so First
				// finds a match; each trace is updated from the model with access to the context.
				foreach (var cfgTrace in cfgMontage.CfgTraces)
				{
					var montageTrace = montage.Traces.First(t => t.TraceId == cfgTrace.TraceId);
					cfgTrace.Update(montageTrace, ObjectContext);
				}
			}

			// Groups missing from the model are removed, and new groups are added only when the
			// montage has no UserId, the same rule as for perspectives.
			var userGroupIdsToDelete = cfgMontage.CfgMontage2UserGroup.Select(x => x.UserGroupId).Except(montage.PermittedUserGroupIds).ToList();

			var userGroupIdsToAdd = new List<Guid>();
			if (!cfgMontage.UserId.HasValue)
			{
				userGroupIdsToAdd = montage.PermittedUserGroupIds.Except(cfgMontage.CfgMontage2UserGroup.Select(t => t.UserGroupId)).ToList();
			}

			foreach (var userGroupId in userGroupIdsToDelete)
			{
				cfgMontage.CfgMontage2UserGroup.Remove(
					cfgMontage.CfgMontage2UserGroup.Single(x => x.MontageId == cfgMontage.MontageId && x.UserGroupId == userGroupId));
			}
			foreach (var userGroupId in userGroupIdsToAdd)
			{
				cfgMontage.CfgMontage2UserGroup.Add(CfgMontage2UserGroup.CreateCfgMontage2UserGroup(montage.MontageId, userGroupId));
			}
		}

		public CfgMeasurementTool[] GetCfgMeasurementTools()
		{
			return _ErrorHandler(() => ObjectContext.CfgMeasurementTools.ToArray());
		}

		public CfgEventCategory[] GetCfgEventCategories()
		{
			return _ErrorHandler(() => ObjectContext.CfgEventCategories.ToArray());
		}

		public CfgEventPriority[] GetCfgEventPriorities()
		{
			return _ErrorHandler(() => ObjectContext.CfgEventPriorities.ToArray());
		}

		public CfgEventPalette[] GetCfgEventPalettes()
		{
			return _ErrorHandler(() => ObjectContext.CfgEventPalettes.ToArray());
		}

		public CfgLabel[] GetCfgLabels()
		{
			// Eager-loads label combinations and trace combinations with each label.
			return _ErrorHandler(() => ObjectContext.CfgLabels
				.Include("CfgLabelCombinations")
				.Include("CfgTraceCombinations")
				.ToArray());
		}

		public CfgMontage[] GetCfgMontages()
		{
			// Eager-loads traces with their display parameters, filter groups and filters, trace
			// combinations and user-group links, so the montage tree arrives with the montages.
			return _ErrorHandler(() => ObjectContext.CfgMontages
						.Include("CfgTraces")
						.Include("CfgTraces.CfgMontageDisplayParameter")
						.Include("CfgTraces.CfgFilterGroup")
						.Include("CfgTraces.CfgFilterGroup.CfgFilters")
						.Include("CfgTraces.CfgTraceCombinations")
						.Include("CfgMontage2UserGroup")
						.ToArray());
		}

		public CfgTransformation[] GetCfgTransformations()
		{
			return _ErrorHandler(() => ObjectContext.CfgTransformations.ToArray());
		}

		public CfgSeriesDescription[] GetCfgSensorTypes()
		{
			return _ErrorHandler(() => ObjectContext.CfgSeriesDescriptions.ToArray());
		}

		internal CfgAmplifierSetup[] GetCfgAmplifierSetups()
		{
			// Hidden setups are filtered out; setup inputs and each input's amplifier input are
			// eager-loaded.
			return _ErrorHandler(() => ObjectContext.CfgAmplifierSetups.Include("CfgAmplifierSetupInputs")
				.Include("CfgAmplifierSetupInputs.CfgAmplifierInput").Where(s => !s.Hidden).ToArray());
		}

		internal CfgAmplifier[] GetCfgAmplifiers()
		{
			return _ErrorHandler(() => ObjectContext.CfgAmplifiers.ToArray());
		}

		internal CfgOverviewSetup[] GetCfgOverviewSetups()
		{
			// Each overview setup comes back with its overview rows.
			return _ErrorHandler(() => ObjectContext.CfgOverviewSetups.Include("CfgOverviews").ToArray());
		}

		internal CfgLayout[] GetCfgLayouts()
		{
			return _ErrorHandler(() => ObjectContext.CfgLayouts.ToArray());
		}

		public string[] GenerateInsertScriptForTable(string tableName, string whereClause = " where 1=1")
		{
			// The table name and where clause are joined with a space and passed to
			// GenerateInsertsForTable; the default clause is always true, so it matches every row.
			return _ErrorHandler(() => ObjectContext.GenerateInsertsForTable(tableName + " " + whereClause).ToArray());
		}

		/// <summary>
		/// Returns merge when the row is missing or its value does not parse; errors are logged,
		/// not thrown.
		/// </summary>
		public ralvaTra.Patient.Data.ImportBehavior GetOnlineImportBehavior()
		{
			try
			{
				var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == ParameterIds.OnlineImportBehaviour);
				if (p != null)
				{
					return (ImportBehavior)Int32.Parse(p.Value);
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}

			return ralvaTra.Patient.Data.ImportBehavior.merge;
		}

		/// <summary>
		/// Upserts the row and commits at once; errors are logged and swallowed, so the caller is
		/// not told of a failure.
		/// </summary>
		public void SetOnlineImportBehaviour(ralvaTra.Patient.Data.ImportBehavior behviour)
		{
			try
			{
				var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == ParameterIds.OnlineImportBehaviour);
				if (p != null)
				{
					p.Value = ((int)behviour).ToString();
				}
				else
				{
					p = new Parameter
					{
						ParameterId = ParameterIds.OnlineImportBehaviour,
						Name = "OnlineImportBehaviour",
						Value = ((int)behviour).ToString()
					};
					ObjectContext.Parameters.AddObject(p);
				}
				ObjectContext.SaveChanges();
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

        /// <summary>
        /// Maps the stored integer to FiftyHz or SixtyHz. Any other value, including a missing row
        /// read as 0, adds a new row holding the SixtyHz value, commits it and returns SixtyHz.
        /// Exceptions such as an unparseable value are logged and give NotSpecified.
        /// </summary>
        public NotchFrequency GetNotchFrequency()
        {
            try
            {
                var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == ParameterIds.NotchFrequency);
                var result = 0;

                if (p != null)
                {
                    result = Int32.Parse(p.Value);
                }

                if (result == (int)NotchFrequency.FiftyHz)
                {
                    return NotchFrequency.FiftyHz;
                }

                if (result == (int)NotchFrequency.SixtyHz)
                {
                    return NotchFrequency.SixtyHz;
                }

                const double defaultFrequency = (double)NotchFrequency.SixtyHz;
                p = new Parameter
                {
                    ParameterId = ParameterIds.NotchFrequency,
                    Name = "NotchFrequency",
                    Value = defaultFrequency.ToString()
                };
                ObjectContext.Parameters.AddObject(p);
                ObjectContext.SaveChanges();

                return (NotchFrequency)defaultFrequency;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return NotchFrequency.NotSpecified;
        }

        /// <summary>
        /// Writes 50 or 60 as text, and an empty value for NotSpecified or any other enum value;
        /// the row is upserted and committed.
        /// </summary>
        public void SetNotchFrequency(NotchFrequency frequency)
        {
            try
            {
                string freq;

                switch (frequency)
                {
                    case NotchFrequency.NotSpecified:
                        freq = "";
                        break;
                    case NotchFrequency.FiftyHz:
                        freq = "50";
                        break;
                    case NotchFrequency.SixtyHz:
                        freq = "60";
                        break;
                    default:
                        freq = "";
                        break;
                }

                var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == ParameterIds.NotchFrequency);
                if (p != null)
                {
                    p.Value = freq;
                }
                else
                {
                    p = new Parameter
                    {
                        ParameterId = ParameterIds.NotchFrequency,
                        Name = "NotchFrequency",
                        Value = freq
                    };
                    ObjectContext.Parameters.AddObject(p);
                }
                ObjectContext.SaveChanges();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returns the stored integer, or 0 when the row is missing or unreadable.
        /// </summary>
        public int GetSpikeAndSeizureEnabled()
        {
            try
            {
                var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == ParameterIds.IsEncevisActive);
                if (p != null)
                {
                    return Int32.Parse(p.Value);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return 0;
        }

        public void SetSpikeAndSeizureDetectionEnabled(int spikeAndSeizure)
        {
            try
            {
                var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == ParameterIds.IsEncevisActive);
                if (p != null)
                {
                    p.Value = spikeAndSeizure.ToString();
                }
                else
                {
                    p = new Parameter
                    {
                        ParameterId = ParameterIds.IsEncevisActive,
                        Name = "IsEncevisActive",
                        Value = spikeAndSeizure.ToString()
                    };
                    ObjectContext.Parameters.AddObject(p);
                }
                ObjectContext.SaveChanges();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returns the stored text as is, or an empty string when the row is missing or the query
        /// fails.
        /// </summary>
        public string GetParameter(Guid parameterId)
		{
			try
			{
				var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == parameterId);
				if (p != null)
				{
					return p.Value;
				}
			}
			catch (Exception e)
			{
				_logger.Error("Error in GetParameter. ParameterId: " + parameterId, e);
			}

			return "";
		}

		public void SetParameter(Guid parameterId, string paramName, string paramValue)
		{

			try
			{
				// An empty id is ignored without writing anything.
				if(parameterId == Guid.Empty)
				{
					return;
				}
				var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == parameterId);
				if (p != null)
				{
					p.Value = paramValue;
				}
				else
				{
					p = new Parameter
					{
						ParameterId = parameterId,
						Name = paramName,
						Value = paramValue
					};
					ObjectContext.Parameters.AddObject(p);
				}
				ObjectContext.SaveChanges();
			}
			catch (Exception e)
			{
				_logger.Error(e);				
			}
		}

		/// <summary>
		/// Reads two required rows; Single throws if either is missing or duplicated. A minor value
		/// containing a dot is split: 3.2 gives minor 3 and hotfix 2, and 3 gives minor 3 and
		/// hotfix 0. Unlike the other parameter getters, failures are logged and rethrown as a
		/// FaultException carrying the exception text.
		/// </summary>
		public void GetDBVersion(out int major, out int minor, out int hotfix)
		{
			try
			{
				var objctx = ObjectContext;
				var pMajor = objctx.Parameters.Single(p => p.ParameterId == ParameterIds.MajorVersion);
				var pMinor = objctx.Parameters.Single(p => p.ParameterId == ParameterIds.MinorVersion);

				hotfix = 0;
				major = Int32.Parse(pMajor.Value);

				if (pMinor.Value.Contains("."))
				{
					// Only the first two parts are read, so 3.2.1 gives minor 3 and hotfix 2.
					var versions = pMinor.Value.Split('.');
					hotfix = Int32.Parse(versions[1]);
					minor = Int32.Parse(versions[0]);
				}
				else
				{
					minor = Int32.Parse(pMinor.Value);
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
				throw new System.ServiceModel.FaultException(e.ToString());
			}
		}

		/// <summary>
		/// Reads palette-to-event-type order rows from the context's
		/// GetCfgEventType2EventPaletteTable call; a failure part way returns the rows read so far.
		/// </summary>
		public PaletteEventTypeOrder[] GetPaletteEventsOrderSP()
		{
			var result = new List<PaletteEventTypeOrder>();
			try
			{
				foreach (GetCfgEventType2EventPaletteTable_Result item in ObjectContext.GetCfgEventType2EventPaletteTable())
				{
					result.Add(new PaletteEventTypeOrder(item.EventPaletteId, item.EventTypeId, item.Order));
				}
			}
			catch (Exception e)
			{
                _logger.Error(e);
            }

			return result.ToArray();
		}

		/// <summary>
		/// Sends the whole order list as a table-valued parameter of type dbo.udtEventTypeOrder to
		/// dbo.SaveEventPaletteOrder over a new SqlConnection, outside the object context and its
		/// SaveChanges. Errors are logged and swallowed, so Save goes on even if the order is not
		/// written.
		/// </summary>
		public void SaveEventPaletteOrder(Guid eventPaletteId, List<ralvaTra.Signum.Data.EventTypeOrder> eventPaletteOrder)
		{
			try
			{
				using (SqlConnection conn = new SqlConnection(ConnectionStringHelper.OldConfigConnectionString))
				{
					conn.Open();
					using (SqlCommand command = conn.CreateCommand())
					{
						command.CommandText = "dbo.SaveEventPaletteOrder";
						command.CommandType = CommandType.StoredProcedure;

						DataTable table = new DataTable();
						table.Columns.Add("EventTypeId", typeof(Guid));
						table.Columns.Add("Order", typeof(int));

						foreach (var item in eventPaletteOrder)
						{
							DataRow newRow = table.NewRow();
							newRow["EventTypeId"] = item.EventTypeId;
							// A null Order is written as 0.
							newRow["Order"] = (item.Order == null) ? 0 : item.Order;
							table.Rows.Add(newRow);
						}

						var parameter = new SqlParameter("@EventPaletteId", SqlDbType.UniqueIdentifier);
						parameter.Value = eventPaletteId;
						command.Parameters.Add(parameter);

						SqlParameter tvpParam = command.Parameters.AddWithValue("@EventTypesOrder", table);
						tvpParam.SqlDbType = SqlDbType.Structured;
						tvpParam.TypeName = "dbo.udtEventTypeOrder";

						command.ExecuteNonQuery();
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// Rows without a PerspectiveId are skipped; on failure the rows collected so far are
		/// returned.
		/// </summary>
		public List<PerspectiveLastUpdated> GetPerspectivesLastUpdated()
		{
			List<PerspectiveLastUpdated> result = new List<PerspectiveLastUpdated>();
			try
			{
				foreach (PerspectiveLastUpdatedDS_Result item in ObjectContext.GetPerspectiveLastUpdatedDS())
				{
					if (item.PerspectiveId != null)
					{
						result.Add(new PerspectiveLastUpdated(item.PerspectiveId.Value, item.Name, item.LastUpdated));
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}

			return result;
		}

		/// <summary>
		/// Runs the function and logs any exception, then rethrows it with a bare throw so the
		/// original stack trace is kept.
		/// </summary>
		private TValue _ErrorHandler<TValue>(Func<TValue> action)
		{
			try
			{
				return action();
			}
			catch (Exception e)
			{
				_logger.Error(e);
				throw;
			}
		}

		/// <summary>
		/// Same logging and rethrow for actions without a result.
		/// </summary>
		private void _ErrorHandler(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				_logger.Error(e);
				throw;
			}
		}

		internal IEnumerable<ICfgBase> GetCfgPanelItems()
		{
			return _ErrorHandler(() => ObjectContext.CfgPanelItems.ToArray());
		}


		/// <summary>
		/// Defaults to FENVEZAAndPatientInfo when the row is missing or unreadable.
		/// </summary>
		public ralvaTra.Signum.Data.Parameters.LockedModeVisibilityEnum GetLockedModeVisibility()
		{
			try
			{
				var p = ObjectContext.Parameters.FirstOrDefault(x => x.ParameterId == ParameterIds.LockedModeVisibility);
				if (p != null)
				{
					return (ralvaTra.Signum.Data.Parameters.LockedModeVisibilityEnum)Int32.Parse(p.Value);
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}

			return ralvaTra.Signum.Data.Parameters.LockedModeVisibilityEnum.FENVEZAAndPatientInfo;
		}

		/// <summary>
		/// Stages an upsert of the row but does not commit it; a later SaveChanges on the same
		/// context, as in Save, persists it. Unlike the other setters it uses SingleOrDefault,
		/// which throws on duplicate rows, and that error is logged and swallowed.
		/// </summary>
		public void SetLockedModeVisibility(ralvaTra.Signum.Data.Parameters.LockedModeVisibilityEnum visibility)
		{
			try
			{
				var p = ObjectContext.Parameters.SingleOrDefault(x => x.ParameterId == ParameterIds.LockedModeVisibility);
				if (p != null)
				{
					p.Value = ((int)visibility).ToString();
				}
				else
				{
					p = new Parameter
					{
						ParameterId = ParameterIds.LockedModeVisibility,
						Name = "LockedModeVisibility",
						Value = ((int)visibility).ToString()
					};
					ObjectContext.Parameters.AddObject(p);
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}
	}
}
