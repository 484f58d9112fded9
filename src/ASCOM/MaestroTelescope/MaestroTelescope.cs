/*
 * Supplies the rate collections the ASCOM telescope interface asks for: Rate is a minimum/maximum
 * pair, AxisRates holds per-axis move rates, and TrackingRates lists sidereal, lunar and solar
 * drive rates. Each is COM-visible with a fixed GUID and pairs a 1-based indexer with 0-based
 * enumeration over a private array.
 */
using System;

namespace ASCOM.MaestroTelescope
{
	using System;
	using System.Runtime.InteropServices;
	using ASCOM.Utilities;
	using ASCOM.DeviceInterface;
	using System.Collections;

	[Guid("b3c2b46d-02ce-4ad6-84cb-a6af14de6f20")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class Rate : IRate
	{
		private double maximum;
		private double minimum;

		internal Rate(double minimum, double maximum)
		{
			this.maximum = maximum;
			this.minimum = minimum;
		}

		public void Dispose()
		{
		}

		public double Maximum
		{
			get
			{
				return this.maximum;
			}
			set
			{
				this.maximum = value;
			}
		}

		public double Minimum
		{
			get
			{
				return this.minimum;
			}
			set
			{
				this.minimum = value;
			}
		}
	}

	// A collection of rates, each is a pair of values specifying a minimum and maximum
	[Guid("5892a555-b017-41e7-ad39-aa0b1d38443b")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class AxisRates : IAxisRates
	{
		private TelescopeAxes axis;
		private readonly Rate[] rates;

		internal AxisRates(TelescopeAxes axis)
		{
			this.axis = axis;
			// All three axes get an empty array, so Count is 0, enumeration yields nothing and any
			// index throws.
			switch (axis)
			{
				case TelescopeAxes.axisPrimary:
					this.rates = new Rate[]
					{
					};
					break;
				case TelescopeAxes.axisSecondary:
					this.rates = new Rate[]
					{ 
					};
					break;
				case TelescopeAxes.axisTertiary:
					this.rates = new Rate[]
					{
					};
					break;
			}
		}

		public int Count
		{
			get
			{
				return this.rates.Length;
			}
		}

		public void Dispose()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return this.rates.GetEnumerator();
		}

		public IRate this[int index]
		{
			get
			{
				return this.rates[index - 1];
			} // 1-based
		}
	}

	// TrackingRates collection is as per THE ASCOM DEVICE INTERFACE - IRATE Version 6 DOCUMENTATION.PDF
	[Guid("f427ee9b-f0a8-4b43-b10e-ce0224f7db6e")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class TrackingRates : ITrackingRates, IEnumerator
	{
		/// <summary>
		/// Static, so all TrackingRates instances share one lock, while the cursor below is kept
		/// per thread.
		/// </summary>
		private static readonly object lockObj = new object();
		private readonly DriveRates[] trackingRates;
		/// <summary>
		/// Starts at -1, before the first item, so threads enumerating the same object never move
		/// each other's cursor.
		/// </summary>
		private readonly System.Threading.ThreadLocal<int> pos = new System.Threading.ThreadLocal<int>(() => -1);

		internal TrackingRates()
		{
			this.trackingRates = new DriveRates[]
				{ DriveRates.driveSidereal, DriveRates.driveLunar, DriveRates.driveSolar };
		}

		public int Count
		{
			get { return this.trackingRates.Length; }
		}

		/// <summary>
		/// Rewinds the calling thread's cursor, then hands out a new enumerator over the rates, so
		/// a nested foreach leaves the outer loop's place alone.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			pos.Value = -1;
			return this.trackingRates.GetEnumerator();
		}

		public void Dispose()
		{
		}

		public DriveRates this[int index]
		{
			get {return this.trackingRates[index -1];  } // 1-based
		}

		#region IEnumerator Members
		public object Current
		{
			get
			{
				lock (lockObj)
				{
					if (pos.Value < 0 || pos.Value >= this.trackingRates.Length)
						throw new InvalidOperationException();
					return trackingRates[pos.Value];
				}
			}
		}

		public bool MoveNext()
		{
			lock (lockObj)
			{
				// Advances, then tests: the first call moves -1 to 0 and returns true, and the
				// fourth moves to 3 and returns false, after which Current throws.
				if (++pos.Value >= this.trackingRates.Length)
					return false;

				return true;
			}
		}

		public void Reset()
		{
			pos.Value = -1;
		}
		#endregion
	}
}
