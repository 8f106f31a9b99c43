/*
 * Holds LED settings as a node item: mode, brightness, minimum brightness and fault type. Each
 * setter skips unchanged values and otherwise raises a change notification under the matching name
 * constant. Equals compares the four values, and Clone returns a shallow copy. GetConfigString
 * turns whichever values are set into a fragment wrapped in leds tags. A small LedBrightnessMode
 * class pairs a name with a LedMode value.
 */
using GalaSoft.MvvmLight;
using PAConfigData;
using System;

namespace PAConfigModel.Models
{
    public class LedItem : NodeItem, ICloneable
    {
        public LedItem(NodeItem parent) : base(parent) { }


        /// <summary>
        /// The <see cref="Brightness" /> property's name.
        /// </summary>
        public const string BrightnessPropertyName = "Brightness";

        /// <summary>
        /// Null means no brightness is set, so GetConfigString leaves the brightness element out.
        /// Zero is still a value and is written.
        /// </summary>
        private uint? brightness = null;

        /// <summary>
        /// Gets the Brightness property.
        /// </summary>
        public uint? Brightness
        {
            get
            {
                return this.brightness;
            }

            set
            {
                // Assigning the value already held returns here, so listeners get no notification
                // for a no-op set. The other three setters in this class use the same guard.
                if (this.brightness == value)
                {
                    return;
                }

                this.brightness = value;
                this.RaisePropertyChanged(BrightnessPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Mode" /> property's name.
        /// </summary>
        public const string ModePropertyName = "Mode";

        private string mode = null;

        /// <summary>
        /// Sets and gets the Mode property.
        /// </summary>
        public string Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                if (this.mode == value)
                {
                    return;
                }

                this.mode = value;
                this.RaisePropertyChanged(ModePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="MinBrightness" /> property's name.
        /// </summary>
        public const string MinBrightnessPropertyName = "MinBrightness";

        /// <summary>
        /// There is no initializer, so this starts as null like the others, and GetConfigString
        /// omits its element until a value is set.
        /// </summary>
        private uint? minBrightness;

        /// <summary>
        /// Sets and gets the MinBrightness property.
        /// </summary>
        public uint? MinBrightness
        {
            get
            {
                return this.minBrightness;
            }

            set
            {
                if(
                    this.minBrightness == value
                  )
                {
                    return;
                }

                this.minBrightness = value;
                this.RaisePropertyChanged(MinBrightnessPropertyName);

            }
        }

        /// <summary>
        /// The <see cref="FaultType" /> property's name.
        /// </summary>
        public const string FaultTypePropertyName = "FaultType";

        private string faultType = null;

        /// <summary>
        /// Sets and gets the fault_type property.
        /// </summary>
        public string FaultType
        {
            get
            {
                return this.faultType;
            }

            set
            {
                if (
                    this.faultType == value
                  )
                {
                    return;
                }

                this.faultType = value;
                this.RaisePropertyChanged(FaultTypePropertyName);

            }
        }

        public override bool Equals(NodeItem otherItem)
        {
            // Two LedItems are equal when all four settings match, e.g. both have Mode "on" and
            // Brightness 5 with the other two null. Anything inherited from NodeItem is not
            // compared.
            if (otherItem is LedItem)
            {
                LedItem other = otherItem as LedItem;

                return Mode == other.Mode
                    && Brightness == other.Brightness
                    && MinBrightness == other.MinBrightness
                    && FaultType == other.FaultType
                  ;
            }
            else
            {
                // Here otherItem is null or not a LedItem, while this is one, so the references
                // cannot match and the result is false.
                return ReferenceEquals(this, otherItem);
            }
        }

        /// <summary>
        /// Return a shallow copy of this object.
        /// </summary>
        /// <returns>
        /// Returns a shallow copy of this object.
        /// </returns>
        public new Object Clone()
        {
            // The copy shares any reference-typed fields with the original, inherited ones
            // included. The four settings here are strings and nullable numbers, so changing them
            // on the copy leaves the original alone.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// returns the string representation of this object in PacketAlert Config format.
        /// </summary>
        /// <returns></returns>
        public string GetConfigString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Example: Mode "on", Brightness 5, MinBrightness null and FaultType "" give
            // "<leds><mode>on</mode><brightness>5</brightness></leds>". The elements always come
            // in this fixed order.
            sb.Append("<leds>");

            // Null and empty strings both leave their element out. For the nullable numbers, only
            // HasValue decides.
            if (!string.IsNullOrEmpty(Mode))
            {
                sb.Append(string.Format("<mode>{0}</mode>", Mode));
            }

            if (Brightness.HasValue)
            {
                sb.Append(string.Format("<brightness>{0}</brightness>", Brightness));
            }

            if (MinBrightness.HasValue)
            {
                sb.Append(string.Format("<min_brigthness>{0}</min_brigthness>", MinBrightness));
            }

            if (!string.IsNullOrEmpty(FaultType))
            {
                sb.Append(string.Format("<fault_type>{0}</fault_type>", FaultType));
            }

            // With nothing set, the result is just the empty leds wrapper.
            sb.Append("</leds>");
            return sb.ToString();
        }

    }

    /// <summary>
    /// Pairs a Name string with a LedMode value. It holds no logic.
    /// </summary>
    public class LedBrightnessMode
    {
        public string Name { get; set; }
        public PAConfigData.Enums.LedMode Mode { get; set; }
    }
}
