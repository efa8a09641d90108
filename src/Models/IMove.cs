/*
 * Seven settable double properties, with scale held as separate ScaleX and ScaleY factors.
 */
namespace RingLight.Models;

public interface IMove
{
    double W { get; set; }
    double H { get; set; }
    double X { get; set; }
    double Y { get; set; }
    double A { get; set; }
    double ScaleX { get; set; }
    double ScaleY { get; set; }
}
