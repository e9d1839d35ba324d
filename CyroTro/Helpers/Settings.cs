/*
 * Static wrapper over the Plugin.Settings store that reads and writes one string under
 * "settings_key", returning an empty string when nothing has been saved.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace CyroTro.Helpers {
	public static class Settings
	{
		/* GLOBAL SETTINGS */
		private const string SettingsKey = "settings_key";
		/// <summary>
		/// Each access asks CrossSettings.Current afresh; nothing is cached here.
		/// </summary>
		private static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}
		public static string GeneralSettings
		{
			get
			{
				return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault, null);
			}
			set
			{
				AppSettings.AddOrUpdateValue(SettingsKey, value, null);
			}
		}
		/// <summary>
		/// Static readonly initializers run before the class's static members are first used, so
		/// the getter never sees this unset.
		/// </summary>
		static readonly string SettingsDefault = string.Empty;
	}
}
