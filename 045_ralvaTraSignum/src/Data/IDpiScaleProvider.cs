/*
 * Supplies separate horizontal and vertical DPI scale factors as doubles.
 */
namespace ralvaTra.Signum.Data;

using ralvaTra.Signum.Data.Packets;
using System.ServiceModel;
using System.Windows;
using Toolbox.Utils;

public interface IDpiScaleProvider
{
    double DpiXFactor { get; }
    double DpiYFactor { get; }
}
