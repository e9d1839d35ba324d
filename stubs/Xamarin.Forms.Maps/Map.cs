// Stand-in for the Xamarin.Forms.Maps package, which is not served here. Without a renderer the map draws
// nothing: it keeps its region and pins, and SendMarkerClick is the call a tap on a pin makes.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public double Meters { get; private set; }

        public static Distance FromMiles(double miles) => new Distance { Meters = miles * 1609.344 };
    }

    public class MapSpan
    {
        public Position Center { get; private set; }
        public Distance Radius { get; private set; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) =>
            new MapSpan { Center = center, Radius = radius };
    }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin : Element
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public event EventHandler Clicked;

        public bool SendMarkerClick()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            return Clicked != null;
        }
    }

    public class Map : View
    {
        public bool IsShowingUser { get; set; }
        public MapSpan VisibleRegion { get; private set; }
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }
    }
}
