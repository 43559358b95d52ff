/*
 * Holds one impedance value per channel, in the order Add is called, and supports reading and
 * overwriting by index. Values returns a new array copy. ToString writes each value with two
 * decimals in invariant culture, followed by three spaces.
 */
namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class ImpedanceData : EventArgs
  {
    private List<double> _values = new List<double>();

    public ImpedanceData()
    {
    }

    public void Add(double v)
    {
      this._values.Add(v);
    }

    public void Update(int index, double newVal)
    {
      this._values[index] = newVal;
    }

    public double[] Values => this._values.ToArray();

    public double GetSerieValue(int index)
    {
      return this._values[index];
    }

    public int ChannelCount()
    {
      return this._values.Count;
    }

    public override string ToString()
    {
      string s = string.Empty;
      for (int i = 0; i < this.ChannelCount(); i++)
      {
        s += this.GetSerieValue(i).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "   ";
      }

      return s;
    }
  }
}
