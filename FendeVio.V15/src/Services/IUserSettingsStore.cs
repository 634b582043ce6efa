/*
 * Generic store that saves and loads settings objects of any type, with an optional file name and
 * a roaming switch.
 */
namespace FendeVio.Services
{
	public interface IUserSettingsStore
	{
		void SaveUserSettings<T>(T userSettings, string filename = null);
		T LoadUserSettings<T>(string filename = null);
		bool IsRoaming { get; set; }
	}
}
