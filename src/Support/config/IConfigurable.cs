/*
 * Contract with two methods, taking a configuration object or a source object.
 */
namespace Support.config {

    public interface IConfigurable {

        void SetConfigurationObject(object ConfigurationObject);
        void SetTheSameConfiguration(object SourceObject);
    }
}
