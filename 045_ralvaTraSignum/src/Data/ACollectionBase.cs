using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
	/// <summary>
	/// The data contract serializes only _elements, so state held in derived classes must be marked
	/// as well.
	/// </summary>
	[DataContract]
	/// <summary>
	/// Abstract class that reflects a WCF data contract based list.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class ACollectionBase<T> : IEnumerable<T>
	{
		[DataMember]
		protected List<T> _elements;

		public ACollectionBase(IEnumerable<T> elements)
		{
			// Copies the source into a new list; a null source throws.
			_elements = new List<T>(elements);
		}

		public ACollectionBase()
		{
			_elements = new List<T>();
		}

		/// <summary>
		/// Adds an element to this <see cref="ACollectionBase{T}">collection</see>.
		/// </summary>
		/// <param name="element">Element to be added.</param>
		public virtual void Add(T element) 
		{
			_elements.Add(element);
			_CollectionChanged();
		}

		/// <summary>
		/// Removes an element from this <see cref="ACollectionBase{T}">collection</see>.
		/// </summary>
		/// <param name="element">Element to be removed.</param>
		public virtual void Remove(T element) 
		{
			// Removes only the first equal element; notification fires even when nothing was
			// removed.
			_elements.Remove(element);
			_CollectionChanged();
		}

		/// <summary>
		/// Replaces an existing element with a new one.
		/// </summary>
		/// <param name="oldElement"></param>
		/// <param name="newElement"></param>
		public virtual void Replace(T oldElement, T newElement)
		{
			// The new element goes to the end, not the old position, and no change notification is
			// raised.
			_elements.Remove(oldElement);
			_elements.Add(newElement);
		}

		/// <summary>
		/// Clears the <see cref="ACollectionBase{T}">collection</see>.
		/// </summary>
		public virtual void Clear() 
		{
			_elements.Clear();
			_CollectionChanged();
		}

		/// <summary>
		/// Number of elements in this <see cref="ACollectionBase{T}">collection</see>
		/// </summary>
		public virtual int Count { get { return _elements.Count; } }

		/// <summary>
		/// Provides index based access to this <see cref="ACollectionBase{T}">collection</see>.
		/// </summary>
		/// <param name="index">Index within this <see cref="ACollectionBase{T}">collection</see>.</param>
		/// <returns></returns>
		public virtual T this[int index] { get { return _elements[index]; } }
		
		/// <summary>
		/// Copies the elements of this <see cref="ACollectionBase{T}">collection</see> to the given array.
		/// </summary>
		public virtual void CopyTo(T[] array)
		{
			// The array must be at least Count long.
			_elements.CopyTo(array);
		}

		/// <summary>
		/// Copies the elements of the array into this <see cref="ACollectionBase{T}">collection</see>.
		/// </summary>
		public virtual void Initialize(T[] array)
		{
			// Notification fires once after the clear and fill, not twice.
			_elements.Clear();
			_elements.AddRange(array);
			_CollectionChanged();
		}

		/// <summary>
		/// IEnumerator implementation.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<T> GetEnumerator()
		{
			return _elements.GetEnumerator();
		}

		/// <summary>
		/// IEnumerable implementation.
		/// </summary>
		/// <returns></returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _elements.GetEnumerator();
		}

		/// <summary>
		/// Override to react after Add, Remove, Clear, Initialize and AddRange; both Replace
		/// methods do not call it.
		/// </summary>
		protected virtual void _CollectionChanged()
		{
		}

		/// <summary>
		/// Returns index of element in list.
		/// </summary>
		/// <param name="element">Element to be searched for.</param>
		/// <returns>Index of element. If not found, returns -1.</returns>
		public int IndexOf(T element)
		{
			return _elements.IndexOf(element);
		}

		/// <summary>
		/// Replaces an element in the collection.
		/// </summary>
		/// <param name="index">Index of element to be replaced</param>
		/// <param name="element">Replacement element.</param>
		public virtual void Replace(int index, T element)
		{
			// An index outside 0..Count-1 throws, and no notification is raised.
			_elements[index] = element;
		}

		/// <summary>
		/// Adds a whole set of new <typeparamref name="T"/> to the end of this list.
		/// </summary>
		/// <param name="array">Array of new <typeparamref name="T"/> to be added.</param>
		public void AddRange(T[] array)
		{
			_elements.AddRange(array);
			_CollectionChanged();
		}

	}
}
