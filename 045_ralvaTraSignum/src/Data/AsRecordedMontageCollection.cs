/*
 * Keeps montages in a list sorted by ChangeTime and answers which montage was in effect for a
 * display at a given moment. Every constructor sorts the elements and copies a known notch
 * frequency into montages that have none. The sequence constructor, the parameterless one and Add
 * also round each ChangeTime up to a whole second with DateTimeCeil. Lookups go through
 * _GetMontage, which filters by display id and scans the sorted list backwards. GetMontage and
 * GetAllChannelControl wrap that result with fallbacks for the no-match case, so any new way of
 * adding elements must keep the list sorted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Signum.Data.Extensions;
using ralvaTra.Patient.Data;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
  [DataContract]
  public class AsRecordedMontageCollection : ACollectionBase<Montage>
  {
    public class FindMontage : IComparer<Montage>
    {
        public int Compare(Montage x, Montage y)
        {
            return x.ChangeTime.CompareTo(y.ChangeTime);
        }
    }

    private FindMontage _findMontageComparer = new FindMontage();
    
    public AsRecordedMontageCollection()
    {
      _elements = _elements.OrderBy((item) => item.ChangeTime).ToList();
      _FixNotchNotSpecified();
      _InitializeChangeTime();
    }

    /// <summary>
    /// Copies the sequence into the base as an array, then sorts, fills notch gaps and rounds
    /// times, because the lookups assume ascending ChangeTime.
    /// </summary>
    public AsRecordedMontageCollection(IEnumerable<Montage> elements) : base(elements.ToArray())
    {
      _elements = _elements.OrderBy((item) => item.ChangeTime).ToList();
      _FixNotchNotSpecified();
      _InitializeChangeTime();
    }

    /// <summary>
    /// Adds the same montage objects that other holds, so an edit to a montage shows in both
    /// collections. A null other gives an empty collection, and change times are kept as they are,
    /// without rounding.
    /// </summary>
    public AsRecordedMontageCollection(AsRecordedMontageCollection other)
    {
      if (other != null)
      {
        foreach (var montage in other)
        {
          _elements.Add(montage);
        }
      }
      _logger.Debug($"AsRecordedMontageCollection == null ? {other == null}");
      _elements = _elements.OrderBy((item) => item.ChangeTime).ToList();
      _FixNotchNotSpecified();
    }

    /// <summary>
    /// Takes the notch frequency of the first montage that has a positive one and writes it into
    /// every montage whose frequency is 0. For example, frequencies [0, 50, 60] become [50, 50,
    /// 60]. Montages with a null AllChannelControl are skipped, since null compares neither above
    /// nor equal to 0.
    /// </summary>
    private void _FixNotchNotSpecified()
    {
      var m = _elements.FirstOrDefault((x) => x.AllChannelControl?.NotchFrequency > 0);
      if (m != null)
        foreach (var montage in _elements.Where((x) => x.AllChannelControl?.NotchFrequency == 0))
        {
          montage.AllChannelControl.NotchFrequency = m.AllChannelControl.NotchFrequency;
        }
    }

    /// <summary>
    /// A montage without a display id is rejected. After adding, the whole list is re-sorted and
    /// every time is rounded again, so the new element lands in its time slot.
    /// </summary>
    public override void Add(Montage element)
    {
      if (element.DisplayId == Guid.Empty)
      {
        throw new ArgumentException("The display id is missing");
      }
      base.Add(element);
      _elements = _elements.OrderBy((item) => item.ChangeTime).ToList();
      _InitializeChangeTime();
    }

    /// <summary>
    /// Rounds in place. A time already on a whole second stays unchanged, so calling this again is
    /// harmless.
    /// </summary>
    private void _InitializeChangeTime()
    {
      foreach (var montage in _elements)
      {
        montage.ChangeTime = AsRecordedMontageCollection.DateTimeCeil(montage.ChangeTime);
      }
    }

    /// <summary>
    /// When replaceID is true, the stored montage itself is renamed to the as-recorded id and name,
    /// with property notifications suppressed while doing so. When nothing matches, the method
    /// returns a new empty montage for the display instead of null.
    /// </summary>
    public Montage GetMontage(DateTime dateTime, Guid displayId, bool replaceID = true)
    {
      int index;
      Montage montage;

      _GetMontage(dateTime, displayId, out index, out montage);

      if (montage == null)
      {
        return new Montage(new Guid[0])
        {
          MontageId = Montage.AsRecordedMontageId,
          DisplayId = displayId,
          Name = Montage.AsRecordedMontageName
        };
      }

      if (replaceID)
      {
        using (montage.DisablePropertyChanged())
        {
          montage.MontageId = Montage.AsRecordedMontageId;
          montage.Name = Montage.AsRecordedMontageName;
        }
      }

      return montage;
    }

    /// <summary>
    /// index is a position within this display's filtered list, not within _elements. For example,
    /// with changes for the display at 10:00 and 10:05, a query for 10:03 gives the 10:00 montage
    /// with index 0, and 10:07 gives the 10:05 montage with index 1.
    /// </summary>
    private void _GetMontage(DateTime dateTime, Guid displayId, out int index, out Montage montage)
    {
      try
      {
        List<Montage> displayMontages = _elements.Where((item) => (item.DisplayId == displayId)).ToList();
        if (_elements.Count == 0)
        {
          index = -1;
          montage = null;
          return;
        }

        // Walking backwards over the ascending list finds the latest change at or before dateTime
        // first.
        for (int i = displayMontages.Count - 1; i >= 0; i--)
        {
          Montage item = displayMontages[i];
          if (item.ChangeTime <= dateTime)
          {
            montage = item;
            index = i;
            return;
          }
        }

        // Reaching here means dateTime is earlier than every change for this display, for example
        // 09:59 against changes at 10:00 and 10:05. The earliest montage is then returned with
        // index -1.
        if (displayMontages.Count == 0)
        {
          index = -1;
          montage = null;
        }
        else
        {
          montage = displayMontages[0];
          index = -1;
        }
      }
      catch (Exception e)
      {
        _logger.Error(e);
        throw;
      }
    }

    /// <summary>
    /// Returns a clone so that callers cannot alter the stored settings, or a default control when
    /// no montage matches.
    /// </summary>
    public AllChannelControl GetAllChannelControl(DateTime dateTime, Guid displayId)
    {
      int index;
      Montage montage;

      _GetMontage(dateTime, displayId, out index, out montage);

      if (montage == null)
      {
        return new AllChannelControl();
      }

      return montage.AllChannelControl.Clone();
    }

    /// <summary>
    /// SequenceEqual compares element by element in sorted order, using Montage's own equality.
    /// </summary>
    public override bool Equals(object obj)
    {
      AsRecordedMontageCollection amc2 = obj as AsRecordedMontageCollection;
      if (amc2 == null) return false;

      return this.SequenceEqual(amc2);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    private static ILog _logger = LogManager.GetLogger(typeof(AsRecordedMontageCollection));

    /// <summary>
    /// Returns the montage in effect at dateTime first, followed by changes strictly after dateTime
    /// whose rounded time is before the end. For example, with changes at 10:00, 10:02 and 10:07, a
    /// start of 10:01 and a span of 5 minutes give [10:00, 10:02]. If the display has no montage at
    /// all, the first entry is null.
    /// </summary>
    public IEnumerable<Montage> GetMontages(Guid displayId, DateTime dateTime, TimeSpan timeSpan)
    {
      DateTime endTime = dateTime + timeSpan;
      List<Montage> retVal = _elements.Where((item) => item.DisplayId == displayId && (item.ChangeTime > dateTime && AsRecordedMontageCollection.DateTimeCeil(item.ChangeTime) < endTime)).ToList();
      Montage lm = _elements.LastOrDefault((x) => x.DisplayId == displayId && AsRecordedMontageCollection.DateTimeCeil(x.ChangeTime) <= dateTime);
      if (lm == null)
      {
        lm = _elements.FirstOrDefault((x) => x.DisplayId == displayId);
      }
      retVal.Insert(0, lm);
      return retVal;
    }

    /// <summary>
    /// Rounds up to the next whole second. For example, 10:00:00.3 has 3,000,000 ticks past the
    /// second, so it drops to 10:00:00 and then adds one second to give 10:00:01. An exact second
    /// is returned unchanged.
    /// </summary>
    public static DateTime DateTimeCeil(DateTime dateTime)
    {

      TimeSpan interval = TimeSpan.FromSeconds(1);
      if (interval == TimeSpan.Zero)
      {
        return dateTime;
      }

      if ((dateTime.Ticks % interval.Ticks) == 0)
      {
        return dateTime;
      }

      dateTime = dateTime.AddTicks(-(dateTime.Ticks % interval.Ticks));
      return dateTime + TimeSpan.FromSeconds(1);
    }

    /// <summary>
    /// Drops the ticks past the whole second, so 10:00:00.3 becomes 10:00:00.
    /// </summary>
    public static DateTime DateTimeFloor(DateTime dateTime)
    {
      TimeSpan interval = TimeSpan.FromSeconds(1);
      if (interval == TimeSpan.Zero)
      {
        return dateTime;
      }

      if ((dateTime.Ticks % interval.Ticks) == 0)
      {
        return dateTime;
      }

      dateTime = dateTime.AddTicks(-(dateTime.Ticks % interval.Ticks));
      return dateTime;
    }
  }
}
