using ralvaTra.Signum.Data;
using ralvaTra.Patient.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Toolbox.Utils;

namespace ralvaTra.Signum.FileFormats.Signum
{
	#region DataBlocks
	internal class DataBlocks : ACollectionBase<DataBlock>, IComparer<DataBlock>, ISettingsInfo, INamedInfo, IInfoBase, System.ComponentModel.INotifyPropertyChanged, ICloneable
	{
		/// <summary>Constructor</summary>
		public DataBlocks()
		{ }

		/// <summary>Constructor</summary>
		public DataBlocks(IEnumerable<DataBlock> blocks)
		{
			this._elements.AddRange(blocks);
		}

		/// <summary>Get channel descriptions</summary>
		public ChannelDescriptions GetChannelDescriptions(Segments segments, DateTime time)
		{
			// Returns null when no block applies or the time is not in a valid segment.
			var db = this.Find(segments, time);
			return db == null ? null : db.Descriptions;
		}

		#region IInfoBase members
		public Guid InfoType
		{
			get
			{
				throw new System.NotImplementedException();
			}
		}
		public string UniqueId
		{
			get
			{
				throw new System.NotImplementedException();
			}
		}
		public string Name
		{
			get
			{
				throw new System.NotImplementedException();
			}
		}
		public void SubscribeToChange()
		{
			throw new System.NotImplementedException();
		}
		public void PreApply()
		{
			throw new System.NotImplementedException();
		}
		#endregion

		#region iComparer members
		public int Compare(DataBlock x, DataBlock y)
		{
			throw new System.NotImplementedException();
		}
		#endregion

    /// <summary>
    /// returns the datablock asociated with the given time from the given segments db structure
    /// only returns the data block if the given time lies in a segment of proper type
    /// </summary>
    /// <param name="segments"></param>
    /// <param name="time"></param>
    /// <returns></returns>
    public DataBlock Find(Segments segments, DateTime time)
    {
      // last datablock with start date <= time
      var datablock =
        (from e in this.OrderBy(d => d.StartTime)
         where e.StartTime <= time
         select e).LastOrDefault();

      int segmentIndex;
      bool validSegment;
      // look if data is from a valid segment
      segments.GetLastSegment(time,out segmentIndex, out validSegment);
      if (validSegment)
        return datablock;

      // A time before the first block gives null even in a valid segment, because LastOrDefault
      // finds nothing.
      return null;
    }

    #region INotifyPropertyChanged Members

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
      // Handlers are discarded, so subscribers never receive change notifications.
      add { }
      remove { }
    }

    #endregion

    #region ICloneable Members

    public object Clone()
    {
      throw new NotImplementedException();
    }

    #endregion

    #region ICollectionBase Members

    public DateTime? LastUpdated
    {
      get
      {
        throw new NotImplementedException();
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    #endregion
  } //DataBlocks
	#endregion
} //ns
