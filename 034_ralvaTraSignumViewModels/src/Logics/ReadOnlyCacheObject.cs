/*
 * Wraps one CacheItemsCollection<T> for a single info type Guid. The collection is built in
 * Initialize and then exposed for enumeration, lookup, Replace and Add. Apply, Revert and the
 * change views throw, because this object tracks no edits. Lock attaches a handler that throws on
 * any collection change, and Unlock detaches it. Initialize must run before Lock, enumeration or
 * GetInfo, since _cacheCollection is null until then.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels.Logics
{
	public class ReadOnlyCacheObject<T> : ICacheObject, IEnumerable<ISettingsInfo>, IEnumerable, System.IDisposable where T : class, ISettingsInfo
	{
		public ReadOnlyCacheObject(System.Guid infoType)
		{
			_infoType = infoType;
		}

		public virtual void Initialize(ISettingsInfo[] items)
		{
			// Cast<T> throws InvalidCastException if any item is not a T. Each call builds a new
			// collection, replacing the previous one.
			_cacheCollection = new CacheItemsCollection<T>(false, items.Cast<T>().ToArray());
		}

		public System.Guid InfoType
		{
			get { return _infoType; }
		}

		public CacheItemsCollection<T> CacheCollection
		{
			get { return _cacheCollection; }
		}

		public virtual IEnumerable<ISettingsInfo> EditableItems
		{
			// Yields an empty array before Initialize or after Dispose.
			get { return (IEnumerable<ISettingsInfo>)_cacheCollection ?? new ISettingsInfo[0]; }
		}

		public virtual void Lock()
		{
			// Each call adds the handler once more, so two Lock calls need two Unlock calls before
			// changes are allowed again.
			_cacheCollection.CollectionChanged += _OnCollectionChanged;
		}

		public void Unlock()
		{
			_cacheCollection.CollectionChanged -= _OnCollectionChanged;
		}

		private void _OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The exception is thrown inside the change notification, so it reaches whatever code
			// changed the collection.
			throw new System.InvalidOperationException("Collection is read-only and locked!");
		}

		public virtual void Apply(out List<ISettingsInfo> toBeAdded, out List<ISettingsInfo> toBeModified, out List<ISettingsInfo> toBeDeleted)
		{
			throw new System.NotSupportedException("Can't apply on read-only objects!");
		}

		public virtual void AddCollectionChangedEventHandler(NotifyCollectionChangedEventHandler CollectionChangedHandler)
		{
			throw new System.NotImplementedException();
		}

		public virtual IEnumerable<ISettingsInfo> Added
		{
			get { throw new System.NotImplementedException(); }
		}

		public virtual IEnumerable<ISettingsInfo> Modified
		{
			get { throw new System.NotImplementedException(); }
		}

		public virtual IEnumerable<ISettingsInfo> Deleted
		{
			get { throw new System.NotImplementedException(); }
		}

		public virtual IEnumerable<ISettingsInfo> Changed
		{
			get { throw new System.NotImplementedException(); }
		}

		public virtual void Revert()
		{
			throw new System.NotSupportedException("Can't revert on read-only objects!");
		}

		public virtual void Dispose()
		{
			if (_cacheCollection == null)
				return;
			_cacheCollection.Dispose();
			_cacheCollection = null;
		}

		IEnumerator<ISettingsInfo> IEnumerable<ISettingsInfo>.GetEnumerator()
		{
			// Both explicit enumerators route to the virtual GetEnumerator, so a subclass override
			// also decides what these yield.
			return GetEnumerator();
		}

		public virtual IEnumerator<T> GetEnumerator()
		{
			return _cacheCollection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public virtual void AddSettingsInfo(ISettingsInfo info)
		{
			throw new System.NotImplementedException();
		}

		public virtual void RemoveSettingsInfo(ISettingsInfo info)
		{
			throw new System.NotImplementedException();
		}

		public virtual ISettingsInfo GetInfo(string unique)
		{
			// Returns the first match when UniqueIds repeat, or null when none match.
			return _cacheCollection.FirstOrDefault(x => x.UniqueId == unique);
		}

		public virtual void Replace(ISettingsInfo existingInfo, ISettingsInfo newInfo, bool setModified = true)
		{
			// The direct casts throw InvalidCastException for infos that are not T.
			this._cacheCollection.Replace((T)existingInfo, (T)newInfo, setModified);
		}

		public virtual void Add(ISettingsInfo newInfo)
		{
			this._cacheCollection.Add((T)newInfo);
		}

		protected CacheItemsCollection<T> _cacheCollection;
		protected System.Guid _infoType;
	}


}
