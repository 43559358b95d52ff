/*
 * Tracks licence capacity and used units in one process-wide instance. Until Initialize runs,
 * Current is a placeholder with -1 for both values, and IsOk reports false. Use first calls
 * _UpdateLastUsed, which sets the used count to 0 when the last use fell in an earlier month, and
 * then adds the units.
 */
using System;

namespace ralvaTra.Patient.Data
{
	public class LicenseUnitCounter
	{
		int _capacity;
		int _usedCapacity;
		int _unchargedUnits;

		DateTime _lastUsed;

		public static LicenseUnitCounter Current
		{
			get
			{
				if(_current == null)
				{
					// The -1 values mark the counter as not initialized; IsOk checks for them.
					_current = new LicenseUnitCounter(-1, -1);
				}

				return _current;
			}
		}
		static LicenseUnitCounter _current;

		/// <summary>
		/// Replaces the shared instance, so a reference taken from Current earlier keeps the old
		/// figures.
		/// </summary>
		public static void Initialize(int capacity, int used)
		{
			_current = new LicenseUnitCounter(capacity, used);
		}

		LicenseUnitCounter(int capacity, int used)
		{
			_capacity = capacity;
			_usedCapacity = used;
			_lastUsed = DateTime.Now;
		}

		public bool IsOk
		{
			get
			{
				return _capacity != -1 && _usedCapacity != -1;
			}
		}

		public int Capacity
		{
			get
			{
				return _capacity;
			}
		}

		public int Used
		{
			get
			{
				return _usedCapacity;
			}
		}

		public int UnchargedUnits
		{
			get { return _unchargedUnits; }
		}

		public void Use(int units)
		{
			_UpdateLastUsed();
			_usedCapacity += units;
		}

		void _UpdateLastUsed()
		{
			var now = DateTime.Now;
			// For example, a last use on 15 December followed by a use on 3 January gives current
			// < other and 1 < 12, so the count restarts at 0.
			if(_lastUsed.WasPreviousMonth(now))
			{
				_usedCapacity = 0;
			}

			_lastUsed = now;
		}
	}

	internal static class DateTimeExtensions
	{
		public static bool WasPreviousMonth(this DateTime current, DateTime other)
		{
			return current < other && (current.Month < other.Month || (current.Month <= 12 && other.Month >= 1 && other.Month < current.Month));
		}
	}
}
