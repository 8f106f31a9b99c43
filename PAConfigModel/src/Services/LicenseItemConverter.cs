using System;
using Newtonsoft.Json;
using PACommon;
using PAConfigModel.Models;

namespace PAConfigModel.Services
{
    /// <summary>
    /// Reads a license feature entry (feature name followed by its quantity) into a <see cref="LicenseFeature"/>.
    /// </summary>
    internal class LicenseItemConverter : JsonConverter
    {
        /// <summary>
        /// Only license features can be converted.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(LicenseFeature);
        }

        /// <summary>
        /// Reads the feature name and the following quantity value.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The reader is on the property name; ReadAsInt32 then advances to the quantity. A
            // missing or null quantity throws when .Value is read.
            string feature = reader.Value.ToString();
            return new LicenseFeature
            {
                Feature = feature,
                Quantity = reader.ReadAsInt32().Value,
                Description = CommonFunctions.GetLicenseDescription(feature)
            };
        }

        /// <summary>
        /// Writes the feature name.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only the feature name is written, so a written feature does not read back with its
            // quantity.
            writer.WriteValue(((LicenseFeature)value).Feature);
        }
    }
}
