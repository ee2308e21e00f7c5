// Stand-in for WeatherRegistry, which registers vanilla and modded weathers and stacks their effects.
// The host's part registers weathers in Weathers and sets CurrentEffectTypes.
using System.Collections.Generic;
using WeatherRegistry.Enums;

namespace WeatherRegistry
{
    public class Weather
    {
        public Weather(string name, LevelWeatherType vanillaWeatherType, WeatherType type)
        {
            Name = name;
            VanillaWeatherType = vanillaWeatherType;
            Type = type;
        }

        public string Name { get; }
        public LevelWeatherType VanillaWeatherType { get; }
        public WeatherType Type { get; }
    }

    public static class WeatherManager
    {
        public static List<Weather> Weathers { get; } = new();

        /// <summary>Every weather whose effect is on now.</summary>
        public static List<LevelWeatherType> CurrentEffectTypes { get; set; } = new();

        public static Weather? GetWeather(LevelWeatherType levelWeatherType)
            => Weathers.Find(w => w.VanillaWeatherType == levelWeatherType);
    }
}

namespace WeatherRegistry.Enums
{
    public enum WeatherType { Clear, Vanilla, Modded }
}
