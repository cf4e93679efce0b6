using System.Globalization;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This class encapsulates the value unit information returned by the server
    /// and the translations determined by the template strings.
    /// </summary>
    public class ValueUnit
    {
        #region Constructors (3) 

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueUnit"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="template">The template.</param>
        /// <param name="unitOverride">The value unit override.</param>
        public ValueUnit(string value, string template, string unitOverride)
        {
            // A single value and a single unit are wrapped into one-element arrays; no short
            // template means TranslationShort equals Translation.
            string[] values = new string[] { value };
            Initialize(values, template, string.Empty, new string[] { unitOverride });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueUnit"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="template">The template.</param>
        /// <param name="shortTemplate">The short template.</param>
        /// <param name="unitOverride">The value unit override.</param>
        public ValueUnit(string value, string template, string shortTemplate, string unitOverride)
        {
            string[] values = new string[] { value };
            Initialize(values, template, shortTemplate, new string[] { unitOverride });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueUnit"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="template">The template.</param>
        /// <param name="shortTemplate">The short template.</param>
        /// <param name="unitOverride">The value unit override.</param>
        public ValueUnit(string[] values, string template, string shortTemplate, string[] unitOverride)
        {
            Initialize(values, template, shortTemplate, unitOverride);
        }

        #endregion Constructors 

        #region Properties (6) 

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; private set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public string Unit { get; private set; }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>The values.</value>
        public string[] Values { get; private set; }

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        /// <value>The units.</value>
        public string[] Units { get; private set; }

        /// <summary>
        /// Gets or sets the translation.
        /// </summary>
        /// <value>The translation.</value>
        public string Translation { get; set; }

        /// <summary>
        /// Gets or sets the translation short.
        /// </summary>
        /// <value>The translation short.</value>
        public string TranslationShort { get; set; }

        #endregion Properties 

        #region Methods (1) 

        // Private Methods (1) 

        private void Initialize(string[] values, string template, string shortTemplate, string[] unitOverride)
        {
            // Null or empty values or units leave every property null, including Translation.
            if (values == null || values.Length == 0 || unitOverride == null || unitOverride.Length == 0)
            {
                return;
            }

            this.Value = values[0];
            this.Values = values;
            this.Unit = unitOverride[0];
            this.Units = unitOverride;
            // Both templates are filled with all values as composite-format arguments under the
            // invariant culture, e.g. "{0} km" with {"5"} gives "5 km". A template that refers
            // past the last value throws FormatException.
            this.Translation = string.IsNullOrEmpty(template) ? string.Empty : string.Format(CultureInfo.InvariantCulture, template, values);
            // With no short template, the short text equals the full translation.
            this.TranslationShort = string.IsNullOrEmpty(shortTemplate) ? this.Translation : string.Format(CultureInfo.InvariantCulture, shortTemplate, values);
        }

        #endregion Methods 

    }
}
