// Stand-in for MultiTools' preferences (Nokia.CareSuite.Preferences): application preferences over key/value strings.
using System.Collections.Generic;
using System.Globalization;

namespace Nokia.CareSuite.Preferences
{
    public interface IPreferences
    {
        IPreferencesAccessor GetApplicationPreferenceAccessor();
    }

    public interface IPreferencesAccessor
    {
        T Read<T>(string key);
    }

    public sealed class ApplicationPreferences : IPreferences, IPreferencesAccessor
    {
        private readonly IDictionary<string, string> values;

        public ApplicationPreferences(IDictionary<string, string> values)
        {
            this.values = values;
        }

        public IPreferencesAccessor GetApplicationPreferenceAccessor()
        {
            return this;
        }

        public T Read<T>(string key)
        {
            string value;
            return values.TryGetValue(key, out value)
                ? (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                : default(T);
        }
    }
}
