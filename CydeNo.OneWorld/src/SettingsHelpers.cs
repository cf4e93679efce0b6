/*
 * Provides the string and flag helpers that settings code uses to parse, convert and upgrade
 * ThemeType values. Strings become typed values through a StringToTypeConverter: ToTypedArray and
 * ToTypedList run one over each element, and StringToThemeTypeConverter is one such converter.
 * Typed values go back to strings through ToStringArray and ToStringList. The two MigrateThemeType
 * overloads apply the same rule: a Traffic or Transit value with no Map, Satellite or SatelliteDay
 * flag gets Map added. MigrateThemeTypeList runs that rule over a collection and then appends the
 * combinations that the migrated list implies.
 */
namespace CydeNo.OneWorld
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// Follows the TryParse pattern: it returns false when the input cannot be converted, and the
    /// value in output is then not used.
    /// </summary>
    internal delegate bool StringToTypeConverter<T>(string input, out T output) where T : struct;

    internal static class SettingsHelpers
    {
        internal static bool StringToThemeTypeConverter(string input, out ThemeType output)
        {
            // The match is case-insensitive. Enum.TryParse also accepts comma-separated names and
            // numeric strings, so combined flag values parse too.
            return Enum.TryParse(input, true, out output);
        }

        /// <summary>
        /// Migrates the ThemeType so that Traffic and Transit enums can be handled as independent flags.
        /// </summary>
        /// <returns>True if the given input was migrated, false otherwise.</returns>
        internal static bool MigrateThemeType(ref ThemeType input)
        {
            // Keep this condition identical to the one in the value-returning overload, because
            // both are expected to migrate the same inputs.
            if ((input.HasFlag(ThemeType.Traffic) || input.HasFlag(ThemeType.Transit)) &&
                !input.HasFlag(ThemeType.Map) && !input.HasFlag(ThemeType.Satellite) && !input.HasFlag(ThemeType.SatelliteDay))
            {
                input = input | ThemeType.Map;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Migrates the ThemeType so that Traffic and Transit enums can be handled as independent flags.
        /// </summary>
        /// <returns>The migrated ThemeType if migrated, the unchanged input otherwise.</returns>
        internal static ThemeType MigrateThemeType(ThemeType input)
        {
            var migratedThemeType = input;
            if ((input.HasFlag(ThemeType.Traffic) || input.HasFlag(ThemeType.Transit)) &&
                !input.HasFlag(ThemeType.Map) && !input.HasFlag(ThemeType.Satellite) && !input.HasFlag(ThemeType.SatelliteDay))
            {
                migratedThemeType |= ThemeType.Map;
            }
            return migratedThemeType;
        }

        internal static IReadOnlyCollection<ThemeType> MigrateThemeTypeList(this IReadOnlyCollection<ThemeType> input)
        {
            // Null or empty input is returned as the same reference, with no copy.
            if (input == null || !input.Any())
            {
                return input;
            }

            var haveMigrated = false;
            var output = new List<ThemeType>(input.Count);

            foreach (var item in input)
            {
                var migratedThemeType = item;
                // The flag is ORed, so a single migrated item is enough to trigger the leftover
                // pass below.
                haveMigrated |= MigrateThemeType(ref migratedThemeType);
                output.Add(migratedThemeType);
            }

            if (haveMigrated)
            {
                var leftOverThemeTypes = new List<ThemeType>();

                // Contains uses exact value equality, so these are true only when the input held
                // the bare Traffic or Transit value, not a value combined with other flags.
                var isTrafficPresent = input.Contains(ThemeType.Traffic);
                var isTransitPresent = input.Contains(ThemeType.Transit);

                // Each combination is appended only if the output lacks it, so a pair the caller
                // already listed is not added twice.
                if (output.Contains(ThemeType.Map))
                {
                    if (isTrafficPresent && !output.Contains(ThemeType.Map | ThemeType.Traffic))
                    {
                        leftOverThemeTypes.Add(ThemeType.Map | ThemeType.Traffic);
                    }

                    if (isTransitPresent && !output.Contains(ThemeType.Map | ThemeType.Transit))
                    {
                        leftOverThemeTypes.Add(ThemeType.Map | ThemeType.Transit);
                    }
                }

                // For example, take [Satellite, Traffic], where Traffic alone migrates to
                // Map|Traffic. The result is [Satellite, Map|Traffic, Satellite|Traffic,
                // SatelliteDay, Traffic|SatelliteDay].
                if (output.Contains(ThemeType.Satellite))
                {                    
                    if (isTrafficPresent && !output.Contains(ThemeType.Satellite | ThemeType.Traffic))
                    {
                        leftOverThemeTypes.Add(ThemeType.Satellite | ThemeType.Traffic);
                    }

                    if (isTransitPresent && !output.Contains(ThemeType.Transit | ThemeType.Satellite))
                    {
                        leftOverThemeTypes.Add(ThemeType.Transit | ThemeType.Satellite);
                    }

                    if (!output.Contains(ThemeType.SatelliteDay))
                    {
                        // Undocumented behavior and should be kept for backwards compatibility
                        leftOverThemeTypes.Add(ThemeType.SatelliteDay);

                        if (isTrafficPresent && !output.Contains(ThemeType.Traffic | ThemeType.SatelliteDay))
                        {
                            leftOverThemeTypes.Add(ThemeType.Traffic | ThemeType.SatelliteDay);
                        }

                        if (isTransitPresent && !output.Contains(ThemeType.Transit | ThemeType.SatelliteDay))
                        {
                            leftOverThemeTypes.Add(ThemeType.Transit | ThemeType.SatelliteDay);
                        }
                    }
                }
                // Leftovers go after the migrated items, so the caller's order stays at the front.
                output.AddRange(leftOverThemeTypes);
            }

            // When nothing was migrated, the original collection is returned and the built copy is
            // discarded.
            return haveMigrated ? output : input;
        }

        /// <summary>
        /// A null array throws when Length is read. An empty array gives an empty result.
        /// </summary>
        internal static string[] ToStringArray<T>(T[] input)
        {
            var output = new string[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                var current = input[i].ToString();
                output[i] = current;
            }

            return output;
        }
        
        internal static List<string> ToStringList<T>(this IEnumerable<T> input)
        {
            var output = new List<string>();
            foreach (var element in input)
            {
                var current = element.ToString();
                output.Add(current);
            }

            return output;
        }

        /// <summary>
        /// The results are built in a temporary array and assigned only after every element
        /// converts. A failure returns false and leaves the caller's output untouched. An empty
        /// input assigns an empty array and returns true.
        /// </summary>
        internal static bool ToTypedArray<T>(string[] input, ref T[] output, StringToTypeConverter<T> stringToTypeConverter) where T : struct
        {
            var typedArray = new T[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                var element = input[i];
                T typedElement;
                var couldConvert = stringToTypeConverter(element, out typedElement);
                if (!couldConvert)
                {
                    return false;
                }

                typedArray[i] = typedElement;
            }

            output = typedArray;
            return true;
        }

        internal static bool ToTypedList<T>(this IEnumerable<string> input, out List<T> output, StringToTypeConverter<T> stringToTypeConverter) where T : struct
        {
            // On failure, output stays null and the partly filled list is dropped. An empty input
            // gives an empty list and true.
            output = null;
            var inputArray = input as string[] ?? input.ToArray();
            var typedArray = new List<T>();
            foreach (var element in inputArray)
            {
                T typedElement;
                var couldConvert = stringToTypeConverter(element, out typedElement);
                if (!couldConvert)
                {
                    return false;
                }

                typedArray.Add(typedElement);
            }

            output = typedArray;
            return true;
        }
    }
}
