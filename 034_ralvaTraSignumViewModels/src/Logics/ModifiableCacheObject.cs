/*
 * Keeps a second, editable collection (the editor) beside the read-only cache collection it
 * inherits. Initialize builds the cache from the given items, then fills the editor with the
 * result of cloning those cache items. Callers change only the editor, and any change event from
 * it sets _modified. Apply turns the editor's added, modified and removed arrays into lists,
 * pushes them into the cache collection and returns them. Revert rebuilds the editor from the
 * cache. Initialize must run before Apply or Revert, because _cacheCollection is null until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Logics
{
	public class ModifiableCacheObject<T> : ReadOnlyCacheObject<T> where T : class, ISettingsInfo
	{
		public ModifiableCacheObject(Guid infoType)
			: base(infoType)
		{
			_modified = false;
			// No CollectionChanged handler is attached to this editor, so edits made before
			// Initialize do not set _modified; Initialize replaces the editor with one that has
			// the handler.
			_editorCollection = new CacheItemsCollection<T>(true, new T[0]);
		}

		public override void Apply(out List<ISettingsInfo> toBeAdded, out List<ISettingsInfo> toBeModified, out List<ISettingsInfo> toBeDeleted)
		{
			toBeAdded = new List<ISettingsInfo>();
			toBeModified = new List<ISettingsInfo>();
			toBeDeleted = new List<ISettingsInfo>();
			// With no pending edit, the three lists come back empty and PreApply is not called.
			if (!_modified)
				return;

			// PreApply runs on every editor item, unchanged ones included, before the change
			// arrays are read.
			foreach (ISettingsInfo item in _editorCollection)
				item.PreApply();

			//Cloning the lists with all information to retain original data
			Array array = Array.CreateInstance(typeof(T), _editorCollection.Added.Length);
			_editorCollection.Added.CopyTo(array, 0);
			// The copied array goes through Tools.Clone typed as an array of the cache type for
			// InfoType, and the result is cast to ISettingsInfo[].
			var col = Tools.Clone(array, InfoTypes.GetCacheTypeFromInfoType(InfoType).MakeArrayType()) as ISettingsInfo[];
			toBeAdded.AddRange(col);

			array = Array.CreateInstance(InfoTypes.GetCacheTypeFromInfoType(InfoType), _editorCollection.Modified.Length);
			_editorCollection.Modified.CopyTo(array, 0);
			col = Tools.Clone(array, InfoTypes.GetCacheTypeFromInfoType(InfoType).MakeArrayType()) as ISettingsInfo[];
			toBeModified.AddRange(col);

			array = Array.CreateInstance(InfoTypes.GetCacheTypeFromInfoType(InfoType), _editorCollection.Removed.Length);
			_editorCollection.Removed.CopyTo(array, 0);
			col = Tools.Clone(array, InfoTypes.GetCacheTypeFromInfoType(InfoType).MakeArrayType()) as ISettingsInfo[];
			toBeDeleted.AddRange(col);

			// The cache is updated before the editor's change tracking is reset and the flag
			// cleared, so a second Apply returns empty lists until the editor changes again.
			_cacheCollection.Apply(toBeAdded.ToArray(), toBeModified.ToArray(), toBeDeleted.ToArray());
			_editorCollection.Reset();
			_modified = false;
		}

		public override void Initialize(ISettingsInfo[] items)
		{
			// The old editor's handler is removed so that it no longer raises _modified. On the
			// first call the constructor's editor has no handler, and removing one that was never
			// added does nothing.
			if (_editorCollection != null)
				_editorCollection.CollectionChanged -= _EditorCollectionChanged;

			base.Initialize(items);
			_editorCollection = new CacheItemsCollection<T>(true, new T[0]);
			_editorCollection.CollectionChanged += _EditorCollectionChanged;
			// The new editor is loaded with clones of the freshly built cache items.
			_Revert();

		}

		public override void Revert()
		{
			if (!_modified)
				return;

			_Revert();	
			_modified = false;
		}

		private void _Revert()
		{
			try
			{
				//Clone the info's to throw away all changes
				var array = _cacheCollection.ToArray();
				Array arr = Array.CreateInstance(InfoTypes.GetCacheTypeFromInfoType(InfoType), array.Length);
				array.CopyTo(arr, 0);
				ISettingsInfo[] col = Tools.Clone(arr, InfoTypes.GetCacheTypeFromInfoType(InfoType).MakeArrayType()) as ISettingsInfo[];

				// Each clone is subscribed to change before it enters the editor.
				foreach (var info in col)
					info.SubscribeToChange();

				_editorCollection.Reset(col);
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void _EditorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any kind of change sets the flag, and only Apply or Revert clears it.
			_modified = true;
		}

		public CacheItemsCollection<T> EditableCollection
		{
			get { return _editorCollection; }
		}

		public override IEnumerable<ISettingsInfo> EditableItems
		{
			get { return _editorCollection; }
		}

		public override void Lock()
		{
			throw new NotSupportedException("Modifiable cache objects can't be locked!");
		}

		public override void AddCollectionChangedEventHandler(NotifyCollectionChangedEventHandler CollectionChangedHandler)
		{
			// Handlers attach to the editor, so they see edits and not cache updates.
			this.EditableCollection.CollectionChanged += CollectionChangedHandler;
		}

		public override IEnumerable<ISettingsInfo> Added
		{
			get { return EditableCollection.Added.Cast<ISettingsInfo>(); }
		}

		public override IEnumerable<ISettingsInfo> Modified
		{
			get { return EditableCollection.Modified.Cast<ISettingsInfo>(); }
		}

		public override IEnumerable<ISettingsInfo> Deleted
		{
			get { return EditableCollection.Removed.Cast<ISettingsInfo>(); }
		}

		public override IEnumerable<ISettingsInfo> Changed
		{
			// Union removes duplicates, so an item that is both added and modified appears once,
			// judged by its default equality.
			get { return new List<ISettingsInfo>(this.Added).Union(this.Modified); }
		}

		public override void Dispose()
		{
			base.Dispose();

			_editorCollection.Dispose();
			_editorCollection = null;
			
		}

		public override IEnumerator<T> GetEnumerator()
		{
			// The editor holds clones of the cache items plus all edits, so it alone is enumerated.
			return ((IEnumerable<T>)this._editorCollection).GetEnumerator();
		}

		public override void Replace(ISettingsInfo existingInfo, ISettingsInfo newInfo, bool setModfied)
		{
			// The `as` casts give null for infos that are not T. When setModfied is false,
			// _modified is left as it is here, although the editor's own change event may still
			// set it.
			_editorCollection.Replace(existingInfo as T, newInfo as T, setModfied);
			if (setModfied)
				_modified = true;
		}

		public override void Add(ISettingsInfo newInfo)
		{
			this._editorCollection.Add((T)newInfo);
		}

		public override ISettingsInfo GetInfo(string unique)
		{
			// The search runs over the editor, so it also finds items that were added but not yet
			// applied.
			return _editorCollection.FirstOrDefault(x => x.UniqueId == unique);
		}

		private CacheItemsCollection<T> _editorCollection;
		private bool _modified;
	}
}
