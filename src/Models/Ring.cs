using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RingLight.Models;

/// <summary>
/// The ring on the overlay's canvas: where it is, its size, how thick it is and its
/// colour. Saved as JSON between starts; what is worked out or on/off is not saved,
/// so a restored ring is on.
/// </summary>
public partial class Ring : ObservableObject, IMove
{
    [ObservableProperty] private double _x;
    [ObservableProperty] private double _y;
    [ObservableProperty] private double _w;
    [ObservableProperty] private double _h;
    [ObservableProperty] private double _a;
    [ObservableProperty] private double _scaleX = 1;
    [ObservableProperty] private double _scaleY = 1;
    [ObservableProperty] private double _thickness = 40;

    [ObservableProperty]
    [property: JsonConverter(typeof(ColorText))]
    private Color _fillColor = Colors.White;

    [ObservableProperty]
    [property: JsonIgnore]
    private bool _isOn = true;

    [JsonIgnore]
    public System.Drawing.Point CenterPoint => new((int)(X + W / 2), (int)(Y + H / 2));

    [JsonIgnore]
    public System.Windows.Forms.Screen CurrentScreen { get; set; }

    // The colour as "#AARRGGBB", as the colour settings keep it.
    private sealed class ColorText : JsonConverter<Color>
    {
        public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            (Color)ColorConverter.ConvertFromString(reader.GetString());

        public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString());
    }
}
